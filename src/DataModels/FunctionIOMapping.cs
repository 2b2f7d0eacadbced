namespace SafeIOConfigurator.DataModels
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using VisualSafeMove2Configurations.Versions.Latest;
    using VisualSafeMoveCommon.GUI.Translation;

    /// <summary>
    /// Handle signal links to built-in system signals.
    /// </summary>
    public class FunctionIOMapping : SignalConnectionBase, ICanBeProtected
    {
        /// <summary>
        /// Internal reference to the function io mapping configuration.
        /// </summary>
        private FuncIOMappingType functionMappingType;

        /// <summary>
        /// Get name of this signal.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Get description.
        /// </summary>
        public string Description { get { return functionMappingType.description; } }

        /// <summary>
        /// Check if mandatory.
        /// </summary>
        public bool IsMandatory => functionMappingType.mandatorySpecified && functionMappingType.mandatory;

        /// <summary>
        /// Get a value indicating whether or not this mapping is writing.
        /// </summary>
        public bool IsWriter { get; private set; }

#region IsVisible/IsReadOnly/IsProtected

        /// <summary>
        /// Get value indicating if the signal this mapping refers to is visible.
        /// </summary>
        public bool IsVisible => Signal?.IsVisible ?? true;

        /// <summary>
        /// Get a value indicating whether or not the signal mapped is read only.
        /// </summary>
        public override bool IsReadOnly => Signal?.IsReadOnly ?? false;

        /// <summary>
        /// Get a value indicating whether or not the signal this mapping refers to is protected against changes/removal.
        /// </summary>
        public bool IsProtected
        {
            get { return functionMappingType.@protected; }
            set
            {
                // protectedSpecified follows the value, so an unprotected mapping carries no
                // protected flag.
                functionMappingType.@protected = value;
                functionMappingType.protectedSpecified = value;
                // Protection spreads to the mapped signal, but clearing it leaves the signal
                // protected.
                if (value && Signal != null) { Signal.IsProtected = value; }
                RaisePropertyChanged("IsProtected");
            }
        }

#endregion

        /// <summary>
        /// Create a new function io mapping configuration instance.
        /// </summary>
        /// <param name="signals">Specify signals handler.</param>
        /// <param name="functionMappingType">Specify function io mapping configuration.</param>
        /// <param name="name">Specify name.</param>
        /// <param name="layer">Specify layer to subscribe to.</param>
        /// <param name="isWriter">Specify if the mapping is writing.</param>
        public FunctionIOMapping(Signals signals, FuncIOMappingType functionMappingType, string name, SignalLayer layer, bool isWriter) : base(signals, functionMappingType.signalName)
        {
            // Set before the subscriber is created, because the subscriber reads IsWriter and Name
            // from this mapping.
            IsWriter = isWriter;
            Name = name;
            this.functionMappingType = functionMappingType;

            // Names compare ordinally. ExternalPowerControlFeedback gets a subscriber that
            // occupies the entire signal. SafetyEnable gets its own type with base behaviour, and
            // all others use the base subscriber.
            if (name.Equals("SafetyEnable"))
            {
                Subscriber = new FunctionIOMappingSafetyEnabledSignalSubscriber(this, layer);
            }
            else if(name.Equals("ExternalPowerControlFeedback"))
            {
                Subscriber = new FunctionIOMappingExternalPowerSupplyFeedbackSignalSubscriber(this, layer);
            }
            else
            {
                Subscriber = new FunctionIOMappingSignalSubscriber(this, layer);
            }
            RegisterSignalSubscriptions();

            // Raises IsVisible and IsReadOnly once after subscribing, since both derive from the
            // connected signal. With no signal, IsVisible is true and IsReadOnly is false.
            UpdateSignal();
        }

        /// <summary>
        /// Get XML structure of object.
        /// </summary>
        /// <returns>Returns the XML config for this.</returns>
        internal object GetXML()
        {
            // Updates and returns the same configuration object, not a copy.
            functionMappingType.signalName = this.SignalName;
            return functionMappingType;
        }

        /// <summary>
        /// Check connected status.
        /// </summary>
        protected override void UpdateSignal()
        {
            base.UpdateSignal();
            RaisePropertyChanged("IsVisible");
            RaisePropertyChanged("IsReadOnly");
        }

        /// <summary>
        /// Check errors.
        /// </summary>
        protected override void UpdateErrors()
        {
            base.UpdateErrors();

            // With no signal and no signal name, a mandatory mapping gets an error and an optional
            // one is cleared. Once a name is set, the base errors stand.
            if (Signal == null && string.IsNullOrEmpty(this.SignalName) && IsMandatory)
            {
                SetError(TranslatableStrings.Instance.ERROR_FunctionIOMappingIsMandatory);
            }
            else if (Signal == null && string.IsNullOrEmpty(this.SignalName) && !IsMandatory)
            {
                ResetErrors();
            }
        }

        /// <summary>
        /// Override signal property changed to catch IsReadOnly changes.
        /// </summary>
        /// <param name="sender">Specify signal.</param>
        /// <param name="e">Specify event args.</param>
        protected override void Signal_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Signal_PropertyChanged(sender, e);
            // IsVisible and IsReadOnly are computed from the signal, so its changes are re-raised
            // under the same names for bindings.
            if(e.PropertyName.Equals("IsReadOnly")) { RaisePropertyChanged("IsReadOnly"); }
            if(e.PropertyName.Equals("IsVisible")) { RaisePropertyChanged("IsVisible"); }
        }

        /// <summary>
        /// Get string representation of this object.
        /// </summary>
        /// <returns>Returns the string representation of this configuration.</returns>
        public override string ToString() => Name + ": " + SignalName;
    }

    /// <summary>
    /// Subscriber for ExternalPowerControlFeedback that claims the whole signal.
    /// </summary>
    internal class FunctionIOMappingExternalPowerSupplyFeedbackSignalSubscriber : FunctionIOMappingSignalSubscriber
    {
        public override bool OccupiesEntireSignal { get { return true; } }

        public FunctionIOMappingExternalPowerSupplyFeedbackSignalSubscriber(FunctionIOMapping mapping, SignalLayer layer) : base(mapping, layer)
        {
        }
    }
}
