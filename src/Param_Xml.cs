using Norlania;
using Norlania.Com;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Load parameters from XML file
/// </summary>
public partial class Param
{
    /// <summary>
    /// The integer values are part of the enum contract; keep them stable if the mode is stored or
    /// passed as a number.
    /// </summary>
    public enum ParamFileEncryptMode : int
    {
        /// <summary>
        /// Not encrypted
        /// </summary>
        NO_ENCRYPT = 0,

        /// <summary>
        /// Standard encryption, for files up to 4Mb
        /// </summary>
        STD_CRYPT = 1,
        /// <summary>
        /// Fast encryption for files up to 100Kb as for CFG files
        /// </summary>
        CFG_CRYPT = 2
    }


    #region LOAD_PARAMS_XML

    /// <summary>
    /// Create a dictionary of key(ParamDesc) and value(new Param empty;)
    /// Optionally takes into account only one target
    /// </summary>
    private static Dictionary<ParamDesc, Param> CreateParamDictionary(Target.Network net, int lang, int target_n, ParamDescList[,] par_desc)
    {
        // Keyed by descriptor so every basic number of one user parameter lands in the same Param;
        // adding the same descriptor twice throws.
        var par_dict = new Dictionary<ParamDesc, Param>();
        for (int t = 0; t < net.Targets.Length; t++)
        {
            // Allow loading one target only
            if (target_n < 0 || target_n == t)
            {
                // par_desc must have a row for every target in net, and lang must be a valid
                // column.
                for (int i = 0; i < par_desc[t, lang].Count; i++)
                {
                    var par = new Param();
                    par.Desc = par_desc[t, lang][i];
                    // One empty slot per basic number; slots the file never fills stay null and
                    // WriteParList later skips that parameter as data missing.
                    par.Data = new ComV3.ParamData[par.Desc.GetNumbers().Length];
                    par_dict.Add(par.Desc, par);
                }
            }
        }
        return par_dict;
    }




