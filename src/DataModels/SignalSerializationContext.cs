/*
 * Converts the model's signals into the configuration's serialized signal types. The constructor
 * indexes every model signal by name, ignoring case. During operation serialization,
 * CreateInternalSignal adds hidden helper signals under names that clash with neither model nor
 * earlier internal signals. GetDeviceSignals then emits mapped signals for one device, and
 * GetGlobalSignals emits the internal signals plus all non-device signals. GetGlobalSignals copies
 * the internal signals as they stand when it is called, so any internal signal created after that
 * call is left out of its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SafeIOConfigurator.DataModels
{
    public class SignalSerializationContext
    {
        /// <summary>
        /// MakeName keeps generated names within this many characters.
        /// </summary>
        public static readonly int maxCharsInName = 32;
        Dictionary<string, Signal> signals;
        Dictionary<string, VisualSafeMove2Configurations.Versions.Latest.Signal> internalSignals;

        public SignalSerializationContext(Signals signals)
        {
            internalSignals = new Dictionary<string, VisualSafeMove2Configurations.Versions.Latest.Signal>(StringComparer.InvariantCultureIgnoreCase);
            this.signals = new Dictionary<string, Signal>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var signal in signals.Items)
            {
                // Dictionary.Add throws on a duplicate key. Keys here ignore case, as Signals
                // lookups do, so an internal name never differs from another only by case.
                this.signals.Add(signal.Name, signal);
            }
        }

        public string CreateInternalSignal(string preFix = "")
        {
            string name;
            // The counter rises until a free name is found: with prefix "OP", "OP_INT_0" is tried
            // first, then "OP_INT_1" if the first is taken.
            int suffixNumber = 0;
            do
            {
                name = MakeName(preFix, "_INT_" + (suffixNumber++));
            }
            while (SignalExists(name));
            // Internal signals are hidden BOOL signals with default 0.
            var sig = new VisualSafeMove2Configurations.Versions.Latest.Signal() { name = name, @default = 0, type = VisualSafeMove2Configurations.Versions.Latest.SignalType.BOOL, visible = false, visibleSpecified = true };
            internalSignals.Add(name, sig);
            return name;
        }

        public static string MakeName(string preFix, string s)
        {
            var name = preFix + s;
            if (name.Length > maxCharsInName)
            {
                int rem = name.Length - maxCharsInName;
                // The prefix is shortened rather than the suffix, so the counter stays unique. A
                // 30-character prefix plus "_INT_0" gives 36, so rem is 4 and the prefix is cut to
                // 26 characters. If s alone is longer than 32 characters, the length becomes
                // negative and Substring throws.
                name = preFix.Substring(0, preFix.Length-rem)+s;
            }
            return name;
        }

        public bool SignalExists(string name)
        {
            // Both lookups ignore case, so a case-only variant of an existing name counts as
            // taken.
            return signals.ContainsKey(name) || internalSignals.ContainsKey(name);
        }

        internal IEnumerable<VisualSafeMove2Configurations.Versions.Latest.Signal> GetDeviceSignals(Device device)
        {
            List<VisualSafeMove2Configurations.Versions.Latest.Signal> signals = new List<VisualSafeMove2Configurations.Versions.Latest.Signal>();
            foreach (var signal in this.signals.Values)
            {
                DeviceSignalSubscriber s = null;
                // A writer for this device is preferred; otherwise the first reader for this
                // device supplies the direction and offset.
                if (signal.HasWriter && signal.Writer is DeviceSignalSubscriber && ((DeviceSignalSubscriber)signal.Writer).Device == device)
                {
                    s = (DeviceSignalSubscriber)signal.Writer;
                }
                else
                {
                    // Because of the is test in the predicate, the cast only ever receives a
                    // DeviceSignalSubscriber or null.
                    s = (DeviceSignalSubscriber)signal.Readers.FirstOrDefault(r => r is DeviceSignalSubscriber && ((DeviceSignalSubscriber)r).Device == device);
                }
                if(s != null)
                {
                    // Each device signal is mapped as a one-bit BOOL. The protected flag is
                    // written only when it is true, because protectedSpecified follows
                    // IsProtected.
                    var deviceSignal = new VisualSafeMove2Configurations.Versions.Latest.MappedSignal()
                    {
                        name = signal.Name,                        
                        type = VisualSafeMove2Configurations.Versions.Latest.SignalType.BOOL,
                        width = 1,
                        readonlySpecified = true,
                        @readonly = signal.IsReadOnly,
                        @default = signal.DefaultValue,
                        direction = s.Direction,
                        offset = s.Offset,
                        visible = signal.IsVisible,
                        visibleSpecified = true,
                        protectedSpecified = signal.IsProtected,
                        @protected = signal.IsProtected,
                    };

                    signals.Add(deviceSignal);
                }
            }
            return signals;
        }

        internal IEnumerable<VisualSafeMove2Configurations.Versions.Latest.Signal> GetGlobalSignals()
        {
            // The internal signals come first in the list, followed by the model signals.
            List<VisualSafeMove2Configurations.Versions.Latest.Signal> signals = new List<VisualSafeMove2Configurations.Versions.Latest.Signal>(internalSignals.Values);
            foreach (var signal in this.signals.Values)
            {
                // Signals that any device reads or writes are left out here, because
                // GetDeviceSignals emits them for each device.
                if (!signal.IsDeviceSignal)
                {
                    
                    var sig = new VisualSafeMove2Configurations.Versions.Latest.Signal()
                    {
                        name = signal.Name,
                        @default = signal.DefaultValue,
                        type = VisualSafeMove2Configurations.Versions.Latest.SignalType.BOOL,
                        protectedSpecified = signal.IsProtected,
                        @protected  = signal.IsProtected,
                        readonlySpecified = true,
                        @readonly = signal.IsReadOnly,
                        visible = signal.IsVisible,
                        visibleSpecified = true,
                    };

                    signals.Add(sig);
                }
            }
            return signals;
        }
        
        
    }
}
