/*
 * Pairs an operator tree with the signals it writes and keeps the protection flags, error reports
 * and signal subscriptions of both in step. Subscriptions go through two subscriber objects bound
 * to the expression's layer: one for every node of the operation and one for the resultants. Error
 * and name changes from those children are raised again here so that bound views refresh.
 * SetValues swaps the content in place and keeps the current registration state, and GetXML turns
 * the tree into serialized operations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VisualSafeMove2Common;
using VisualSafeMove2Common.Extensions;
using VisualSafeMove2Common.GUI;
using VisualSafeMove2Configurations.Versions.Latest;
using VisualSafeMoveCommon.GUI.Translation;

namespace SafeIOConfigurator.DataModels.Logic
{
    public class LogicExpression : DataModelBase, IDisposable, IErrorInfo, ICloneable, ICanBeProtected
    {
        /// <summary>
        /// Signals written by the expression, always held in a list owned by this object.
        /// HasErrors, Errors, Name and Dispose enumerate it without a null check, so it must never
        /// be null.
        /// </summary>
        private List<SignalOp> resultants;
        /// <summary>
        /// Records whether subscriptions are currently registered, so that SetValues knows to
        /// register the new content. It is false until RegisterSignalSubscriptions runs.
        /// </summary>
        private bool registrationEnabled;
        /// <summary>
        /// Passed to the operation tree on registration. Its Layer also picks the name prefix and
        /// is the layer kept by the parameterless Clone.
        /// </summary>
        private ISignalSubscriber operationSubscriber;
        /// <summary>
        /// Passed to each resultant on registration. It is built for the same layer as
        /// operationSubscriber but with the opposite flag.
        /// </summary>
        private ISignalSubscriber resultantSubscriber;
        private bool isProtected;

        public ILogicOperator Operation { get; private set; }
        public System.Collections.Generic.IEnumerable<SignalOp> Resultants => resultants;

        /// <summary>
        /// Setting the flag pushes it to every resultant and into the whole operation tree, so the
        /// expression is protected or unprotected as one unit.
        /// </summary>
        public bool IsProtected
        {
            get => isProtected;
            set
            {
                isProtected = value;
                if (resultants != null)
                {
                    foreach (var r in resultants)
                    {
                        r.IsProtected = value;
                    }
                }

                if (Operation != null)
                {
                    Operation.IsProtected = value;
                }

                RaisePropertyChanged(nameof(IsProtected));
            }
        }

        /// <summary>
        /// A null Operation counts as having no error.
        /// </summary>
        public bool HasErrors => (Operation?.HasErrors == true) || resultants.Any(r => r.HasErrors);

        public string Errors
        {
            get
            {
                var operationError = Operation?.Errors;
                // The operation's errors come after the errors of the resultants. Null or empty
                // entries are dropped, so no blank lines appear.
                return string.Join(Environment.NewLine, resultants.Select(r => r.Errors).Concat(new[] { operationError }).Where(s => !string.IsNullOrEmpty(s)));
            }
        }

        public string Name
        {
            get
            {
                // For example, a Copy of "(a OR b)" outside PostLogic becomes
                // "PreCL_COPY__a_OR_b_": spaces and both parentheses each turn into "_".
                var prefix = operationSubscriber.Layer == SignalLayer.PostLogic ? "PostCL_" : "PreCL_";
                if (Operation is Copy)
                {
                    return prefix + ("COPY_" + Operation.Actuators.First().ToString()).Replace(" ", "_").Replace("(", "_").Replace(")", "_");
                }
                // Without a Copy, the name is the prefix plus the first resultant's name. With no
                // resultants it is the translated placeholder, which has no prefix.
                if (resultants.Any())
                {
                    return prefix + resultants.First().Name;
                }
                else
                {
                    return TranslatableStrings.Instance.Text_NewExpression;
                }
            }
        }

        public LogicExpression(IEnumerable<SignalOp> resultants, ILogicOperator op, SignalLayer signalLayer, bool isProtected)
        {
            // Registration starts off, and subscriptions are made only by an explicit
            // RegisterSignalSubscriptions call. Change forwarding from the children, however, is
            // wired at once.
            operationSubscriber = new CLSignalSubscriber(this, signalLayer, false);
            resultantSubscriber = new CLSignalSubscriber(this, signalLayer, true);
            registrationEnabled = false;
            this.resultants = resultants.ToList();
            this.Operation = op;
            this.isProtected = isProtected;
            RegisterEvents();
        }

        public override string ToString()
        {
            if (Operation is Copy)
            {
                return Operation.ToString();
            }

            // Prints "x := (a OR b)" for a first resultant x. It returns an empty string when
            // there are no resultants or no operation.
            if (resultants.Any() && Operation != null)
            {
                return resultants.First() + " := " + Operation.ToString();
            }
            return "";
        }

        /// <summary>
        /// Returns false, and raises no events, for null input or for input that is logically equal
        /// to this expression. After a true result, Operation is the same instance as
        /// expr.Operation, while the resultant list is a new copy.
        /// </summary>
        public bool SetValues(LogicExpression expr)
        {
            if (expr == null)
            {
                return false;
            }

            if (LogicEquals(expr))
            {
                return false;
            }

            // The handlers are removed from the old children before they are replaced, so those
            // objects stop raising changes here.
            UnregisterEvents();
            if (registrationEnabled)
            {
                UnregisterSignalSubscriptions();
                // UnregisterSignalSubscriptions clears the flag, so it is set again here to make
                // the check below register the new content.
                registrationEnabled = true;
            }

            Operation = expr.Operation;
            resultants = new List<SignalOp>(expr.resultants);

            if (registrationEnabled)
            {
                RegisterSignalSubscriptions();
            }

            RegisterEvents();

            // Every dependent property may change with the new content, so each one is announced.
            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(Errors));
            RaisePropertyChanged(nameof(Operation));
            RaisePropertyChanged(nameof(Resultants));
            RaisePropertyChanged(nameof(Name));
            return true;
        }

        internal void Flatten()
        {
            Operation.Flatten();
        }

        internal IEnumerable<OperationType> GetXML(SerializationContext context)
        {
            List<OperationType> allConditions = null;
            // SignalOp is not a LogicOperatorBase, so a bare signal is wrapped in a Copy that
            // writes it to the resultants.
            if (Operation is SignalOp)
            {
                var copy = new Copy(new[] { (ILogicOperator)Operation }, resultants);
                allConditions = copy.GetXML(context, Resultants.Select(s => s.Name), Name).ToList();
            }
            else if (Operation is LogicOperatorBase)
            {
                allConditions = ((LogicOperatorBase)Operation).GetXML(context, Resultants.Select(s => s.Name), Name).ToList();
            }
            else if (Operation == null)
            {
                // An expression with no operation produces null, not an empty list.
                return null;
            }
            else
            {
                throw new ArgumentException("Unknown operator: " + Operation);
            }
            // Every produced operation takes this expression's protection flag, overriding the
            // flag each operator set on its own.
            allConditions.ForEach(o => { o.protectedSpecified = IsProtected; o.@protected = IsProtected; });
            return allConditions;
        }

        #region IDisposable members
        public void Dispose()
        {
            Operation?.Dispose();
            foreach (var r in resultants)
            {
                r.Dispose();
            }
        }

        #endregion

        #region ICloneable members

        /// <summary>
        /// Keeps the current layer.
        /// </summary>
        public object Clone()
        {
            return Clone(operationSubscriber.Layer);
        }

        /// <summary>
        /// Deep-clones the resultants and the operation into a new expression on newLayer, and the
        /// clone starts unregistered. When there is no operation, the clone has no resultants
        /// either.
        /// </summary>
        public LogicExpression Clone(SignalLayer newLayer)
        {
            if (Operation == null)
            {
                return new LogicExpression(new SignalOp[] { }, null, newLayer, IsProtected);
            }
            return new LogicExpression(resultants.Select(r => r.Clone()).Cast<SignalOp>(), (ILogicOperator)Operation.Clone(), newLayer, IsProtected);
        }

        #endregion

        #region Region Subscriptions

        /// <summary>
        /// The flag is set first, then the operation tree subscribes through operationSubscriber
        /// and each resultant through resultantSubscriber. HasErrors and Errors are raised
        /// afterwards so views read them again.
        /// </summary>
        public void RegisterSignalSubscriptions()
        {
            this.registrationEnabled = true;
            if (Operation != null)
            {
                Operation.RegisterSignalSubscriptions(operationSubscriber);
            }

            foreach (var r in resultants)
            {
                r.RegisterSignalSubscriptions(resultantSubscriber);
            }

            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(Errors));
        }

        /// <summary>
        /// Mirrors registration: the flag is cleared, the children are unsubscribed, and the error
        /// properties are raised again.
        /// </summary>
        public void UnregisterSignalSubscriptions()
        {
            this.registrationEnabled = false;
            if (Operation != null)
            {
                Operation.UnregisterSignalSubscriptions();
            }
            foreach (var r in resultants)
            {
                r.UnregisterSignalSubscriptions();
            }

            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(Errors));
        }
        #endregion

        #region Events

        private void RegisterEvents()
        {
            if (Operation != null)
            {
                Operation.PropertyChanged += Operation_PropertyChanged;
            }

            if (resultants != null)
            {
                foreach (var r in resultants)
                {
                    r.PropertyChanged += Operation_PropertyChanged;
                }
            }
        }

        private void Operation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only error and name changes are forwarded, under the same property name.
            if (e.PropertyName.Equals("HasErrors") || e.PropertyName.Equals("Errors") || e.PropertyName.Equals("Name"))
            {
                RaisePropertyChanged(e.PropertyName);
            }
        }

        private void UnregisterEvents()
        {
            if (Operation != null)
            {
                Operation.PropertyChanged -= Operation_PropertyChanged;
            }

            if (resultants != null)
            {
                foreach (var r in resultants)
                {
                    r.PropertyChanged -= Operation_PropertyChanged;
                }
            }
        }

        #endregion Events

        public bool LogicEquals(LogicExpression other)
        {
            if (other == null)
            {
                return false;
            }

            // Resultants are compared as collections, and operations with ILogicOperator.Equals. A
            // null other is never equal.
            bool equal = resultants.CollectionEquals(other.resultants);

            if (Operation == null && other.Operation == null)
            {
                return true;
            }
            else if (Operation == null || other.Operation == null)
            {
                return false;
            }

            equal &= Operation.Equals(other.Operation);

            return equal;
        }
    }
}
