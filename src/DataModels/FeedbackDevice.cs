/*
 * Builds the configuration for an FSoE feedback device whose exported signal list comes from the
 * visible global signals, not from device subscriptions. The base constructor gets null signals,
 * so the base load step never runs. The device configuration and the signal collection are stored
 * here and read only later by GetXML. GetXML copies the stored device fields and supplies its own
 * signal list.
 */
namespace SafeIOConfigurator.DataModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VisualSafeMove2Configurations.Versions.Latest;

    /// <summary>
    /// Handle feedback device information.
    /// </summary>
    public class FeedbackDevice : Device
    {
        /// <summary>
        /// Internal reference to SafeIO signals.
        /// </summary>
        private Signals signals;

        /// <summary>
        /// Internal reference to device.
        /// </summary>
        private DeviceType device;

        /// <summary>
        /// Create a new feedback device configuration.
        /// </summary>
        /// <param name="netName">Must be FSoE.</param>
        /// <param name="device">Specify device.</param>
        /// <param name="signals">Specify signals.</param>
        public FeedbackDevice(NetTypeName netName, DeviceType device, Signals signals)
            : base(netName, device, null)
        {
            this.signals = signals;

            // The network name is checked only after the base constructor and the signals field
            // assignment have run; any name other than FSoE throws ArgumentException.
            if(netName != NetTypeName.FSoE)
            {
                throw new ArgumentException("Expected FSoE device");
            }

            // These are set here because the skipped base load would have read them from the
            // device; being read-only also makes any later base LoadConfiguration call return at
            // once.
            base.IsReadOnly = true;
            base.IsVisible = false;
            this.device = device;
        }

        /// <summary>
        /// Get configuration object.
        /// </summary>
        /// <returns>Returns the XML representation of this config.</returns>
        public override NetType GetXML()
        {
            var signals = new List<MappedSignal>();
            // Offsets are dense and follow enumeration order: with visible A, hidden B and visible
            // C, A gets offset 0 and C gets offset 1.
            int i = 0;
            foreach (var signal in this.signals.GlobalSignals.Where(s => s.IsVisible))
            {
                // Every entry is a one-bit safe output whose protected, read-only and visible
                // flags are marked as not specified.
                signals.Add(new MappedSignal()
                {
                    name = signal.Name,
                    @default = signal.DefaultValue,
                    direction = SignalDirection.Out,
                    offset = i,
                    type = SignalType.SafeSignal,
                    width = 1,
                    protectedSpecified = false,
                    readonlySpecified = false,
                    visibleSpecified = false
                });
                i++;
            }

            // A new device object is built so the signal list can be replaced without assigning to
            // the stored device's Signal field.
            DeviceType d = new DeviceType()
            {
                Signal = signals.ToArray(),
                name = device.name,
                address = device.address, inSizeBits = device.inSizeBits, outSizeBits = device.outSizeBits, description = device.description,
                FuncIO = device.FuncIO, Module = device.Module, protectedSpecified = device.protectedSpecified, @protected = device.@protected, readonlySpecified = device.readonlySpecified,
                @readonly = device.@readonly, visibleSpecified = device.visibleSpecified, visible = device.visible
            };

            // The result always wraps exactly this one device under the FSoE network name.
            return new NetType()
            {
                name = NetTypeName.FSoE,
                Device = new DeviceType[] { d }
            };
        }
    }
}
