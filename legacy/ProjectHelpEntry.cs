/*
 * Reads one help entry, by index, from Project\\HelpEntryN\\ keys of an INI file. Type is optional
 * and defaults to File. Text and Value must each hold one comma-separated item per language. Every
 * parsed value goes into the shared settings dictionary under its key, and a missing or malformed
 * required key throws.
 */
using System;
using IniSettingsManager;
using System.Collections.Generic;

public class ProjectHelpEntry {
    public enum EntryType {
        File
    }
    public EntryType EType;
    public string[] EText;
    public string[] EValue;

    public ProjectHelpEntry(int NLang, IniFile ini, uint entry_index, Dictionary<string, object> settings) {
        string s = "";
        //
        s = string.Format("Project\\HelpEntry{0}\\Type", entry_index);
        if (ini.Contains(s)) {
            // Enum.TryParse without ignoreCase matches names case-sensitively and also accepts
            // numeric text.
            if (!Enum.TryParse(ini.Value(s), out EType)) {
                throw new Exception("Cannot parse " + s);
            }
        }
        else EType = EntryType.File;
        settings.Add(s, EType);
        //
        s = string.Format("Project\\HelpEntry{0}\\Text", entry_index);
        if (!ini.Contains(s)) {
            throw new Exception("Cannot find entry " + s);
        }
        string[] ss;
        ss = ini.Value(s).Split(',');
        if (ss.Length != NLang) {
            throw new Exception(string.Format("{0} should contain {1} values separated by ','", s, NLang));
        }
        // Trimming comes after the count check, so with NLang 2, "Help, Hilfe" yields "Help" and
        // "Hilfe".
        for (int i = 0; i < ss.Length; ++i) ss[i] = ss[i].Trim();
        EText = ss;
        settings.Add(s, EText);
        //
        s = string.Format("Project\\HelpEntry{0}\\Value", entry_index);
        if (!ini.Contains(s)) {
            throw new Exception("Cannot find entry " + s);
        }
        ss = ini.Value(s).Split(',');
        if (ss.Length != NLang) {
            throw new Exception(string.Format("{0} should contain {1} values separated by ','", s, NLang));
        }
        for (int i = 0; i < ss.Length; ++i) ss[i] = ss[i].Trim();
        EValue = ss;
        settings.Add(s, EValue);
    }
}
