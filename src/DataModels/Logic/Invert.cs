/*
 * Logical NOT of its actuator; only the first actuator is printed by ToString.
 */
using System.Collections.Generic;
using System.Linq;
using VisualSafeMove2Configurations.Versions.Latest;

namespace SafeIOConfigurator.DataModels.Logic
{
    public class Invert : LogicOperatorBase
    {
        protected override OperatorTypeOper Operand => OperatorTypeOper.INVERT;

        public Invert(IEnumerable<ILogicOperator> actuators) : base(actuators)
        {
        }

        public override string ToString()
        {
            return $"(NOT {Actuators.First()})";
        }

        public override object Clone()
        {
            return new Invert(Actuators.Select(a => a.Clone()).Cast<ILogicOperator>());
        }

        /// <summary>
        /// Replaces the base splice, which would collapse NOT(NOT a) into NOT a. The children are
        /// still flattened, but nested Invert nodes stay nested.
        /// </summary>
        public override void Flatten()
        {
            foreach (var actuator in Actuators)
            {
                actuator.Flatten();
            }
        }
    }
}
