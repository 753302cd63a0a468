/*
 * Loads a list description XML file and turns it into record formats plus a table of entries keyed
 * by their parsed key value. The file is read directly, or through one of two decrypt routines
 * when encrypt is set. The constructor first splits the ListInfos attribute. It then builds each
 * RecordFormat's field list while locating the key field named by ListInfos[0], and finally parses
 * each Entry against the format it names, using the key format from the first RecordFormat. Any
 * parse failure is rethrown as an XmlException prefixed with the file name, and CloneEntry later
 * copies a loaded entry's formats and descriptions onto new binary data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

public class ListDescription
{
    /// <summary>
    /// Names from the ListInfos attribute with spaces removed; the first one names the key field
    /// that each RecordFormat must carry at the same byte offset.
    /// </summary>
    public List<string>                ListInfos = new List<string>();
    /// <summary>
    /// Keyed by the object KeyFormat.ParseRawValue returns for each KeyValue; a repeated key makes
    /// Add throw, which the constructor reports as malformed xml.
    /// </summary>
    public Dictionary<object, ListEntry> Entries = new Dictionary<object, ListEntry>();
    public BufferDataFormat            KeyFormat;
    /// <summary>
    /// Byte offset of the key field in the first RecordFormat, e.g. a key preceded by fields
    /// totalling 16 bits gives 2.
    /// </summary>
    public uint                        KeyOffs;

    public ListDescription(string file, ParamDescList pdl, bool encrypt)
    {
        if (!File.Exists(file))
        {
            LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.WARNING, String.Format("Can't find list description ({0}), skipping", file));
            // A missing file leaves the object empty: ListInfos and Entries stay empty and
            // KeyFormat stays unset.
            return;
        }

        Stream stream = null;

        try
        {
            if (encrypt)
            {
                // Norlania.CrUA.Decrypt is tried first; Norlania.CrUD.Decrypt is used only when it
                // returns null.
                stream = Norlania.CrUA.Decrypt(file);
                if (stream == null)
                    stream = Norlania.CrUD.Decrypt(file);
            }
            else
                stream = File.Open(file, FileMode.Open, FileAccess.Read);

            var doc = XDocument.Load(stream, LoadOptions.SetLineInfo);
            var root = doc.Root;
            if (root.Name != "ListDescription")
                throw new XmlException("root is not a ListDescription");

            // Parse attributes
            string lstInfos = (string)root.Attribute("ListInfos");
            if (String.IsNullOrEmpty(lstInfos))
                throw new XmlException("ListDescription: attribute ListInfos mandatory");
            // "List_Rdef, ShortDesc, Desc" becomes three names, with ListInfos[0] = "List_Rdef".
            ListInfos.AddRange(lstInfos.Replace(" ", "").Split(','));

            // Parse record format list
            Dictionary<string, List<BufferDataFormat>> fmtList = new Dictionary<string, List<BufferDataFormat>>();
            var node = root.Element("RecordFormatList");
            if (node == null)
                throw new XmlException("node RecordFormatList not found");

            List<XElement> fmts = node.Elements("RecordFormat").ToList();
            if (fmts.Count < 1)
                throw new XmlException("RecordFormatList: at least one Format has to be defined");

            // Parse each format section
            for (int i = 0; i < fmts.Count; i++)
            {
                XElement curFmt = fmts[i];
                string curFmtId = (string)curFmt.Attribute("FormatId");
                if (String.IsNullOrEmpty(curFmtId))
                    throw new XmlException("RecordFormat: FormatId missing");

                List<BufferDataFormat> curFmtList = new List<BufferDataFormat>();
                // Running bit offset of the current field, restarted for every format.
                uint lstBitOffs = 0;
                foreach (XElement curType in curFmt.Elements("DataType"))
                {
                    // BufferDataFormat is built from an XmlReader, so read the element through one
                    XmlReader rdr = curType.CreateReader();
                    rdr.Read();
                    BufferDataFormat curField = BufferDataFormat.CreateFromXml(rdr, pdl);

                    curFmtList.Add(curField);
                    // This test runs before lstBitOffs is advanced, so the offset used is the
                    // start of the key field itself.
                    if (ListInfos[0] == curField.Name) // Check that first DataType of lst format is the one defined in ListInfos[0]
                    {
                        if (i == 0) // First format defines KeyValue
                        {
                            KeyFormat = curField;
                            KeyOffs = lstBitOffs / 8;
                            if (lstBitOffs % 8 != 0)
                                throw new XmlException( String.Format("RecordFormat={0}: key is not on byte boundary", curFmtId));
                        }
                        else // Following formats all have to have the key at same offset
                        {
                            if (KeyFormat != curField)
                                throw new XmlException( String.Format("RecordFormat={0}: DataType={1} should be {2}", curFmtId, ListInfos[0], KeyFormat.Name));
                            if (lstBitOffs / 8 != KeyOffs)
                                throw new XmlException( String.Format("RecordFormat={0}: DataType={1} should have byte offset {2}", curFmtId, ListInfos[0], KeyOffs));
                        }
                    }

                    // Offsets accumulate in bits, so fields need not be byte-sized; only the key
                    // must start on a byte boundary.
                    lstBitOffs += curField.BitSize();
                }
                
                // Check that format defines all ListInfos
                foreach (string info in ListInfos)
                {
                    if (info != "ShortDesc" && info != "Desc" && !curFmtList.Any(f => f.Name == info)) // ShortDesc and Desc come from the entry, not the RecordFormat
                        throw new XmlException( String.Format("RecordFormat={0} does not contain all ListInfos", curFmtId) );
                }
                // A repeated FormatId makes Add throw.
                fmtList.Add(curFmtId, curFmtList);
            }

            // Parse entry section
            node = root.Element("EntryList");
            if (node == null)
                throw new XmlException("node EntryList not found");
            foreach (XElement entry in node.Elements("Entry"))
            {
                string lstFmtId = (string)entry.Attribute("FormatId");
                if (String.IsNullOrEmpty(lstFmtId))
                    throw new XmlException("Entry: FormatId not valid");
                if (!fmtList.ContainsKey(lstFmtId))
                    throw new XmlException("Entry: FormatId not defined");

                ListEntry curEntry = new ListEntry();
                curEntry.FmtList = fmtList[lstFmtId];
                // Every entry's key is parsed with the key field of the first RecordFormat,
                // whatever format the entry names.
                curEntry.Value = KeyFormat.ParseRawValue((string)entry.Attribute("KeyValue"));
                var el = entry.Element("ShortDesc");
                if (el == null)
                    throw new XmlException("Entry: ShortDesc not found");
                curEntry.ShortDesc = el.Value;
                el = entry.Element("Desc");
                if (el == null)
                    throw new XmlException("Entry: Desc not found");
                // Line breaks in the description are normalised to CRLF.
                curEntry.Desc = el.Value.Replace("\n", "\r\n");

                Entries.Add(curEntry.Value, curEntry);
            }
        }
        catch (Exception e)
        {
            // Every exception, including the XmlExceptions thrown above, is rewrapped with the
            // file name and only the original message.
            throw new XmlException(string.Format("{0}: Malformed xml ({1})", file, e.Message));
        }
        finally
        {
            // The stream is closed on success and on failure alike.
            if(stream != null)
                stream.Close();
        }
    }

    /// <summary>
    /// Builds a new entry for code that shares the loaded entry's FmtList list and description
    /// strings but carries the given data; an unknown code makes the dictionary indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public ListEntry CloneEntry(object code, byte[] data)
    {
        ListEntry e = Entries[code];
        return new ListEntry
        {
            Value = code,
            Data = data,
            FmtList = e.FmtList,
            ShortDesc = e.ShortDesc,
            Desc = e.Desc
        };
    }
}
