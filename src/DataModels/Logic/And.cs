/*
 * Logical AND over the child actuators, identified by OperatorTypeOper.AND. Actuators rendering as
 * A and B print as (A AND B); Clone rebuilds the node from each actuator's own Clone result.
 */
using System.Collections.Generic;
using System.Linq;
using VisualSafeMove2Configurations.Versions.Latest;

namespace SafeIOConfigurator.DataModels.Logic
{
    public class And : LogicOperatorBase
    {
        protected override OperatorTypeOper Operand
        {
            get
            {
                return OperatorTypeOper.AND;
            }
        }
        
        public And(IEnumerable<ILogicOperator> actuators) : base(actuators)
        {
        }

        public override string ToString()
        {
            return "(" + string.Join(" AND ", Actuators) + ")";
        }

        public override object Clone()
        {
            return new And(Actuators.Select(a => (ILogicOperator)a.Clone()));
        }
    }
}
