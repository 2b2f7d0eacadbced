namespace SafeIOConfigurator.DataModels
{
    using System.Collections.Generic;
    using System.Linq;
    using VisualSafeMove2Configurations.Versions.Latest;
    using ABB.Robotics.RobotStudio;

    /// <summary>
    /// Handle feedback device information.
    /// </summary>
    public abstract class Device : ICanBeProtected
    {
        /// <summary>
        /// Internal reference to SafeIO signal collection.
        /// </summary>
        private Signals _signals;

        /// <summary>
        /// Internal list of modules of this device.
        /// </summary>
        protected List<Module> _modules;

        /// <summary>
        /// Get module definitions.
        /// </summary>
        public IEnumerable<Module> Modules { get { return _modules; } }

        /// <summary>
        /// Get name of device.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Get description of device.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Provide access to the device name, this name is used in the SafetyControllerConfiguration.
        /// </summary>
        public NetTypeName NetName { get; private set; }

        /// <summary>
        /// Get list of input signals from SafeIOConfigurationGUI/SafetyController.
        /// </summary>
        public IEnumerable<Signal> InputSignals
        {
            // A signal is an input of this device when its writer is a subscriber bound to this
            // very device instance. Devices are compared by reference, not by name.
            get { return _signals.Items.Where(s => s.HasWriter && s.Writer is DeviceSignalSubscriber && ((DeviceSignalSubscriber)s.Writer).Device == this); }
        }

        /// <summary>
        /// get list of output signals to SafeIOConfigurationGUI/SafetyController.
        /// </summary>
        public IEnumerable<Signal> OutputSignals
        {
            // A signal is an output when any of its readers is a subscriber of this device, so
            // another device may write the same signal.
            get { return _signals.Items.Where(s => s.HasReader && s.Readers.Any(r => r is DeviceSignalSubscriber && ((DeviceSignalSubscriber)r).Device == this)); }
        }

        /// <summary>
        /// Get max amount of input signals supported by the device traffic information.
        /// </summary>
        public int MaxInputSignals { get; private set; }

        /// <summary>
        /// Get max amount of output signals supported by the device traffic information.
        /// </summary>
        public int MaxOutputSignals { get; private set; }

        /// <summary>
        /// Get a value indicating whether or not the device is visible in GUI.
        /// </summary>
        public bool IsVisible { get; protected set; }

        /// <summary>
        /// Get a value indicating whether or not this device is read only in GUI.
        /// </summary>
        public bool IsReadOnly { get; protected set; }

        /// <summary>
        /// Get or set a value indicating if this device should is protected in this project.
        /// </summary>
        public bool IsProtected { get; set; }

        /// <summary>
        /// Create a new signalconfiguration object.
        /// </summary>
        /// <param name="name">Specify name.</param>
        /// <param name="device">Specify device.</param>
        /// <param name="signals">Specify SafeIO signal collection.</param>
        public Device(NetTypeName name, DeviceType device, Signals signals)
        {
            this.NetName = name;
            _signals = signals;

            // A null collection skips loading entirely and leaves Name, sizes and modules unset.
            // FeedbackDevice relies on this.
            if(signals != null)
            {
                // This is a virtual call from the constructor. A derived override runs before the
                // derived constructor body, so it must not use fields that body assigns.
                LoadConfiguration(device);
            }
        }

        /// <summary>
        /// Get XML representation of the safety device configuration.
        /// </summary>
        /// <returns>Returns the XML data for this specific device.</returns>
        public abstract NetType GetXML();

        /// <summary>
        /// Can run again on a loaded device to merge a newer configuration. Read-only parts already
        /// loaded are kept.
        /// </summary>
        internal virtual void LoadConfiguration(DeviceType device)
        {
            // The first load always proceeds because IsReadOnly starts false. After a read-only
            // device is loaded, every later load is ignored.
            if(IsReadOnly) { return; }
            MaxInputSignals = device.inSizeBits;
            MaxOutputSignals = device.outSizeBits;
            IsVisible = device.IsVisible;
            IsReadOnly = device.IsReadOnly;
            IsProtected = device.IsProtected;
            Name = device.name;
            Description = device.description;

            if (_modules == null) { _modules = new List<Module>(); }
            if(device.Module != null && device.Module.Any())
            {
                foreach (var module in device.Module)
                {
                    if(module.inputSize > 0)
                    {
                        ModuleType type = ModuleType.Input;
                        // An earlier module covering the same direction is replaced unless it is
                        // read-only. In that case `continue` skips the whole new module, so it is
                        // not added. A read-only output module is checked here too, before the
                        // input module is removed, so a skipped module removes nothing.
                        var oldModule = _modules.FirstOrDefault(m => m.Type.HasFlag(type));
                        if ((oldModule != null && oldModule.IsReadOnly) || (module.outputSize > 0 && _modules.Any(m => m.Type.HasFlag(ModuleType.Output) && m.IsReadOnly))) { continue; } else if(oldModule != null) { _modules.Remove(oldModule); }
                    }
                    if (module.outputSize > 0)
                    {
                        ModuleType type = ModuleType.Output;
                        var oldModule = _modules.FirstOrDefault(m => m.Type.HasFlag(type));
                        if (oldModule != null && oldModule.IsReadOnly) { continue; } else if (oldModule != null) { _modules.Remove(oldModule); }
                    }
                    _modules.Add(new Module(module));
                }
            }

            if (device.Signal != null)
            {
                foreach (var signal in device.Signal)
                {//Create DeviceSubscriber & let Signal Create/Subscribe
                    // Subscribers are identified by device, direction and offset, so a reload
                    // finds the signal created for the same slot.
                    var subscriber = new DeviceSignalSubscriber(this, signal.direction, signal.offset);

                    if (_signals.TryGetSignal(subscriber, out Signal existing))
                    {
                        // Read-only signals keep their current values on reload.
                        if(!existing.IsReadOnly)
                        {
                            existing.Name = signal.name;
                            existing.DefaultValue = (int)signal.@default;
                            // Device flags dominate. A read-only device makes every signal
                            // read-only, and a hidden device hides every signal. A signal flag
                            // that is not specified takes the device value.
                            existing.IsReadOnly = signal.readonlySpecified ? (signal.@readonly || device.IsReadOnly) : device.IsReadOnly;
                            existing.IsVisible = signal.visibleSpecified ? (signal.visible && device.IsVisible) : device.IsVisible;
                            existing.IsProtected = signal.IsProtected;
                        }
                    }
                    else
                    {
                        try
                        {
                            var signalName = signal.name;
                            _signals.GetOrCreate(signalName, (int)signal.@default, signal.IsVisible, signal.IsReadOnly, signal.IsProtected, subscriber, true);
                        }
                        catch (SafeIOConfigurator.DataModels.UnableToSubscribeException ex)
                        {
                            // A failed subscription is logged, and loading continues with the next
                            // signal.
                            Logger.AddMessage(new LogMessage("Unable to create signal '" + signal.name + "':" + ex.ToString(), LogMessageSeverity.Error));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Binds one direction and bit offset of a device to a signal.
    /// </summary>
    public class DeviceSignalSubscriber : ISignalSubscriber, System.ComponentModel.INotifyPropertyChanged, System.IEquatable<ISignalSubscriber>
    {
        public string Name { get { return Device.Name; } }
        public Device Device { get; private set; }

        public SignalDirection Direction { get; private set; }
        public int Offset { get; private set; }

        /// <summary>
        /// Direction In means the device supplies the value, so it writes the signal on the Import
        /// layer. Out reads it on the Export layer.
        /// </summary>
        public bool IsWriter => Direction == SignalDirection.In;

        public SignalLayer Layer
        {
            get
            {
                if(Direction == SignalDirection.In) { return SignalLayer.Import; }
                else { return SignalLayer.Export; }
            }
        }

        public bool OccupiesEntireSignal => false;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

        public DeviceSignalSubscriber(Device device, SignalDirection direction, int offset)
        {
            Device = device;
            Direction = direction;
            Offset = offset;
        }

        public bool Equals(ISignalSubscriber other)
        {
            if(!(other is DeviceSignalSubscriber o)) { return false; }
            // Name is not compared. Two subscribers match only for the same device instance and
            // slot.
            return Device == o.Device && Direction == o.Direction && Offset == o.Offset;
        }

        public override bool Equals(object obj)
        {
            return obj is ISignalSubscriber && Equals((ISignalSubscriber)obj);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals, because equal subscribers share a device and so share a
            // name. Example: device "D", offset 3, direction In hashes the string "D3In".
            return (Device.Name + Offset + Direction).GetHashCode();
        }

        public bool IsCompatible(ISignalSubscriber subscriber) => true;
    }
}
