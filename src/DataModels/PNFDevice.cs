/*
 * Handles a PROFIsafe device whose modules are shown either as one combined input/output module or
 * as separate input and output modules. After the base load, a device with exactly two modules
 * keeps them as the separate set, and a combined module is built from the first one. The
 * UseCombinedInputOutputModule setter swaps the active module list between these two stored sets.
 * GetXML writes the active modules and the signals this device subscribes to.
 */
namespace SafeIOConfigurator.DataModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VisualSafeMove2Configurations.Versions.Latest;

    /// <summary>
    /// PROFIsafe network devices.
    /// </summary>
    public class PNFDevice : Device
    {
        /// <summary>
        /// Internal reference to device.
        /// </summary>
        private DeviceType DeviceType;

        /// <summary>
        /// Internal reference to user defined IO.
        /// </summary>
        private Module inputOutputModule;

        /// <summary>
        /// Internal reference to server generated io modules.
        /// </summary>
        private Module[] separeteInputOutputModules;

        /// <summary>
        /// Get or set a value indicating whether or not to use combined userdefined io module
        /// </summary>
        public bool UseCombinedInputOutputModule
        {
            // The mode is inferred only from the module count: one module means combined, and any
            // other count means separate.
            get { return _modules.Count == 1; }
            set
            {
                // Setting the current mode again returns early, so the saved sets are not
                // overwritten.
                if (UseCombinedInputOutputModule == value) { return; }
                try
                {
                    // Before the swap, the active list is saved under the mode it represents, so
                    // that its contents come back when switching back.
                    if (UseCombinedInputOutputModule) { inputOutputModule = Modules.FirstOrDefault(); }
                    else { separeteInputOutputModules = Modules.ToArray(); }

                    _modules.Clear();
                    if (value) { _modules.Add(inputOutputModule); }
                    else { _modules.AddRange(separeteInputOutputModules); }
                }
                catch (Exception ex)
                {
                    // An exception raised during the swap is logged and not rethrown.
                    ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Create a new PNFDevice.
        /// </summary>
        /// <param name="netName">Specify name.</param>
        /// <param name="device">Specify device.</param>
        /// <param name="signals">Specify SafeIO signals.</param>
        public PNFDevice(NetTypeName netName, DeviceType device, Signals signals) : base(netName, device, signals)
        {
            // This check runs after the base constructor has already loaded the modules and
            // subscribed the signals.
            if(netName != NetTypeName.PROFIsafe) { throw new ArgumentException("Expected PNFDevice"); }
            DeviceType = device;
        }

        /// <summary>
        /// Get XML representation of the safety device configuration.
        /// </summary>
        /// <returns>Returns the XML data for this specific device.</returns>
        public override NetType GetXML()
        {
            // Only the address, sizes, name, modules, signals and protection are written. The
            // description, function IO and visibility flags of the stored device are not carried
            // over.
            DeviceType d = new DeviceType()
            {
                address = DeviceType.address,
                inSizeBits = DeviceType.inSizeBits,
                outSizeBits = DeviceType.outSizeBits,
                name = DeviceType.name,
                Module = this.Modules.Select(m => m.GetXML()).ToArray(),
                Signal = CreateXMLSignals(InputSignals.Concat(OutputSignals)),
                protectedSpecified = this.IsProtected,
                @protected = this.IsProtected
            };

            return new NetType()
            {
                name = NetTypeName.PROFIsafe,
                Device = new DeviceType[] { d }
            };
        }

        internal override void LoadConfiguration(DeviceType device)
        {
            base.LoadConfiguration(device);

            // The combined module is built only once. If no combined module exists yet, an active
            // list that already counts as combined throws, and exactly two modules are saved as
            // the separate set.
            if (inputOutputModule == null)
            {
                if(UseCombinedInputOutputModule) { throw new InvalidOperationException(); }
                if (_modules.Count == 2)
                {
                    separeteInputOutputModules = Modules.ToArray();

                    // The object returned by Copy() on the first module's configuration gets input
                    // and output size 8, slot 3 and a fixed name, so its Type reads as
                    // InputOutput.
                    var copy = Modules.First().GetXML().Copy();
                    copy.inputSize = copy.outputSize = 8;
                    copy.slot = 3;
                    copy.name = "InputOutputModule";

                    inputOutputModule = new Module(copy);
                }
            }

            // If only an Input or only an Output module is active, the module for the missing
            // direction is taken from the saved separate set.
            if (_modules.Count == 1 && _modules[0].Type != ModuleType.InputOutput)
            {
                if (_modules[0].Type == ModuleType.Input)
                {
                    this._modules.Add(separeteInputOutputModules.FirstOrDefault(m => m.Type == ModuleType.Output));
                }
                else if (_modules[0].Type == ModuleType.Output)
                {
                    this._modules.Add(separeteInputOutputModules.FirstOrDefault(m => m.Type == ModuleType.Input));
                }
            }
        }


        /// <summary>
        /// Builds one mapped entry per signal, taking the direction and offset from this device's
        /// own subscriber on that signal.
        /// </summary>
        private MappedSignal[] CreateXMLSignals(IEnumerable<Signal> items)
        {
            var signals = new List<MappedSignal>();

            foreach (var item in items)
            {
                DeviceSignalSubscriber s = null;
                // For a signal this device writes, the writer subscriber is used. Otherwise the
                // first reader belonging to this device is used, and a signal with neither is
                // skipped.
                if(item.IsDeviceWriter && ((DeviceSignalSubscriber)item.Writer).Device == this)
                {
                    s = item.Writer as DeviceSignalSubscriber;
                }
                else
                {
                    s = item.Readers.FirstOrDefault(r => r is DeviceSignalSubscriber && ((DeviceSignalSubscriber)r).Device == this) as DeviceSignalSubscriber;
                }

                if (s != null)
                {
                    signals.Add(new MappedSignal() { @default = item.DefaultValue, name = item.Name, width = 1, type = SignalType.SafeSignal, direction = s.Direction, offset = s.Offset, protectedSpecified = item.IsProtected, @protected = item.IsProtected });
                }
            }

            return signals.ToArray();
        }
    }
}
