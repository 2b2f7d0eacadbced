/*
 * Copy operator that passes its first actuator's value on to one or more resultant signals.
 * ToString prints an assignment when there is one resultant and a COPY call otherwise. GetXML
 * emits the operations for any nested actuator operators first, each writing into a new internal
 * signal. It then adds one COPY operation whose sorted actuator and resultant names are paired
 * with the slots of the operator definition the context picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VisualSafeMove2Configurations.Versions.Latest;

namespace SafeIOConfigurator.DataModels.Logic
{
    class Copy : LogicOperatorBase
    {
        public IEnumerable<SignalOp> Resultants { get; }
        
        protected override OperatorTypeOper Operand
        {
            get
            {
                return OperatorTypeOper.COPY;
            }
        }

        public Copy(IEnumerable<ILogicOperator> actuators, IEnumerable<SignalOp> resultants) : base(actuators)
        {
            // ToList reads the sequence once, so Count and First in ToString do not re-run a lazy
            // query such as the Select passed in by Clone.
            Resultants = resultants.ToList();
        }
        
        public override string ToString()
        {
            // Actuators IN and a single resultant OUT print as "OUT := IN"; resultants OUT1 and
            // OUT2 print as "COPY(IN,OUT1,OUT2)".
            if(Resultants.Count() == 1)
            {
                return Resultants.First() + " := " + Actuators.First();
            }

            return "COPY(" + Actuators.First() + "," + string.Join(",", Resultants) + ")";
        }

        public override object Clone()
        {
            return new Copy(Actuators.Select(a => (ILogicOperator)a.Clone()), Resultants.Select(r => (SignalOp)r.Clone()));
        }

        public override IEnumerable<OperationType> GetXML(SerializationContext context, IEnumerable<string> resultants, string prefix = "")
        {
            var ops = new List<OperationType>();
            // This name is also the prefix for the internal signals created below.
            var opName = context.GetOperationName(Operand, prefix);

            resultants = resultants.OrderBy(s => s).ToList();
            var actuatorNames = new List<string>();
            foreach(var actuator in Actuators)
            {
                if(actuator is SignalOp)
                {
                    actuatorNames.Add(((SignalOp)actuator).Name);
                }
                else if(actuator is LogicOperatorBase)
                {
                    // A nested operator writes its result into a new internal signal, and that
                    // signal's name becomes this operation's actuator.
                    var sigName = context.SignalContext.CreateInternalSignal(opName);
                    ops.AddRange(((LogicOperatorBase)actuator).GetXML(context, new[] { sigName }, prefix));
                    actuatorNames.Add(sigName);
                }
                else
                {
                    throw new ArgumentException("Unknown Operator: " + actuator);
                }
            }

            // Names are sorted, like the resultants, before Zip pairs them by position with the
            // definition's slots.
            actuatorNames.Sort();
            var opSig = context.GetOperator(Operand, actuatorNames.Count(), resultants.Count());

            var op = new OperationType
            {
                name = opName,
                Resultant = resultants.Zip(opSig.Resultant, (n, def) => new { n, def })
                              .Select(t => new ActresType { sigName = t.n, opName = t.def.name}).ToArray(),
                Actuator =  actuatorNames.Zip(opSig.Actuator, (n, def) => new { n, def })
                              .Select(t => new ActresType { sigName = t.n, opName = t.def.name }).ToArray(),
                optype = opSig.name,
                protectedSpecified = IsProtected,
                @protected = IsProtected,
            };
            ops.Add(op);
            return ops;
        }
    }
}
