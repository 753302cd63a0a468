using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Target
{
    /// <summary>
    /// Reflects the target settings found in the selected .ini file,
    /// with default settings to add compatibility with the earlier versions
    /// </summary>
    public struct Settings
    {
        /// <summary>
        /// The target name,
        /// shown on the Target menu entry
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The byte value of the node serial address on the bus
        /// </summary>
        public readonly byte SerialAddress;

        /// <summary>
        /// The name of the binary file containing flash data
        /// </summary>
        public readonly string BinaryFileName;

        /// <summary>
        /// Flags the binary file as crypted
        /// </summary>
        public readonly bool BinaryFileCrypted;

        /// <summary>
        /// The binary fromat
        /// </summary>
        public readonly BinaryFileFormat BinaryFileFormat;

        /// <summary>
        /// The firmware verification algorithm
        /// </summary>
        public readonly FirmwareChkType FlashChkType;

        /// <summary>
        /// The start of flash memory data that can be
        /// erased and programmed.
        /// </summary>
        public readonly uint FlashStart;

        /// <summary>
        /// The end of flash memory data that can be erased
        /// and programmed.
        /// </summary>
        public readonly uint FlashEnd;

        /// <summary>
        /// The timeout for erasing the flash memory,
        /// target specific
        /// </summary>
        public readonly uint FlashEraseTimeoutMs;

        /// <summary>
        /// The start of data flash memory data that can be
        /// erased and programmed.
        /// </summary>
        public readonly uint DataFlashStart;

        /// <summary>
        /// The end of data flash memory data that can be erased
        /// and programmed.
        /// </summary>
        public readonly uint DataFlashEnd;

        /// <summary>
        /// Size of elements swapped from flash to temporary cache
        /// </summary>
        public readonly uint DataFlashN;

        /// <summary>
        /// The name of the parameter file; multiple languages are supported, the array is populated
        /// with the extra language settings
        /// </summary>
        public readonly string[] ParamFileName;

        /// <summary>
        /// Multiple languages are supported; each one flags its own
        /// file (so, there are as many booleans as languages)
        /// </summary>
        public readonly bool[] ParamFileCrypted;

        /// <summary>
        /// Length of the device tracing buffer
        /// </summary>
        public readonly int TracingBufferSize;

        /// <summary>
        /// The name of the status file; multiple languages are supported, the array is populated
        /// with the extra language settings
        /// </summary>
        public readonly string[] StatusFileName;

        /// <summary>
        /// Multiple languages are supported; each one flags its own
        /// file (so, there are as many booleans as languages)
        /// </summary>
        public readonly bool[] StatusFileCrypted;

        /// <summary>
        /// The length of the device status buffer
        /// </summary>
        public readonly byte StatusDataLength;

        /// <summary>
        /// The length of the OEM ID buffer
        /// </summary>
        public readonly ushort OemDataLength;

        /// <summary>
        /// The length of the Parameter info buffer
        /// </summary>
        public readonly ushort ParInfoDataLength;

        /// <summary>
        /// The length of the Code words buffer
        /// </summary>
        public readonly byte ProcIdDataLength;

        /// <summary>
        /// The list settings, empty if no list
        /// </summary>
        public readonly ListSettings[] ListSettings;

        /// <summary>
        /// The task names to be looked up in the binary file to
        /// get the cycle estimation
        /// </summary>
        public readonly string[] TaskNames;

        /// <summary>
        /// The task deadlines given in seconds: needed
        /// to compute the MDB register and the entry identifier
        /// </summary>
        public readonly double[] TaskDeadlines;

        /// <summary>
        /// The task timing measurement unit
        /// </summary>
        public readonly double TaskTimerFreq;

        /// <summary>
        /// Register number for the relative deadline value
        /// </summary>
        public readonly ushort RelMdbRegister;

        /// <summary>
        /// Register number for the process identifier value
        /// </summary>
        public readonly ushort PidMdbRegister;

        /// <summary>
        /// The version format
        /// </summary>
        public readonly VersionFormat VersionFmt;

        /// <summary>
        /// The repository repo format
        /// </summary>
        public readonly RepoFormat RepoFmt;

        /// <summary>
        /// The name of the symbol holding the version of the SW
        /// </summary>
        public readonly string SwVersionSym;

        /// <summary>
        /// The name of the symbol holding the repository version of the SW
        /// </summary>
        public readonly string SwRepoSym;

        /// <summary>
        /// The name of the symbol holding the SW identifier
        /// </summary>
        public readonly string SwIdSym;

        /// <summary>
        /// Multiple languages are supported, the passwords are in an array with
        /// the extra passwords
        /// </summary>
        public readonly string[] ULPasswords;

        /// <summary>
        /// Multiple languages are supported, the algos are in an array with
        /// the extra passwords
        /// </summary>
        public readonly PwdMode[] ULAlgos;

        /// <summary>
        /// The login credential (this depends on the device)
        /// </summary>
        public readonly string ULCred;

        /// <summary>
        /// Flags the login credential as crypted
        /// </summary>
        public readonly bool ULCredCrypted;

        /// <summary>
        /// The time elapsed from the time the UL command has been sent
        /// before the UL success
        /// </summary>
        public readonly uint ULCredTimeMs;

        /// <summary>
        /// Device specific setting: how long to wait before sending the
        /// 'clear alarm' command and the alarm information reading
        /// </summary>
        public readonly uint ClrAlarmTime;

        /// <summary>
        /// Names of the dll files containing extra viewers
        /// </summary>
        public readonly string[] ExtViewersDll;

        /// <summary>
        /// Name of the DWARF CU which are to be ignored because they
        /// contain declarations (for example they 'declare' stuff included
        /// in the config section)
        /// Extra compilation units are supported, skipped if meaningless
        /// </summary>
        public readonly string[] DwarfExcludeCu;

        /// <summary>
        /// Start address of the DataFlash section in ELF file for engineering
        /// </summary>
        public readonly uint JEData;

        /// <summary>
        /// Start address of the DataFlash section in ELF file for usage
        /// </summary>
        public readonly uint JDData;

        /// <summary>
        /// Whether JSet is available in engineering
        /// </summary>
        public readonly bool JSetEn;

        /// <summary>
        /// Time in ms to wait after a target reset before 
        /// sending the program manager StartComm function
        /// </summary>
        public readonly uint TC2Delay;

        /// <summary>
        /// Reads every setting of section "Target{target}" from the INI file and adds each value to
        /// setting_values under its full key. Because Dictionary.Add throws on an existing key, the
        /// same target must not be loaded twice into one dictionary. nlang sets the length of the
        /// per-language crypted-flag arrays.
        /// </summary>
        public Settings(IniFile Ini, uint target, Dictionary<string, object> setting_values, int nlang)
        {
            // This holds the key being processed, so the catch block can name the key that failed.
            // It must be assigned before each read, or an error would be reported against the
            // previous key.
            string setting_key = "";
            // As a struct constructor, this must assign every readonly field on every path. That
            // is why each optional key first gets its default and the FlashChkType None branch
            // sets both flash addresses to zero.
            try
            {
                // Name

                setting_key = string.Format("Target{0}\\Name", target);
                Name = Ini.Value(setting_key);
                setting_values.Add(setting_key, Name);

                setting_key = string.Format("Target{0}\\SerialAddress", target);
                // Byte.Parse accepts only decimal 0..255, so a hex address such as "0x10" fails
                // here and is reported as a malformed SerialAddress.
                SerialAddress = Byte.Parse(Ini.Value(setting_key));
                setting_values.Add(setting_key, SerialAddress);

                setting_key = string.Format("Target{0}\\BinaryFileName", target);
                BinaryFileName = Ini.Value(setting_key);
                setting_values.Add(setting_key, BinaryFileName);

                // "Binary File Crypted" flag

                BinaryFileCrypted = false; // Default
                setting_key = string.Format("Target{0}\\BinaryFileCrypted", target);
                if (Ini.Contains(setting_key))
                {
                    // Any nonzero byte means crypted, so "2" counts as true. A value above 255 or
                    // a non-number throws.
                    BinaryFileCrypted = Byte.Parse(Ini.Value(setting_key)) != 0;
                }
                setting_values.Add(setting_key, BinaryFileCrypted);

                // Format for version numbers

                VersionFmt = VersionFormat.DEC1000; // Default
                setting_key = string.Format("Target{0}\\VersionFmt", target);
                if (Ini.Contains(setting_key))
                {
                    // The value is upper-cased, so "hex8bit" and "HEX8BIT" select the same format.
                    string strValue = Ini.Value(setting_key).ToUpper();

                    if (strValue == "DEC1000")
                    {
                        VersionFmt = VersionFormat.DEC1000;
                    }
                    else if (strValue == "HEX8BIT")
                    {
                        VersionFmt = VersionFormat.HEX8BIT;
                    }
                    else
                    {
                        // An unknown value is rejected rather than replaced by the default; the
                        // default applies only when the key is absent.
                        throw new Exception(string.Format("Unknown format '{0}': allowed values are DEC1000 and HEX8BIT", strValue));
                    }
                }
                setting_values.Add(setting_key, VersionFmt);

                // Format for version information in the repo
                
                RepoFmt = RepoFormat.SVN; // Default
                setting_key = string.Format("Target{0}\\RepoFmt", target);
                if (Ini.Contains(setting_key))
                {
                    string strValue = Ini.Value(setting_key).ToUpper();

                    if (strValue == "SVN")
                    {
                        RepoFmt = RepoFormat.SVN;
                    }
                    else if (strValue == "GIT")
                    {
                        RepoFmt = RepoFormat.GIT;
                    }
                    else
                    {
                        throw new Exception(string.Format("Unknown format '{0}': allowed values are SVN and GIT", strValue));
                    }
                }
                setting_values.Add(setting_key, RepoFmt);

                // "Binary File Format" flag

                setting_key = string.Format("Target{0}\\BinaryFileFormat", target);
                // This key has no default and must be present. The match ignores case but is
                // otherwise exact, so "COFF2/DWARF2" must be written without spaces.
                string bff = Ini.Value(setting_key).ToUpper();
                if (bff == "ELF")
                {
                    BinaryFileFormat = BinaryFileFormat.Binary_ELF;
                }
                else if (bff == "COFF0")
                {
                    BinaryFileFormat = BinaryFileFormat.Binary_COFF0;
                }
                else if (bff == "COFF1")
                {
                    BinaryFileFormat = BinaryFileFormat.Binary_COFF1;
                }
                else if (bff == "COFF2")
                {
                    BinaryFileFormat = BinaryFileFormat.Binary_COFF2;
                }
                else if (bff == "COFF2/DWARF2")
                {
                    BinaryFileFormat = BinaryFileFormat.Binary_COFF2_DWARF2;
                }
                else
                {
                    throw new Exception("Unknown '" + bff + "', allowed types: ELF, COFF0, COFF1, COFF2, COFF2/DWARF2");
                }
                setting_values.Add(setting_key, BinaryFileFormat);

                // "Flash chk algo" flag

                setting_key = string.Format("Target{0}\\FlashChkType", target);
                // This key is mandatory. Its value decides below whether the flash range keys are
                // read at all.
                string flct = Ini.Value(setting_key).ToUpper();
                if (flct == "NONE")
                {
                    FlashChkType = FirmwareChkType.None;
                }
                else if (flct == "CHK16")
                {
                    FlashChkType = FirmwareChkType.Chk16;
                }
                else if (flct == "CHK32")
                {
                    FlashChkType = FirmwareChkType.Chk32;
                }
                else if (flct == "CRC16")
                {
                    FlashChkType = FirmwareChkType.Crc16;
                }
                else if (flct == "CRC32")
                {
                    FlashChkType = FirmwareChkType.Crc32;
                }
                else if (flct == "CHK32_AUTO")
                {
                    FlashChkType = FirmwareChkType.Chk32_Auto;
                }
                else
                {
                    throw new Exception("Unknown '" + flct + "', allowed types: NONE, CHK16, CHK32, CRC16, CRC32, CHK32_AUTO");
                }
                setting_values.Add(setting_key, FlashChkType);

                // The timeout is assigned before the branch so that it has a value when
                // FlashChkType is None. In that case its key is not read and is not added to
                // setting_values.
                FlashEraseTimeoutMs = 16000; // Default

                // With no check algorithm, FlashStart, FlashEnd and FlashEraseTimeoutMs are
                // neither read nor recorded, so those keys are absent from setting_values for this
                // target.
                if (FlashChkType == FirmwareChkType.None)
                {
                    // Binary file not available, we will only use the programmer file
                    FlashStart = 0;
                    FlashEnd = 0;
                }
                else
                {
                    setting_key = string.Format("Target{0}\\FlashStart", target);
                    // A hex prefix is required here; a decimal address such as "32768" is
                    // rejected. For example, "0x8000" becomes 0x8000, which is 32768.
                    string strStartAddr = Ini.Value(setting_key).ToUpper();
                    if (strStartAddr.StartsWith("0X"))
                    {
                        strStartAddr = strStartAddr.Substring(2); // Remove prefix if present
                    }
                    else
                    {
                        // Wrong format
                        throw new FormatException(setting_key + " has to start with '0x' (hexadecimal)");
                    }
                    // NumberStyles.HexNumber allows no sign or prefix. Values above 0xFFFFFFFF
                    // overflow and are reported as a malformed key. Nothing here compares FlashEnd
                    // with FlashStart.
                    FlashStart = UInt32.Parse(strStartAddr, NumberStyles.HexNumber);
                    setting_values.Add(setting_key, FlashStart);

                    setting_key = string.Format("Target{0}\\FlashEnd", target);
                    string strEndAddr = Ini.Value(setting_key).ToUpper();
                    if (strEndAddr.StartsWith("0X"))
                    {
                        strEndAddr = strEndAddr.Substring(2); // Remove prefix if present
                    }
                    else
                    {
                        // Wrong format
                        throw new FormatException(setting_key + " has to start with '0x' (hexadecimal)");
                    }
                    FlashEnd = UInt32.Parse(strEndAddr, NumberStyles.HexNumber);
                    setting_values.Add(setting_key, FlashEnd);

                    setting_key = string.Format("Target{0}\\FlashEraseTimeoutMs", target);
                    if (Ini.Contains(setting_key))
                    {
                        string strTimeout = Ini.Value(setting_key).ToUpper();
                        // The value is decimal milliseconds. Upper-casing has no effect on digits.
                        FlashEraseTimeoutMs = UInt32.Parse(strTimeout);
                    }
                    setting_values.Add(setting_key, FlashEraseTimeoutMs);
                }

                // Data Flash
                // Addresses can be 0 if data flash is not used in module binary file

                setting_key = string.Format("Target{0}\\DataFlashStart", target);
                // When the key is absent, the value stays 0, which means data flash is unused.
                DataFlashStart = 0; // Default
                if (Ini.Contains(setting_key))
                {
                    string strStartAddr = Ini.Value(setting_key).ToUpper();
                    if (strStartAddr.StartsWith("0X"))
                    {
                        strStartAddr = strStartAddr.Substring(2); // Remove prefix if present
                    }
                    else
                    {
                        // Wrong format
                        throw new FormatException(setting_key + " has to start with '0x' (hexadecimal)");
                    }
                    DataFlashStart = UInt32.Parse(strStartAddr, NumberStyles.HexNumber);
                }
                setting_values.Add(setting_key, DataFlashStart);

                setting_key = string.Format("Target{0}\\DataFlashEnd", target);
                DataFlashEnd = 0; // Default
                if (Ini.Contains(setting_key))
                {
                    string strEndAddr = Ini.Value(setting_key).ToUpper();
                    if (strEndAddr.StartsWith("0X"))
                    {
                        strEndAddr = strEndAddr.Substring(2); // Remove prefix if present
                    }
                    else
                    {
                        // Wrong format
                        throw new FormatException(setting_key + " has to start with '0x' (hexadecimal)");
                    }
                    DataFlashEnd = UInt32.Parse(strEndAddr, NumberStyles.HexNumber);
                }
                setting_values.Add(setting_key, DataFlashEnd);

                setting_key = string.Format("Target{0}\\DataFlashN", target);
                // Only 16, 32, 64, 128 and 256 are accepted. Other powers of two, such as 8 or
                // 512, are rejected too.
                DataFlashN = 16; // Default: size in bytes of the elements of the "shadow array"
                if (Ini.Contains(setting_key))
                {
                    string strDataFlashN = Ini.Value(setting_key).ToUpper();
                    DataFlashN = UInt32.Parse(strDataFlashN);

                    // Check that the value of 'DataFlashN' is a power of 2
                    if (DataFlashN != 16 && DataFlashN != 32 && DataFlashN != 64 && DataFlashN != 128 && DataFlashN != 256)
                    {
                        throw new FormatException(string.Format("value={0} is not a power of 2; allowed 16,32,64,128,256", DataFlashN));
                    }
                }
                setting_values.Add(setting_key, DataFlashN);

                // The do/while(false) lets break skip to the recording step when the key is
                // absent. ParamFileName then stays null and null is recorded.
                do
                {
                    ParamFileName = null;
                    setting_key = string.Format("Target{0}\\ParamFileName", target);
                    if (!Ini.Contains(setting_key))
                    {
                        // INI hasn't the entry, skip it
                        break;
                    }
                    string windowsStyleValue = Ini.Value(setting_key);
                    // The value is a comma-separated list with one entry per language, for example
                    // "par_en.txt, par_it.txt". Only the spaces around each name are trimmed, so
                    // spaces inside a name are kept.
                    string[] parts = windowsStyleValue.Split(',');
                    for (uint i = 0; i < parts.Length; ++i)
                    {
                        parts[i] = parts[i].Trim();
                    }
                    // AppSettings.CheckLanguageArray matches the list to nlang. The returned array
                    // replaces parts.
                    parts = AppSettings.CheckLanguageArray(nlang, parts);
                    ParamFileName = parts;
                } while (false);

                setting_values.Add(setting_key, ParamFileName);

                // The array always has nlang entries, all false by default, even when the key is
                // missing.
                ParamFileCrypted = new bool[nlang];

                for (int n = 0; n < ParamFileCrypted.Length; n++) ParamFileCrypted[n] = false; // Default

                setting_key = string.Format("Target{0}\\ParamFileCrypted", target);

                do
                {
                    if (!Ini.Contains(setting_key))
                    {
                        // INI hasn't the entry, skip it
                        break;
                    }

                    string windowsStyleValue = Ini.Value(setting_key);

                    string[] parts = windowsStyleValue.Split(',');

                    for (uint i = 0; i < parts.Length; ++i)
                    {
                        parts[i] = parts[i].Trim();
                    }

                    parts = AppSettings.CheckLanguageArray(nlang, parts);

                    // Indexing up to nlang relies on CheckLanguageArray returning at least nlang
                    // entries. Each entry is parsed like the single crypted flag: nonzero means
                    // true.
                    for (uint i = 0; i < nlang; ++i)
                        ParamFileCrypted[i] = (Byte.Parse(parts[i])) != 0;
                } while (false);

                setting_values.Add(setting_key, ParamFileCrypted);

                // "Tracing Buffer Size"

                setting_key = string.Format("Target{0}\\TracingBufferSize", target);
                // This key is mandatory and has no default. Int32.Parse accepts a negative value.
                TracingBufferSize = Int32.Parse(Ini.Value(setting_key));
                setting_values.Add(setting_key, TracingBufferSize);

                // This follows the same pattern as ParamFileName: an absent key leaves
                // StatusFileName null.
                do
                {
                    StatusFileName = null;
                    setting_key = string.Format("Target{0}\\StatusFileName", target);
                    if (!Ini.Contains(setting_key))
                    {
                        // INI hasn't the entry, skip it
                        break;
                    }

                    string windowsStyleValue = Ini.Value(setting_key);

                    string[] parts = windowsStyleValue.Split(',');

                    for (uint i = 0; i < parts.Length; ++i)
                    {
                        parts[i] = parts[i].Trim();
                    }

                    parts = AppSettings.CheckLanguageArray(nlang, parts);

                    StatusFileName = parts;
                } while (false);

                setting_values.Add(setting_key, StatusFileName);

                StatusFileCrypted = new bool[nlang];

                for (int n = 0; n < StatusFileCrypted.Length; n++) StatusFileCrypted[n] = false; // Default

                setting_key = string.Format("Target{0}\\StatusFileCrypted", target);

                do
                {
                    if (!Ini.Contains(setting_key))
                    {
                        // INI hasn't the entry, skip it
                        break;
                    }

                    string windowsStyleValue = Ini.Value(setting_key);

                    string[] parts = windowsStyleValue.Split(',');

                    for (uint i = 0; i < parts.Length; ++i)
                    {
                        parts[i] = parts[i].Trim();
                    }

                    parts = AppSettings.CheckLanguageArray(nlang, parts);

                    for (uint i = 0; i < nlang; ++i)
                        StatusFileCrypted[i] = (Byte.Parse(parts[i])) != 0;
                } while (false);

                setting_values.Add(setting_key, StatusFileCrypted);

                // With no ListNumber key, no lists are read and ListSettings is an empty array,
                // never null.
                byte numLists = 0;

                setting_key = string.Format("Target{0}\\ListNumber", target);
                if (Ini.Contains(setting_key))
                {
                    numLists = byte.Parse(Ini.Value(setting_key));
                }
                setting_values.Add(setting_key, numLists);

                this.ListSettings = new ListSettings[numLists];

                // Lists are numbered from 1 in the INI file ("List1", "List2", ...) and stored
                // from index 0.
                for (int listi = 1; listi <= numLists; listi++)
                {
                    // Each list starts from the ListSettings defaults, so keys missing from older
                    // files keep those defaults and are recorded as such.
                    ListSettings settings = new ListSettings();

                    setting_key = string.Format("Target{0}\\List{1}\\Name", target, listi);
                    if (Ini.Contains(setting_key))    // accessing to old ini that have not Name for each list
                    {
                        settings.Name = Ini.Value(setting_key);
                    }
                    setting_values.Add(setting_key, settings.Name);

                    setting_key = string.Format("Target{0}\\List{1}\\Title", target, listi);
                    if (Ini.Contains(setting_key))    // accessing to old ini that have not Title for each list
                    {
                        settings.Title = Ini.Value(setting_key);
                    }
                    setting_values.Add(setting_key, settings.Title);

                    setting_key = string.Format("Target{0}\\List{1}\\EntryDescFile", target, listi);
                    if (Ini.Contains(setting_key))
                    {
                        string windowsStyleValue = Ini.Value(setting_key);

                        string[] parts = windowsStyleValue.Split(',');

                        for (uint i = 0; i < parts.Length; ++i)
                        {
                            parts[i] = parts[i].Trim();
                        }

                        parts = AppSettings.CheckLanguageArray(nlang, parts);

                        // When the key is absent, EntryDescFile keeps the default value of a new
                        // ListSettings.
                        settings.EntryDescFile = parts;
                    }
                    setting_values.Add(setting_key, settings.EntryDescFile);

                    settings.EntryFileCrypted = new bool[nlang];

                    for (int n = 0; n < settings.EntryFileCrypted.Length; n++) settings.EntryFileCrypted[n] = false; // Default

                    setting_key = string.Format("Target{0}\\List{1}\\EntryFileCrypted", target, listi);

                    do
                    {
                        if (!Ini.Contains(setting_key))
                        {
                            // INI hasn't the entry, skip it
                            break;
                        }

                        string windowsStyleValue = Ini.Value(setting_key);

                        string[] parts = windowsStyleValue.Split(',');

                        for (uint i = 0; i < parts.Length; ++i)
                        {
                            parts[i] = parts[i].Trim();
                        }

                        parts = AppSettings.CheckLanguageArray(nlang, parts);

                        for (uint i = 0; i < nlang; ++i)
                            settings.EntryFileCrypted[i] = (Byte.Parse(parts[i])) != 0;
                    } while (false);

                    setting_values.Add(setting_key, settings.EntryFileCrypted);

                    setting_key = string.Format("Target{0}\\List{1}\\RecordSize", target, listi);
                    if (Ini.Contains(setting_key))    // accessing to old ini that have not RecordSize for each list
                    {
                        settings.RecordSize = UInt16.Parse(Ini.Value(setting_key));
                    }
                    setting_values.Add(setting_key, settings.RecordSize);

                    setting_key = string.Format("Target{0}\\List{1}\\FormatTimeoutMs", target, listi);
                    if (Ini.Contains(setting_key))    // accessing to old ini that have not FormatTimeoutMs for each list
                    {
                        settings.FormatTimeoutMs = UInt16.Parse(Ini.Value(setting_key));
                    }
                    setting_values.Add(setting_key, settings.FormatTimeoutMs);

                    // MinUL is the older key name. A DisplayMinUL key below overrides it, so
                    // DisplayMinUL wins when both are present.
                    setting_key = string.Format("Target{0}\\List{1}\\MinUL", target, listi);
                    if (Ini.Contains(setting_key))    // accessing to old ini that have not MinUL for each list
                    {
                        settings.DisplayMinUL = Byte.Parse(Ini.Value(setting_key));
                    }
                    else
                    {
                        settings.DisplayMinUL = 0; // Default
                    }

                    // Only the DisplayMinUL key is recorded in setting_values, and it holds the
                    // final value even when that value came from MinUL.
                    setting_key = string.Format("Target{0}\\List{1}\\DisplayMinUL", target, listi);
                    if (Ini.Contains(setting_key))
                    {
                        settings.DisplayMinUL = Byte.Parse(Ini.Value(setting_key));
                    }
                    setting_values.Add(setting_key, settings.DisplayMinUL);

                    setting_key = string.Format("Target{0}\\List{1}\\EraseMinUL", target, listi);
                    if (Ini.Contains(setting_key))    // accessing to old ini that have not MinUL for each list
                    {
                        settings.EraseMinUL = Byte.Parse(Ini.Value(setting_key));
                    }
                    else
                    {
                        settings.EraseMinUL = 0; // Default
                    }
                    setting_values.Add(setting_key, settings.EraseMinUL);

                    setting_key = string.Format("Target{0}\\List{1}\\Is16Bit", target, listi);
                    if (Ini.Contains(setting_key))    // accessing to old ini that have not Is16bit for each list
                    {
                        // Any value above 0 selects 16-bit records.
                        settings.Is16bit = Byte.Parse(Ini.Value(setting_key)) > 0;
                    }
                    setting_values.Add(setting_key, settings.Is16bit);

                    // Add current List settings to the structure list
                    this.ListSettings[listi - 1] = settings;
                }

                setting_key = string.Format("Target{0}\\TaskNames", target);
                // The default is one task with the default deadline below, so the two lists have
                // equal length when both keys are missing.
                TaskNames = new string[] { "Fast" }; // Default
                if (Ini.Contains(setting_key))
                {
                    // All spaces are removed, including those inside names, so "Fast Task" becomes
                    // "FastTask".
                    string strTasks = Ini.Value(setting_key).Replace(" ", "");
                    TaskNames = strTasks.Split(',');
                    for (uint i = 0; i < TaskNames.Length; ++i)
                    {
                        TaskNames[i] = TaskNames[i].Trim();
                    }
                }
                setting_values.Add(setting_key, TaskNames);


                setting_key = string.Format("Target{0}\\TaskDeadlines", target);
                // The deadline is given in seconds: 0.0001 s is 0.1 ms. At the default
                // TaskTimerFreq of 1000000 per second, this spans 100 timer units.
                TaskDeadlines = new double[] { 0.0001 }; // Default is 0.1ms
                if (Ini.Contains(setting_key))
                {
                    string strDeadlines = Ini.Value(setting_key).Replace(" ", "");
                    string[] arrayDeadlines = strDeadlines.Split(',');
                    TaskDeadlines = new double[arrayDeadlines.Length];
                    for (uint i = 0; i < arrayDeadlines.Length; ++i)
                    {
                        TaskDeadlines[i] = StrUtils.ParseDouble(arrayDeadlines[i]);
                    }
                }
                setting_values.Add(setting_key, TaskDeadlines);

                // Names and deadlines are paired by index, so their counts must match. Setting
                // only one of the two keys to a list with more than one entry fails here.
                if (TaskNames.Length != TaskDeadlines.Length)
                {
                    throw new Exception("Error: 'TaskNames' and 'TaskDeadlines' don't have the same length");
                }

                setting_key = string.Format("Target{0}\\TaskTimerFreq", target);
                // The value is in units per second. The default 1000000 makes one timer unit equal
                // to 1 microsecond.
                TaskTimerFreq = 1000000.0; // in microseconds: value from .ini file can change
                if (Ini.Contains(setting_key))
                {
                    TaskTimerFreq = StrUtils.ParseDouble(Ini.Value(setting_key));
                }
                setting_values.Add(setting_key, TaskTimerFreq);

                setting_key = string.Format("Target{0}\\StatusDataLength", target);
                // Byte.Parse limits this length to 0..255. OemDataLength and ParInfoDataLength
                // below allow up to 65535.
                StatusDataLength = 32; // Default
                if (Ini.Contains(setting_key))
                {
                    StatusDataLength = Byte.Parse(Ini.Value(setting_key));
                }
                setting_values.Add(setting_key, StatusDataLength);

                setting_key = string.Format("Target{0}\\ProcIdDataLength", target);
                ProcIdDataLength = 16; // Default
                if (Ini.Contains(setting_key))
                {
                    ProcIdDataLength = Byte.Parse(Ini.Value(setting_key));
                }
                setting_values.Add(setting_key, ProcIdDataLength);

                setting_key = string.Format("Target{0}\\OemDataLength", target);
                OemDataLength = 250; // Default            
                if (Ini.Contains(setting_key))
                {
                    OemDataLength = UInt16.Parse(Ini.Value(setting_key));
                }
                setting_values.Add(setting_key, OemDataLength);

                setting_key = string.Format("Target{0}\\ParInfoDataLength", target);
                ParInfoDataLength = 1024; // Default            
                if (Ini.Contains(setting_key))
                {
                    ParInfoDataLength = UInt16.Parse(Ini.Value(setting_key));
                }
                setting_values.Add(setting_key, ParInfoDataLength);

                // MDB registers

                // Default is decimal 475
                RelMdbRegister = 475;
                setting_key = string.Format("Target{0}\\RelMdbRegister", target);
                if (Ini.Contains(setting_key))
                {
                    // Upper-casing makes both "0x" and "0X" match the prefix test.
                    string value = Ini.Value(setting_key).ToUpper();
                    if (value.StartsWith("0X"))
                    {
                        value = value.Substring(2, value.Length - 2); // Remove prefix
                        RelMdbRegister = UInt16.Parse(value, NumberStyles.HexNumber);
                    }
                    else
                    {
                        RelMdbRegister = UInt16.Parse(value);
                    }
                }
                setting_values.Add(setting_key, RelMdbRegister);

                // Default is decimal 476
                PidMdbRegister = 476;
                setting_key = string.Format("Target{0}\\PidMdbRegister", target);
                if (Ini.Contains(setting_key))
                {
                    string value = Ini.Value(setting_key).ToUpper();
                    if (value.StartsWith("0X"))
                    {
                        value = value.Substring(2, value.Length - 2); // Remove prefix
                        PidMdbRegister = UInt16.Parse(value, NumberStyles.HexNumber);
                    }
                    else
                    {
                        PidMdbRegister = UInt16.Parse(value);
                    }
                }
                setting_values.Add(setting_key, PidMdbRegister);

                setting_key = string.Format("Target{0}\\ExtViewersDll", target);
                if (Ini.Contains(setting_key))
                {
                    // All spaces are removed, so a DLL path containing spaces is joined together.
                    // An absent key gives an empty array, never null.
                    string strDlls = Ini.Value(setting_key).Replace(" ", "");
                    ExtViewersDll = strDlls.Split(',');
                    for (uint i = 0; i < ExtViewersDll.Length; ++i)
                    {
                        ExtViewersDll[i] = ExtViewersDll[i].Trim();
                    }
                }
                else
                {
                    ExtViewersDll = new string[0];
                }
                setting_values.Add(setting_key, ExtViewersDll);

                // Usr Lgn passwords
                // NOTE: passwords CANNOT have white spaces
                ULPasswords = new string[]
                {
                    "", "", "", "" // Default: allow for multilang even if the .ini specifies no passwords
                };
                setting_key = string.Format("Target{0}\\ULPasswords", target);
                if (Ini.Contains(setting_key))
                {
                    string strPasswords = Ini.Value(setting_key);
                    // The passwords are split on commas, so a password cannot contain a comma.
                    // Only the spaces around each entry are trimmed.
                    string[] parts = strPasswords.Split(',');
                    for (uint i = 0; i < parts.Length; ++i)
                    {
                        parts[i] = parts[i].Trim();
                    }
                    int arrayLength = parts.Length;
                    if (arrayLength < 4)
                    {
                        arrayLength = 4;
                    }
                    ULPasswords = new string[arrayLength];
                    for (uint n = 0; n < arrayLength; ++n)
                    {
                        if (parts.Length > n)
                        {
                            ULPasswords[n] = parts[n];
                        }
                        else
                        {
                            ULPasswords[n] = "";
                        }
                    }
                }
                setting_values.Add(setting_key, ULPasswords);

                // User can elect a password to pass to UL functions
                ULAlgos = new PwdMode[ULPasswords.Length];
                setting_key = string.Format("Target{0}\\ULAlgos", target);
                if (Ini.Contains(setting_key))
                {
                    string strAlgos = Ini.Value(setting_key);
                    string[] parts = strAlgos.Split(',');
                    for (uint i = 0; i < parts.Length; ++i)
                    {
                        parts[i] = parts[i].Trim();
                    }
                    for (uint i = 0; i < parts.Length; ++i)
                    {
                        // An empty slot, such as the middle one in "A,,B", means NO_PASSWORD.
                        if (string.IsNullOrEmpty(parts[i]))
                        {
                            ULAlgos[i] = PwdMode.NO_PASSWORD;
                        }
                        else
                        {
                            try
                            {
                                // Enum.Parse is case-sensitive here and also accepts numeric
                                // strings. Any parse failure is rethrown with the list of allowed
                                // names.
                                ULAlgos[i] = (PwdMode)Enum.Parse(typeof(PwdMode), parts[i]);
                            }
                            catch
                            {
                                string values = string.Join(",", Enum.GetNames(typeof(PwdMode)));
                                throw new FormatException("Unknown ULAlgo " + parts[i] + ", value must be empty or in the list '" + values + "'");
                            }
                        }
                    }
                }
                else
                {
                    // Default
                    for (uint i = 0; i < ULAlgos.Length; ++i)
                    {
                        // Without the key, every slot asks the user for a string, including the
                        // padding slots added to ULPasswords.
                        ULAlgos[i] = PwdMode.ASK_STRING;
                    }
                }
                setting_values.Add(setting_key, ULAlgos);

                setting_key = string.Format("Target{0}\\ULCred", target);
                if (Ini.Contains(setting_key))
                {
                    // Only this credential is trimmed. It is stored as written; the decision about
                    // decryption is left to ULCredCrypted.
                    ULCred = Ini.Value(setting_key).Trim();
                }
                else
                {
                    ULCred = "";
                }
                setting_values.Add(setting_key, ULCred);

                setting_key = string.Format("Target{0}\\ULCredCrypted", target);
                ULCredCrypted = false; // Default
                if (Ini.Contains(setting_key))
                {
                    ULCredCrypted = Byte.Parse(Ini.Value(setting_key)) != 0;
                }
                setting_values.Add(setting_key, ULCredCrypted);

                setting_key = string.Format("Target{0}\\ULCredTime", target);
                // The value is read in milliseconds, although the key name is "ULCredTime" without
                // "Ms".
                ULCredTimeMs = 2000; // Default
                if (Ini.Contains(setting_key))
                {
                    ULCredTimeMs = UInt32.Parse(Ini.Value(setting_key));
                }
                setting_values.Add(setting_key, ULCredTimeMs);

                setting_key = string.Format("Target{0}\\ClrAlarmTime", target);
                ClrAlarmTime = 100; // Default: 100 ms
                if (Ini.Contains(setting_key))
                {
                    ClrAlarmTime = UInt32.Parse(Ini.Value(setting_key));
                }
                setting_values.Add(setting_key, ClrAlarmTime);

                setting_key = string.Format("Target{0}\\SwVersionSym", target);
                if (Ini.Contains(setting_key))
                {
                    SwVersionSym = Ini.Value(setting_key); // Format is SWLat_minor_major
                }
                else
                {
                    // An empty string, not null, means the symbol is not configured. The same
                    // holds for SwRepoSym and SwIdSym.
                    SwVersionSym = ""; // Not mandatory to specify it, non-empty only if JCommon used
                }
                setting_values.Add(setting_key, SwVersionSym);

                setting_key = string.Format("Target{0}\\SwRepoSym", target);
                if (Ini.Contains(setting_key))
                {
                    SwRepoSym = Ini.Value(setting_key); // Format is SWLat_svn_repo_Snapshot BUT last 2 digits are ZERO
                }
                else
                {
                    SwRepoSym = ""; // Not mandatory to specify it, non-empty only if JCommon used
                }
                setting_values.Add(setting_key, SwRepoSym);

                setting_key = string.Format("Target{0}\\SwIdSym", target);
                if (Ini.Contains(setting_key))
                {
                    SwIdSym = Ini.Value(setting_key); // Format is SWLat_MAJORL_MAJORH_MINOR where MAJORL and MAJORH are BYTES
                }
                else
                {
                    SwIdSym = ""; // Not mandatory to specify it, non-empty only if JCommon used
                }
                setting_values.Add(setting_key, SwIdSym);

                setting_key = string.Format("Target{0}\\DwarfExcludeCu", target);
                if (Ini.Contains(setting_key))
                {
                    // All spaces are removed before splitting, as for ExtViewersDll. An absent key
                    // gives an empty array.
                    string strCus = Ini.Value(setting_key).Replace(" ", "");
                    DwarfExcludeCu = strCus.Split(',');
                    for (uint i = 0; i < DwarfExcludeCu.Length; ++i)
                    {
                        DwarfExcludeCu[i] = DwarfExcludeCu[i].Trim();
                    }
                }
                else
                {
                    DwarfExcludeCu = new string[0];
                }
                setting_values.Add(setting_key, DwarfExcludeCu);

                setting_key = string.Format("Target{0}\\JEData", target);
                JEData = 0; // Default
                if (Ini.Contains(setting_key))
                {

                    // A hex prefix is required; a decimal address is rejected. An absent key
                    // leaves 0.
                    string strStartAddr = Ini.Value(setting_key).ToUpper();
                    if (strStartAddr.StartsWith("0X"))
                    {
                        strStartAddr = strStartAddr.Substring(2); // Remove prefix if present
                    }
                    else
                    {
                        // Wrong format
                        throw new FormatException(setting_key + " has to start with '0x' (hexadecimal)");
                    }
                    JEData = UInt32.Parse(strStartAddr, NumberStyles.HexNumber);
                }
                setting_values.Add(setting_key, JEData);

                setting_key = string.Format("Target{0}\\JDData", target);
                JDData = 0; // Default
                if (Ini.Contains(setting_key))
                {
                    string strStartAddr = Ini.Value(setting_key).ToUpper();
                    if (strStartAddr.StartsWith("0X"))
                    {
                        strStartAddr = strStartAddr.Substring(2); // Remove prefix if present
                    }
                    else
                    {
                        // Wrong format
                        throw new FormatException(setting_key + " has to start with '0x' (hexadecimal)");
                    }
                    JDData = UInt32.Parse(strStartAddr, NumberStyles.HexNumber);
                }
                setting_values.Add(setting_key, JDData);

                JSetEn = false; // Default: not available anyway
                setting_key = string.Format("Target{0}\\JSetEn", target);
                if (Ini.Contains(setting_key))
                {
                    // Only the exact value 1 enables JSet, unlike the crypted flags, where any
                    // nonzero value counts. "2" gives false.
                    JSetEn = Byte.Parse(Ini.Value(setting_key)) == 0x01;
                }
                setting_values.Add(setting_key, JSetEn);

                setting_key = string.Format("Target{0}\\TC2Delay", target);
                // The default is 50 ms decimal. A value in the file must be hex with a prefix, so
                // "0x32" is needed for 50 ms, and a plain "50" is rejected.
                TC2Delay = 50; // Default: 50ms
                if (Ini.Contains(setting_key))
                {
                    string strval = Ini.Value(setting_key).ToUpper();
                    if (strval.StartsWith("0X"))
                    {
                        strval = strval.Substring(2); // Remove prefix if present
                    }
                    else
                    {
                        // Wrong format
                        throw new FormatException(setting_key + " has to start with '0x' (hexadecimal)");
                    }
                    // For example, "0x64" gives 100 ms.
                    TC2Delay = UInt32.Parse(strval, NumberStyles.HexNumber);
                }
                setting_values.Add(setting_key, TC2Delay);
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a plain Exception with the key and the inner
                // message, including a duplicate key in setting_values. The original exception
                // type is not kept.
                throw new Exception("Key '" + setting_key + "' malformed" + " (" + ex.Message + ")");
            }
        }
    }
}
