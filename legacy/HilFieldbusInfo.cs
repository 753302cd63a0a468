/*
 * Reads one fieldbus entry, chosen by index, from Hil\\FbsN\\ keys of an INI file and records each
 * key with its parsed value in the shared settings dictionary. Type and Version are required and
 * throw when unparsable. NxFileName falls back to the file name part of UpdateFile. Crypted and
 * Netx90 stay false when absent.
 */
using System;
using IniSettingsManager;
using System.IO;
using System.Collections.Generic;

public class HilFieldbusInfo {
    public readonly HilFieldbusType Type;
    public readonly Version Version;
    public readonly string UpdateFile;
    public readonly string NxFileName;
    public readonly bool Crypted;
    public readonly bool Netx90;

    public HilFieldbusInfo(IniFile ini, uint fbs_index, Dictionary<string, object> settings) {
        string et = "";
        et = string.Format("Hil\\Fbs{0}\\Type", fbs_index);
        if (!Enum.TryParse(ini.Value(et), out Type)) throw new Exception("Cannot parse " + et);
        // Dictionary.Add throws on an existing key, so each index can be read only once into the
        // same dictionary.
        settings.Add(et, Type);
        et = string.Format("Hil\\Fbs{0}\\Version", fbs_index);
        if (!Version.TryParse(ini.Value(et), out Version)) throw new Exception("Cannot parse " + et);
        settings.Add(et, Version);
        et = string.Format("Hil\\Fbs{0}\\UpdateFile", fbs_index);
        UpdateFile = ini.Value(et);
        settings.Add(et, UpdateFile);
        et = string.Format("Hil\\Fbs{0}\\NxFileName", fbs_index);
        if (ini.Contains(et)) NxFileName = ini.Value(et);
        else NxFileName = Path.GetFileName(UpdateFile);
        settings.Add(et, NxFileName);
        et = string.Format("Hil\\Fbs{0}\\Crypted", fbs_index);
        // byte.Parse throws on non-numeric text or values above 255; any value from 1 upward means
        // true.
        if (ini.Contains(et)) Crypted = (byte.Parse(ini.Value(et)) > 0);
        settings.Add(et, Crypted);
        et = string.Format("Hil\\Fbs{0}\\Netx90", fbs_index);
        if (ini.Contains(et)) Netx90 = (byte.Parse(ini.Value(et)) > 0);
        settings.Add(et, Netx90);
    }
}
