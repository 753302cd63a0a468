/*
 * Loads an application's configuration from an INI source into a large set of readonly fields,
 * each keeping its declared default when its key is absent. The source is either a plain .ini file
 * or, when that is not found, a .zni counterpart that is decrypted to a stream first. The
 * constructor walks the Project, Working, Serial, Usb, Udp, FdCan and Hil keys in a fixed order.
 * It validates, clamps or rejects each value and records most resolved values under their key in
 * one dictionary, which the nested help, panel, fieldbus and target settings objects also receive.
 * Several keys fall back to values parsed earlier, so the order of the steps matters. Print and
 * ToString then render that dictionary as text, optionally filtered by key.
 */
using System;
using System.IO;
using Norlania;
using Norlania.Com;
using System.Collections.Generic;
using System.Text;
using Norlania;

/// <summary>
/// Every setting is a readonly field assigned only in the constructor, so an instance cannot change
/// once built. A key missing from the file leaves the field at its initializer or type default. A
/// malformed value aborts construction with an exception whose message starts with the offending
/// key.
/// </summary>
public class AppSettings
{
    /// <summary>
    /// Parsed INI content. It is kept as a field because the per-target settings are built from it
    /// after the main key-parsing block has finished.
    /// </summary>
    private IniFile Ini;
    /// <summary>
    /// When a plain file is loaded this is the absolute path of the .ini. When the encrypted path
    /// is taken it is replaced by the constructor argument with its extension changed to zni.
    /// </summary>
    public readonly string Filename;
    /// <summary>
    /// Directory of the absolute argument path. Relative values such as Project\UpdateFile and
    /// Working\DataViewersDir are resolved against it.
    /// </summary>
    public readonly string StartPath;
    /// <summary>
    /// True only when the settings were read from the decrypted zni stream rather than a plain .ini
    /// file.
    /// </summary>
    public readonly bool IsCrypted;

    /// <summary>
    /// When more than one language is configured this holds exactly one name per language, matched
    /// by position with ProjectLanguages. With a single language it holds whatever the key listed.
    /// </summary>
    public readonly string[] ProjectNames;
    public readonly string[] ProjectDescriptions;
    public readonly bool ProjectFuseTargets = true; // default is to have bits `or`ed
    public readonly string ProjectUpdateFile = "";
    public readonly UpdateFileFormat ProjectUpdateFileFormat = UpdateFileFormat.ARM_PLATFORM;
    public readonly bool ProjectUpdateFileCrypted; // when unpacked, might be .sfb & .scr containing encrypted .bin
    public readonly bool ProjectUseUpdateFileInfos;
    /// <summary>
    /// Language codes from a comma-separated key with all spaces removed, defaulting to a single
    /// "Ita" entry. Its length tells the names, descriptions, help entries, panels and targets how
    /// many per-language values to expect.
    /// </summary>
    public readonly string[] ProjectLanguages;
    public readonly string ProjectUpdatePassword = "";
    public readonly string ProjectDowngradePassword = "";
    public readonly string ProjectSupportWebsite = "www.support.example";
    public readonly string ProjectSupportEmail = "info@support.example";
    public readonly string ProjectAboutLogoFile = "";
    public readonly bool ProjectAboutLogoFileCrypted;
    public readonly string ProjectIcoFile = "";
    public readonly bool ProjectIcoFileCrypted;
    public readonly string ProjectWinTitle = "";
    public readonly string ProjectAppLogoFile = "";
    public readonly bool ProjectAppLogoFileCrypted;
    public readonly string ProjectManufactorLogoFile = "";
    public readonly bool ProjectManufactorLogoFileCrypted;
    public readonly bool ProjectEnableCrashReport = true; // enable effective catch of issues.
    /// <summary>
    /// Zero when the key is absent or not a valid ushort. In that case ProjectHelpEntries stays
    /// null instead of becoming an empty array.
    /// </summary>
    public readonly uint ProjectHelpNEntries;
    public readonly ProjectHelpEntry[] ProjectHelpEntries;
    /// <summary>
    /// Zero when the key is absent or invalid. ProjectPanelEntries is then left null, so readers
    /// must check for null rather than for length zero.
    /// </summary>
    public readonly uint ProjectPanelNEntries;
    public readonly PanelSettings[] ProjectPanelEntries;

    /// <summary>
    /// Read from Project\WebView2Path but never added to setting_values, so Print does not list it.
    /// </summary>
    public readonly string ProjectWebView2Path;
    public readonly string ProjectPanelArchive;
    public readonly bool ProjectPanelArchiveCrypted;

    public readonly bool ProjectObjTreeNotify;


    /// <summary>
    /// Taken from the mandatory Project\TargetNumber key, parsed as ushort, so it ranges from 0 to
    /// 65535. It also sizes Targets.
    /// </summary>
    public readonly uint ProjectTargetNumber;
    /// <summary>
    /// Slot i-1 holds the settings for target i. The slots are filled only at the very end of the
    /// constructor, after every other key has been parsed.
    /// </summary>
    public readonly Target.Settings[] Targets;

    public readonly bool WorkingUse32bitPar;
    public readonly bool WorkingUseExtUl;
    public readonly bool WorkingUseListChange;
    public readonly int WorkingWatchPollTime = 250; // time measured in ms
    public readonly short WorkingWatchPollN = 16; // max # of parameters acquired in a single exchange of polling
    public readonly short WorkingWatchNMax = 256; // max # of parameters watched
    public readonly int WorkingStatusPollTime = 250; // time measured in ms
    public readonly bool WorkingUse32bitTr;
    public readonly uint WorkingDataFlashEraseTimeout = 30; // 30 secs
    public readonly string WorkingDataViewersDir = "";
    public readonly bool WorkingUseDataViewers = true;
    public readonly bool WorkingUseRtTracing = true;            // enable Rt Tracing when available
    public readonly byte WorkingRtInfoMinUl = 2;
    public readonly bool WorkingUseRtInfo2;
    public readonly bool WorkingUseTCfg2;
    public readonly bool WorkingUseTStat2;
    public readonly bool WorkingExpandPtrs;
    /// <summary>
    /// Left at the enum's default value unless Working\RtcFormat names one of the four accepted
    /// formats.
    /// </summary>
    public readonly StatusDataRtcFormat WorkingRtcFormat;
    public readonly byte WorkingRtcSetMinUl = 10;
    public readonly byte WorkingReinitNTry = 10; // number of times that will be repeated this.TargetGetParameters() when RT End-of-App
    public readonly uint WorkingReinitMs = 500; // wait in ms between two repeated attempts of this.TargetGetParameters()
    public readonly bool WorkingUseStatusPreset2;
    public readonly byte WorkingStatusPresetMinUl = 3; // STATUS preset minimum ul
    public readonly byte WorkingStatusSaveMinUl = 3; // STATUS ram to eeprom copy minimum ul
    public readonly byte WorkingStatusDumpMinUl = 1; // STATUS eeprom value minimum ul
    public readonly byte WorkingStatusRestoreMinUl = 3; // STATUS eeprom value minimum ul
    public readonly byte WorkingStatusFormatMinUl = 3; // STATUS eeprom value minimum ul
    public readonly byte WorkingStatusUsrAlrMinUl = 3; // STATUS find eeprom value in USR ALARM fifo minimum ul
    public readonly byte WorkingStatusUsrEvtMinUl = 3; // STATUS find eeprom value in USR EVENT LOG fifo minimum ul
    public readonly byte WorkingStatusClrInfoMinUl = 2; // STATUS clear RT information minimum ul
    public readonly byte WorkingStatusRebootMinUl = 1; // STATUS reboot
    public readonly byte WorkingStatusGoBtlMinUl = 3; // STATUS go to bootloader
    public readonly byte WorkingOemPresetMinUl = 3;  // Oem preset Ul minimum
    public readonly byte WorkingParInfoDisplayMinUl = 3;  // Displayed na attribute to be also minimum Ul
    /// <summary>
    /// Like the other byte minimum levels with no initializer, this is 0 when its key is absent.
    /// </summary>
    public readonly byte WorkingDataViewerSaveMinUl;  // Data viewer save functionalities minimum Ul
    public readonly byte WorkingDataViewerOptionMinUl;  // Data viewer buttons minimum Ul
    public readonly bool WorkingDetachWks;
    public readonly byte WorkingReadParN = 1; // # of parameters transferred simultaneously when reading
    public readonly bool WorkingSaveParName;
    public readonly byte WorkingEditDataViewersMinUl; // UL minimum set to be able to edit the data viewers
    /// <summary>
    /// When Working\NewWksMinUl is absent this copies WorkingEditDataViewersMinUl rather than
    /// staying 0. That is why EditDataViewersMinUl is parsed first.
    /// </summary>
    public readonly byte WorkingNewWksMinUl; // UL minimum set to be able to modify the new worksheet
    public readonly bool WorkingHideConsole;
    public readonly string WorkingServerCmdSep = "__READY__"; // Default separator standard but can be customized in the project
    public readonly byte WorkingParSaveMinUl; // min user level to parameter save
    public readonly byte WorkingParLoadMinUl; // min user level to parameter load
    public readonly byte WorkingCfgSaveMinUl = 9; // min user level to cfg save
    public readonly byte WorkingCfgLoadMinUl = 9; // min user level to cfg load
    public readonly bool WorkingCfgUseUlWdg = true; // use the target UL fields in cfg files
    public readonly bool WorkingUseSearchPar;
    public readonly bool WorkingReadProcId;
    public readonly bool WorkingReadOemData;
    public readonly bool WorkingReadParInfoData;
    public readonly bool WorkingUseGoBoot;
    public readonly bool WorkingEnParNotDef;
    public readonly bool WorkingEnParCompare;
    public readonly bool WorkingEnPlot;
    public readonly bool WorkingEnLogger;
    /// <summary>
    /// The constructor rejects any INI value above 255 with an exception rather than clamping it.
    /// </summary>
    public readonly uint WorkingStatusDataNByte = 255; // # bytes used for status preset and save operations
    public readonly uint WorkingUlTimeout = 500; // ms received at every correct UL command. WARNING can't be longer than Status poll time!
    public readonly bool WorkingBtlCmdExt;
    public readonly bool WorkingUseSeed;
    public readonly uint WorkingUlLibCrc = 0x12345678; // default value, useless since it should be always transferred via com, used to stamp PC version in UL
    public readonly ComV3.CryptoMode WorkingComCryptoMode = ComV3.CryptoMode.NONE; // Enable crypted sessions
    public readonly bool WorkingAllowComDebug = true;  // switch off to disable control commands (read mem, write par...)
    public readonly bool WorkingUseCanopenViewer;  // switch off to disable canopen dataviewer
    /// <summary>
    /// Each serial configuration is replaced as a whole by a new SerialSettings built from the INI
    /// string when its key is present; otherwise the "8-N-2" instance created here remains.
    /// </summary>
    public readonly SerialSettings SerialConfig = new SerialSettings("8-N-2"); // COMM serial port configuration
    public readonly SerialSettings SerialBtlConfig = new SerialSettings("8-N-2"); // BTL serial port configuration
    public readonly bool SerialEnable = true; // enable Serial communication modality
    public readonly int SerialSpeed = 115200; // COMM serial port bits per second
    public readonly int SerialBtlSpeed = 57600; // BTL serial port bits per second
    /// <summary>
    /// The constructor always assigns this field, either from Serial\HiSpeed or by copying
    /// SerialSpeed when that key is absent.
    /// </summary>
    public readonly int SerialHiSpeed = 115200; // COMM serial port bits per second for the highspeed
    /// <summary>
    /// Always assigned by the constructor, either from Serial\BtlHiSpeed or by copying
    /// SerialBtlSpeed.
    /// </summary>
    public readonly int SerialBtlHiSpeed = 115200; // BTL serial port bits per second for the highspeed
    /// <summary>
    /// Values read for this and the other Retries keys are raised to at least 1. Text that does not
    /// parse keeps the default without raising an error.
    /// </summary>
    public readonly short SerialRetries = 5; // attempts before failing a message
    public readonly int SerialMinWaitMs = 10; // ms of minimum delay between one serial exchange and another
    /// <summary>
    /// Zero when Serial\InterNBit is absent or not a valid ushort.
    /// </summary>
    public readonly int SerialInterNBit; // number of bits that will have to pass at a low level before a new frame is started
    public readonly bool SerialFrame4A;  // Select which bytes are to be used as frame identificator among 0x2A and 0x4A
    public readonly bool SerialPreLen; // uses 2-byte preamble
    public readonly short SerialTracingNByte = 1024; // RT tracing data size used whenever RS232 is used
    public readonly short SerialBtlDownloadNByte = 1024;
    public readonly bool SerialAllowUpdate = true; // False hides the option to firmware update unless the project is the corresponding bootloader

