/*
 * Loads parameter descriptions from an XML file, or from a decrypted stream, into a list, and
 * indexes them by path name and by number per table for lookup. The constructor reads the root's
 * sort flags, adds each Param element to the list and both indexes, and collects ParamGroup
 * elements separately. Any failure while loading becomes an XmlException, and the stream is closed
 * either way. Sorting happens after the indexes are built, so it changes list order only, not
 * lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;

public class ParamDescList : List<ParamDesc>
{
    bool Par32bit;
    List < Dictionary<int, ParamDesc> > NumDicts = new List<Dictionary<int, ParamDesc>>();
    Dictionary<string, ParamDesc> NameDict = new Dictionary<string, ParamDesc>();
    List<ParamGroupDesc> GroupList = new List<ParamGroupDesc>();

    public ParamDescList(){ }

    public ParamDescList(string file, int target, bool par32bit, bool encrypt)
    {
        Par32bit = par32bit;
        bool sortByNumber = false;
        bool sortByPath = false;

        Stream stream = null;
        XElement xml;
        try
        {
            if (encrypt)
            {
                // CrUA.Decrypt is tried first, and CrUD.Decrypt is used only when that returns
                // null.
                stream = Norlania.CrUA.Decrypt(file);
                if (null == stream)
                    stream = Norlania.CrUD.Decrypt(file);
            }
            else
                stream = File.Open(file, FileMode.Open, FileAccess.Read);

            XDocument doc = XDocument.Load(stream, LoadOptions.SetLineInfo);
            xml = doc.Root;
            if (xml.Name != "ParameterDescription") throw new XmlException("Malformed xml in parsing ParameterDescriptionList");
            if (xml.Attribute("Sort") != null)
            {
                // Only the value 1 sets the flag; an unparsable value is ignored and leaves the
                // flag false.
                try { sortByNumber = (uint.Parse((string)xml.Attribute("Sort")) == 1); } catch { }
            }
            if (xml.Attribute("SortByNumber") != null)
            {
                // Read after Sort, so when both attributes are present SortByNumber decides.
                try { sortByNumber = (uint.Parse((string)xml.Attribute("SortByNumber")) == 1); } catch { }
            }
            if (xml.Attribute("SortByPathName") != null)
            {
                try { sortByPath = (uint.Parse((string)xml.Attribute("SortByPathName")) == 1); } catch { }
            }

            foreach (XElement param in xml.Elements())
            {
                if (param.Name == "Param")
                {
                    ParamDesc info = new ParamDesc(param, Par32bit);
                    info.TargetN = target;
                    Add(info);
                    // Dictionary.Add throws on a repeated path name, and the catch below rethrows
                    // that as an XmlException. The parameter is already in the list by then, so it
                    // is included in the reported count.
                    NameDict.Add(info.FormatPathName(), info);
                    foreach (int num in info.GetNumbers())
                    {
                        // Grows the list up to this table, so a first parameter in table 2 also
                        // adds tables 0 and 1.
                        while (NumDicts.Count < info.Table + 1)
                            NumDicts.Add(new Dictionary<int, ParamDesc>());
                        // A number repeated within one table throws here in the same way.
                        NumDicts[info.Table].Add(num, info);
                    }
                }
                else if (param.Name == "ParamGroup")
                {
                    GroupList.Add(new ParamGroupDesc(param));
                }
            }
        }
        catch (Exception e) { throw new XmlException(String.Format("{0}: Malformed xml ({1}).\r\n\r\n{2} parameter parsed so far.", file, e.Message, Count)); }
        finally { if (stream != null) stream.Close(); }

        if (sortByNumber)
        {
            LOG.Info(String.Format("{0}: sort parameters by number", file));
            Sort(delegate (ParamDesc x, ParamDesc y) { return x.NumberLo.CompareTo(y.NumberLo); });
        }
        // This sort runs last, so when both flags are set the final order is by path name.
        if (sortByPath)
        {
            LOG.Info(String.Format("{0}: sort parameters by pathname", file));
            Sort(delegate (ParamDesc x, ParamDesc y) { return x.FormatPathName().CompareTo(y.FormatPathName()); });
        }
    }

    /// <summary>
    /// Returns null both when the table index is beyond the loaded tables and when the number is
    /// absent.
    /// </summary>
    public ParamDesc FindByNumber(int i, byte table)
    {
        if (NumDicts.Count < table + 1)
            return null;
        Dictionary<int, ParamDesc> dict = NumDicts[table];
        if (dict.ContainsKey(i))
            return dict[i];
        return null;
    }

    public ParamDesc FindByName(string name)
    {
        if (NameDict.ContainsKey(name))
            return NameDict[name];
        return null;
    }

    public bool IsEmpty
    {
        get { return Count == 0; }
    }

    /// <summary>
    /// Returns 0 for a table that was never loaded and for an empty table. Otherwise it returns the
    /// highest number of any parameter in that table.
    /// </summary>
    public uint FindMaxParN(byte table)
    {
        if (NumDicts.Count < table + 1)
            return 0;

        uint ul_max = 0;
        foreach (KeyValuePair<int, ParamDesc> kvp in NumDicts[table])
            foreach (ushort num in kvp.Value.GetNumbers())
                if (ul_max < num) ul_max = num;
        return ul_max;
    }

    public uint GetTableN()
    {
        // Counts every table up to the highest one used, including tables that are empty only
        // because a higher table was filled.
        return (uint)NumDicts.Count;
    }

    public List<ParamGroupDesc> GetGroupList()
    {
        return GroupList;
    }

    /// <summary>
    /// Numbers are appended in current list order, which reflects any sort applied at load time.
    /// </summary>
    public List<ushort> GetParamIdxList(int target, byte max_ul, byte table)
    {
        List<ushort> list = new List<ushort>();
        foreach (ParamDesc param in this)
            if (param.IsUlValid(max_ul) && param.TargetN == target && param.Table == table)
                list.AddRange(param.GetNumbers());
        return list;
    }
}
