/*
 * Leaf of an operator tree that refers to one signal by name, resolved against a Signals
 * collection. It has no actuators, so tree walks and Flatten stop here. It subscribes through the
 * subscriber handed down by its enclosing expression or operator. Equality and hashing use the
 * name only.
 */
using System;
using System.Collections.Generic;
using VisualSafeMove2Common.GUI;
using VisualSafeMove2Configurations.Versions.Latest;

namespace SafeIOConfigurator.DataModels.Logic
{
    public class SignalOp : SignalConnectionBase, ILogicOperator
    {
        private bool isProtected;
        public IEnumerable<ILogicOperator> Actuators { get; private set; }

        /// <summary>
        /// Assignments are ignored; the getter returns whatever the base holds.
        /// </summary>
        public override Signal Signal { get => base.Signal; set { } }
        public string Name => SignalName;

        /// <summary>
        /// Only true reaches the signal. Setting false clears this node's flag but leaves the
        /// signal's own flag as it was.
        /// </summary>
        public bool IsProtected {
            get => isProtected;
            set
            {
                isProtected = value;
                if (value && Signal != null)
                {
                    Signal.IsProtected = value;
                }
            }
        }

        public override bool IsReadOnly => true;

        public SignalOp(string signalName, Signals signals) : base(signals, signalName)
        {
            // An empty actuator array, not null, so that callers can enumerate it directly.
            this.Actuators = new ILogicOperator[0];
            UpdateSignal();
            SetSignalNotRegisteredError();
        }

        public override string ToString()
        {
            return Name;
        }

        public void Flatten()
        {
        }

        public object Clone()
        {
            // A new node with the same name and collection. The subscriber is not carried over.
            return new SignalOp(SignalName, signals);
        }

        public void RegisterSignalSubscriptions(ISignalSubscriber subscriber)
        {
            // The subscriber is stored first, then the inherited parameterless registration runs.
            this.Subscriber = subscriber;
            RegisterSignalSubscriptions();
        }

        #region Equality members

        public static bool operator ==(SignalOp exp1, ILogicOperator exp2)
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

        public static bool operator !=(SignalOp exp1, ILogicOperator exp2)
        {
            return !(exp1 == exp2);
        }

        public bool Equals(ILogicOperator other)
        {
            SignalOp otherSignal = other as SignalOp;
            if (otherSignal == null)
            {
                return false;
            }

            // Two SignalOps are equal when their names match exactly, using an ordinal,
            // case-sensitive comparison.
            return Name.Equals(otherSignal.Name);
        }

        public override bool Equals(object obj)
        {
            return obj is ILogicOperator logicOperator && Equals(logicOperator);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        #endregion Equality members
    }
}
