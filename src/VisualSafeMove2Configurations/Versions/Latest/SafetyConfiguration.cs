using System;
using System.Xml.Serialization;

namespace VisualSafeMove2Configurations.Versions.Latest
{
    /// <remarks>Root of a safety configuration file and of each meta file.</remarks>
    [XmlRoot("SafetyConfiguration")]
    public class SafetyConfiguration
    {
        [XmlElement("ConfigurationSeal")]
        public ConfigurationSealType ConfigurationSeal { get; set; }
    }

    /// <remarks/>
    public class ConfigurationSealType
    {
        [XmlElement("SiosCfg")]
        public SiosCfgType SiosCfg { get; set; }

        [XmlElement("ClCfg")]
        public ClCfgType ClCfg { get; set; }

        [XmlElement("SystemCfg")]
        public SystemCfgType SystemCfg { get; set; }

        [XmlAttribute]
        public string createdBy { get; set; }

        [XmlAttribute]
        public string checksum { get; set; }

        [XmlAttribute]
        public DateTime creationDate { get; set; }
    }

    /// <remarks>The safe I/O part: nets, global signals and function I/O mappings.</remarks>
    public class SiosCfgType
    {
        [XmlElement("Net", typeof(NetType))]
        [XmlElement("Signal", typeof(Signal))]
        [XmlElement("FuncIOMappings", typeof(FuncIOMappings))]
        public object[] Items { get; set; }

        [XmlAttribute]
        public string version { get; set; }
    }

    /// <remarks/>
    public class NetType
    {
        [XmlElement("Device")]
        public DeviceType[] Device { get; set; }

        [XmlAttribute]
        public NetTypeName name { get; set; }
    }

    /// <remarks/>
    public enum NetTypeName
    {
        PROFIsafe,
        SafeLocalIO,
        FSoE,
    }

    /// <remarks>
    /// The optional visible, readonly and protected flags shared by devices, modules and signals.
    /// </remarks>
    public abstract class AccessFlagsType
    {
        [XmlAttribute]
        public bool visible { get; set; }

        [XmlIgnore]
        public bool visibleSpecified { get; set; }

        [XmlAttribute]
        public bool @readonly { get; set; }

        [XmlIgnore]
        public bool readonlySpecified { get; set; }

        [XmlAttribute]
        public bool @protected { get; set; }

        [XmlIgnore]
        public bool protectedSpecified { get; set; }

        /// <summary>
        /// Visible unless the flag is given and false.
        /// </summary>
        [XmlIgnore]
        public bool IsVisible => !visibleSpecified || visible;

        /// <summary>
        /// Read-only only when the flag is given and true.
        /// </summary>
        [XmlIgnore]
        public bool IsReadOnly => readonlySpecified && @readonly;

        /// <summary>
        /// Protected only when the flag is given and true; setting it sets the flag and whether it
        /// is given.
        /// </summary>
        [XmlIgnore]
        public bool IsProtected
        {
            get
            {
                return protectedSpecified && @protected;
            }
            set
            {
                @protected = value;
                protectedSpecified = value;
            }
        }
    }

    /// <remarks/>
    public class DeviceType : AccessFlagsType
    {
        [XmlElement("Module")]
        public Module[] Module { get; set; }

        [XmlElement("FuncIO")]
        public FuncIOType[] FuncIO { get; set; }

        [XmlElement("Signal")]
        public MappedSignal[] Signal { get; set; }

        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string description { get; set; }

        [XmlAttribute]
        public string address { get; set; }

        [XmlAttribute]
        public int inSizeBits { get; set; }

        [XmlAttribute]
        public int outSizeBits { get; set; }
    }

    /// <remarks/>
    public class Module : AccessFlagsType
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string description { get; set; }

        [XmlAttribute]
        public int slot { get; set; }

        [XmlAttribute]
        public int inputSize { get; set; }

        [XmlAttribute]
        public int outputSize { get; set; }

        [XmlAttribute]
        public int destAddress { get; set; }

        [XmlAttribute]
        public int sourceAddress { get; set; }

        [XmlAttribute]
        public int wdTimeout { get; set; }