    public readonly bool UsbEnable; // enable usb communication modality
    /// <summary>
    /// Read from the INI as bare hexadecimal digits, for example "a7ca". A value written with a 0x
    /// prefix fails to parse and the default is kept.
    /// </summary>
    public readonly ushort UsbVid = 0xa7ca; // USB vendor id
    public readonly ushort UsbPid = 0x0001; // USB product id
    public readonly short UsbTracingNByte = 512; // RT tracing data size used whenever USB is used
    public readonly short UsbBtlDownloadNByte = 512;
    public readonly short UsbRetries = 3; // attempts before failing a message
    public readonly int UsbMinWaitMs = 10; // ms of minimum delay between one serial exchange and another
    public readonly bool UsbAllowUpdate = true; // False hides the option to firmware update unless the project is the corresponding bootloader

    public readonly bool UdpEnable; // enable udp communication modality
    /// <summary>
    /// Read as a decimal ushort. Invalid text keeps 25113.
    /// </summary>
    public readonly ushort UdpPort = 25113;
    public readonly short UdpTracingNByte = 1024; // RT tracing data size used whenever UDP/IP is used
    public readonly short UdpBtlDownloadNByte = 1024;
    public readonly short UdpRetries = 3; // attempts before failing a message
    public readonly int UdpMinWaitMs = 20; // ms of minimum delay between one serial exchange and another
    public readonly bool UdpAllowUpdate = true; // False hides the option to firmware update unless the project is the corresponding bootloader

    public readonly bool FdCanEnable = false; // Enable CAN-FD transport mode. Default off; opt-in via [FdCan] section.
    public readonly ComV3.BAUDRATE_CODE FdCanBaudrate = ComV3.BAUDRATE_CODE.CAN_1000k; // user space (not yet in application mode)
    public readonly ComV3.BAUDRATE_CODE FdCanBtlBaudrate = ComV3.BAUDRATE_CODE.CAN_1000k; // FDCAN // boot space (already in boot mode)
    public readonly bool FdCanMsgBaseExt; // Extended id when positive
    public readonly short FdCanTracingNByte = 224;
    public readonly short FdCanBtlDownloadNByte = 224;
    public readonly short FdCanRetries = 3;
    public readonly int FdCanMinWaitMs = 20;
    /// <summary>
    /// Both bases can be set at once from FdCan\MsgBase, or each one separately from
    /// FdCan\MsgBaseTx and FdCan\MsgBaseRx.
    /// </summary>
    public readonly uint FdCanMsgBaseTx = 0x780; // outbound msg id base (host->slave)
    public readonly uint FdCanMsgBaseRx = 0x780; // inbound msg id base (slave->host)
    public readonly bool FdCanAllowUpdate = true;
    public readonly bool FdCanAskForNodeId = true; // interactive: ask for the node id at connection
    public readonly byte FdCanNodeIdMin = 0; // SDO Node-ID range, clamped to [0, 126]
    public readonly byte FdCanNodeIdMax = 126;
    /// <summary>
    /// Replaced only by a name matching a defined MsgCanFdAdapterType member, ignoring case.
    /// Anything else throws.
    /// </summary>
    public readonly MsgCanFdAdapterType FdCanAdapter = MsgCanFdAdapterType.IXXAT;

