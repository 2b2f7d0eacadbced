/*
 * Placeholder row at the end of the global signal list, used to type a new signal name. It has no
 * data-model signal and keeps its default value locally. A valid, non-empty name creates the
 * signal with that default. The row then resets its default to 0 and raises notifications for all
 * properties, so it shows blank for the next entry. Deleting the placeholder does nothing.
 */
namespace SafeIOConfigurator.GUI.ViewModels.SignalEditor
{
    class NewGlobalSignalViewModel : GlobalSignalViewModel
    {
        private int defaultValue;

        public override int DefaultValue
        {
            get => this.defaultValue;
            set
            {
                this.defaultValue = value;
                RaisePropertyChanged(nameof(DefaultValue));
            }
        }

        public NewGlobalSignalViewModel(SignalsViewModel signals) : base(null, signals)
        {
            this.defaultValue = 0;
        }

        public SignalLayer Layer => SignalLayer.None;

        private void CreateSignal(string name)
        {
            Signals.GetOrCreate(name, DefaultValue);
            this.defaultValue = 0;
            RaisePropertyChangedForAllProperties();
        }

        public override void DeleteSignal()
        {
        }

        protected override void CommitSignalName(string value)
        {
            // IsSignalValid runs first, and an empty name is rejected even if it passes that
            // check.
            if (IsSignalValid(value, out var _) && !string.IsNullOrEmpty(value))
            {
                CreateSignal(value);
                RaiseNewSignalNameCommitted();
            }
        }
    }
}
