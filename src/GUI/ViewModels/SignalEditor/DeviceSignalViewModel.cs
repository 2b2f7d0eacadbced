/*
 * View model for one numbered input or output slot of a device, tied to whichever data-model
 * signal its DeviceSignalSubscriber resolves. It adds a Removed handler to the base class's event
 * registration. When the bound signal is deleted, the slot takes an undo backup and then refreshes
 * its binding.
 */
using VisualSafeMove2Configurations.Versions.Latest;
using VisualSafeMove2Common.GUI.ViewModels;
using VisualSafeMove2Common.UndoRedo;
using SafeIOConfigurator.DataModels;
using Signal = SafeIOConfigurator.DataModels.Signal;

namespace SafeIOConfigurator.GUI.ViewModels.SignalEditor
{
    class DeviceSignalViewModel : SignalViewModelBase
    {
        public SignalDirection Direction { get; private set; }

        public int Offset { get; private set; }

        /// <summary>
        /// The subscriber handed to the base is built from the same device, direction and offset
        /// that are stored here. The Offset seen by paste code therefore matches the slot the
        /// subscriber refers to.
        /// </summary>
        public DeviceSignalViewModel(Device device, int offset, SignalDirection direction, SignalsViewModel signals)
            : base(signals, new DeviceSignalSubscriber(device, direction, offset))
        {
            this.Offset = offset;
            this.Direction = direction;
        }

        // Register remove events for current signal
        protected override void RegisterSignalEvents(Signal signal)
        {
            // A null signal returns before the base method runs, so the base never gets a null
            // from this override.
            if(signal == null)
            {
                return;
            }

            signal.Removed += Signal_Removed;
            base.RegisterSignalEvents(signal);
        }

        protected override void UnregisterSignalEvents(Signal signal)
        {
            if (signal == null)
            {
                return;
            }

            signal.Removed -= Signal_Removed;
            base.UnregisterSignalEvents(signal);
        }

        private void Signal_Removed(object sender, System.EventArgs e)
        {
            // Backup is given a depth counter by reference, and it runs before UpdateSignal
            // re-resolves the slot's signal.
            var depth = 1;
            this.Backup(ref depth, "Signal removed");
            UpdateSignal();
        }
    }
}