    public readonly byte HilUpdateMinUl = 3; // FW update minimum Ul
    public readonly byte HilToolMinUl = 3; // show HIL tool minimum Ul
    public readonly ushort HilDwResetDelay = 5000;
    /// <summary>
    /// Decides whether the parameter keys are read at all. Param and Param2 read Hil\ConfigParN and
    /// Hil\ConfigParValues, and only Param2 also reads Hil\ConfigParUlN.
    /// </summary>
    public readonly HilConfigMode HilConfigMode;
    public readonly ushort HilConfigParN;
    public readonly ushort HilConfigParUlN;
    /// <summary>
    /// One value per comma-separated entry of Hil\ConfigParValues. It stays null unless the mode is
    /// Param or Param2 and the key is present.
    /// </summary>
    public readonly short[] HilConfigParValues;
    /// <summary>
    /// Sized to match HilConfigParValues, one fieldbus info per value, each built with its 1-based
    /// index.
    /// </summary>
    public readonly HilFieldbusInfo[] HilFbs;
    public readonly int HilOemProtoClassOfs = -1; // byte offset of GPP_PROTO_CLASS in parupd payload; -1 : skip stamping
    public readonly bool HilShowIpAddr;
    public readonly bool HilNetx52ReqDisable;
    /// <summary>
    /// Maps each INI key, written as section\name, to its resolved value; Print reads it.
    /// Dictionary.Add throws on a repeated key, so each key may be recorded only once. This
    /// includes keys added by the nested settings constructors that receive this same dictionary.
    /// </summary>
    private Dictionary<string, object> setting_values = new Dictionary<string, object>();
    /// <summary>
    /// The explicit values 1 and 2 let a numeric Project\UiMode such as "2" parse as UI2 through
    /// Enum.TryParse.
    /// </summary>
    public enum UiMode { UI = 1, UI2 = 2 }
    public readonly UiMode ProjectUiMode = UiMode.UI;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="appfile">path to file containing Settings (plain or crypted)</param>
    public AppSettings(string appfile)
    {
        // Step 1: parse IniFile
        this.Filename = Path.GetFullPath(appfile);
        // StartPath is derived from the absolute path here, so it stays the argument's directory
        // even when the zni fallback later replaces Filename.
        this.StartPath = Path.GetDirectoryName(this.Filename);
        string fext = Path.GetExtension(this.Filename);
        // The extension test is an exact, case-sensitive string comparison. A file named
        // Application.INI is therefore not taken as plain and falls through to the zni lookup.
        if (File.Exists(this.Filename) && fext == ".ini")
        {
            try
            {
                // A parse failure is rethrown with the file path prefixed. Only the inner
                // exception's message is kept, not the exception itself.
                this.Ini = new IniFile(this.Filename);
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing '" + this.Filename + "': " + ex.Message);
            }
            this.IsCrypted = false;
        }
        else
        {
            // Uses the argument as given rather than the absolute path, so a relative argument
            // stays relative. Path.ChangeExtension supplies the dot, so "cfg/Application.ini"
            // becomes "cfg/Application.zni".
            this.Filename = Path.ChangeExtension(appfile, "zni");
            if (System.IO.File.Exists(this.Filename))
            {
                // CrUA is tried first, and CrUD is used only when CrUA returns null.
                Stream dec = CrUA.Decrypt(this.Filename);
                if (dec == null) dec = CrUD.Decrypt(this.Filename);
                try
                {
                    this.Ini = new IniFile(dec);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error parsing '" + this.Filename + "': " + ex.Message);
                }
                dec.Close();
                this.IsCrypted = true;
            }
            else throw new Exception("Can't find Application.ini");
        }

        // Step 2: assign settings from ini-file
        string curKey = "";
        // curKey is set before each key is read, so the catch at the end can name the failing key.
        // Failures inside nested constructors, such as help entries or fieldbus infos, are
        // reported under whatever key was set just before them.
        try
        {
            // Scratch values shared by every key below as TryParse outputs and loop counters. Each
            // use reassigns them, so no value carries over from one key to the next.
            uint u32 = 0;
            ushort u16 = 0;
            short i16 = 0;

            // Project\\Languages => *
            curKey = "Project\\Languages";
            if (this.Ini.Contains(curKey))
            {
                // Spaces are removed everywhere, not only at the ends, so "Ita, Eng" yields
                // {"Ita","Eng"}. The Trim that follows then only strips tabs and other whitespace.
                string key_val = this.Ini.Value(curKey).Replace(" ", "");
                string[] ary = key_val.Split(',');
                for (u32 = 0; u32 < ary.Length; u32++) ary[u32] = ary[u32].Trim();
                this.ProjectLanguages = ary;
            }
            else
            {
                this.ProjectLanguages = new string[1] { "Ita" };
            }
            // Languages are parsed before everything else because Names, Descriptions, help
            // entries, panels and targets all depend on ProjectLanguages.Length.
            this.setting_values.Add(curKey, this.ProjectLanguages);

            // Project\\Names => []
            curKey = "Project\\Names";
            // Read without the Contains check used by most keys. The value is split on commas and
            // each part trimmed at its ends only, so "My Tool, Mein Tool" keeps the inner spaces
            // of both names.
            string key_val2 = this.Ini.Value(curKey);
            string[] ary2 = key_val2.Split(',');
            for (u32 = 0; u32 < ary2.Length; u32++) ary2[u32] = ary2[u32].Trim();
            // With two languages, "A, B, C" becomes {"A","B"}. A lone "A" fails inside
            // CheckLanguageArray and is reported as a malformed Project\Names.
            ary2 = AppSettings.CheckLanguageArray(this.ProjectLanguages.Length, ary2);
            this.ProjectNames = ary2;
            this.setting_values.Add(curKey, this.ProjectNames);

            // Project\\Descriptions
            curKey = "Project\\Descriptions";
            string key_val3 = this.Ini.Value(curKey);
            string[] ary3 = key_val3.Split(',');
            for (u32 = 0; u32 < ary3.Length; u32++) ary3[u32] = ary3[u32].Trim();
            // Same per-language rule as the names: with N languages at least N comma-separated
            // descriptions are required, and any extra ones are dropped.
            ary3 = AppSettings.CheckLanguageArray(this.ProjectLanguages.Length, ary3);
            this.ProjectDescriptions = ary3;
            this.setting_values.Add(curKey, this.ProjectDescriptions);

            // Project\\TargetNumber: MANDATORY
            curKey = "Project\\TargetNumber";
            if (this.Ini.Contains(curKey))
            {
                string val = this.Ini.Value(curKey);
                // "70000" or "abc" fails ushort.TryParse and throws. "0" is accepted and later
                // produces an empty Targets array.
                if (ushort.TryParse(val, out u16))
                {
                    this.ProjectTargetNumber = (uint)u16;
                }
                else
                {
                    throw new Exception(string.Format("'{0}' is invalid", val));
                }
            }
            else
            {
                // A missing key also throws. The catch turns both cases into
                // "[Project\TargetNumber] malformed:" followed by this message.
                throw new Exception("Key missing");
            }
            this.setting_values.Add(curKey, this.ProjectTargetNumber);
            // Allocated here, before any other key is parsed, and filled after the try block, so
            // every slot depends on ProjectTargetNumber being final at this point.
            this.Targets = new Target.Settings[this.ProjectTargetNumber];

            // Project\\FuseTargets
            curKey = "Project\\FuseTargets";
            // Boolean keys throughout are numeric and read with byte.Parse, which accepts 0 to
            // 255. "0" is false and any other accepted number is true, while "true", "-1" or "256"
            // throw and abort construction.
            if (this.Ini.Contains(curKey)) this.ProjectFuseTargets = byte.Parse(this.Ini.Value(curKey)) > 0;
            this.setting_values.Add(curKey, this.ProjectFuseTargets);

            // Project\\UpdateFile
            curKey = "Project\\UpdateFile";
            if (this.Ini.Contains(curKey)) this.ProjectUpdateFile = Path.Combine(this.StartPath, this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.ProjectUpdateFile);

            // Project\\UseUpdateFileInfos
            curKey = "Project\\UseUpdateFileInfos";
            if (this.Ini.Contains(curKey)) this.ProjectUseUpdateFileInfos = (byte.Parse(this.Ini.Value(curKey)) > 0);
            this.setting_values.Add(curKey, this.ProjectUseUpdateFileInfos);

            // Project\\UpdateFileCrypted
            curKey = "Project\\UpdateFileCrypted";
            if (this.Ini.Contains(curKey)) this.ProjectUpdateFileCrypted = (byte.Parse(this.Ini.Value(curKey)) > 0);
            this.setting_values.Add(curKey, this.ProjectUpdateFileCrypted);

            // Project\\UpdateFileFormat
            curKey = "Project\\UpdateFileFormat";
            if (this.Ini.Contains(curKey)) {
                // The value is upper-cased before matching, so "spkg" and "Spkg" both select SPKG.
                // Any name not listed throws, and an absent key keeps ARM_PLATFORM.
                string val = this.Ini.Value(curKey).ToUpper();
                switch (val) {
                    case "NONE":
                        this.ProjectUpdateFileFormat = UpdateFileFormat.NONE;
                        break;
                    case "CM4":
                        // CM4 maps to ARM_PLATFORM, the same value the field starts with.
                        this.ProjectUpdateFileFormat = UpdateFileFormat.ARM_PLATFORM;
                        break;
                    case "SPKG":
                    // The next two labels share the SPKG branch, so configuration files using
                    // these names load the same format.
                    case "CMX":      // legacy alias
                    case "F28388":   // legacy alias
                        this.ProjectUpdateFileFormat = UpdateFileFormat.SPKG;
                        break;
                    case "PKG2":
                        this.ProjectUpdateFileFormat = UpdateFileFormat.PKG2;
                        break;
                    default:
                        throw new Exception("Unknown update file format '" + val + "'; allowed values are: NONE, CM4, SPKG, PKG2 (CMX and F28388 are legacy aliases of SPKG)");
                }
            }
            this.setting_values.Add(curKey, this.ProjectUpdateFileFormat);

            // Project\\UpdatePassword
            curKey = "Project\\UpdatePassword";
            if (this.Ini.Contains(curKey)) this.ProjectUpdatePassword = this.Ini.Value(curKey);
            this.setting_values.Add(curKey, this.ProjectUpdatePassword);

            // Project\\DowngradePassword
            curKey = "Project\\DowngradePassword";
            if (this.Ini.Contains(curKey)) this.ProjectDowngradePassword = this.Ini.Value(curKey);
            this.setting_values.Add(curKey, this.ProjectDowngradePassword);

            // Project\\SupportWebsite
            curKey = "Project\\SupportWebsite";
            if (this.Ini.Contains(curKey)) this.ProjectSupportWebsite = this.Ini.Value(curKey);
            this.setting_values.Add(curKey, this.ProjectSupportWebsite);

            // Project\\SupportEmail
            curKey = "Project\\SupportEmail";
            if (this.Ini.Contains(curKey)) this.ProjectSupportEmail = this.Ini.Value(curKey);
            this.setting_values.Add(curKey, this.ProjectSupportEmail);

            // Project\\AboutLogoFile
            curKey = "Project\\AboutLogoFile";
            // Logo and icon paths are stored exactly as written, without being resolved against
            // StartPath as UpdateFile is.
            if (this.Ini.Contains(curKey)) this.ProjectAboutLogoFile = this.Ini.Value(curKey);
            this.setting_values.Add(curKey, this.ProjectAboutLogoFile);

            // Project\\AboutLogoFileCrypted
            curKey = "Project\\AboutLogoFileCrypted";
            if (this.Ini.Contains(curKey)) this.ProjectAboutLogoFileCrypted = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.ProjectAboutLogoFileCrypted);

            // Project\\IcoFile
            curKey = "Project\\IcoFile";
            if (this.Ini.Contains(curKey)) this.ProjectIcoFile = this.Ini.Value(curKey);
            this.setting_values.Add(curKey, this.ProjectIcoFile);

            // Project\\IcoFileCrypted
            curKey = "Project\\IcoFileCrypted";
            if (this.Ini.Contains(curKey)) this.ProjectIcoFileCrypted = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.ProjectIcoFileCrypted);

            // Project\\WinTitle
            curKey = "Project\\WinTitle";
            // When the key is absent a fixed default title is assigned here instead of the empty
            // initializer. A present but empty value keeps the empty string.
            if (this.Ini.Contains(curKey)) this.ProjectWinTitle = this.Ini.Value(curKey);
            else this.ProjectWinTitle = "NorlaniaV3";
            this.setting_values.Add(curKey, this.ProjectWinTitle);

            // Project\\AppLogoFile
            curKey = "Project\\AppLogoFile";
            if (this.Ini.Contains(curKey)) this.ProjectAppLogoFile = this.Ini.Value(curKey);
            this.setting_values.Add(curKey, this.ProjectAppLogoFile);

