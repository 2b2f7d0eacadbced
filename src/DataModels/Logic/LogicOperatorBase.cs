/*
 * Base for logic operators that hold a list of child actuators and identify themselves by an
 * OperatorTypeOper value. It collects child errors, passes protection, disposal and signal
 * subscriptions down the tree, and forwards child error and name changes upward. Flatten merges
 * nested operators of the same concrete type. GetXML emits a list of operations in dependency
 * order: nested results become internal signals, and inputs beyond the target operator's limit are
 * split into chained operations. Equality uses the operand and the actuator collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VisualSafeMove2Common;
using VisualSafeMove2Common.Extensions;
using VisualSafeMove2Common.GUI;
using VisualSafeMove2Configurations.Versions.Latest;

namespace SafeIOConfigurator.DataModels.Logic
{
    /// <summary>
    ///     http://stackoverflow.com/questions/929825/c-sharp-base-class-and-bool-values
    /// </summary>
    public abstract class LogicOperatorBase : DataModelBase, ILogicOperator, IEquatable<ILogicOperator>
    {
        /// <summary>
        /// The getter reads only this field, while the setter also pushes the value to every child.
        /// </summary>
        private bool isProtected;
        /// <summary>
        /// Set at construction and replaced only by Flatten.
        /// </summary>
        public IEnumerable<ILogicOperator> Actuators { get; private set; }

        protected abstract OperatorTypeOper Operand { get; }
        /// <summary>
        /// The enum member's name, for example "OR" for Or.
        /// </summary>
        public string Name => Operand.ToString();

        public bool HasErrors => Actuators.Any(a => a.HasErrors);
        public String Errors => string.Join(Environment.NewLine, Actuators.Select(a => a.Errors).Where(s => !string.IsNullOrEmpty(s)));
        public bool IsProtected
        {
            get => isProtected; set
            {
                isProtected = value;
                foreach (var a in Actuators)
                {
                    a.IsProtected = value;
                }
                RaisePropertyChanged(nameof(IsProtected));
            }
        }

        /// <summary>
        /// The children are copied into a list, and this operator subscribes to each child's
        /// property changes.
        /// </summary>
        protected LogicOperatorBase(IEnumerable<ILogicOperator> actuators)
        {
            Actuators = actuators.ToList();
            foreach (var actuator in Actuators)
            {
                actuator.PropertyChanged += actuator_PropertyChanged;
            }
        }
        /// <summary>
        /// Children are flattened first, so deep chains collapse bottom-up in one call. For
        /// example, Or(a, Or(b, Or(c, d))) first turns its inner node into Or(b, c, d), then
        /// splices that into Or(a, b, c, d).
        /// </summary>
        public virtual void Flatten()
        {
            foreach (var actuator in Actuators)
            {
                actuator.Flatten();
            }

            var type = this.GetType();
            var newActuators = new List<ILogicOperator>();
            foreach (var actuator in Actuators)
            {
                // Only the exact same runtime type merges, so an Xor inside an Or stays nested.
                if (actuator.GetType() == type)
                {
                    // The spliced children now report their changes to this operator.
                    actuator.PropertyChanged -= actuator_PropertyChanged;
                    foreach (var child in actuator.Actuators)
                    {
                        child.PropertyChanged += actuator_PropertyChanged;
                    }
                    newActuators.AddRange(actuator.Actuators);
                }
                else
                {
                    newActuators.Add(actuator);
                }
            }

            // Order is kept: spliced children take the place of their parent.
            Actuators = newActuators;
        }

        public abstract object Clone();

        public virtual IEnumerable<OperationType> GetXML(SerializationContext context, IEnumerable<string> resultants, string prefix = "")
        {
            // COPY has different wiring, so the subclass for it must supply its own GetXML.
            if (Operand == OperatorTypeOper.COPY)
            {
                throw new InvalidOperationException("This method does not handle COPY operator, implement COPY must override this method");
            }

            var allConditions = new List<OperationType>();
            string operationName = context.GetOperationName(Operand, prefix);
            List<string> actuatorNames = new List<string>();
            foreach (var actuator in Actuators)
            {
                if (actuator is SignalOp signal)
                {
                    actuatorNames.Add(signal.Name);
                }
                else if (actuator is LogicOperatorBase logicOperatorBase)
                {
                    // Each nested operator writes to a new internal signal, and that signal's name
                    // becomes one of this operator's inputs.
                    var tempSignalName = context.SignalContext.CreateInternalSignal(operationName);
                    allConditions.AddRange(logicOperatorBase.GetXML(context, new[] { tempSignalName }, prefix));
                    actuatorNames.Add(tempSignalName);
                }
                else
                {
                    throw new ArgumentException("Unknown Operator: " + actuator);
                }
            }

            if (Operand != OperatorTypeOper.EDGE)
            {
                // We must not sort actuators for the EDGE operator: trigger and reset are
                // positional, so sorting could swap them
                actuatorNames.Sort();
            }

            // operatorInputs is the most inputs the target operator accepts.
            context.GetOperatorMaxInputAndOutput(Operand, out int operatorInputs, out int outputs);

            // With operatorInputs 4 and sorted inputs a to f, the first pass emits an operation
            // over a, b, c, d that writes t1, leaving e, f, t1. Three inputs fit, so the loop
            // ends. Each pass shrinks the list by operatorInputs - 1, so it ends only if
            // operatorInputs is at least 2.
            while (actuatorNames.Count > operatorInputs)
            {
                var tempSignalName = context.SignalContext.CreateInternalSignal(operationName);
                var operatorName = context.GetOperationName(Operand, prefix);
                var op = context.GetOperator(Operand, operatorInputs, 1);
                var tempOperation = new OperationType
                {
                    name = operatorName,
                    Resultant = new[]
                    {
                        new ActresType
                        {
                            opName = op.Resultant.First().name,
                            sigName = tempSignalName
                        },
                    },
                    Actuator = actuatorNames.Take(operatorInputs).Zip(op.Actuator, (n, def) => new { name = n, definition = def }).Select(t => new ActresType() { sigName = t.name, opName = t.definition.name }).ToArray(),
                    optype = op.name,
                    protectedSpecified = IsProtected,
                    @protected = IsProtected
                };
                allConditions.Add(tempOperation);
                actuatorNames.Add(tempSignalName);
                actuatorNames.RemoveRange(0, operatorInputs);
            }
            // The final definition is looked up for the remaining input count. Zip pairs signal
            // names with the definition's pins in order and stops at the shorter list.
            var lastOp = context.GetOperator(Operand, actuatorNames.Count(), 1);
            var lastOperation = new OperationType
            {
                name = operationName,
                Resultant = resultants.Zip(lastOp.Resultant, (n, def) => new { name = n, definition = def }).Select(t => new ActresType() { sigName = t.name, opName = t.definition.name }).ToArray(),
                Actuator = actuatorNames.Zip(lastOp.Actuator, (n, def) => new { name = n, definition = def }).Select(t => new ActresType() { sigName = t.name, opName = t.definition.name }).ToArray(),
                optype = lastOp.name,
                protectedSpecified = IsProtected,
                @protected = IsProtected
            };
            allConditions.Add(lastOperation);
            return allConditions;
        }

        #region Subscriptions

        /// <summary>
        /// Each child is unsubscribed before it is disposed.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var actuator in Actuators)
            {
                actuator.PropertyChanged -= actuator_PropertyChanged;
                actuator.Dispose();
            }
        }

        public virtual void RegisterSignalSubscriptions(ISignalSubscriber subscriber)
        {
            foreach (var actuator in Actuators)
            {
                actuator.RegisterSignalSubscriptions(subscriber);
            }
        }

        public virtual void UnregisterSignalSubscriptions()
        {
            foreach (var actuator in Actuators)
            {
                actuator.UnregisterSignalSubscriptions();
            }
        }

        #endregion Subscriptions

        #region Events

        private void actuator_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only error and name changes propagate to the parent.
            if (e.PropertyName.Equals("HasErrors") || e.PropertyName.Equals("Errors") || e.PropertyName.Equals("Name"))
            {
                RaisePropertyChanged(e.PropertyName);
            }
        }

        #endregion Events

        #region Equality members

        public static bool operator ==(LogicOperatorBase exp1, ILogicOperator exp2)
        {
            // Two nulls are equal, and exactly one null is unequal; otherwise Equals decides.
            if ((exp1 is null) && (exp2 is null))
            {
                return true;
            }

            if ((exp1 is null) || (exp2 is null))
            {
                return false;
            }

            return exp1.Equals(exp2);
        }

        public static bool operator !=(LogicOperatorBase exp1, ILogicOperator exp2)
        {
            return !(exp1 == exp2);
        }

        /// <summary>
        /// Only another LogicOperatorBase can be equal, and it must have the same Operand and an
        /// actuator collection that CollectionEquals accepts.
        /// </summary>
        public bool Equals(ILogicOperator other)
        {
            LogicOperatorBase otherLogicOperator = other as LogicOperatorBase;
            if (otherLogicOperator == null)
            {
                return false;
            }

            return Operand == otherLogicOperator.Operand &&
                this.Actuators.CollectionEquals(otherLogicOperator.Actuators);
        }

        public override bool Equals(object obj)
        {
            return obj is ILogicOperator logicOperator && Equals(logicOperator);
        }

        public override int GetHashCode()
        {
            // The hash comes from the printed form of the operator.
            return this.ToString().GetHashCode();
        }

        #endregion Equality members
    }
}
