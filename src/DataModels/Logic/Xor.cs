/*
 * N-ary XOR over its actuators. Everything except cloning and printing comes from
 * LogicOperatorBase.
 */
using System.Collections.Generic;
using System.Linq;
using VisualSafeMove2Configurations.Versions.Latest;

namespace SafeIOConfigurator.DataModels.Logic
{
    public class Xor : LogicOperatorBase
    {
        protected override OperatorTypeOper Operand => OperatorTypeOper.XOR;

        public Xor(IEnumerable<ILogicOperator> actuators) : base(actuators)
        {
        }

        /// <summary>
        /// Deep copy: each actuator is cloned.
        /// </summary>
        public override object Clone()
        {
            return new Xor(this.Actuators.Select(a => a.Clone()).Cast<ILogicOperator>());
        }

        public override string ToString()
        {
            // Prints, for example, "(a XOR b)". Nested operators add their own parentheses.
            return "(" + string.Join(" XOR ", Actuators) + ")";
        }
    }
}
