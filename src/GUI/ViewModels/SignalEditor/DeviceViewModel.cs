/*
 * Wraps one device for display and builds one slot view model per possible input and one per
 * possible output, with offsets counted from 0. The slots are grouped into two
 * DeviceSignalsViewModel lists that share the editor's signals data model.
 */
using System.Collections.Generic;

using VisualSafeMove2Common.GUI.ViewModels;
using SafeIOConfigurator.DataModels;

namespace SafeIOConfigurator.GUI.ViewModels.SignalEditor
{
    class DeviceViewModel
    {
        private Device device;

        public string Name { get { return this.device.Name; } }

        /// <summary>
        /// Example: a name N with description D gives "N (D)", while a null or empty description
        /// gives just N.
        /// </summary>
        public string NameWithDescription { get { return this.Name + (string.IsNullOrEmpty(this.device.Description) ? "" : " (" + this.device.Description + ")"); } }

        public DeviceSignalsViewModel InputSignals { get; private set; }

        public DeviceSignalsViewModel OutputSignals { get; private set; }

        public DeviceViewModel(Device device, SignalsViewModel signals)
        {
            this.device = device;

            var inputSignals = new List<DeviceSignalViewModel>();
            // Offsets run from 0 to MaxInputSignals minus 1; a maximum of 0 gives an empty input
            // list.
            for(var i = 0; i < device.MaxInputSignals; i++)
            {
                inputSignals.Add(new DeviceSignalViewModel(device, i, VisualSafeMove2Configurations.Versions.Latest.SignalDirection.In, signals));
            }

            var outputSignals = new List<DeviceSignalViewModel>();
            // Output slots also start at offset 0, so the same offset can appear once per
            // direction.
            for (var i = 0; i < device.MaxOutputSignals; i++)
            {
                outputSignals.Add(new DeviceSignalViewModel(device, i, VisualSafeMove2Configurations.Versions.Latest.SignalDirection.Out, signals));
            }

            InputSignals = new DeviceSignalsViewModel(inputSignals, signals.SignalsDataModel);
            OutputSignals = new DeviceSignalsViewModel(outputSignals, signals.SignalsDataModel);
        }
    }
}