        /// <summary>
        /// Returns a separate copy; every member is a value or a string, so a shallow copy is whole.
        /// </summary>
        public Module Copy()
        {
            return (Module)MemberwiseClone();
        }
    }

    /// <remarks>A function input or output of the system or of a device.</remarks>
    public class FuncIOType
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public SignalDirection direction { get; set; }
    }

    /// <remarks/>
    public class Signal : AccessFlagsType
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public int @default { get; set; }

        [XmlAttribute]
        public SignalType type { get; set; }
    }

    /// <remarks>A signal bound to a bit of a device.</remarks>
    public class MappedSignal : Signal
    {
        [XmlAttribute]
        public int width { get; set; }

        [XmlAttribute]
        public SignalDirection direction { get; set; }

        [XmlAttribute]
        public int offset { get; set; }
    }

    /// <remarks/>
    public enum SignalDirection
    {
        In,
        Out,
    }

    /// <remarks/>
    public enum SignalType
    {
        digital,
        BOOL,
        SafeSignal,
    }

    /// <remarks>One property per function that a signal can be mapped to.</remarks>
    public class FuncIOMappings
    {
        public FuncIOMappingType SafetyEnable { get; set; }
        public FuncIOMappingType ExternalPowerControlFeedback { get; set; }
        public FuncIOMappingType RunChain { get; set; }
        public FuncIOMappingType AutomaticMode { get; set; }
        public FuncIOMappingType ManualMode { get; set; }
        public FuncIOMappingType ManualFullSpeedMode { get; set; }
        public FuncIOMappingType LocalEmergencyStopStatus { get; set; }
        public FuncIOMappingType GeneralOutput { get; set; }
    }

    /// <remarks/>
    public class FuncIOMappingType
    {
        [XmlAttribute]
        public string signalName { get; set; }

        [XmlAttribute]
        public string description { get; set; }

        [XmlAttribute]
        public bool mandatory { get; set; }

        [XmlIgnore]
        public bool mandatorySpecified { get; set; }

        [XmlAttribute]
        public bool @protected { get; set; }

        [XmlIgnore]
        public bool protectedSpecified { get; set; }
    }

    /// <remarks>The configurable logic: operators, pre-logic and post-logic.</remarks>
    public class ClCfgType
    {
        public OperatorsType Operators { get; set; }
        public PreLogicType PreLogic { get; set; }
        public PostLogicType PostLogic { get; set; }

        [XmlAttribute]
        public string version { get; set; }
    }

    /// <remarks/>
    public class OperatorsType
    {
        [XmlElement("Operator")]
        public OperatorType[] Operator { get; set; }
    }

    /// <remarks/>
    public class OperatorType
    {
        [XmlElement("Actuator")]
        public OpsigDef[] Actuator { get; set; }

        [XmlElement("Resultant")]
        public OpsigDef[] Resultant { get; set; }

        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public OperatorTypeOper oper { get; set; }
    }

    /// <remarks/>
    public enum OperatorTypeOper
    {
        AND,
        OR,
        XOR,
        INVERT,
        COPY,
        EDGE,
    }

    /// <remarks>An input or output of an operator.</remarks>
    public class OpsigDef
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public SignalType type { get; set; }
    }

    /// <remarks/>
    public class PreLogicType
    {
        [XmlElement("Operation")]
        public OperationType[] Operation { get; set; }
    }

    /// <remarks/>
    public class PostLogicType
    {
        [XmlElement("Operation")]
        public OperationType[] Operation { get; set; }
    }

    /// <remarks>One use of an operator, binding its inputs and outputs to signals.</remarks>
    public class OperationType
    {
        [XmlElement("Actuator")]
        public ActresType[] Actuator { get; set; }

        [XmlElement("Resultant")]
        public ActresType[] Resultant { get; set; }

        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string optype { get; set; }

        [XmlAttribute]
        public bool @protected { get; set; }

        [XmlIgnore]
        public bool protectedSpecified { get; set; }
    }

    /// <remarks>Binds an operator's input or output to a signal.</remarks>
    public class ActresType
    {
        [XmlAttribute]
        public string sigName { get; set; }

        [XmlAttribute]
        public string opName { get; set; }
    }

    /// <remarks/>
    public class SystemCfgType
    {
        [XmlElement("FuncIO")]
        public FuncIOType[] FuncIO { get; set; }

        [XmlAttribute]
        public string version { get; set; }
    }
}