    /// <summary>
    /// List *.obod parameter file and return List of Params to be written
    /// Throw exception in case of error
    /// </summary>
    /// <param name="filename"></param>
    public static List<Param> LoadParamXmlFile(AppSettings set, Target.Network net, int lang, int target_n, string filename,
        ParamDescList[,] par_desc, ParamFileEncryptMode encrypt, out string comment)
    {

        // Built before the file is read so each file entry can be merged into the shared Param for
        // its descriptor.
        var par_dict = CreateParamDictionary(net, lang, target_n, par_desc);


        Stream stream = null;
        if (encrypt == ParamFileEncryptMode.STD_CRYPT)
        {
            // A STD_CRYPT file is tried with CrUA first and then with CrUD when CrUA returns null.
            stream = CrUA.Decrypt(filename);
            if (stream == null)
                stream = CrUD.Decrypt(filename);
        }
        else if (encrypt == ParamFileEncryptMode.CFG_CRYPT)
        {
            stream = CrUA.DecryptCfg(filename);
        }
        else // NO_ENCRYPT
        {
            // Throws if the file cannot be opened; the encrypted branches may instead leave stream
            // null.
            stream = File.Open(filename, FileMode.Open, FileAccess.Read);
        }




        comment = "";

        XDocument doc;
        try
        {
            // LoadOptions.SetLineInfo): Storing line and column information allows XML validation to report the line and column of validation errors
            doc = XDocument.Load(stream, LoadOptions.SetLineInfo);
        }
        finally
        {
            // The stream is closed even when the XML fails to parse, so the file handle is
            // released before the exception propagates.
            if (stream != null)
                stream.Close();
        }

        XElement root = doc.Root;
        // Only the local name is compared, so a namespace on the root element does not reject the
        // file.
        if (root.Name.LocalName != "ParameterList")
            throw new XmlException("ParameterList element not found", null, ((IXmlLineInfo)root).LineNumber, ((IXmlLineInfo)root).LinePosition);


        // construct param list by saving the Param(s) of interest the loading
        var param_list = new List<Param>();

        // Counts Target elements in file order; it selects the descriptor row, not the file's
        // Number attribute.
        int target_loop_n = 0;
        foreach (XElement target in root.Elements("Target"))
        {
            // INFORMATIONAL: allow to show release and revision, let user decided which file to load
            int file_target_n = int.Parse((string)target.Attribute("Number"));

            bool load_target = true;
            // Unless ProjectFuseTargets is set, a Target whose Number differs from its position is
            // parsed but not loaded; with it set, it loads into the target at that position.
            if (!set.ProjectFuseTargets && file_target_n != target_loop_n)
                load_target = false;
            // When a single target is requested, the other targets are parsed but not loaded.
            if (target_n >= 0 && target_n != target_loop_n)
                load_target = false;


            // READ PARAMETERS
            XElement list = target.Element("List");
            if (list == null)
                throw new XmlException("List element not found", null, ((IXmlLineInfo)target).LineNumber, ((IXmlLineInfo)target).LinePosition);
            foreach (XElement parameter in list.Elements("Param"))
            {
                // Simple reading parsing for bytes
                int par_number;
                ComV3.ParamData par_data;
                // Parses every Param element even for skipped targets, so a malformed entry fails
                // the whole load.
                par_data = new ComV3.ParamData(parameter, out par_number, set.WorkingUse32bitPar, set.WorkingUseExtUl);

                LOG.Info(string.Format("P{0}_{1:d3} = 0x{2:X4}", par_data.Table, par_number, par_data.Value));



                // LOAD VALUES INTO TARGETS PARAMETERS FOR DISPLAY
                // CAST TO TARGETS!!
                if (load_target)
                {
                    // Find description of this parameter number in table (descriptions of the targets can change)
                    var par_desc_i = par_desc[target_loop_n, lang].FindByNumber(par_number, par_data.Table);
                    // Descriptions differ between target releases, so unknown numbers are logged
                    // and dropped instead of failing the load.
                    if (par_desc_i == null)
                    {
                        LOG.Warning(string.Format("Cannot find description for P{0}_{1:d3}, ignoring", par_data.Table, par_number));
                    }
                    else
                    {
                        // The descriptor comes from the same par_desc and language used to build
                        // par_dict; targets left out by target_n are not loaded, so the lookup
                        // finds it.
                        var param = par_dict[par_desc_i];

                        // NUMERIC2, NUMERIC, BITFIELD, LIST
                        switch (par_desc_i.Kind)
                        {
                            case ParamDesc.DisplayKind.Numeric2:
                                // Added for each basic number it has, so a Numeric2 with both
                                // halves appears twice in the returned list.
                                param_list.Add(param);
                                // From spec the order of parameter are HIGH before LOW
                                if (par_desc_i.NumberLo == par_number)
                                {
                                    // Slot 0 holds the low word and slot 1 every other number,
                                    // regardless of the order in the file.
                                    param.Data[0] = par_data;
                                    param.Data[0].Valid = true;
                                }
                                else
                                {
                                    param.Data[1] = par_data;
                                    param.Data[1].Valid = true;
                                }
                                break;

                            case ParamDesc.DisplayKind.Numeric:
                            case ParamDesc.DisplayKind.List:
                            case ParamDesc.DisplayKind.Bitfield:
                                param_list.Add(param);
                                param.Data[0] = par_data;
                                param.Data[0].Valid = true;
                                break;

                            case ParamDesc.DisplayKind.Graph:
                            case ParamDesc.DisplayKind.GraphXY:
                                // A graph or string spans many basic numbers; the Contains check
                                // keeps one list entry per parameter.
                                if (!param_list.Contains(param))
                                    param_list.Add(param);
                                int graph_i = Param.SearchGraphIdx(par_desc_i, par_number);
                                // A number listed for this descriptor but absent from its point
                                // arrays makes the file invalid.
                                if (graph_i < 0)
                                    throw new XmlException(string.Format("Unable to find parameter number {0} in GraphXY par {1}",
                                        par_number, par_desc_i.FormatPathName()));
                                param.Data[graph_i] = par_data;
                                param.Data[graph_i].Valid = true;
                                break;

                            case ParamDesc.DisplayKind.String:
                                if (!param_list.Contains(param))
                                    param_list.Add(param);
                                int string_i = Param.SearchStringIdx(par_desc_i, par_number);
                                // A slot equal to Data.Length passes this test and then throws
                                // IndexOutOfRange on the next line.
                                if (string_i < 0 || string_i > param.Data.Length)
                                    throw new XmlException(string.Format("Unable to find parameter number {0} in String par {1}",
                                        par_number, par_desc_i.FormatPathName()));
                                param.Data[string_i] = par_data;
                                param.Data[string_i].Valid = true;
                                break;

                            default:
                                throw new Exception(string.Format("Unknown parameter type {0}", par_desc_i.Kind));
                        }
                    }
                }
            }
            // Incremented for every Target element, including those not loaded, to keep file
            // position and descriptor row aligned.
            target_loop_n++;
        }



        // Comment
        XElement comm = root.Element("Comment");
        // comment stays empty when the file has no Comment element.
        if (comm != null)
            comment = comm.Value;

        // Return
        LOG.Info(string.Format("{0} has {1} user params", filename, param_list.Count));
        return param_list;
    }

    #endregion


    #region SAVE_PARAMS_XML

