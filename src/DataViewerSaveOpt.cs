/*
 * Holds a workspace's save options, copies and compares them, and moves them to and from
 * attributes of an element. WriteToXml only adds attributes to an element the caller has open.
 * ReadFromXml builds a fresh object from the attributes and uses defaults for any that are
 * missing.
 */
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// What a data workspace saves beside itself and when; kept as attributes of the workspace's root
/// element.
/// </summary>
public class DataViewerSaveOpt {
    /// <summary>
    /// Set only by the constructor; it is neither written to XML nor compared by Equals.
    /// </summary>
    public int Bodies;
    public bool SaveTraceData;
    public bool SavePng;
    public bool SaveCsv;
    public bool SaveM;
    public bool SaveOnTraceDone;
    public bool SaveOnPlotStop;
    public uint LogFactor = 1;          // a CSV log line every LogFactor polls
    public byte MinUserLevel;           // user level needed to see the workspace

    public DataViewerSaveOpt(int bodies) {
        Bodies = bodies;
    }

    /// <summary>
    /// A shallow copy is a full copy here, since every field is a value type.
    /// </summary>
    public DataViewerSaveOpt Clone() {
        return (DataViewerSaveOpt)MemberwiseClone();
    }

    /// <summary>
    /// Compares every option except Bodies; null or an object of another type is unequal.
    /// </summary>
    public override bool Equals(object obj) {
        var o = obj as DataViewerSaveOpt;
        return o != null && o.SaveTraceData == SaveTraceData && o.SavePng == SavePng && o.SaveCsv == SaveCsv && o.SaveM == SaveM
            && o.SaveOnTraceDone == SaveOnTraceDone && o.SaveOnPlotStop == SaveOnPlotStop && o.LogFactor == LogFactor && o.MinUserLevel == MinUserLevel;
    }

    /// <summary>
    /// Uses only fields that Equals compares, so equal objects get equal hashes.
    /// </summary>
    public override int GetHashCode() {
        return (int)LogFactor ^ MinUserLevel;
    }

    public void WriteToXml(XmlWriter w) {
        // Writes only "SaveAll" or "SaveNone"; the bools that follow are written as "True" or
        // "False".
        w.WriteAttributeString("Mode", SaveTraceData ? "SaveAll" : "SaveNone");
        w.WriteAttributeString("SavePng", SavePng.ToString());
        w.WriteAttributeString("SaveCsv", SaveCsv.ToString());
        w.WriteAttributeString("SaveM", SaveM.ToString());
        w.WriteAttributeString("SaveOnTraceDone", SaveOnTraceDone.ToString());
        w.WriteAttributeString("SaveOnPlotStop", SaveOnPlotStop.ToString());
        w.WriteAttributeString("LogFactor", LogFactor.ToString());
        w.WriteAttributeString("MinUserLevel", MinUserLevel.ToString());
    }

    public static DataViewerSaveOpt ReadFromXml(int bodies, XElement el) {
        var o = new DataViewerSaveOpt(bodies);
        string mode = (string)el.Attribute("Mode");
        // A missing Mode leaves SaveTraceData false. "SaveAll" or "SaveOpened" turn it on, and any
        // other value turns it off.
        if (mode != null)
            o.SaveTraceData = mode == "SaveAll" || mode == "SaveOpened";
        o.SavePng = Flag(el, "SavePng");
        o.SaveCsv = Flag(el, "SaveCsv");
        o.SaveM = Flag(el, "SaveM");
        o.SaveOnTraceDone = Flag(el, "SaveOnTraceDone");
        o.SaveOnPlotStop = Flag(el, "SaveOnPlotStop");
        // A missing LogFactor defaults to 1, and a non-numeric value makes the cast throw.
        o.LogFactor = (uint?)el.Attribute("LogFactor") ?? 1;
        // Narrows the int to byte without a check, so 256 reads as 0.
        o.MinUserLevel = (byte)((int?)el.Attribute("MinUserLevel") ?? 0);
        return o;
    }

    static bool Flag(XElement el, string name) {
        string s = (string)el.Attribute(name);
        // Accepts "1" or "true" in any letter case; a missing attribute or any other text gives
        // false.
        return s != null && (s == "1" || s.ToLower() == "true");
    }
}