            // Project\\AppLogoFileCrypted
            curKey = "Project\\AppLogoFileCrypted";
            if (this.Ini.Contains(curKey)) this.ProjectAppLogoFileCrypted = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.ProjectAppLogoFileCrypted);

            // Project\\ManufactorLogoFile
            curKey = "Project\\ManufactorLogoFile";
            if (this.Ini.Contains(curKey)) this.ProjectManufactorLogoFile = this.Ini.Value(curKey);
            this.setting_values.Add(curKey, this.ProjectManufactorLogoFile);

            // Project\\ManufactorLogoFileCrypted
            curKey = "Project\\ManufactorLogoFileCrypted";
            if (this.Ini.Contains(curKey)) this.ProjectManufactorLogoFileCrypted = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.ProjectManufactorLogoFileCrypted);

            // Project\\EnableCrashReport
            curKey = "Project\\EnableCrashReport";
            if (this.Ini.Contains(curKey)) this.ProjectEnableCrashReport = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.ProjectEnableCrashReport);

            // Project\\HelpNEntries
            curKey = "Project\\HelpNEntries";
            // An invalid count is ignored silently and leaves zero rather than throwing, and zero
            // skips building any help entries.
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), out u16)) this.ProjectHelpNEntries = (uint)u16;
            this.setting_values.Add(curKey, this.ProjectHelpNEntries);
            if (this.ProjectHelpNEntries > 0)
            {
                this.ProjectHelpEntries = new ProjectHelpEntry[this.ProjectHelpNEntries];
                for (u32 = 0; u32 < this.ProjectHelpNEntries; u32++)
                {
                    // Entries are numbered from 1, so array slot u32 is built for entry u32+1.
                    // Each constructor receives the language count and the shared dictionary, and
                    // any error it raises is reported under Project\HelpNEntries.
                    this.ProjectHelpEntries[u32] = new ProjectHelpEntry(this.ProjectLanguages.Length, Ini, u32 + 1, this.setting_values);
                }
            }

            // Project\\PanelNEntries
            curKey = "Project\\PanelNEntries";
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), out u16)) this.ProjectPanelNEntries = (uint)u16;
            this.setting_values.Add(curKey, this.ProjectPanelNEntries);
            if (this.ProjectPanelNEntries > 0)
            {
                this.ProjectPanelEntries = new PanelSettings[this.ProjectPanelNEntries];
                for (u32 = 0; u32 < this.ProjectPanelNEntries; u32++)
                {
                    // Same 1-based numbering as the help entries. Panel construction errors are
                    // reported under Project\PanelNEntries, the last key set.
                    this.ProjectPanelEntries[u32] = new PanelSettings(this.ProjectLanguages.Length, Ini, u32 + 1, this.setting_values);
                }
            }

            // Project\\PanelArchive
            curKey = "Project\\PanelArchive";
            if (this.Ini.Contains(curKey)) this.ProjectPanelArchive = this.Ini.Value(curKey);
            this.setting_values.Add(curKey, this.ProjectPanelArchive);

            // Project\\PanelArchiveCrypted
            curKey = "Project\\PanelArchiveCrypted";
            // Like the logo flags, this only records whether the archive named by
            // Project\PanelArchive is stored encrypted. The archive path itself is kept exactly as
            // written.
            if (this.Ini.Contains(curKey)) this.ProjectPanelArchiveCrypted = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.ProjectPanelArchiveCrypted);

            // Project\\ObjTreeNotify
            curKey = "Project\\ObjTreeNotify";
            if (this.Ini.Contains(curKey)) this.ProjectObjTreeNotify = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.ProjectObjTreeNotify);
            curKey = "Project\\WebView2Path";
            if (this.Ini.Contains(curKey)) this.ProjectWebView2Path = this.Ini.Value(curKey);

            curKey = "Project\\UiMode";
            // This Enum.TryParse overload is case-sensitive and also accepts numbers. "UI2" or "2"
            // gives UI2, while "ui2" fails and falls back to UI instead of throwing.
            if (this.Ini.Contains(curKey) && !Enum.TryParse(this.Ini.Value(curKey), out this.ProjectUiMode)) this.ProjectUiMode = UiMode.UI;
            this.setting_values.Add(curKey, this.ProjectUiMode);

            // Working\\StatusPollTime
            curKey = "Working\\StatusPollTime";
            // Non-numeric values or values outside 0 to 65535 are ignored, and the 250 ms default
            // stays.
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), out u16)) this.WorkingStatusPollTime = (int)u16;
            this.setting_values.Add(curKey, this.WorkingStatusPollTime);

            // Working\\WatchPollTime
            curKey = "Working\\WatchPollTime";
            // There is no Contains check before this read. Any value ushort.TryParse rejects
            // leaves the 250 ms default.
            if (ushort.TryParse(this.Ini.Value(curKey), out u16)) this.WorkingWatchPollTime = (int)u16;
            this.setting_values.Add(curKey, this.WorkingWatchPollTime);

            // Working\\WatchPollN
            curKey = "Working\\WatchPollN";
            // Parsed as ushort and then cast to short for storage. Invalid text keeps 16.
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), out u16)) this.WorkingWatchPollN = (short)u16;
            this.setting_values.Add(curKey, this.WorkingWatchPollN);

            // Working\\WatchNMax
            curKey = "Working\\WatchNMax";
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), out u16)) this.WorkingWatchNMax = (short)u16;
            this.setting_values.Add(curKey, this.WorkingWatchNMax);

            // Working\\DataFlashEraseTimeout
            curKey = "Working\\DataFlashEraseTimeout";
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), out u16)) this.WorkingDataFlashEraseTimeout = (uint)u16;
            this.setting_values.Add(curKey, this.WorkingDataFlashEraseTimeout);

            // Working\\DataViewersDir
            curKey = "Working\\DataViewersDir";
            string dirVal = null;
            if (this.Ini.Contains(curKey))
            {
                // A relative directory is joined to StartPath. An absolute one is used as written.
                dirVal = Path.Combine(this.StartPath, this.Ini.Value(curKey));
                if (Directory.Exists(dirVal)) {
                    this.WorkingDataViewersDir = dirVal;
                }
                else {
                    this.WorkingDataViewersDir = this.StartPath;
                }
            }
            else
            {
                this.WorkingDataViewersDir = this.StartPath;
            }
            // The final value is settled here. With the key present it becomes the absolute form
            // of the joined path, for example StartPath C:\app with "viewers" gives
            // C:\app\viewers. Otherwise it is StartPath.
            if (!this.Ini.Contains(curKey) || string.IsNullOrEmpty(dirVal)) this.WorkingDataViewersDir = this.StartPath;
            else this.WorkingDataViewersDir = Path.GetFullPath(dirVal);
            this.setting_values.Add(curKey, this.WorkingDataViewersDir);

            // Working\\RtInfoMinUl
            curKey = "Working\\RtInfoMinUl";
            // Minimum-level keys like this one are plain bytes from 0 to 255 with no clamping.
            // Non-numeric text throws and aborts construction.
            if (this.Ini.Contains(curKey)) this.WorkingRtInfoMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingRtInfoMinUl);

            // Working\\Use32bitPar
            curKey = "Working\\Use32bitPar";
            if (this.Ini.Contains(curKey)) this.WorkingUse32bitPar = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUse32bitPar);

            // Working\\UseExtUl
            curKey = "Working\\UseExtUl";
            if (this.Ini.Contains(curKey)) this.WorkingUseExtUl = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseExtUl);

            // Working\\UseListChange
            curKey = "Working\\UseListChange";
            if (this.Ini.Contains(curKey)) this.WorkingUseListChange = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseListChange);

            // Working\\UseDataViewers
            curKey = "Working\\UseDataViewers";
            if (this.Ini.Contains(curKey)) this.WorkingUseDataViewers = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseDataViewers);

            // Working\\UseRtTracing
            curKey = "Working\\UseRtTracing";
            if (this.Ini.Contains(curKey)) this.WorkingUseRtTracing = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseRtTracing);

            // Working\\ParSaveMinUl
            curKey = "Working\\ParSaveMinUl";
            // Save and load minimum levels default to 0 when absent, unlike the cfg levels below,
            // which default to 9.
            if (this.Ini.Contains(curKey)) this.WorkingParSaveMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingParSaveMinUl);

            // Working\\ParLoadMinUl
            curKey = "Working\\ParLoadMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingParLoadMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingParLoadMinUl);

            // Working\\CfgSaveMinUl
            curKey = "Working\\CfgSaveMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingCfgSaveMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingCfgSaveMinUl);

            // Working\\CfgLoadMinUl
            curKey = "Working\\CfgLoadMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingCfgLoadMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingCfgLoadMinUl);

            // Working\\CfgUseUlWdg
            curKey = "Working\\CfgUseUlWdg";
            if (this.Ini.Contains(curKey)) this.WorkingCfgUseUlWdg = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingCfgUseUlWdg);

            // Working\\EnParNotDef
            curKey = "Working\\EnParNotDef";
            if (this.Ini.Contains(curKey)) this.WorkingEnParNotDef = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingEnParNotDef);

            // Working\\EnParCompare
            curKey = "Working\\EnParCompare";
            if (this.Ini.Contains(curKey)) this.WorkingEnParCompare = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingEnParCompare);

            // Working\\Use32bitTr
            curKey = "Working\\Use32bitTr";
            if (this.Ini.Contains(curKey)) this.WorkingUse32bitTr = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUse32bitTr);

            // Working\\UseRtInfo2
            curKey = "Working\\UseRtInfo2";
            if (this.Ini.Contains(curKey)) this.WorkingUseRtInfo2 = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseRtInfo2);

            // Working\\UseTCfg2
            curKey = "Working\\UseTCfg2";
            if (this.Ini.Contains(curKey)) this.WorkingUseTCfg2 = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseTCfg2);

            // Working\\UseTStat2
            curKey = "Working\\UseTStat2";
            if (this.Ini.Contains(curKey)) this.WorkingUseTStat2 = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseTStat2);

            // Working\\ExpandPtrs
            curKey = "Working\\ExpandPtrs";
            if (this.Ini.Contains(curKey)) this.WorkingExpandPtrs = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingExpandPtrs);

            // Working\\RtcSetMinUl
            curKey = "Working\\RtcSetMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingRtcSetMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingRtcSetMinUl);

            // Working\\RtcFormat
            curKey = "Working\\RtcFormat";
            if (this.Ini.Contains(curKey))
            {
                // The value is upper-cased, so "bcd_16byte" is accepted. An unknown name throws,
                // and an absent key leaves the enum default.
                string val = this.Ini.Value(curKey).ToUpper();
                switch (val)
                {
                    case "NONE": this.WorkingRtcFormat = StatusDataRtcFormat.None; break;
                    case "NS_32BIT": this.WorkingRtcFormat = StatusDataRtcFormat.Ns_32bit; break;
                    case "BIN_16BYTE": this.WorkingRtcFormat = StatusDataRtcFormat.Bin_16byte; break;
                    case "BCD_16BYTE": this.WorkingRtcFormat = StatusDataRtcFormat.Bcd_16byte; break;
                    default:
                        throw new Exception(string.Format("Unknown Rtc data format {0}; allowed values are: NONE, NS_32BIT, BIN_16BYTE, BCD_16BYTE", val));
                }
            }
            this.setting_values.Add(curKey, this.WorkingRtcFormat);

            // Working\\UseStatusPreset2
            curKey = "Working\\UseStatusPreset2";
            if (this.Ini.Contains(curKey)) this.WorkingUseStatusPreset2 = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseStatusPreset2);

            // Working\\ReinitNTry
            curKey = "Working\\ReinitNTry";
            if (this.Ini.Contains(curKey)) 
            { 
                // Clamped to 5..100: "3" becomes 5 and "200" becomes 100. "300" exceeds a byte and
                // throws before clamping is reached.
                this.WorkingReinitNTry = byte.Parse(this.Ini.Value(curKey));
                if (this.WorkingReinitNTry < 5) this.WorkingReinitNTry = 5;
                if (this.WorkingReinitNTry > 100) this.WorkingReinitNTry = 100;
            }
            this.setting_values.Add(curKey, this.WorkingReinitNTry);

            // Working\\ReinitMs
            curKey = "Working\\ReinitMs";
            if (this.Ini.Contains(curKey)) 
            {
                // Clamped to 250..30000 ms: "100" becomes 250 and "60000" becomes 30000. Negative
                // text fails uint.Parse and throws.
                this.WorkingReinitMs = uint.Parse(this.Ini.Value(curKey));
                if (this.WorkingReinitMs < 250) this.WorkingReinitMs = 250;
                if (this.WorkingReinitMs > 30000) this.WorkingReinitMs = 30000;
            }
            this.setting_values.Add(curKey, this.WorkingReinitMs);
			
			// Working\\StatusPresetMinUl
			curKey = "Working\\StatusPresetMinUl";
			if (this.Ini.Contains(curKey)) this.WorkingStatusPresetMinUl = byte.Parse(this.Ini.Value(curKey));
			this.setting_values.Add(curKey, this.WorkingStatusPresetMinUl);
			
			// Working\\StatusSaveMinUl
			curKey = "Working\\StatusSaveMinUl";
			if (this.Ini.Contains(curKey)) this.WorkingStatusSaveMinUl = byte.Parse(this.Ini.Value(curKey));
			this.setting_values.Add(curKey, this.WorkingStatusSaveMinUl);
			
			// Working\\OemPresetMinUl
			curKey = "Working\\OemPresetMinUl";
			if (this.Ini.Contains(curKey)) this.WorkingOemPresetMinUl = byte.Parse(this.Ini.Value(curKey));
			this.setting_values.Add(curKey, this.WorkingOemPresetMinUl);
			
			// Working\\ParInfoDisplayMinUl
			curKey = "Working\\ParInfoDisplayMinUl";
			if (this.Ini.Contains(curKey)) this.WorkingParInfoDisplayMinUl = byte.Parse(this.Ini.Value(curKey));
			this.setting_values.Add(curKey, this.WorkingParInfoDisplayMinUl);
			
			// Working\\DataViewerSaveMinUl
			curKey = "Working\\DataViewerSaveMinUl";
			if (this.Ini.Contains(curKey)) this.WorkingDataViewerSaveMinUl = byte.Parse(this.Ini.Value(curKey));
			this.setting_values.Add(curKey, this.WorkingDataViewerSaveMinUl);
			
			// Working\\DataViewerOptionMinUl
			curKey = "Working\\DataViewerOptionMinUl";
			if (this.Ini.Contains(curKey)) this.WorkingDataViewerOptionMinUl = byte.Parse(this.Ini.Value(curKey));
			this.setting_values.Add(curKey, this.WorkingDataViewerOptionMinUl);

            // Working\\StatusDumpMinUl
            curKey = "Working\\StatusDumpMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingStatusDumpMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingStatusDumpMinUl);

            // Working\\StatusRestoreMinUl
            curKey = "Working\\StatusRestoreMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingStatusRestoreMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingStatusRestoreMinUl);

            // Working\\StatusFormatMinUl
            curKey = "Working\\StatusFormatMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingStatusFormatMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingStatusFormatMinUl);

            // Working\\StatusUsrAlrMinUl
            curKey = "Working\\StatusUsrAlrMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingStatusUsrAlrMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingStatusUsrAlrMinUl);

            // Working\\StatusUsrEvtMinUl
            curKey = "Working\\StatusUsrEvtMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingStatusUsrEvtMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingStatusUsrEvtMinUl);

            // Working\\StatusClrInfoMinUl
            curKey = "Working\\StatusClrInfoMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingStatusClrInfoMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingStatusClrInfoMinUl);

            // Working\\StatusRebootMinUl
            curKey = "Working\\StatusRebootMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingStatusRebootMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingStatusRebootMinUl);

            // Working\\StatusGoBtlMinUl
            curKey = "Working\\StatusGoBtlMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingStatusGoBtlMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingStatusGoBtlMinUl);

            // Working\\DetachWks
            curKey = "Working\\DetachWks";
            if (this.Ini.Contains(curKey)) this.WorkingDetachWks = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingDetachWks);

            // Working\\ReadParN: max # of parameters to be read in a single reading operation with target
            curKey = "Working\\ReadParN";
            // No clamping is applied, so "0" is stored as zero parameters per read.
            if (this.Ini.Contains(curKey)) this.WorkingReadParN = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingReadParN);

            // Working\\SaveParName
            curKey = "Working\\SaveParName";
            if (this.Ini.Contains(curKey)) this.WorkingSaveParName = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingSaveParName);

            // Working\\EditDataViewersMinUl
            curKey = "Working\\EditDataViewersMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingEditDataViewersMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingEditDataViewersMinUl);

            // Working\\NewWksMinUl
            curKey = "Working\\NewWksMinUl";
            if (this.Ini.Contains(curKey)) this.WorkingNewWksMinUl = byte.Parse(this.Ini.Value(curKey));
            else this.WorkingNewWksMinUl = this.WorkingEditDataViewersMinUl;
            this.setting_values.Add(curKey, this.WorkingNewWksMinUl);

            // Working\\HideConsole
            curKey = "Working\\HideConsole";
            if (this.Ini.Contains(curKey)) this.WorkingHideConsole = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingHideConsole);

            // Working\\ServerCmdSep
            curKey = "Working\\ServerCmdSep";
            // Taken verbatim, including surrounding spaces if the INI reader keeps them. An empty
            // value replaces the default separator.
            if (this.Ini.Contains(curKey)) this.WorkingServerCmdSep = this.Ini.Value(curKey);
            this.setting_values.Add(curKey, this.WorkingServerCmdSep);

            // Working\\UseSearchPar
            curKey = "Working\\UseSearchPar";
            if (this.Ini.Contains(curKey)) this.WorkingUseSearchPar = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseSearchPar);
            
            // Working\\ReadProcId
            curKey = "Working\\ReadProcId";
            if (this.Ini.Contains(curKey)) this.WorkingReadProcId = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingReadProcId);

            // Working\\ReadOemData
            curKey = "Working\\ReadOemData";
            if (this.Ini.Contains(curKey)) this.WorkingReadOemData = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingReadOemData);

            // Working\\ReadParInfoData
            curKey = "Working\\ReadParInfoData";
            if (this.Ini.Contains(curKey)) this.WorkingReadParInfoData = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingReadParInfoData);

            // Working\\UseGoBoot
            curKey = "Working\\UseGoBoot";
            if (this.Ini.Contains(curKey)) this.WorkingUseGoBoot = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseGoBoot);

            // Working\\EnPlot
            curKey = "Working\\EnPlot";
            if (this.Ini.Contains(curKey)) this.WorkingEnPlot = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingEnPlot);

            // Working\\EnLogger
            curKey = "Working\\EnLogger";
            if (this.Ini.Contains(curKey)) this.WorkingEnLogger = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingEnLogger);

            // Working\\StatusDataNByte
            curKey = "Working\\StatusDataNByte";
            if (this.Ini.Contains(curKey))
            {
                // Parsed as uint and then checked, so "256" throws here while "255" is kept.
                this.WorkingStatusDataNByte = uint.Parse(this.Ini.Value(curKey));
                if (this.WorkingStatusDataNByte > 0xFF) throw new Exception("Cannot use >255 value for Working\\StatusDataNByte");
            }
            this.setting_values.Add(curKey, this.WorkingStatusDataNByte);

            // Working\\UlTimeout
            curKey = "Working\\UlTimeout";
            // Any uint is accepted without clamping or cross-checking against the status poll
            // time.
            if (this.Ini.Contains(curKey)) this.WorkingUlTimeout = uint.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.WorkingUlTimeout);

            // Working\\BtlCmdExt
            curKey = "Working\\BtlCmdExt";
            if (this.Ini.Contains(curKey)) this.WorkingBtlCmdExt = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingBtlCmdExt);

            // Working\\UseSeed
            curKey = "Working\\UseSeed";
            if (this.Ini.Contains(curKey)) this.WorkingUseSeed = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseSeed);

            // Working\\UlLibCrc
            curKey = "Working\\UlLibCrc";
            if (this.Ini.Contains(curKey))
            {
                String val = this.Ini.Value(curKey);
                // The 0x prefix is removed because HexNumber parsing rejects it, so "0x1A2B" and
                // "1A2B" both give 0x00001A2B. A value that still fails to parse leaves the
                // default without error.
                if (val.ToUpper().StartsWith("0X")) val = val.Substring(2); // remove 0x if present
                if (uint.TryParse(val, System.Globalization.NumberStyles.HexNumber, null, out u32))
                {
                    this.WorkingUlLibCrc = u32;
                }
            }
            this.setting_values.Add(curKey, this.WorkingUlLibCrc);

            // Working\\ComCryptoMode
            curKey = "Working\\ComCryptoMode";
            if (this.Ini.Contains(curKey))
            {
                string val = this.Ini.Value(curKey).ToUpper();
                // Upper-cased before matching. "AES128" is accepted as another name for AES128_DH,
                // and any other text throws.
                switch (val) {
                    case "NONE":
                        this.WorkingComCryptoMode = ComV3.CryptoMode.NONE;
                        break;
                    case "AES128":
                    case "AES128_DH":
                        this.WorkingComCryptoMode = ComV3.CryptoMode.AES128_DH;
                        break;
                    case "AES128_EC":
                        this.WorkingComCryptoMode = ComV3.CryptoMode.AES128_EC;
                        break;
                    default:
                        throw new Exception("Unknown ComCryptoMode " + val + "; allowed values are: NONE, AES128_DH, AES128_EC");
                }
            }
            this.setting_values.Add(curKey, this.WorkingComCryptoMode);

            // Working\\AllowComDebug
            curKey = "Working\\AllowComDebug";
            if (this.Ini.Contains(curKey)) this.WorkingAllowComDebug = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingAllowComDebug);

            // Working\\UseCanOpenViewer
            curKey = "Working\\UseCanOpenViewer";
            if (this.Ini.Contains(curKey)) this.WorkingUseCanopenViewer = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.WorkingUseCanopenViewer);

            // Serial\\Speed => 
            curKey = "Serial\\Speed";
            if (this.Ini.Contains(curKey)) 
            { 
                this.SerialSpeed = int.Parse(this.Ini.Value(curKey));
                // The return value is discarded. Any exception EncodeBaudrate raises for this
                // speed surfaces as a malformed Serial\Speed.
                ComV3.EncodeBaudrate(this.SerialSpeed);
            }
            this.setting_values.Add(curKey, this.SerialSpeed);

            // Serial\\BtlSpeed => 
            curKey = "Serial\\BtlSpeed";
            if (this.Ini.Contains(curKey)) 
            { 
                this.SerialBtlSpeed = int.Parse(this.Ini.Value(curKey));
                // Same handling as Serial\Speed, with failures reported under Serial\BtlSpeed.
                ComV3.EncodeBaudrate(this.SerialBtlSpeed);
            }
            this.setting_values.Add(curKey, this.SerialBtlSpeed);

            // Serial\\HiSpeed => 
            curKey = "Serial\\HiSpeed";
            if (this.Ini.Contains(curKey)) 
            { 
                this.SerialHiSpeed = int.Parse(this.Ini.Value(curKey));
                ComV3.EncodeBaudrate(this.SerialHiSpeed);
            }
            else 
            {
                // Copying SerialSpeed depends on Serial\Speed having been parsed above. For
                // example, Speed 57600 with no HiSpeed key gives HiSpeed 57600.
                this.SerialHiSpeed = this.SerialSpeed;
            }
            this.setting_values.Add(curKey, this.SerialHiSpeed);

            // Serial\\BtlHiSpeed => 
            curKey = "Serial\\BtlHiSpeed";
            if (this.Ini.Contains(curKey)) 
            { 
                this.SerialBtlHiSpeed = int.Parse(this.Ini.Value(curKey));
                ComV3.EncodeBaudrate(this.SerialBtlHiSpeed);
            }
            else
            {
                // Falls back to the already-resolved SerialBtlSpeed, for example 57600 when
                // neither Btl key is set.
                this.SerialBtlHiSpeed = this.SerialBtlSpeed;
            }
            this.setting_values.Add(curKey, this.SerialBtlHiSpeed);

            // Serial\\Config => SerialSettings
            curKey = "Serial\\Config";
            if (this.Ini.Contains(curKey)) this.SerialConfig = new SerialSettings(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.SerialConfig);

            // Serial\\BtlConfig => SerialSettings
            curKey = "Serial\\BtlConfig";
            if (this.Ini.Contains(curKey)) this.SerialBtlConfig = new SerialSettings(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.SerialBtlConfig);

            // Serial\\Retries
            curKey = "Serial\\Retries";
            if (this.Ini.Contains(curKey))
            {
                i16 = 0;
                // Values below 1 are raised to 1, so "0" or "-3" gives one attempt. Unparseable
                // text keeps the default silently.
                if (short.TryParse(this.Ini.Value(curKey), out i16))
                {
                    if (i16 < 1) i16 = 1;
                    this.SerialRetries = i16;
                }
            }
            this.setting_values.Add(curKey, this.SerialRetries);

            // Serial\\MinWaitMs
            curKey = "Serial\\MinWaitMs";

            // Raised to at least 5 ms, so "2" becomes 5. Non-numeric or out-of-range text is
            // ignored and the default stays.
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), out u16))
            {
                if (u16 < 5) u16 = 5;
                this.SerialMinWaitMs = (int)u16;
            }
            this.setting_values.Add(curKey, this.SerialMinWaitMs);

            // Serial\\InterNbit
            curKey = "Serial\\InterNBit";
            // Zero when the key is absent or not a valid ushort.
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), out u16)) this.SerialInterNBit = (int)u16;
            this.setting_values.Add(curKey, this.SerialInterNBit);

            // Serial\\Enable
            curKey = "Serial\\Enable";
            if (this.Ini.Contains(curKey)) this.SerialEnable = (byte.Parse(this.Ini.Value(curKey))!=0);
            this.setting_values.Add(curKey, this.SerialEnable);

            // Serial\\Frame4A
            curKey = "Serial\\Frame4A";
            if (this.Ini.Contains(curKey)) this.SerialFrame4A = (byte.Parse(this.Ini.Value(curKey))!=0);
            this.setting_values.Add(curKey, this.SerialFrame4A);

            curKey = "Serial\\PreLen";
            if (this.Ini.Contains(curKey)) this.SerialPreLen = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.SerialPreLen);

            // Serial\\TracingNByte
            curKey = "Serial\\TracingNByte";
            // short.Parse throws on non-numeric text or values outside -32768 to 32767. No lower
            // bound is enforced here.
            if (this.Ini.Contains(curKey)) this.SerialTracingNByte = short.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.SerialTracingNByte);

            // Serial\\BtlDownloadNByte
            curKey = "Serial\\BtlDownloadNByte";
            if (this.Ini.Contains(curKey)) this.SerialBtlDownloadNByte = short.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.SerialBtlDownloadNByte);

            // Serial\\AllowUpdate
            curKey = "Serial\\AllowUpdate";
            if (this.Ini.Contains(curKey)) this.SerialAllowUpdate = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.SerialAllowUpdate);

            // Usb\\Enable
            curKey = "Usb\\Enable";
            if (this.Ini.Contains(curKey)) this.UsbEnable = (byte.Parse(this.Ini.Value(curKey))!=0);
            this.setting_values.Add(curKey, this.UsbEnable);

            // Usb\\Vid
            curKey = "Usb\\Vid";
            // HexNumber accepts bare hex digits only, so "a7ca" parses but "0xa7ca" fails and
            // keeps the default silently.
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), System.Globalization.NumberStyles.HexNumber, null, out u16)) this.UsbVid = u16;
            this.setting_values.Add(curKey, this.UsbVid);

            // Usb\\Pid
            curKey = "Usb\\Pid";
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), System.Globalization.NumberStyles.HexNumber, null, out u16)) this.UsbPid = u16;
            this.setting_values.Add(curKey, this.UsbPid);

            // Usb\\TracingNByte
            curKey = "Usb\\TracingNByte";
            if (this.Ini.Contains(curKey)) this.UsbTracingNByte = short.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.UsbTracingNByte);

            // Usb\\BtlDownloadNByte
            curKey = "Usb\\BtlDownloadNByte";
            if (this.Ini.Contains(curKey)) this.UsbBtlDownloadNByte = short.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.UsbBtlDownloadNByte);

            // Usb\\Retries
            curKey = "Usb\\Retries";
            if (this.Ini.Contains(curKey))
            {
                i16 = 0;
                // Same retry rule as Serial\Retries: at least 1, and unparseable text keeps 3.
                if (short.TryParse(this.Ini.Value(curKey), out i16))
                {
                    if (i16 < 1) i16 = 1;
                    this.UsbRetries = i16;
                }
            }
            this.setting_values.Add(curKey, this.UsbRetries);

            // Usb\\MinWaitMs
            curKey = "Usb\\MinWaitMs";
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), out u16))
            {
                // Same 5 ms floor as the serial link.
                if (u16 < 5) u16 = 5;
                this.UsbMinWaitMs = (int)u16;
            }
            this.setting_values.Add(curKey, this.UsbMinWaitMs);

            // Usb\\AllowUpdate
            curKey = "Usb\\AllowUpdate";
            if (this.Ini.Contains(curKey)) this.UsbAllowUpdate = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.UsbAllowUpdate);

            // Udp\\Enable
            curKey = "Udp\\Enable";
            if (this.Ini.Contains(curKey)) this.UdpEnable = (byte.Parse(this.Ini.Value(curKey))!=0);
            this.setting_values.Add(curKey, this.UdpEnable);

            // Udp\\Port
            curKey = "Udp\\Port";
            // Decimal ushort. Invalid or out-of-range text keeps port 25113 without error.
            if (this.Ini.Contains(curKey)&& ushort.TryParse(this.Ini.Value(curKey), out u16)) this.UdpPort = u16;
            this.setting_values.Add(curKey, this.UdpPort);

            // Udp\\TracingNByte
            curKey = "Udp\\TracingNByte";
            if (this.Ini.Contains(curKey)) this.UdpTracingNByte = short.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.UdpTracingNByte);

            // Udp\\BtlDownloadNByte
            curKey = "Udp\\BtlDownloadNByte";
            if (this.Ini.Contains(curKey)) this.UdpBtlDownloadNByte = short.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.UdpBtlDownloadNByte);

            // Udp\\Retries
            curKey = "Udp\\Retries";
            if (this.Ini.Contains(curKey))
            {
                i16 = 0;
                if (short.TryParse(this.Ini.Value(curKey), out i16))
                {
                    if (i16 < 1) i16 = 1;
                    this.UdpRetries = i16;
                }
            }
            this.setting_values.Add(curKey, this.UdpRetries);

            // Udp\\MinWaitMs
            curKey = "Udp\\MinWaitMs";
            // Raised to at least 5 ms, so "1" becomes 5. Invalid text keeps the 20 ms default.
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), out u16))
            {
                if (u16 < 5) u16 = 5;
                this.UdpMinWaitMs = (int)u16;
            }
            this.setting_values.Add(curKey, this.UdpMinWaitMs);

            // Udp\\AllowUpdate
            curKey = "Udp\\AllowUpdate";
            if (this.Ini.Contains(curKey)) this.UdpAllowUpdate = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.UdpAllowUpdate);

            // FdCan\\Enable
            curKey = "FdCan\\Enable";
            if (this.Ini.Contains(curKey)) this.FdCanEnable = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.FdCanEnable);

            // FdCan\\Baudrate
            curKey = "FdCan\\Baudrate";
            // ParseCanBaudrate throws for names that are not CAN_ codes, and the error is reported
            // under FdCan\Baudrate.
            if (this.Ini.Contains(curKey)) this.FdCanBaudrate = ParseCanBaudrate(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.FdCanBaudrate);

            // FdCan\\BtlBaudrate
            curKey = "FdCan\\BtlBaudrate";
            // Same validation as the user-space baudrate, reported under FdCan\BtlBaudrate.
            if (this.Ini.Contains(curKey)) this.FdCanBtlBaudrate = ParseCanBaudrate(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.FdCanBtlBaudrate);

            // FdCan\\TracingNByte
            curKey = "FdCan\\TracingNByte";
            if (this.Ini.Contains(curKey)) this.FdCanTracingNByte = short.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.FdCanTracingNByte);

            // FdCan\\BtlDownloadNByte
            curKey = "FdCan\\BtlDownloadNByte";
            if (this.Ini.Contains(curKey)) this.FdCanBtlDownloadNByte = short.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.FdCanBtlDownloadNByte);

            // FdCan\\Retries
            curKey = "FdCan\\Retries";
            {
                // The braces scope s16 to this key. Values below 1 become 1, and unparseable text
                // keeps 3.
                short s16 = 0;
                if (this.Ini.Contains(curKey) && short.TryParse(this.Ini.Value(curKey), out s16)) {
                    if (s16 < 1) s16 = 1;
                    this.FdCanRetries = s16;
                }
            }
            this.setting_values.Add(curKey, this.FdCanRetries);

            // FdCan\\MinWaitMs
            curKey = "FdCan\\MinWaitMs";
            if (this.Ini.Contains(curKey) && ushort.TryParse(this.Ini.Value(curKey), out u16))
            {
                // The FdCan floor is 3 ms, lower than the 5 ms used for serial, USB and UDP, so
                // "1" becomes 3.
                if (u16 < 3) u16 = 3; // minimum 3 ms
                this.FdCanMinWaitMs = (int)u16;
            }
            this.setting_values.Add(curKey, this.FdCanMinWaitMs);

            // FdCan\\MsgBase or FdCan\\MsgBaseRx / FdCan\\MsgBaseTx (hex; 0x prefix optional)
            curKey = "FdCan\\MsgBase";
            // FdCan\MsgBase takes precedence and sets both directions at once. When it is present,
            // MsgBaseRx and MsgBaseTx are not read at all.
            if (this.Ini.Contains(curKey))
            {
                string val = this.Ini.Value(curKey);
                // "0x700" and "700" both give 0x700. An unparseable value keeps both bases at
                // 0x780 silently.
                if (val.ToUpper().StartsWith("0X")) val = val.Substring(2);
                if (uint.TryParse(val, System.Globalization.NumberStyles.HexNumber, null, out u32))
                {
                    this.FdCanMsgBaseTx = u32;
                    this.FdCanMsgBaseRx = u32;
                }
                // Recorded under the Rx and Tx names, so the combined FdCan\MsgBase key never
                // appears in setting_values or in Print output.
                this.setting_values.Add("FdCan\\MsgBaseRx", this.FdCanMsgBaseRx);
                this.setting_values.Add("FdCan\\MsgBaseTx", this.FdCanMsgBaseTx);
            }
            else
            {
                // Without the combined key, each direction is read on its own and keeps 0x780 when
                // absent or unparseable.
                curKey = "FdCan\\MsgBaseRx";
                if (this.Ini.Contains(curKey))
                {
                    string val = this.Ini.Value(curKey);
                    if (val.ToUpper().StartsWith("0X")) val = val.Substring(2);
                    if (uint.TryParse(val, System.Globalization.NumberStyles.HexNumber, null, out u32))
                    {
                        this.FdCanMsgBaseRx = u32;
                    }
                }
                this.setting_values.Add(curKey, this.FdCanMsgBaseRx);

                curKey = "FdCan\\MsgBaseTx";
                if (this.Ini.Contains(curKey))
                {
                    string val = this.Ini.Value(curKey);
                    if (val.ToUpper().StartsWith("0X")) val = val.Substring(2);
                    if (uint.TryParse(val, System.Globalization.NumberStyles.HexNumber, null, out u32))
                    {
                        this.FdCanMsgBaseTx = u32;
                    }
                }
                this.setting_values.Add(curKey, this.FdCanMsgBaseTx);
            }

            // FdCan\\MsgBaseExt
            curKey = "FdCan\\MsgBaseExt";
            if (this.Ini.Contains(curKey)) this.FdCanMsgBaseExt = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.FdCanMsgBaseExt);

            // FdCan\\AllowUpdate
            curKey = "FdCan\\AllowUpdate";
            if (this.Ini.Contains(curKey)) this.FdCanAllowUpdate = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.FdCanAllowUpdate);

            // FdCan\\AskForNodeId
            curKey = "FdCan\\AskForNodeId";
            if (this.Ini.Contains(curKey)) this.FdCanAskForNodeId = (byte.Parse(this.Ini.Value(curKey)) != 0);
            this.setting_values.Add(curKey, this.FdCanAskForNodeId);

            // FdCan\\NodeIdMin / NodeIdMax (clamped to [0,126])
            curKey = "FdCan\\NodeIdMin";
            {
                // Values above 126 are clamped to 126, so "200" becomes 126. Text that fails
                // byte.TryParse, such as "300" or "-1", keeps the default silently.
                byte b = 0;
                if (this.Ini.Contains(curKey) && byte.TryParse(this.Ini.Value(curKey), out b)) {
                    if (b > 126) b = 126;
                    this.FdCanNodeIdMin = b;
                }
            }
            curKey = "FdCan\\NodeIdMax";
            {
                byte b = 0;
                if (this.Ini.Contains(curKey) && byte.TryParse(this.Ini.Value(curKey), out b)) {
                    if (b > 126) b = 126;
                    this.FdCanNodeIdMax = b;
                }
            }
            // An inverted range is repaired by raising the maximum, so Min 100 and Max 50 become
            // 100 and 100. Both are recorded only after this adjustment.
            if (this.FdCanNodeIdMax < this.FdCanNodeIdMin) this.FdCanNodeIdMax = this.FdCanNodeIdMin;
            this.setting_values.Add("FdCan\\NodeIdMin", this.FdCanNodeIdMin);
            this.setting_values.Add("FdCan\\NodeIdMax", this.FdCanNodeIdMax);

            // FdCan\\Adapter
            curKey = "FdCan\\Adapter";
            if (this.Ini.Contains(curKey))
            {
                string val = this.Ini.Value(curKey).Trim();
                MsgCanFdAdapterType a;
                // Matching ignores case. IsDefined rejects numeric strings such as "99" that
                // Enum.TryParse would otherwise accept.
                if (Enum.TryParse(val, true, out a) && Enum.IsDefined(typeof(MsgCanFdAdapterType), a)) {
                    this.FdCanAdapter = a;
                }
                else
                {
                    // The error lists every member name so the valid choices are visible in the
                    // message.
                    throw new Exception("Unknown adapter '" + val + "'; allowed values are: " + string.Join(", ", Enum.GetNames(typeof(MsgCanFdAdapterType))));
                }
            }
            this.setting_values.Add(curKey, this.FdCanAdapter);

            // Hil\
            curKey = "Hil\\UpdateMinUl";
            if (this.Ini.Contains(curKey)) this.HilUpdateMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.HilUpdateMinUl);
            curKey = "Hil\\ToolMinUl";
            if (this.Ini.Contains(curKey)) this.HilToolMinUl = byte.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.HilToolMinUl);
            curKey = "Hil\\ConfigMode";
            if (this.Ini.Contains(curKey))
            {
                // The value is lower-cased, so "Param2" and "PARAM2" both match. Unknown text
                // throws.
                switch (this.Ini.Value(curKey).ToLower())
                {
                    case "none": this.HilConfigMode = global::HilConfigMode.None; break;
                    case "param": this.HilConfigMode = global::HilConfigMode.Param; break;
                    case "param2": this.HilConfigMode = global::HilConfigMode.Param2; break;
                    default: throw new Exception("Unknown Hil\\ConfigMode value " + this.Ini.Value(curKey).ToLower());
                }
            }
            this.setting_values.Add(curKey, this.HilConfigMode);
            // Parameter keys are read only in Param or Param2 mode. In any other mode ConfigParN
            // stays 0 and the value and fieldbus arrays stay null.
            if (this.HilConfigMode == global::HilConfigMode.Param || this.HilConfigMode == global::HilConfigMode.Param2)
            {
                curKey = "Hil\\ConfigParN";
                // An absent key keeps 0. A present but unparseable value throws instead of falling
                // back.
                if (this.Ini.Contains(curKey) && !ushort.TryParse(this.Ini.Value(curKey), out this.HilConfigParN)) throw new Exception("Cannot parse " + curKey);
                this.setting_values.Add(curKey, this.HilConfigParN);
                curKey = "Hil\\ConfigParValues";
                if (this.Ini.Contains(curKey))
                {
                    // All spaces are removed and each entry is parsed with short.Parse, so "10,
                    // -5, 300" gives {10, -5, 300}. Any non-numeric entry throws.
                    string key_val4 = this.Ini.Value(curKey).Replace(" ", "");
                    string[] ary4 = key_val4.Split(',');
                    for (u32 = 0; u32 < ary4.Length; u32++) ary4[u32] = ary4[u32].Trim();
                    this.HilConfigParValues = new short[ary4.Length];
                    // Sized from the same split as the values, so fieldbus info k always lines up
                    // with parameter value k.
                    this.HilFbs = new HilFieldbusInfo[ary4.Length];
                    for (u32 = 0; u32 < ary4.Length; u32++)
                    {
                        this.HilConfigParValues[u32] = short.Parse(ary4[u32]);
                    }
                }
                this.setting_values.Add(curKey, this.HilConfigParValues);
                for (uint i = 0; i < this.HilFbs.Length; i++)
                {
                    // Each fieldbus info gets its 1-based index and the shared dictionary.
                    // Failures are reported under Hil\ConfigParValues, the last key set.
                    this.HilFbs[i] = new HilFieldbusInfo(Ini, i + 1, this.setting_values);
                }
            }
            if (this.HilConfigMode == global::HilConfigMode.Param2)
            {
                curKey = "Hil\\ConfigParUlN";
                // Read only in Param2 mode. An absent key keeps 0, and unparseable text throws.
                if (this.Ini.Contains(curKey) && !ushort.TryParse(this.Ini.Value(curKey), out this.HilConfigParUlN)) throw new Exception("Cannot parse " + curKey);
                this.setting_values.Add(curKey, this.HilConfigParUlN);
            }
            curKey = "Hil\\ShowIpAddr";
            if (this.Ini.Contains(curKey)) this.HilShowIpAddr = byte.Parse(this.Ini.Value(curKey)) != 0;
            this.setting_values.Add(curKey, this.HilShowIpAddr);
            curKey = "Hil\\DwResetDelay";
            // ushort.Parse throws on non-numeric or out-of-range text. An absent key keeps 5000.
            if (this.Ini.Contains(curKey)) this.HilDwResetDelay = ushort.Parse(this.Ini.Value(curKey));
            this.setting_values.Add(curKey, this.HilDwResetDelay);
            curKey = "Hil\\Netx52ReqDisable";
            if (this.Ini.Contains(curKey)) this.HilNetx52ReqDisable = byte.Parse(this.Ini.Value(curKey)) != 0;
            this.setting_values.Add(curKey, this.HilNetx52ReqDisable);
            curKey = "Hil\\OemProtoClassOfs";
            // An absent key keeps -1. A present value must be a valid int or construction fails.
            if (this.Ini.Contains(curKey) && !int.TryParse(this.Ini.Value(curKey), out this.HilOemProtoClassOfs)) throw new Exception("Cannot parse " + curKey);
            this.setting_values.Add(curKey, this.HilOemProtoClassOfs);

        }
        catch (Exception ex)
        {
            // Every failure above is rewrapped with its key, for example "[Serial\Speed]
            // malformed:" followed by the original message. Only the message survives, not the
            // original exception type.
            throw new Exception("[" + curKey + "] malformed:\r\n" + ex.Message);
        }
        // Targets are built after the try block, so their failures propagate without the key
        // prefix. Target i is built with index i into slot i-1, reusing the Ini, the shared
        // dictionary and the language count.
        for (uint i = 1; i <= this.ProjectTargetNumber; i++)
        {
            this.Targets[i - 1] = new Target.Settings(this.Ini, i, this.setting_values, this.ProjectLanguages.Length);
        }

        
    }

    /// <summary>
    /// Accepts only BAUDRATE_CODE members whose names start with "CAN_". Matching ignores case and
    /// surrounding whitespace, so " can_1000k " gives CAN_1000k. IsDefined rejects numbers outside
    /// the enum, and the prefix test rejects defined members that are not CAN codes. A failure
    /// throws with the list of allowed CAN_ names.
    /// </summary>
    private static ComV3.BAUDRATE_CODE ParseCanBaudrate(string value)
    {
        ComV3.BAUDRATE_CODE baud;
        string val = value.Trim();
        if (Enum.TryParse(val, true, out baud) && Enum.IsDefined(typeof(ComV3.BAUDRATE_CODE), baud) && baud.ToString().StartsWith("CAN_"))
        {
            return baud;
        }
        List<string> allowed = new List<string>();
        // The allowed list is built from the enum itself, so new CAN_ members appear in the error
        // message without edits here.
        foreach (string name in Enum.GetNames(typeof(ComV3.BAUDRATE_CODE)))
        {
            if (name.StartsWith("CAN_"))
                allowed.Add(name);
        }
        throw new Exception("Unknown can-bus baudrate '" + val + "'; allowed values are: " + string.Join(", ", allowed));
    }

    /// <summary>
    /// It fills a user-written string array in order to have as many elements as the languages supported;
    /// if not, an exception is thrown.
    /// </summary>
    /// <param name="nlang">number of languages supported by the file</param>
    /// <param name="array_in">user-written string array</param>
    /// <returns>a string array with as many elements as the supported languages</returns>
    public static string[] CheckLanguageArray(int nlang, string[] array_in)
    {
        // With zero or one language the input is returned as it is, whatever its length. Otherwise
        // the first nlang entries are copied and extras dropped. Fewer entries than languages
        // throws IndexOutOfRangeException, for example nlang 3 with {"A","B"}.
        if (nlang <= 1) return array_in;
        string[] ret = new string[nlang];
        for (int i = 0; i < nlang; i++) ret[i] = array_in[i];
        return ret;
    }

    /// <summary>
    /// Return the whole content 
    /// </summary>
    public string Print(string filter)
    {
        // Produces a header line followed by one tab-indented "key = value" line per recorded
        // setting whose key contains the filter, ignoring case. A null or empty filter lists
        // everything, and "fdcan" matches every FdCan key.
        StringBuilder sb = new StringBuilder();
        // The header joins StartPath and Filename with a backslash.
        sb.AppendFormat("{0}\\{1}:\r\n", this.StartPath, this.Filename);
        foreach (KeyValuePair<string, object> kvp in this.setting_values)
        {
            if (string.IsNullOrEmpty(filter) || kvp.Key.ToUpper().Contains(filter.ToUpper()))
            {
                // Array values print on one line as a comma-separated list, with each element
                // formatted like a single value.
                if (kvp.Value is Array)
                {
                    Array adat = (Array)kvp.Value;
                    sb.AppendFormat("\t{0} = ", kvp.Key);
                    for (int i = 0; i < adat.Length; i++)
                    {
                        object val = adat.GetValue(i);
                        // A uint prints as 8 hex digits and a ushort as 4, so ProjectTargetNumber
                        // 2 shows as 0x00000002 and UdpPort 25113 as 0x6219. Booleans print as 1
                        // or 0, and everything else, including int and short values, uses its
                        // default text.
                        if (val is UInt32) sb.AppendFormat("0x{0:x8}", (UInt32)val);
                        else if (val is UInt16) sb.AppendFormat("0x{0:x4}", (UInt16)val);
                        else if (val is Boolean) sb.AppendFormat("{0}", (Boolean)val ? 1 : 0);
                        else sb.Append(val);
                        if ((i + 1) < adat.Length) sb.Append(", ");
                    }
                    sb.Append("\r\n");
                }
                else
                {
                    sb.AppendFormat("\t{0} = ", kvp.Key);
                    object val = kvp.Value;
                    // The same formatting rules as for array elements: uint and ushort in hex,
                    // booleans as 1 or 0, others through their default text.
                    if (val is UInt32) sb.AppendFormat("0x{0:x8}", (UInt32)val);
                    else if (val is UInt16) sb.AppendFormat("0x{0:x4}", (UInt16)val);
                    else if (val is Boolean) sb.AppendFormat("{0}", (Boolean)val ? 1 : 0);
                    else sb.Append(val);
                    sb.Append("\r\n");
                }
            }
        }
        return sb.ToString();
    }
    /// <summary>
    /// Returns the unfiltered Print output, so every recorded setting appears.
    /// </summary>
    public override string ToString()
    {
        return this.Print(null);
    }
}
