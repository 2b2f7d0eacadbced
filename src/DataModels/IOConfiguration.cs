/*
 * Builds an editable model of a safety I/O configuration from the controller's meta files, lays a
 * saved configuration over it, and turns the result back into a configuration seal. The static
 * factories find or take a meta folder, have XMLBuilder produce one XML stream, deserialize it
 * into a SafetyConfiguration and pass it to the private constructor. That constructor creates
 * devices, optional global signals, CL and function I/O mappings from the base. LoadConfiguration
 * then overlays user data onto those same objects, and GenerateSafetyConfiguration serializes them
 * again. One Signals collection is shared by every device, CL and the mappings, so they all see
 * the same signals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi;
using SafeIOConfigurator.XML;
using VisualSafeMove2Common;
using VisualSafeMove2Common.GUI;
using DeviceType = VisualSafeMove2Configurations.Versions.Latest.DeviceType;
using FuncIOMappingType = VisualSafeMove2Configurations.Versions.Latest.FuncIOMappingType;
using FuncIOMappings = VisualSafeMove2Configurations.Versions.Latest.FuncIOMappings;
using NetType = VisualSafeMove2Configurations.Versions.Latest.NetType;
using NetTypeName = VisualSafeMove2Configurations.Versions.Latest.NetTypeName;
using OperatorType = VisualSafeMove2Configurations.Versions.Latest.OperatorType;
using OperatorTypeOper = VisualSafeMove2Configurations.Versions.Latest.OperatorTypeOper;
using SafetyConfiguration = VisualSafeMove2Configurations.Versions.Latest.SafetyConfiguration;
using Signal = VisualSafeMove2Configurations.Versions.Latest.Signal;
using SiosCfgType = VisualSafeMove2Configurations.Versions.Latest.SiosCfgType;

namespace SafeIOConfigurator.DataModels
{
    /// <summary>
    /// Keeps the deserialized meta configuration as a base and holds the live objects built from
    /// it. Error state is reported only from CL and FunctionIOMappings.
    /// </summary>
    public class IOConfiguration : IErrorInfo
    {
        /// <summary>
        /// Kept after construction because the mappings object and GenerateSafetyConfiguration both
        /// read SystemCfg from it, and the mappings also need its SafeLocalIO net.
        /// </summary>
        private SafetyConfiguration baseConfiguration;
        private CL cl;
        private List<Device> devices;
        /// <summary>
        /// Written into the generated SiosCfg. A loaded configuration replaces it only when it
        /// carries a non-null version.
        /// </summary>
        private string siosVersion;
        private string systemCfgVersion;


        /// <summary>
        /// Uses the base with loadBaseSignals set, so global signals declared in the meta SiosCfg
        /// are registered in Signals.
        /// </summary>
        public static async Task<IOConfiguration> CreateNewConfiguration(RobControllerConnection connection)
        {
            return await LoadBaseConfiguration(connection, loadBaseSignals: true);
        }

        /// <summary>
        /// Loads the base without its global signals and then applies the saved configuration, so
        /// global signals come only from the saved SiosCfg.
        /// </summary>
        public static async Task<IOConfiguration> LoadConfiguration(RobControllerConnection connection, SafetyConfiguration configuration)
        {
            var config = await LoadBaseConfiguration(connection);
            config.LoadConfiguration(configuration);
            return config;
        }

        public static async Task<IOConfiguration> LoadBaseConfiguration(string metaPath, IOptionChecker optionChecker, IRobFileTransfer robFileTransfer)
        {
            // Passes loadBaseSignals as false, so this path never registers the meta file's global
            // signals.
            return await LoadBaseConfiguration(optionChecker, robFileTransfer, metaPath);
        }

        private static async Task<IOConfiguration> LoadBaseConfiguration(RobControllerConnection connection, bool loadBaseSignals = false)
        {
            IOptionChecker optionChecker = new RobControllerConnectionOptionChecker(connection);
            var releaseFolder = await connection.GetEnvironmentVariable("RELEASE");
            // The meta folder is the controller's RELEASE environment value followed by
            // "/options/sc/metaCfg". A missing folder stops loading with a FatalException.
            string metaConfigFolder = releaseFolder + "/options/sc/metaCfg";
            if (!await connection.FileTransfer.DirectoryExists(metaConfigFolder))
            {
                throw new FatalException("Could not find meta files folder! Cannot load IO configuration");
            }

            return await LoadBaseConfiguration(optionChecker, connection.FileTransfer, metaConfigFolder, loadBaseSignals);
        }



        private static async Task<IOConfiguration> LoadBaseConfiguration(IOptionChecker optionChecker, IRobFileTransfer robFileTransfer, string metaPath, bool loadBaseSignals = false)
        {
            // The constructor fully consumes the stream through deserialization before the using
            // block disposes it.
            using (Stream scCfgFileStream = await XMLBuilder.BuildXML(optionChecker, robFileTransfer, metaPath))
            {
                return new IOConfiguration(DeserializeSafetyConfiguration(scCfgFileStream), loadBaseSignals);
            }
        }

        /// <summary>
        /// Turns the built XML into the typed SafetyConfiguration graph. The caller owns and
        /// disposes the stream.
        /// </summary>
        private static SafetyConfiguration DeserializeSafetyConfiguration(Stream stream)
        {
            System.Xml.Serialization.XmlSerializer s =
                new System.Xml.Serialization.XmlSerializer(typeof(SafetyConfiguration));

            var configuration = (SafetyConfiguration)s.Deserialize(new System.Xml.XmlTextReader(stream));
            return configuration;
        }


        public IEnumerable<Device> Devices
        {
            get { return devices; }
        }
        public Signals Signals { get; private set; }
        public CL CL
        {
            get
            {
                return cl;
            }
        }

        public FunctionIOMappings FunctionIOMappings { get; private set; }


        /// <summary>
        /// True if either CL or the function I/O mappings report errors. Device errors are not part
        /// of this check.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return CL.HasErrors || FunctionIOMappings.HasErrors;
            }
        }

        public string Errors
        {
            get
            {
                // Both parts are always joined, so an empty part still leaves a newline separator
                // in the text.
                return string.Join(Environment.NewLine, CL.Errors, FunctionIOMappings.Errors);
            }
        }

        private IOConfiguration(SafetyConfiguration baseConfiguration, bool loadBaseSignals)
        {
            if (baseConfiguration == null)
            {
                throw new ArgumentException("configuration cannot be null");
            }
            this.baseConfiguration = baseConfiguration;
            // Signals must exist before the base is loaded, because CreateDevice and CL receive
            // this instance.
            Signals = new Signals();
            LoadBaseConfiguration(baseConfiguration, loadBaseSignals);
        }

        /// <summary>
        /// Overlays a saved configuration on the objects built from the base. Nets are matched to
        /// existing devices by net name. Nets with no matching device are ignored, and read-only
        /// devices are left untouched. Global signals are loaded before CL, so CL is created or
        /// loaded against the updated Signals. A null argument changes nothing.
        /// </summary>
        public void LoadConfiguration(SafetyConfiguration ioConfig)
        {
            if (ioConfig == null)
                return;
            if (devices == null)
            {
                devices = new List<Device>();
            }

            foreach (var net in ioConfig.ConfigurationSeal.SiosCfg.Items.OfType<NetType>())
            {
                // A net with two or more devices is rejected, because a single Device object is
                // kept per net name.
                if (net.Device.Count() > 1)
                {
                    throw new ArgumentException("A net type can only have one device! " + net.name + " has multiple! The configurator does not support this!");
                }
                if (net.Device.Any())
                {
                    var device = devices.FirstOrDefault(d => d.NetName == net.name);
                    if (device != null && !device.IsReadOnly)
                    {
                        device.LoadConfiguration(net.Device.First());
                    }
                }
            }

            LoadGlobalSignals(ioConfig.ConfigurationSeal.SiosCfg);

            if (cl == null)
            {
                cl = new CL(ioConfig.ConfigurationSeal.ClCfg, Signals);
            }

            // CL reports the names it treats as internal, and those names are then taken out of
            // the shared Signals.
            cl.LoadConfiguration(ioConfig.ConfigurationSeal.ClCfg, out List<string> internalSignals);
            RemoveInternalSignals(internalSignals);


            var functionIOMappings = MergeFunctionIOMappings(ioConfig.ConfigurationSeal.SiosCfg.Items.OfType<FuncIOMappings>());
            if (FunctionIOMappings == null)
            {
                // First throws InvalidOperationException if the base has no SafeLocalIO net. The
                // mappings object is built on that net's first device and the base SystemCfg.
                var safeLocalIO = (NetType)baseConfiguration.ConfigurationSeal.SiosCfg.Items.First(n => n is NetType && ((NetType)n).name == NetTypeName.SafeLocalIO);

                FunctionIOMappings = new FunctionIOMappings(Signals, functionIOMappings,
                        baseConfiguration.ConfigurationSeal.SystemCfg, safeLocalIO.Device.First());
            }
            else
            {
                FunctionIOMappings.LoadConfiguration(functionIOMappings);
            }


            // A null version in the incoming configuration keeps the version taken from the base.
            siosVersion = ioConfig.ConfigurationSeal.SiosCfg.version != null ? ioConfig.ConfigurationSeal.SiosCfg.version : siosVersion;
            systemCfgVersion = ioConfig.ConfigurationSeal.SystemCfg.version != null ? ioConfig.ConfigurationSeal.SystemCfg.version : systemCfgVersion;
        }

        /// <summary>
        /// Builds the initial model from the base. It creates one Device per net that has a device,
        /// skipping net names already present. Global signals are loaded only on request, and CL is
        /// created once. The mappings object is created only when the base has a SiosCfg section.
        /// </summary>
        private void LoadBaseConfiguration(SafetyConfiguration ioConfig, bool loadBaseSignals)
        {
            if (ioConfig == null)
                return;
            if (devices == null)
            {
                devices = new List<Device>();
            }

            // A missing SiosCfg section makes nets null, so no devices are created.
            var nets = ioConfig.ConfigurationSeal.SiosCfg?.Items.OfType<NetType>();
            if (nets != null)
            {
                foreach (var net in nets)
                {
                    if (net.Device.Count() > 1)
                    {
                        throw new ArgumentException("A net type can only have one device! " + net.name + " has multiple! The configurator does not support this!");
                    }

                    if (net.Device.Any())
                    {
                        if ((devices.FirstOrDefault(d => d.NetName == net.name) == null))
                        {
                            var deviceType = net.Device.First();
                            devices.Add(CreateDevice(net.name, deviceType));
                        }
                    }
                }
            }
            if (loadBaseSignals)
            {
                LoadGlobalSignals(ioConfig.ConfigurationSeal.SiosCfg);
            }
            if (cl == null)
            {
                cl = new CL(ioConfig.ConfigurationSeal.ClCfg, Signals);
            }

            var functionIOMappings = MergeFunctionIOMappings(ioConfig.ConfigurationSeal.SiosCfg?.Items.OfType<FuncIOMappings>());
            if (FunctionIOMappings == null)
            {
                if (baseConfiguration.ConfigurationSeal.SiosCfg != null)
                {
                    var safeLocalIO = (NetType)baseConfiguration.ConfigurationSeal.SiosCfg.Items.First(n => n is NetType && ((NetType)n).name == NetTypeName.SafeLocalIO);

                    FunctionIOMappings = new FunctionIOMappings(Signals, functionIOMappings,
                        baseConfiguration.ConfigurationSeal.SystemCfg, safeLocalIO.Device.First());
                }
            }
            else
            {
                FunctionIOMappings.LoadConfiguration(functionIOMappings);
            }

            // Unlike the overlay path, these are overwritten outright and become null when a
            // section is missing.
            siosVersion = ioConfig.ConfigurationSeal.SiosCfg?.version;
            systemCfgVersion = ioConfig.ConfigurationSeal.SystemCfg?.version;
        }

        /// <summary>
        /// Combines several FuncIOMappings items into one by copying each non-null property in
        /// order, so later items win and nulls never erase. Example: first has A=x, B=y and second
        /// has A=z, B=null, giving A=z, B=y. A null list yields an empty object.
        /// </summary>
        private FuncIOMappings MergeFunctionIOMappings(IEnumerable<FuncIOMappings> list)
        {
            var combined = new FuncIOMappings();
            var properties = FunctionIOMappings.GetFunctionIOMappingsProperties();
            if (list != null)
            {
                foreach (var mappings in list)
                {
                    foreach (var p in properties)
                    {
                        FuncIOMappingType newPropertyValue = (FuncIOMappingType)p.GetValue(mappings);
                        if (newPropertyValue != null)
                        {
                            p.SetValue(combined, newPropertyValue);
                        }
                    }
                }
            }

            return combined;
        }

        /// <summary>
        /// Produces a new seal from the current model. createdBy and checksum are left empty, and
        /// creationDate is the local time at the call.
        /// </summary>
        public VisualSafeMove2Configurations.Versions.Latest.ConfigurationSealType GenerateSafetyConfiguration()
        {
            // One context is shared by CL serialization and global signal output, so operator
            // lookups and issued operation names stay consistent within this call.
            var signalSerializationContext = new SerializationContext(Signals, CL.Operators);

            var configurationSeal = new VisualSafeMove2Configurations.Versions.Latest.ConfigurationSealType
            {
                createdBy = "",
                checksum = "",
                creationDate = DateTime.Now
            };
            configurationSeal.ClCfg = this.CL.GetXML(signalSerializationContext);

            // SiosCfg items are assembled as devices first, then global signals, then the filtered
            // mappings.
            var sIOS_cfg_items = new List<object>(Devices.Select(d => d.GetXML()));
            sIOS_cfg_items.AddRange(signalSerializationContext.SignalContext.GetGlobalSignals());
            sIOS_cfg_items.Add(GetFilteredFunctionIOMappings(FunctionIOMappings));

            // Local IO should always be last:
            object safeLocalIO = sIOS_cfg_items.First(s => s is NetType && ((NetType)s).name == NetTypeName.SafeLocalIO);
            sIOS_cfg_items.Remove(safeLocalIO);
            sIOS_cfg_items.Add(safeLocalIO);

            configurationSeal.SiosCfg = new SiosCfgType
            {
                version = siosVersion,
                Items = sIOS_cfg_items.ToArray()
            };
            // The system section is always copied from the base, never from a loaded
            // configuration.
            configurationSeal.SystemCfg = baseConfiguration.ConfigurationSeal.SystemCfg;

            return configurationSeal;
        }

        /// <summary>
        /// Creates a new FuncIOMappings and fills each property whose name equals a mapping's Name
        /// and whose SignalName is non-empty. It reads the mappings from the FunctionIOMappings
        /// property. Unassigned mappings leave their property null.
        /// </summary>
        private FuncIOMappings GetFilteredFunctionIOMappings(FunctionIOMappings functionIOMappings)
        {
            var properties = FunctionIOMappings.GetFunctionIOMappingsProperties();
            var functionIOMappingsXML = new FuncIOMappings();
            foreach (var prop in properties)
            {
                var matchedMapping = FunctionIOMappings.Mappings.FirstOrDefault(m => m.Name.Equals(prop.Name));
                if (matchedMapping != null && !string.IsNullOrEmpty(matchedMapping.SignalName))
                {
                    prop.SetValue(functionIOMappingsXML, matchedMapping.GetXML());
                }
            }

            return functionIOMappingsXML;
        }


        /// <summary>
        /// Chooses the Device subclass from the net name. Any other net name throws and aborts the
        /// base load.
        /// </summary>
        private Device CreateDevice(NetTypeName name, DeviceType DeviceType)
        {
            switch (name)
            {

                case NetTypeName.PROFIsafe: return new PNFDevice(name, DeviceType, Signals);
                case NetTypeName.SafeLocalIO: return new SafeLocalIODevice(name, DeviceType, Signals);
                case NetTypeName.FSoE: return new FeedbackDevice(name, DeviceType, Signals);

                default: throw new ArgumentException("Unknown net type: " + name);
            }
        }

        /// <summary>
        /// Names not present in Signals are skipped, so duplicates or unknown names are harmless.
        /// </summary>
        private void RemoveInternalSignals(List<string> internalSignals)
        {

            foreach (var signalName in internalSignals)
            {
                Signal s;
                if (Signals.TryGetSignal(signalName, out s))
                {
                    Signals.Remove(s);
                }
            }
        }
        /// <summary>
        /// Merges the Signal items of a SiosCfg into Signals. Unknown names are created. Existing
        /// read-only signals are left as they are. Existing editable ones are either recreated,
        /// when the incoming signal is protected, or updated in place. A null section does nothing.
        /// </summary>
        private void LoadGlobalSignals(SiosCfgType sIOS_Cfg)
        {
            var signals = sIOS_Cfg?.Items.OfType<VisualSafeMove2Configurations.Versions.Latest.Signal>();
            if (signals != null)
            {
                foreach (var signal in signals)
                {
                    Signal outSignal;
                    if (Signals.TryGetSignal(signal.name, out outSignal))
                    {
                        if (!outSignal.IsReadOnly)
                        {
                            if (signal.IsProtected)
                            {
                                // Protected signals are removed and created again from the
                                // incoming values instead of having their flags edited.
                                Signals.Remove(outSignal);
                                Signals.GetOrCreate(signal.name, signal.@default, signal.IsVisible, signal.IsReadOnly, signal.IsProtected, null, false);
                            }
                            else
                            {
                                outSignal.IsReadOnly = signal.IsReadOnly;
                                outSignal.IsVisible = signal.IsVisible;
                                outSignal.DefaultValue = signal.@default;
                                outSignal.IsProtected = signal.IsProtected;
                            }
                        }
                    }
                    else
                    {
                        Signals.GetOrCreate(
                            signal.name, signal.@default, signal.IsVisible, signal.IsReadOnly, signal.IsProtected, null, false);
                    }
                }
            }

        }
    }

    /// <summary>
    /// Net device whose configuration is kept as the raw DeviceType and written back unchanged,
    /// apart from being copied.
    /// </summary>
    public class SafeLocalIODevice : Device
    {
        private DeviceType device;

        public SafeLocalIODevice(NetTypeName netName, DeviceType device, Signals signals)
            : base(netName, device, signals)
        {

            if (netName != NetTypeName.SafeLocalIO)
            {
                throw new ArgumentException("Expected SafeLocalIO device");
            }
            this.device = device;
        }

        public override VisualSafeMove2Configurations.Versions.Latest.NetType GetXML()
        {
            // Round-tripping through XmlSerializer yields a separate copy, so the returned NetType
            // shares no objects with the stored device.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(DeviceType));
            DeviceType clonedDevice = null;
            using (MemoryStream memStream = new MemoryStream())
            {
                serializer.Serialize(memStream, device);
                memStream.Seek(0, SeekOrigin.Begin);
                clonedDevice = serializer.Deserialize(memStream) as DeviceType;
            }

            return new VisualSafeMove2Configurations.Versions.Latest.NetType
            {
                name = NetTypeName.SafeLocalIO,
                Device = new DeviceType[] { clonedDevice }
            };
        }

    }

    /// <summary>
    /// Indexes the CL operator definitions for serialization and issues unique operation names.
    /// Operators are grouped by kind and keyed by the larger of their actuator and resultant
    /// counts. For example, an operator with 3 actuators and 1 resultant gets key 3. Two operators
    /// of one kind with the same key make Dictionary.Add throw.
    /// </summary>
    public class SerializationContext
    {
        public SignalSerializationContext SignalContext { get; private set; }
        private Dictionary<OperatorTypeOper, Dictionary<int, OperatorType>> operators;
        private HashSet<string> operationNames;
        public SerializationContext(Signals signals, IEnumerable<OperatorType> operators)
        {
            SignalContext = new SignalSerializationContext(signals);
            operationNames = new HashSet<string>();
            this.operators = new Dictionary<OperatorTypeOper, Dictionary<int, OperatorType>>();
            foreach (var grouping in operators.GroupBy(o => o.oper))
            {
                var operatorDictionary = new Dictionary<int, OperatorType>();
                this.operators.Add(grouping.Key, operatorDictionary);
                foreach (OperatorType op in grouping)
                {
                    operatorDictionary.Add(Math.Max(op.Actuator.Length, op.Resultant.Length), op);

                }
            }

        }

        /// <summary>
        /// Uses the same key as the index, so numInputs 2 with the default numOutputs 1 looks up
        /// key 2. An unknown kind or size throws ArgumentException.
        /// </summary>
        public OperatorType GetOperator(OperatorTypeOper opType, int numInputs, int numOutputs = 1)
        {
            if (!operators.TryGetValue(opType, out Dictionary<int, OperatorType> opDictionary))
            {
                throw new ArgumentException("Cannot find operators of type: " + opType);
            }
            int key = Math.Max(numInputs, numOutputs);
            if (!opDictionary.TryGetValue(key, out OperatorType op))
            {
                throw new ArgumentException($"Cannot find operator: {opType}, inputs: {numInputs}, outputs: {numOutputs}");
            }
            return op;
        }

        /// <summary>
        /// The two maxima are taken independently, so they can come from different operators of the
        /// kind.
        /// </summary>
        public void GetOperatorMaxInputAndOutput(OperatorTypeOper opType, out int maxInputs, out int maxOutputs)
        {
            if (!operators.TryGetValue(opType, out Dictionary<int, OperatorType> opDictionary))
            {
                throw new ArgumentException("Cannot find operators of type: " + opType);
            }

            maxInputs = opDictionary.Max(kvp => kvp.Value.Actuator.Length);
            maxOutputs = opDictionary.Max(kvp => kvp.Value.Resultant.Length);
        }

        /// <summary>
        /// The counter starts at 0 on every call and rises until MakeName gives a name not yet
        /// issued by this context. That name is then recorded, so repeated calls with one prefix
        /// get increasing counters.
        /// </summary>
        public string GetOperationName(OperatorTypeOper op, string prefix = "")
        {
            string name;
            int i = 0;
            do
            {
                name = SignalSerializationContext.MakeName(prefix, (i++).ToString());
            }
            while (operationNames.Contains(name));

            operationNames.Add(name);
            return name;
        }

    }

    /// <summary>
    /// Carries the subscriber that was added to event handlers.
    /// </summary>
    public class SubscriberAddedEventArgs : EventArgs
    {
        public ISignalSubscriber Subscriber { get; private set; }
        public SubscriberAddedEventArgs(ISignalSubscriber subscriber)
        {
            this.Subscriber = subscriber;
        }
    }

    /// <summary>
    /// Carries the CanSubscribeToSignalResult that blocked a subscription. The base message is the
    /// reason text, and ToString adds the "Unable to subscribe: " prefix.
    /// </summary>
    public class UnableToSubscribeException : Exception
    {
        public CanSubscribeToSignalResult Reason { get; private set; }
        public UnableToSubscribeException(CanSubscribeToSignalResult reason) : base(reason.ToString())
        {
            this.Reason = reason;
        }

        public override string ToString()
        {
            return "Unable to subscribe: " + Reason;
        }
    }
}
