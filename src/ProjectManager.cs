/*
 * Reads project panel, panel resource, fieldbus and help entries from an IniFile, one object per
 * numbered section. Each constructor builds keys like Project\Panel{n}\Name from its index and
 * parses the values into its fields. It also records every key with its parsed value in the shared
 * settings dictionary. Missing or unparsable required keys throw a plain Exception, while optional
 * ones get a default. Because the dictionary uses Add, building the same index twice with one
 * dictionary throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Linq;
using Norlania;

public class PanelSettings
{
    /// <summary>
    /// NLang is the number of comma-separated values each per-language key must hold: with NLang 2,
    /// "a,b" gives two Source items and "a,b,c" throws. Source items are kept untrimmed.
    /// </summary>
    public PanelSettings(int NLang, IniFile ini, uint entry_index, Dictionary<string, object> settings)
    {
        string key = String.Format("Project\\Panel{0}\\Name", entry_index);
        if (ini.Contains(key)) Name = ini.Value(key);
        else throw (new Exception("Cannot find entry " + key));
        // Entries are recorded as they are read, so a later failure leaves the earlier keys in
        // settings.
        settings.Add(key, Name);

        key = String.Format("Project\\Panel{0}\\DisplayMinUL", entry_index);
        // byte.Parse throws on non-numeric text and on values above 255.
        if (ini.Contains(key)) DisplayMinUL = byte.Parse(ini.Value(key));
        else throw (new Exception("Cannot find entry " + key));
        settings.Add(key, DisplayMinUL);

        key = String.Format("Project\\Panel{0}\\Source", entry_index);
        if (ini.Contains(key))
        {
            Source = ini.Value(key).Split(new Char[] { ',' });
            if (Source.Length != NLang)
                throw (new Exception(string.Format("{0} should contain {1} values separated by ','", key, NLang)));
        }
        else throw (new Exception("Cannot find entry " + key));
        settings.Add(key, Source);
    }

    public string Name = "";
    public byte DisplayMinUL;
    public string[] Source;
}

public class PanelResource
{
    public PanelResource(IniFile ini, uint entry_index, Dictionary<string, object> settings)
    {
        string key = String.Format("Project\\PanelRes{0}\\FileName", entry_index);
        if (ini.Contains(key)) FileName = ini.Value(key);
        else throw (new Exception("Cannot find entry " + key));
        settings.Add(key, FileName);

        key = String.Format("Project\\PanelRes{0}\\Crypted", entry_index);
        // Optional: a missing key means false, "0" means false, and "1" to "255" mean true.
        if (ini.Contains(key)) Crypted = byte.Parse(ini.Value(key)) > 0;
        else Crypted = false;
        settings.Add(key, Crypted);
    }

    public string FileName = "";
    public bool Crypted;
}

public class HilFieldbusInfo
{
    public HilFieldbusInfo(IniFile ini, uint fbs_index, Dictionary<string, object> settings)
    {
        string key = "";

        key = String.Format("Hil\\Fbs{0}\\Type", fbs_index);
        // Type and Version are read without a Contains check, and a value that doesn't parse
        // throws. Version.TryParse needs at least two parts, so "1.2" works and "1" fails.
        if (!HilFieldbusType.TryParse(ini.Value(key), out Type))
            throw (new Exception("Cannot parse " + key));
        settings.Add(key, Type);

        key = String.Format("Hil\\Fbs{0}\\Version", fbs_index);
        if (!System.Version.TryParse(ini.Value(key), out Version))
            throw (new Exception("Cannot parse " + key));
        settings.Add(key, Version);

        key = String.Format("Hil\\Fbs{0}\\UpdateFile", fbs_index);
        UpdateFile = ini.Value(key);
        settings.Add(key, UpdateFile);

        key = String.Format("Hil\\Fbs{0}\\NxFileName", fbs_index);
        if (ini.Contains(key)) NxFileName = ini.Value(key);
        else NxFileName = Path.GetFileName(UpdateFile);
        settings.Add(key, NxFileName);

        key = String.Format("Hil\\Fbs{0}\\Crypted", fbs_index);
        // When the key is absent, the readonly field keeps false, and that false is still
        // recorded.
        if (ini.Contains(key)) Crypted = byte.Parse(ini.Value(key)) > 0;
        settings.Add(key, Crypted);

        key = String.Format("Hil\\Fbs{0}\\Netx90", fbs_index);
        if (ini.Contains(key)) Netx90 = byte.Parse(ini.Value(key)) > 0;
        settings.Add(key, Netx90);
    }

    public readonly HilFieldbusType Type;
    public readonly System.Version Version;
    public readonly string UpdateFile;
    public readonly string NxFileName;
    public readonly bool Crypted;
    public readonly bool Netx90;
}

public class ProjectHelpEntry
{
    public ProjectHelpEntry(int NLang, IniFile ini, uint entry_index, Dictionary<string, object> settings)
    {
        string key = "";

        key = String.Format("Project\\HelpEntry{0}\\Type", entry_index);
        if (ini.Contains(key))
        {
            // Enum parsing takes the name File or a number such as 0; a missing key also means
            // File.
            if (!EntryType.TryParse(ini.Value(key), out this.EType))
                throw (new Exception("Cannot parse " + key));
        }
        else this.EType = EntryType.File;
        settings.Add(key, this.EType);

        key = String.Format("Project\\HelpEntry{0}\\Text", entry_index);
        if (ini.Contains(key))
        {
            string[] values = ini.Value(key).Split(new Char[] { ',' });
            if (values.Length != NLang)
                throw (new Exception(string.Format("{0} should contain {1} values separated by ','", key, NLang)));

            // Unlike Panel Source, text and value items are trimmed, so "Help, Aide" gives "Help"
            // and "Aide".
            for (int i = 0; i < values.Length; i++)
                values[i] = values[i].Trim();

            EText = values;
        }
        else throw new Exception("Cannot find entry " + key);
        settings.Add(key, EText);

        key = String.Format("Project\\HelpEntry{0}\\Value", entry_index);
        if (ini.Contains(key))
        {
            string[] values = ini.Value(key).Split(new Char[] { ',' });
            if (values.Length != NLang)
                throw (new Exception(string.Format("{0} should contain {1} values separated by ','", key, NLang)));

            for (int i = 0; i < values.Length; i++)
                values[i] = values[i].Trim();

            EValue = values;
        }
        else throw new Exception("Cannot find entry " + key);
        settings.Add(key, EValue);
    }

    public enum EntryType : int
    {
        File = 0
    }

    public EntryType EType;
    public string[] EText;
    public string[] EValue;
}
