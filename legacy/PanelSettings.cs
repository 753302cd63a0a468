/*
 * Reads one panel's Name, DisplayMinUL byte and per-language Source list from Project\\PanelN\\
 * keys of an INI file. Each value is added to the shared settings dictionary, and a missing key
 * throws.
 */
using System;
using IniSettingsManager;
using System.Collections.Generic;

public class PanelSettings {
    public string Name = "";
    public byte DisplayMinUL;
    public string[] Source;

    public PanelSettings(int NLang, IniFile ini, uint entry_index, Dictionary<string, object> settings) {
        string et;
        //
        et = string.Format("Project\\Panel{0}\\Name", entry_index);
        if (ini.Contains(et)) {
            Name = ini.Value(et);
        }
        else {
            throw new Exception("Cannot find entry " + et);
        }
        settings.Add(et, Name);
        //
        et = string.Format("Project\\Panel{0}\\DisplayMinUL", entry_index);
        if (ini.Contains(et)) {
            // byte.Parse throws on values outside 0 to 255 or on non-numeric text.
            DisplayMinUL = byte.Parse(ini.Value(et));
        }
        else {
            throw new Exception("Cannot find entry " + et);
        }
        settings.Add(et, DisplayMinUL);
        //
        et = string.Format("Project\\Panel{0}\\Source", entry_index);
        if (ini.Contains(et)) {
            // Items are not trimmed, so spaces after commas stay. The count must equal NLang: with
            // NLang 2, "a,b,c" throws.
            Source = ini.Value(et).Split(',');
            if (Source.Length != NLang) {
                throw new Exception(string.Format("{0} should contain {1} values separated by ','", et, NLang));
            }
        }
        else {
            throw new Exception("Cannot find entry " + et);
        }
        settings.Add(et, Source);
    }
}
