/*
 * Reads one panel resource, by index, from Project\\PanelResN\\ keys of an INI file and adds both
 * values to the shared settings dictionary. FileName is required, and Crypted defaults to false.
 */
using System;
using IniSettingsManager;
using System.Collections.Generic;

public class PanelResource {
    public string FileName = "";
    public bool Crypted;

    public PanelResource(IniFile ini, uint entry_index, Dictionary<string, object> settings) {
        string et;
        //
        et = string.Format("Project\\PanelRes{0}\\FileName", entry_index);
        if (ini.Contains(et)) {
            FileName = ini.Value(et);
        }
        else {
            throw new Exception("Cannot find entry " + et);
        }
        settings.Add(et, FileName);
        //
        et = string.Format("Project\\PanelRes{0}\\Crypted", entry_index);
        if (ini.Contains(et)) {
            Crypted = (byte.Parse(ini.Value(et)) > 0);
        }
        else {
            Crypted = false;
        }
        settings.Add(et, Crypted);
    }
}
