/*
 * Reads a data viewer XML document with XmlSerializer and turns it into runtime objects for each
 * target. Variable dictionaries are built first. Trace settings and any saved trace samples come
 * next, then optional plot settings and samples. This order matters because trace and plot
 * channels look up variables by decoded name in DataSets, and every saved sample string is parsed
 * by its channel's DataSetting. Missing variables, duplicates and channel-count mismatches are
 * logged and skipped, while inconsistent sample counts, an unknown ValueMode or an unknown trigger
 * condition throw. The two raw containers hold a channel-by-sample object array plus the display
 * window, cursor and timestamp values copied from the XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SyviVik;
using Target;
using static TracingScope;
using Norlania;

/// <summary>
/// Raw data container for a trace acquisition dump.
/// </summary>
public class TraceDataRaw
{
    /// <summary>
    /// Indexed [channel, sample]; each element is whatever the channel's DataSetting.ParseValue
    /// returned for the stored string.
    /// </summary>
    public object[,] Data;
    public double TSampleBase;
    public uint Decimation;
    public uint FirstDisplaySample;
    public uint LastDisplaySample;
    public uint C1Sample;
    public uint C2Sample;
    public CursorMode CMode;
    /// <summary>
    /// Set to DateTime.MinValue when the saved stamp does not match the "yyMMdd-HHmmss" pattern
    /// exactly.
    /// </summary>
    public DateTime Time;

    public TraceDataRaw(uint ch, uint samples)
    {
        // Sized from the saved NChannels and NSamples before the XML content is checked against
        // those counts.
        Data = new object[ch, samples];
    }
}

/// <summary>
/// Raw data container for a plot acquisition dump (shared across channels).
/// </summary>
public class PlotDataRaw
{
    public object[,] Data;
    /// <summary>
    /// NextSample and RollWrap are copied from the XML as stored; nothing in this class interprets
    /// them.
    /// </summary>
    public uint NextSample;
    public bool RollWrap;
    public double TSampleBase;
    public uint Decimation;
    public uint FirstDisplaySample;
    public uint LastDisplaySample;
    public uint C1Sample;
    public uint C2Sample;
    public CursorMode CMode;
    public DateTime Time;

    public PlotDataRaw(uint ch, uint samples)
    {
        Data = new object[ch, samples];
    }
}

/// <summary>
/// Parsed, in-memory representation of a data viewer XML file.
/// The constructor reads the XML file at filename and builds the model.
/// </summary>
public class DataViewerModel
{
    public string FullFileName;

    // Per-target variable sets (DataSettings dicts built from XML VarSettings)
    public Dictionary<string, DataSetting>[] DataSets;

    // Per-target trace settings and data
    public TracingSettings[] TraceSets;
    public TraceDataRaw[] TraceData;

    // Optional plot settings and data (null if not present in XML)
    public PlotSettings PlotSet;
    public PlotDataRaw PlotData;

    // Optional logger section, one Target element per target (null if not present in XML); the
    // viewer's loggers read it against the viewer's own variables
    public System.Xml.Linq.XElement Loggers;

    // Save options
    public DataViewerSaveOpt SaveOpt;

    // Global viewer flags
    public bool CanEdit;
    public bool HideVars;

    // Table font
    public Font TableFont;

    /// <summary>
    /// The per-target arrays are sized by net.Targets.Length and are filled index by index from the
    /// eight fixed Target0..Target7 slots of the XML.
    /// </summary>
    public DataViewerModel(string filename, Target.Network net)
    {
        FullFileName = filename;
        int nTargets = net.Targets.Length;

        // ── Load XML ──
        SyviVik.DataViewer dv = null;
        // The XML is deserialized only when a file name is given; CreateSaveOpt accepts a null dv
        // and then returns the DataViewerSaveOpt defaults.
        if (filename != null)
        {
            var xsvr = new XmlSerializer(typeof(SyviVik.DataViewer));
            // The reader opens the file and is disposed as soon as Deserialize returns, so the
            // file is not held open afterwards.
            using (var reader = XmlReader.Create(filename))
            {
                dv = (SyviVik.DataViewer)xsvr.Deserialize(reader);
            }
        }

        // ── Save options ──
        SaveOpt = CreateSaveOpt(dv, nTargets);

        // ── Flags ──
        CanEdit = CapBoolIsTrue(dv.CanEdit);
        // Both flags are true for any of the truthy spellings that CapBoolIsTrue recognizes, and
        // false for anything else.
        HideVars = CapBoolIsTrue(dv.HideVars);

        // ── Font ──
        try
        {
            // The Font type converter parses the saved string with invariant culture; if the
            // conversion throws for any reason, the catch falls back to DefaultFont.
            var conv = TypeDescriptor.GetConverter(typeof(Font));
            TableFont = (Font)conv.ConvertFromInvariantString(dv.Font);
        }
        catch
        {
            TableFont = DefaultFont;
        }

        // ── Variable dictionaries (one per target) ──
        DataSets = new Dictionary<string, DataSetting>[nTargets];
        // Maps target index i to the XML slot Target{i}, so DataSets[i] lines up with
        // net.Targets[i].
        var xmlVarsArr = new VarsTargetType[]
        {
            dv.Variables.Target0, dv.Variables.Target1, dv.Variables.Target2, dv.Variables.Target3,
            dv.Variables.Target4, dv.Variables.Target5, dv.Variables.Target6, dv.Variables.Target7
        };
        for (int i = 0; i < nTargets; i++)
        {
            // Each dictionary resolves field names against that target's own symbol table, so a
            // variable is kept only if its target knows the symbol.
            DataSets[i] = CreateVarDict(xmlVarsArr[i], net.Targets[i]);
        }

        // ── Trace settings and data (one per target) ──
        TraceSets = new TracingSettings[nTargets];
        TraceData = new TraceDataRaw[nTargets];
        var xmlTracesArr = new TraceTargetDataType[]
        {
            dv.Traces.Target0, dv.Traces.Target1, dv.Traces.Target2, dv.Traces.Target3,
            dv.Traces.Target4, dv.Traces.Target5, dv.Traces.Target6, dv.Traces.Target7
        };
        for (int i = 0; i < nTargets; i++)
        {
            // Settings are built before the data because CreateTraceData parses each sample
            // through TraceSets[i].ChVars.
            TraceSets[i] = CreateTraceSets(xmlTracesArr[i].Trace.TracingSettings, net.Targets[i], DataSets[i]);
            // Saved samples are loaded only when SampleData is a true value and channel data is
            // actually present.
            if (CapBoolIsTrue(xmlTracesArr[i].Trace.SampleData) && xmlTracesArr[i].Trace.TraceData.ChannelData != null)
            {
                // Saved NChannels is compared with ChNumber of the rebuilt settings. For example,
                // 3 saved vs 2 available drops the whole sample block with a warning instead of
                // parsing samples against the wrong channels.
                if (xmlTracesArr[i].Trace.TraceData.NChannels == TraceSets[i].ChNumber)
                {
                    TraceData[i] = CreateTraceData(xmlTracesArr[i].Trace.TraceData, TraceSets[i]);
                }
                else
                {
                    LOG.Warning(string.Format("Target{0}: trace data channels mismatch ({1} saved vs {2} available), skipping saved data",
                        i, xmlTracesArr[i].Trace.TraceData.NChannels, TraceSets[i].ChNumber));
                }
            }
        }

        // ── Plot settings and data (optional) ──
        if (dv.Plots != null)
        {
            // Receives every target's dictionary because each plot channel carries its own
            // TargetN.
            PlotSet = CreatePlotSet(dv.Plots.Plot.PlotSettings, DataSets);
            if (CapBoolIsTrue(dv.Plots.Plot.SampleData) && dv.Plots.Plot.PlotData.ChannelData != null)
            {
                if (dv.Plots.Plot.PlotData.NChannels == PlotSet.ChNumber)
                {
                    PlotData = CreatePlotData(dv.Plots.Plot.PlotData, PlotSet);
                }
                else
                {
                    LOG.Warning(string.Format("Plot data channels mismatch ({0} saved vs {1} available), skipping saved data",
                        dv.Plots.Plot.PlotData.NChannels, PlotSet.ChNumber));
                }
            }
        }
        // The logger section is kept as raw XML, re-parsed from the serializer's element into a
        // LINQ XElement for the viewer's loggers.
        if (dv.Loggers != null)
            Loggers = System.Xml.Linq.XElement.Parse(dv.Loggers.OuterXml);
    }

    // ── Parsing helpers ──

    private PlotDataRaw CreatePlotData(DataViewerPlotsPlotPlotData xml_plot, PlotSettings set)
    {
        // The caller has already checked NChannels against PlotSet.ChNumber; this method validates
        // the array shapes.
        PlotDataRaw data = new PlotDataRaw(xml_plot.NChannels, xml_plot.NSamples);

        // ChannelData must hold exactly NChannels entries, or loading stops with an exception.
        if (xml_plot.NChannels != xml_plot.ChannelData.Length)
            throw new Exception(string.Format("Plot: NCh is {0}, while should be {1}", xml_plot.ChannelData.Length, xml_plot.NChannels));

        data.NextSample = xml_plot.NextSample;
        data.RollWrap = CapBoolIsTrue(xml_plot.RollWrap);
        data.TSampleBase = xml_plot.TSampleBase;
        data.Decimation = xml_plot.Decimation;
        data.FirstDisplaySample = xml_plot.FirstDisplaySample;
        data.LastDisplaySample = xml_plot.LastDisplaySample;
        data.C1Sample = xml_plot.C1Sample;
        data.C2Sample = xml_plot.C2Sample;
        data.CMode = (CursorMode)xml_plot.CMode;
        // A stamp that does not fit the exact pattern leaves data.Time at DateTime.MinValue
        // instead of failing the load.
        if (!DateTime.TryParseExact(xml_plot.Time, "yyMMdd-HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out data.Time))
            data.Time = DateTime.MinValue;

        for (int ch = 0; ch < xml_plot.NChannels; ch++)
        {
            // Each channel must have exactly NSamples strings so that the rectangular Data array
            // is completely filled.
            if (xml_plot.NSamples != xml_plot.ChannelData[ch].sample.Length)
                throw new Exception(string.Format("Ch{0} contains {1}samples, while should be {2}", ch,
                    xml_plot.ChannelData[ch].sample.Length, xml_plot.NSamples));

            for (int smp = 0; smp < xml_plot.NSamples; smp++)
            {
                string s = xml_plot.ChannelData[ch].sample[smp];
                // A null ChVars slot means no variable resolved for that channel, and its samples
                // cannot be parsed.
                if (set.ChVars[ch] == null)
                    throw new Exception(string.Format("Plot: {0} var error", ch));
                data.Data[ch, smp] = set.ChVars[ch].ParseValue(s, true);
            }
        }

        return data;
    }

    /// <summary>
    /// Resolves Ch1..Ch8 into compact slots: empty or unresolved channels are skipped and later
    /// ones shift down. For example, if Ch1 and Ch3 resolve but Ch2's variable is missing, Ch1 goes
    /// to slot 0 and Ch3 to slot 1.
    /// </summary>
    private PlotSettings CreatePlotSet(PlotSettingsType xml_plot, Dictionary<string, DataSetting>[] varDicts)
    {
        PlotSettings set = new PlotSettings(xml_plot.TSampleBase);
        set.Decimation = xml_plot.Decimation;
        set.NSamples = xml_plot.NSamples;
        TraceChType[] xmlChArr = new TraceChType[]
        {
            xml_plot.Channels.Ch1, xml_plot.Channels.Ch2, xml_plot.Channels.Ch3, xml_plot.Channels.Ch4,
            xml_plot.Channels.Ch5, xml_plot.Channels.Ch6, xml_plot.Channels.Ch7, xml_plot.Channels.Ch8
        };
        int n = 0;
        for (int c = 0; c < 8; c++)
        {
            if (xmlChArr[c] != null && xmlChArr[c].Var != null)
            {
                // TargetN indexes varDicts directly, so it must be below the number of targets.
                int t = xmlChArr[c].TargetN;
                // Names are stored XML-encoded; DecodeName restores the key used by the
                // dictionaries.
                string varName = XmlConvert.DecodeName(xmlChArr[c].Var);
                if (!varDicts[t].ContainsKey(varName))
                {
                    LOG.Warning(string.Format("Skipping plot ch{0}: variable '{1}' not found", c + 1, varName));
                    continue;
                }
                set.ChVars[n] = varDicts[t][varName];
                set.ChMin[n] = xmlChArr[c].Min;
                set.ChMax[n] = xmlChArr[c].Max;
                n++;
            }
        }
        return set;
    }

    /// <summary>
    /// Mirrors CreatePlotData but parses every sample through set.ChVars without a null check.
    /// </summary>
    private static TraceDataRaw CreateTraceData(TraceTargetDataTypeTraceTraceData xml_tracedata, TracingSettings set)
    {
        TraceDataRaw data = new TraceDataRaw(xml_tracedata.NChannels, xml_tracedata.NSamples);

        if (xml_tracedata.NChannels != xml_tracedata.ChannelData.Length)
            throw new Exception(string.Format("Trace: NCh is {0}, while should be {1}", xml_tracedata.ChannelData.Length, xml_tracedata.NChannels));

        // Repeats the constructor's channel-count check, so a direct call with mismatched settings
        // throws instead of just logging a warning.
        if (xml_tracedata.NChannels != set.ChNumber)
            throw new Exception(string.Format("Trace: Set NCh is {0}, while should be {1}", set.ChNumber, xml_tracedata.NChannels));

        data.TSampleBase = xml_tracedata.TSampleBase;
        data.Decimation = xml_tracedata.Decimation;
        data.FirstDisplaySample = xml_tracedata.FirstDisplaySample;
        data.LastDisplaySample = xml_tracedata.LastDisplaySample;
        data.C1Sample = xml_tracedata.C1Sample;
        data.C2Sample = xml_tracedata.C2Sample;
        data.CMode = (CursorMode)xml_tracedata.CMode;
        if (!DateTime.TryParseExact(xml_tracedata.Time, "yyMMdd-HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out data.Time))
            data.Time = DateTime.MinValue;

        for (int ch = 0; ch < xml_tracedata.NChannels; ch++)
        {
            if (xml_tracedata.NSamples != xml_tracedata.ChannelData[ch].sample.Length)
                throw new Exception(string.Format("Ch{0} contains {1}samples, while should be {2}", ch, xml_tracedata.ChannelData[ch].sample.Length, xml_tracedata.NSamples));

            for (int smp = 0; smp < xml_tracedata.NSamples; smp++)
            {
                string s = xml_tracedata.ChannelData[ch].sample[smp];
                data.Data[ch, smp] = set.ChVars[ch].ParseValue(s, true);
            }
        }

        return data;
    }

    /// <summary>
    /// When the XML lists no channels, the channel slots and trigger fields are left as the
    /// TracingSettings constructor set them.
    /// </summary>
    private TracingSettings CreateTraceSets(TraceSettingsType xml_trace, Target.Target target, Dictionary<string, DataSetting> vars)
    {
        TracingSettings set = new TracingSettings(xml_trace.TSampleBase);

        set.Decimation = xml_trace.Decimation;
        set.Pretrigger = (int)xml_trace.Pretrigger;
        if (xml_trace.Channels.Count > 0)
        {
            TraceChType[] xmlChArr = new TraceChType[]
            {
                xml_trace.Channels.Ch1, xml_trace.Channels.Ch2, xml_trace.Channels.Ch3, xml_trace.Channels.Ch4,
                xml_trace.Channels.Ch5, xml_trace.Channels.Ch6, xml_trace.Channels.Ch7, xml_trace.Channels.Ch8
            };
            // n is the next free compact slot; a skipped channel does not advance it, so ChMin and
            // ChMax stay aligned with ChVars.
            int n = 0;
            for (int c = 0; c < 8; c++)
            {
                if (xmlChArr[c] != null && xmlChArr[c].Var != null)
                {
                    string varName = XmlConvert.DecodeName(xmlChArr[c].Var);
                    if (!vars.ContainsKey(varName))
                    {
                        LOG.Warning(string.Format("Skipping trace ch{0}: variable '{1}' not found", c + 1, varName));
                        continue;
                    }
                    set.ChVars[n] = vars[varName];
                    set.ChMin[n] = xmlChArr[c].Min;
                    set.ChMax[n] = xmlChArr[c].Max;
                    n++;
                }
            }

            // TriggerChannel is used as an index into the compacted ChVars. After skipped channels
            // it can therefore land on a different or an empty slot.
            set.TrigCh = xml_trace.TriggerChannel;
            // Enum.Parse is case-sensitive here, and an unknown condition name throws
            // ArgumentException.
            set.TrigCondition = (TracingSettings.TriggerCondition)Enum.Parse(typeof(TracingSettings.TriggerCondition), xml_trace.TriggerCondition);
            string s = xml_trace.TriggerValue;
            // TriggerChannel may index a skipped (empty) slot; guard against null
            if (set.ChVars[set.TrigCh] != null)
                set.TrigValue = set.ChVars[set.TrigCh].ParseValue(s, true);
            else
            {
                LOG.Warning(string.Format("Trigger channel CH{0} has no variable, using default", set.TrigCh));
                // Without a variable there is no parser for the saved trigger string, so zero is
                // used.
                set.TrigValue = 0;
            }
        }
        return set;
    }

    /// <summary>
    /// Keys come from the resolved symbol's own name rather than the XML text. A duplicate keeps
    /// the first entry and logs the later one, and a null or empty section yields an empty
    /// dictionary.
    /// </summary>
    private Dictionary<string, DataSetting> CreateVarDict(VarsTargetType xml_vars, Target.Target target)
    {
        Dictionary<string, DataSetting> varDict = new Dictionary<string, DataSetting>();
        if (xml_vars != null && xml_vars.VarSettings != null)
        {
            for (int c = 0; c < xml_vars.VarSettings.Length; c++)
            {
                DataSetting var = CreateVar(xml_vars.VarSettings[c], target.SymTable);
                if (var != null)
                {
                    string name = var.Field.GetName();
                    if (varDict.ContainsKey(name))
                    {
                        LOG.Warning("Skipping duplicate var " + name);
                    }
                    else
                    {
                        varDict.Add(name, var);
                    }
                }
            }
        }
        return varDict;
    }

    /// <summary>
    /// Returns null, which the caller drops, when the target's symbol table has no such field;
    /// otherwise it copies the display settings.
    /// </summary>
    private DataSetting CreateVar(VarsTargetTypeVarSettings xml_var, ISymbolTable symtab)
    {
        DataSetting var = new DataSetting();
        string fieldName = XmlConvert.DecodeName(xml_var.Field);
        var.Field = symtab.GetSymbolField(fieldName, false);
        if (var.Field != null)
        {
            var.TargetN = xml_var.TargetN;
            var.TargetN = xml_var.TargetN;
            var.Name = XmlConvert.DecodeName(xml_var.Name);
            var.Um = XmlConvert.DecodeName(xml_var.Um);
            // ValueMode is stored as an integer code 0 to 5; any other value aborts the whole load
            // with an XmlException naming the field.
            switch (xml_var.ValueMode)
            {
                case 0: var.DisplayMode = DataSetting.ValueDisplayMode.Fraction; break;
                case 1: var.DisplayMode = DataSetting.ValueDisplayMode.Integral; break;
                case 2: var.DisplayMode = DataSetting.ValueDisplayMode.Unsigned; break;
                case 3: var.DisplayMode = DataSetting.ValueDisplayMode.Hexadecim; break;
                case 4: var.DisplayMode = DataSetting.ValueDisplayMode.Symbolic; break;
                case 5: var.DisplayMode = DataSetting.ValueDisplayMode.Char; break;
                default: throw new XmlException("Unknown ValueMode=" + fieldName);
            }
            var.Endscale = xml_var.EndScale;
            var.QFactor = xml_var.QFactor;
            var.NDecimal = xml_var.NDecimal;
            var.Readonly = CapBoolIsTrue(xml_var.Readonly);
            // -1 marks the row index as not set; the saved value is used only when the
            // serializer's RowIdxSpecified flag shows it was present.
            var.RowIdx = -1;
            if (xml_var.RowIdxSpecified)
            {
                var.RowIdx = xml_var.RowIdx;
            }
            return var;
        }
        LOG.Warning("Skipping unknown var " + xml_var.Field);
        return null;
    }

    /// <summary>
    /// Mode "SaveAll" or "SaveOpened" turns SaveTraceData on, and any other non-null mode turns it
    /// off. A null mode leaves the constructor default, and the remaining options are copied
    /// directly.
    /// </summary>
    private static DataViewerSaveOpt CreateSaveOpt(SyviVik.DataViewer dv, int nTarget)
    {
        DataViewerSaveOpt saveOpt = new DataViewerSaveOpt(nTarget);
        if (dv != null)
        {
            if (dv.Mode != null)
            {
                switch (dv.Mode)
                {
                    case "SaveAll":
                    case "SaveOpened":
                        saveOpt.SaveTraceData = true;
                        break;
                    default:
                        saveOpt.SaveTraceData = false;
                        break;
                }
            }

            saveOpt.SavePng = CapBoolIsTrue(dv.SavePng);
            saveOpt.SaveCsv = CapBoolIsTrue(dv.SaveCsv);
            saveOpt.SaveM = CapBoolIsTrue(dv.SaveM);
            saveOpt.SaveOnTraceDone = CapBoolIsTrue(dv.SaveOnTraceDone);
            saveOpt.SaveOnPlotStop = CapBoolIsTrue(dv.SaveOnPlotStop);

            saveOpt.LogFactor = dv.LogFactor;
            saveOpt.MinUserLevel = dv.MinUserLevel;
        }
        return saveOpt;
    }

    /// <summary>
    /// Treats four spellings as true, Item1 being the generated enum name for the value "1"; every
    /// other value counts as false.
    /// </summary>
    static bool CapBoolIsTrue(cap_bool c)
    {
        if (c == cap_bool.Item1) return true;
        if (c == cap_bool.True) return true;
        if (c == cap_bool.TRUE) return true;
        if (c == cap_bool.@true) return true;
        return false;
    }

    /// <summary>
    /// Shared fallback for TableFont: bold Courier New at the system status-bar font size, created
    /// once for the class.
    /// </summary>
    static Font DefaultFont = new Font("Courier New", SystemFonts.StatusFont.Size, FontStyle.Bold);
}