    /// <summary>
    /// Returns the number of Param elements written across all targets.
    /// </summary>
    public static int SaveParamXmlFile(Target.Network net, ComV3.ParamData[][][] pars_data, ParamDescList[,] pars_desc, int lang, string filename, List<ushort>[][] pars_idx_list,
        ParamFileEncryptMode encrypt, string comment, bool save_par_name)
    {
        // The XML is built in memory first so the full byte array can be encrypted or written in
        // one step.
        var str = new System.IO.MemoryStream();

        var set = new XmlWriterSettings();
        set.Indent = true;
        set.IndentChars = "\t";

        var xw = XmlWriter.Create(str, set);
        xw.WriteStartElement("ParameterList");
        xw.WriteAttributeString("InterfaceRelease", Application.ProductVersion);
        xw.WriteAttributeString("Date", DateTime.Now.ToString("o"));
        xw.WriteAttributeString("HostName", Environment.MachineName);
        xw.WriteAttributeString("UserName", Environment.UserName);
        // Count is the number of targets in net, written before the Target elements follow.
        xw.WriteAttributeString("Count", net.Targets.Length.ToString());

        int com_par_n = 0;
        for (int n = 0; n < net.Targets.Length; n++)
        {
            xw.WriteStartElement("Target");
            xw.WriteAttributeString("Number", n.ToString());
            xw.WriteAttributeString("BtlVer", net.Targets[n].ConfData.BtlRel.ToString());
            xw.WriteAttributeString("AplVer", net.Targets[n].ConfData.AplRel.ToString());
            xw.WriteAttributeString("AplRepo", net.Targets[n].ConfData.AplRepo.ToString());
            xw.WriteAttributeString("AplCrc", string.Format("0x{0:X4}", net.Targets[n].ConfData.AplCrc));
            xw.WriteStartElement("List");



            // First find number of parameters to write
            uint table_n = pars_desc[n, lang].GetTableN();
            // Online the count includes every listed number; offline only entries holding valid
            // data are counted.
            if (net.Targets[n].Connected)
            {
                // ONLINE: all parameters for all tables are known, ready to create
                int count = 0;
                for (byte t = 0; t < table_n; t++)
                {
                    // Online, every listed entry is assumed valid after a read; any invalid ones
                    // are skipped below, so Count can exceed the written elements.
                    count += pars_idx_list[n][t].Count;
                }
                xw.WriteAttributeString("Count", count.ToString());
            }
            else
            {
                // OFFLINE: count how many (only valid) parameters to create
                uint count = 0;
                for (byte t = 0; t < table_n; t++)
                {
                    for (int i = 0; i < pars_idx_list[n][t].Count; i++)
                    {
                        // Avoid ERROR within code
                        ushort par_n = pars_idx_list[n][t][i];
                        if (pars_data[n][t][par_n].Valid)
                            count++;
                    }
                }
                xw.WriteAttributeString("Count", count.ToString());
            }






            for (byte t = 0; t < table_n; t++)
            {
                for (int i = 0; i < pars_idx_list[n][t].Count; i++)
                {
                    // Avoid ERROR within code
                    ushort par_n = pars_idx_list[n][t][i];
                    // Only valid data is saved, so entries never read or loaded are left out of
                    // the file.
                    if (pars_data[n][t][par_n].Valid)
                    {
                        // find par description, to write par description name/unit to XML
                        ParamDesc desc = null;
                        // desc can be null when no description matches; WriteToXml receives it as
                        // is.
                        desc = pars_desc[n, lang].FindByNumber(par_n, t);

                        // write xmlElem "Param"
                        pars_data[n][t][par_n].WriteToXml(xw, par_n, desc, save_par_name);
                        com_par_n++;
                    }
                }
            }

            // Complete xmlElem "List"
            xw.WriteEndElement();

            // Complete xmlElem "Target_n"
            xw.WriteEndElement();
        }


        if (comment == null)
            comment = "";
        // Escaped before writing, and XmlWriter escapes again, so markup characters are stored
        // double-escaped.
        xw.WriteElementString("Comment", System.Security.SecurityElement.Escape(comment));



        // Complete xmlElement "ParameterList"
        xw.WriteEndElement();
        // Closing flushes the writer; ToArray before this could return incomplete XML.
        xw.Close();


        // Write on file
        var data = str.ToArray();
        str.Close();

        if (encrypt == ParamFileEncryptMode.STD_CRYPT)
        {
            CrUA.Encrypt(data, filename);
        }
        else if (encrypt == ParamFileEncryptMode.CFG_CRYPT)
        {
            CrUA.EncryptCfg(data, filename);
        }
        else // NO_ENCRYPT
        {
            // Overwrites any existing file.
            File.WriteAllBytes(filename, data);
        }


        return com_par_n;
    }

    #endregion
}
