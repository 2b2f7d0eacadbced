/*
 * N-ary OR over its actuators. Everything except cloning and printing comes from
 * LogicOperatorBase.
 */
using System.Collections.Generic;
using System.Linq;
using VisualSafeMove2Configurations.Versions.Latest;

namespace SafeIOConfigurator.DataModels.Logic
{
    public class Or : LogicOperatorBase
    {
        protected override OperatorTypeOper Operand => OperatorTypeOper.OR;

        public Or(IEnumerable<ILogicOperator> actuators) : base(actuators)
        {
        }

        /// <summary>
        /// Deep copy: each actuator is cloned.
        /// </summary>
        public override object Clone()
        {
            return new Or(this.Actuators.Select(a => a.Clone()).Cast<ILogicOperator>());
        }

        public override string ToString()
        {
            // Prints, for example, "(a OR b OR c)". Nested operators add their own parentheses.
            return "(" + string.Join(" OR ", Actuators) + ")";
        }
    }
}
