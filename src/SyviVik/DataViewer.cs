/*
 * Declares the XmlSerializer object model for a data viewer workspace. A DataViewer root holds
 * display and save options as attributes, then variables, eight trace target slots and one plot as
 * child elements, and each trace or plot nests its acquisition settings and captured samples.
 * Properties marked XmlAttribute become attributes of their parent element, and the rest become
 * child elements named after the property unless an attribute names them. The types carry no
 * logic, so reading and writing rest entirely on the serializer, and renaming a property changes
 * the XML it reads and writes.
 */
namespace SyviVik {
    using System.Xml.Serialization;

    // The .bw3 data workspace, as DataViewer2.SaveWorkspaceToXml, DataSetting, DataViewerSaveOpt,
    // TracingSettings, PlotSettings, DataViewerTrace2 and DataViewerPlot write it.
    [XmlRoot("DataViewer")]
    public class DataViewer {
        [XmlAttribute] public cap_bool CanEdit { get; set; }
        [XmlAttribute] public cap_bool HideVars { get; set; }
        [XmlAttribute] public string Font { get; set; }
        [XmlAttribute] public string Mode { get; set; }
        [XmlAttribute] public cap_bool SavePng { get; set; }
        [XmlAttribute] public cap_bool SaveCsv { get; set; }
        [XmlAttribute] public cap_bool SaveM { get; set; }
        [XmlAttribute] public cap_bool SaveOnTraceDone { get; set; }
        [XmlAttribute] public cap_bool SaveOnPlotStop { get; set; }
        [XmlAttribute] public uint LogFactor { get; set; }
        [XmlAttribute] public byte MinUserLevel { get; set; }
        public DataViewerVariables Variables { get; set; }
        public DataViewerTraces Traces { get; set; }
        public DataViewerPlots Plots { get; set; }
        /// <summary>
        /// Loggers is kept as a raw XmlElement, so its content is carried through a load and save
        /// unchanged without a typed model of its own.
        /// </summary>
        [XmlAnyElement("Loggers")] public System.Xml.XmlElement Loggers { get; set; }
    }

    /// <summary>
    /// Eight fixed properties, Target0 to Target7, are used rather than a list, so any further
    /// target element is not mapped and is skipped by the serializer.
    /// </summary>
    public class DataViewerTraces {
        public TraceTargetDataType Target0 { get; set; }
        public TraceTargetDataType Target1 { get; set; }
        public TraceTargetDataType Target2 { get; set; }
        public TraceTargetDataType Target3 { get; set; }
        public TraceTargetDataType Target4 { get; set; }
        public TraceTargetDataType Target5 { get; set; }
        public TraceTargetDataType Target6 { get; set; }
        public TraceTargetDataType Target7 { get; set; }
        /// <summary>
        /// Count is read and written as given, and nothing here ties it to how many Target
        /// properties are set.
        /// </summary>
        [XmlAttribute] public uint Count { get; set; }
    }

    public class TraceTargetDataType {
        public TraceTargetDataTypeTrace Trace { get; set; }
        [XmlAttribute] public string BtlVer { get; set; }
        [XmlAttribute] public string AplVer { get; set; }
        [XmlAttribute] public string AplRepo { get; set; }
        [XmlAttribute] public string AplCrc { get; set; }
    }

    public class TraceTargetDataTypeTrace {
        /// <summary>
        /// The element name is set explicitly, so the property name TracingSettings never appears
        /// in the XML.
        /// </summary>
        [XmlElement("Norlania.TracingSettings")] public TraceSettingsType TracingSettings { get; set; }
        public TraceTargetDataTypeTraceTraceData TraceData { get; set; }
        [XmlAttribute] public cap_bool SampleData { get; set; }
    }

    public class TraceSettingsType {
        public PlotSettingsTypeChannels Channels { get; set; }
        [XmlAttribute] public double TSampleBase { get; set; }
        [XmlAttribute] public byte Decimation { get; set; }
        [XmlAttribute] public uint Pretrigger { get; set; }
        [XmlAttribute] public int TriggerChannel { get; set; }
        [XmlAttribute] public string TriggerCondition { get; set; }
        /// <summary>
        /// The trigger value stays text, unlike the numeric trigger channel.
        /// </summary>
        [XmlAttribute] public string TriggerValue { get; set; }
    }

    public class TraceChType {
        [XmlAttribute] public string Var { get; set; }
        [XmlAttribute] public byte TargetN { get; set; }
        [XmlAttribute] public double Min { get; set; }
        [XmlAttribute] public double Max { get; set; }
    }

    public class ChannelDataType {
        /// <summary>
        /// Each sample is its own sample element directly under ChannelData, with no wrapping array
        /// element, and values stay strings, so no numeric parsing happens here.
        /// </summary>
        [XmlElement("sample")] public string[] sample { get; set; }
        [XmlAttribute] public int Ch { get; set; }
    }

    public class TraceTargetDataTypeTraceTraceData {
        /// <summary>
        /// There is one unwrapped ChannelData element per channel, and NChannels is a separate
        /// attribute that is not checked against this array's length.
        /// </summary>
        [XmlElement("ChannelData")] public ChannelDataType[] ChannelData { get; set; }
        /// <summary>
        /// These counts and sample indexes are uint, so a negative value in the file makes
        /// deserialization throw.
        /// </summary>
        [XmlAttribute] public uint NChannels { get; set; }
        [XmlAttribute] public uint NSamples { get; set; }
        [XmlAttribute] public double TSampleBase { get; set; }
        [XmlAttribute] public uint Decimation { get; set; }
        [XmlAttribute] public uint FirstDisplaySample { get; set; }
        [XmlAttribute] public uint LastDisplaySample { get; set; }
        [XmlAttribute] public uint C1Sample { get; set; }
        [XmlAttribute] public uint C2Sample { get; set; }
        [XmlAttribute] public byte CMode { get; set; }
        [XmlAttribute] public string Time { get; set; }
    }

    public class DataViewerPlots {
        /// <summary>
        /// Only a single Plot element is modelled.
        /// </summary>
        public DataViewerPlotsPlot Plot { get; set; }
    }

    public class DataViewerPlotsPlot {
        public PlotSettingsType PlotSettings { get; set; }
        public DataViewerPlotsPlotPlotData PlotData { get; set; }
        [XmlAttribute] public cap_bool SampleData { get; set; }
    }

    /// <summary>
    /// Inheriting puts every trace data attribute and the ChannelData elements on PlotData as well,
    /// with NextSample and RollWrap added alongside them.
    /// </summary>
    public class DataViewerPlotsPlotPlotData : TraceTargetDataTypeTraceTraceData {
        [XmlAttribute] public uint NextSample { get; set; }
        [XmlAttribute] public cap_bool RollWrap { get; set; }
    }
}
