using System;
using System.ComponentModel;
using System.Linq;
using VisualSafeMove2Common;
using VisualSafeMove2Common.Events;
using VisualSafeMoveCommon.GUI.Translation;

namespace SafeIOConfigurator.DataModels
{
    /// <summary>
    /// Links a part of the configuration to the signal of a name, and subscribes its Subscriber to
    /// that signal once registration is asked for. It follows renames of the signal, and a signal
    /// of that name that is added or removed later.
    /// </summary>
    public abstract class SignalConnectionBase : DataModelBase, IDisposable
    {
        protected Signals signals;
        private Signal signal;
        private string signalName;
        private bool isRegistrationEnabled;
        private string registrationError;
        private string errors = string.Empty;

        public string SignalName => signalName;

        /// <summary>
        /// Setting it moves the link, and the subscription if registered, to the given signal, and
        /// takes its name.
        /// </summary>
        public virtual Signal Signal
        {
            get
            {
                return signal;
            }
            set
            {
                signalName = value?.Name;
                UpdateSignal();
                RaisePropertyChanged(nameof(SignalName));
            }
        }

        public ISignalSubscriber Subscriber { get; protected set; }

        public virtual bool IsReadOnly => false;

        public bool HasErrors => !string.IsNullOrEmpty(errors);

        public string Errors => errors;

        protected SignalConnectionBase(Signals signals, string signalName)
        {
            // Nothing virtual is called here: the derived constructors finish their own fields
            // first and then link the signal.
            this.signals = signals;
            this.signalName = signalName;
            signals.Items.Added += Signals_Added;
            signals.Items.Removed += Signals_Removed;
        }

        /// <summary>
        /// Subscribes Subscriber to the signal, now and whenever the link moves, until
        /// UnregisterSignalSubscriptions.
        /// </summary>
        public void RegisterSignalSubscriptions()
        {
            isRegistrationEnabled = true;
            UpdateSignal();
        }

        public void UnregisterSignalSubscriptions()
        {
            isRegistrationEnabled = false;
            if (signal != null && Subscriber != null)
            {
                signal.UnregisterSubscriber(Subscriber);
            }
            registrationError = null;
            UpdateErrors();
        }

        /// <summary>
        /// Links the signal that has the name, subscribes to it when registration is on, and
        /// updates the errors.
        /// </summary>
        protected virtual void UpdateSignal()
        {
            signals.TryGetSignal(signalName, out Signal found);
            if (found != signal)
            {
                if (signal != null)
                {
                    signal.PropertyChanged -= Signal_PropertyChanged;
                    if (Subscriber != null)
                    {
                        signal.UnregisterSubscriber(Subscriber);
                    }
                }
                signal = found;
                if (signal != null)
                {
                    signal.PropertyChanged += Signal_PropertyChanged;
                }
                RaisePropertyChanged(nameof(Signal));
            }

            registrationError = null;
            if (isRegistrationEnabled && signal != null && Subscriber != null && !signal.IsSubscriber(Subscriber)
                && !signal.TryRegisterSubscriber(Subscriber, out CanSubscribeToSignalResult reason)
                && reason != CanSubscribeToSignalResult.SubscriberAlreadySubscribed)
            {
                registrationError = ErrorMessageHelper.CanSubscribeToErrorMessage(reason, signal.Name);
            }
            UpdateErrors();
        }

        /// <summary>
        /// An unknown signal, or a refused subscription, is an error.
        /// </summary>
        protected virtual void UpdateErrors()
        {
            if (signal == null)
            {
                SetSignalNotRegisteredError();
            }
            else if (registrationError != null)
            {
                SetError(registrationError);
            }
            else
            {
                ResetErrors();
            }
        }

        protected void SetSignalNotRegisteredError()
        {
            if (signal == null)
            {
                SetError(string.Format(TranslatableStrings.Instance.ERROR_PARSE_UnknownSignal_Format, signalName));
            }
        }

        protected void SetError(string error)
        {
            if (errors == error)
            {
                return;
            }
            errors = error;
            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(Errors));
        }

        protected void ResetErrors()
        {
            SetError(string.Empty);
        }

        /// <summary>
        /// A rename of the signal carries the new name into SignalName.
        /// </summary>
        protected virtual void Signal_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DataModels.Signal.Name)))
            {
                signalName = signal.Name;
                RaisePropertyChanged(nameof(SignalName));
                RaisePropertyChanged("Name");
            }
        }

        private void Signals_Added(object sender, ListEventArgs<Signal> e)
        {
            if (signal == null && e.Items.Any(s => s.Name.Equals(signalName, StringComparison.InvariantCultureIgnoreCase)))
            {
                UpdateSignal();
            }
        }

        private void Signals_Removed(object sender, ListEventArgs<Signal> e)
        {
            if (signal != null && e.Items.Contains(signal))
            {
                UpdateSignal();
            }
        }

        public void Dispose()
        {
            UnregisterSignalSubscriptions();
            if (signal != null)
            {
                signal.PropertyChanged -= Signal_PropertyChanged;
            }
            signals.Items.Added -= Signals_Added;
            signals.Items.Removed -= Signals_Removed;
        }
    }
}
