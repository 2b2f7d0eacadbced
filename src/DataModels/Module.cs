namespace SafeIOConfigurator.DataModels
{
    using VisualSafeMove2Configurations.Versions.Latest;

    /// <summary>
    /// Class to handle module configuration
    /// </summary>
    public class Module : ICanBeProtected
    {
        /// <summary>
        /// Internal reference to module configuration.
        /// </summary>
        private VisualSafeMove2Configurations.Versions.Latest.Module module;

        /// <summary>
        /// Get or set destination address.
        /// </summary>
        public int DestAddress
        {
            // Setters write straight into the wrapped configuration object, so GetXML returns
            // every edit.
            get { return module.destAddress; }
            set { module.destAddress = value; }
        }

        /// <summary>
        /// Get or set source address.
        /// </summary>
        public int SourceAddress
        {
            get { return module.sourceAddress; }
            set { module.sourceAddress = value; }
        }

        /// <summary>
        /// Get or set watchdog timer.
        /// </summary>
        public int WdTimeout
        {
            get { return module.wdTimeout; }
            set { module.wdTimeout = value; }
        }

        /// <summary>
        /// Get module type.
        /// </summary>
        public ModuleType Type
        {
            get
            {
                // Derived from the sizes. Input 8/output 0 gives Input, 0/8 gives Output, 8/8
                // gives InputOutput, and 0/0 falls to Output.
                if (module.inputSize == 0 || module.outputSize == 0) { return module.inputSize > 0 ? ModuleType.Input : ModuleType.Output; }
                return ModuleType.InputOutput;
            }
        }

        /// <summary>
        /// Get a value indicating whether or not this module is read only.
        /// </summary>
        public bool IsReadOnly => module.IsReadOnly;

        /// <summary>
        /// Get a value indicating whether or not this module is visible.
        /// </summary>
        public bool IsVisible => module.IsVisible;

        /// <summary>
        /// Get or set a value indicating whether or not this module is protected.
        /// </summary>
        public bool IsProtected
        {
            get { return module.IsProtected; }
            set { module.IsProtected = value; }
        }

        /// <summary>
        /// Get description.
        /// </summary>
        public string Description => module.description;

        /// <summary>
        /// Create a new module instance.
        /// </summary>
        /// <param name="m">Specify module configuration.</param>
        public Module(VisualSafeMove2Configurations.Versions.Latest.Module m)
        {
            // Wraps the given object without copying, so every holder of it sees changes.
            module = m;
        }

        /// <summary>
        /// Get configuration.
        /// </summary>
        /// <returns>Returns the XML representation of the module.</returns>
        public VisualSafeMove2Configurations.Versions.Latest.Module GetXML()
        {
            // Returns the wrapped instance itself, not a copy.
            return module;
        }
    }
}
