namespace SafeIOConfigurator.DataModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VisualSafeMove2Configurations.Versions.Latest;
    using VisualSafeMove2Common.GUI;

    /// <summary>
    /// Class for handling mappings.
    /// </summary>
    public class FunctionIOMappings : VisualSafeMove2Common.DataModelBase, IErrorInfo
    {
        /// <summary>
        /// Cache of additional signal layers that should be rendered in the import layer, list is added here as it comes.
        /// </summary>
        private static readonly HashSet<string> _additionalSignalsUpdatedInImportLayer = new HashSet<string>()
        {
            "RunChain", "AutomaticMode", "ManualMode", "ManualFullSpeedMode", "ExternalPowerControlFeedback", "LocalEmergencyStopStatus"
        };

        /// <summary>
        /// Internal reference to system configuration.
        /// </summary>
        private SystemCfgType systemCfg;

        /// <summary>
        /// Internal reference to safe local io device.
        /// </summary>
        private DeviceType safeLocalIODevice;

        /// <summary>
        /// Internal reference to signal collection object.
        /// </summary>
        private Signals signals;

        /// <summary>
        /// Internal list of function io mappings.
        /// </summary>
        private List<FunctionIOMapping> mappings;

        /// <summary>
        /// Get a collection of mapping properties.
        /// </summary>
        /// <returns>Returns the list of properties.</returns>
        static public IEnumerable<System.Reflection.PropertyInfo> GetFunctionIOMappingsProperties() =>
            typeof(FuncIOMappings).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
            .Where(p => p.PropertyType == typeof(FuncIOMappingType));

        /// <summary>
        /// provide access to the mapping items.
        /// </summary>
        /// <returns>Returns the mapping configuration items.</returns>
        public IEnumerable<FunctionIOMapping> Mappings { get { return mappings; } }

        /// <summary>
        /// Check if there is any errors.
        /// </summary>
        public bool HasErrors => mappings.Any(m => m.HasErrors);

        /// <summary>
        /// Provide access to a string collection of errors where each item is sepparated with a new line.
        /// </summary>
        public string Errors { get { return string.Join(Environment.NewLine, mappings.Where(m => m.HasErrors).Select(m => m.Errors)); } }

        /// <summary>
        /// Create a new FunctionIOMappings handler.
        /// </summary>
        /// <param name="signals">Specify SafeIO signals.</param>
        /// <param name="functionIOMappings">Specify function io mappings.</param>
        /// <param name="systemCfg">Specify system configuration object.</param>
        /// <param name="safeLocalIODevice">Specify SafeLocalIO device object.</param>
        public FunctionIOMappings(Signals signals, FuncIOMappings functionIOMappings, SystemCfgType systemCfg, DeviceType safeLocalIODevice)
        {
            // Fields are set before loading because LoadConfiguration reads all three.
            this.systemCfg = systemCfg;
            this.safeLocalIODevice = safeLocalIODevice;
            this.signals = signals;
            mappings = new List<FunctionIOMapping>();
            LoadConfiguration(functionIOMappings);
        }

        /// <summary>
        /// Load configuration of function IO mappings.
        /// </summary>
        /// <param name="functionIOMappings">Specify mapping configuration.</param>
        internal void LoadConfiguration(FuncIOMappings functionIOMappings)
        {
            // One mapping is made per FuncIOMappingType property and is named after the property.
            // GeneralOutput is left out, matched without regard to case.
            foreach (var prop in GetFunctionIOMappingsProperties().Where(p => !p.Name.Equals("GeneralOutput", StringComparison.InvariantCultureIgnoreCase)))
            {
                // functionIOMappings must not be null, since reading an instance property from
                // null throws. A null property value creates no mapping.
                FuncIOMappingType mapping = prop.GetValue(functionIOMappings) as FuncIOMappingType;

                if (mapping != null)
                {
                    var existing = mappings.FirstOrDefault(m => m.Name.Equals(prop.Name));
                    // On reload, a read-only mapping is kept as it is. Any other is removed and
                    // disposed before its replacement is built.
                    if (existing != null && existing.IsReadOnly) { continue; } else if(existing != null)
                    {
                        mappings.Remove(existing);
                        existing.Dispose();
                    }
                    // systemCfg.FuncIO and safeLocalIODevice.FuncIO must both be non-null. The
                    // block below runs whether or not a system entry was found.
                    var systemMapping = systemCfg.FuncIO.FirstOrDefault(f => f.name.Equals(prop.Name, StringComparison.InvariantCulture));
                    {
                        var device = safeLocalIODevice.FuncIO.FirstOrDefault(f => f.name.Equals(prop.Name, StringComparison.InvariantCulture));
                        bool isWriter = false;
                        SignalLayer layer = SignalLayer.Export;
                        // The SafeLocalIO entry takes precedence. If it is In, the mapping writes
                        // on the Import layer; otherwise a system entry that is In writes on
                        // SafetyFunctions. Anything else only reads on the Export layer.
                        if (device != null && device.direction == SignalDirection.In) { isWriter = true; layer = SignalLayer.Import; }
                        else if(systemMapping != null && systemMapping.direction == SignalDirection.In) { isWriter = true; layer = SignalLayer.SafetyFunctions; }

                        // Listed names always land on the Import layer but keep the writer flag
                        // chosen above.
                        if(_additionalSignalsUpdatedInImportLayer.Contains(prop.Name)) { layer = SignalLayer.Import; }

                        FunctionIOMapping _mapping = new FunctionIOMapping(signals, mapping, prop.Name, layer, isWriter);
                        // Any change in a mapping re-raises the collection's error properties, so
                        // the summary refreshes.
                        _mapping.PropertyChanged += (o, a) =>
                        {
                            RaisePropertyChanged("HasErrors"); RaisePropertyChanged("Errors");
                        };
                        mappings.Add(_mapping);
                    }
                }
            }
        }
    }
}
