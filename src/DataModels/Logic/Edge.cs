/*
 * EDGE operator over its actuators, identified by OperatorTypeOper.EDGE. Actuators A and B print
 * as "EDGE(A, B)"; Clone rebuilds the node from each actuator's Clone result.
 */
using System.Collections.Generic;
using System.Linq;
using VisualSafeMove2Configurations.Versions.Latest;

namespace SafeIOConfigurator.DataModels.Logic
{
    public class Edge : LogicOperatorBase
    {
        protected override OperatorTypeOper Operand
        {
            get
            {
                return OperatorTypeOper.EDGE;
            }
        }

        public Edge(IEnumerable<ILogicOperator> actuators) : base(actuators)
        {
        }

        public override object Clone()
        {
            return new Edge(Actuators.Select(a => (ILogicOperator)a.Clone()));
        }

        public override string ToString()
        {
            return "EDGE(" + string.Join(", ", Actuators) + ")";
        }
    }
}
