/*
 * Loads the application settings from an INI source into readonly fields, all in one constructor
 * pass. The source is either a plain ".ini" file or, when that is not found, an encrypted ".zni"
 * file with the same base name. Each key is addressed as "Section\\Key". When the key is present
 * its text is parsed, and often clamped or mapped; when it is absent the field initializer stays
 * in force. Every final value is then recorded under the same path in setting_values. Help
 * entries, panel entries, HIL fieldbus profiles and per-target settings are built by their own
 * constructors from the same IniFile and dictionary, and Print dumps that dictionary, filtered by
 * key substring, with type-specific number formatting.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using Norlania;
using Norlania.Com;
using static Norlania.Com.ComV3;
using System.Globalization;

/// <summary>
/// All public fields are readonly, so every value is fixed once the constructor returns; a changed
/// INI takes effect only through a new AppSettings instance.
/// </summary>
public class AppSettings
{
	/// <summary>
	/// Filled in the constructor from one of the two file forms, then queried key by key with
	/// Contains and Value using "Section\\Key" paths.
	/// </summary>
	IniFile Ini;

	// Application.ini
	public readonly string Filename;
	/// <summary>
	/// Directory of the resolved full path; relative values such as Project\\UpdateFile and
	/// Working\\DataViewersDir are combined against it.
	/// </summary>
	public readonly string StartPath;
	/// <summary>
	/// True whenever the ".zni" branch was taken, whichever of the two decryptors produced the
	/// stream.
	/// </summary>
	public readonly bool IsCrypted; // mark that IniFile has been read from an encrypted file

	// ----------------------------------------------------- [PROJECT]
	// Application.ini also (all in a single file) contains project specific options (customization data)
	// NOTE: href="parameters reference.html#Project_Project_Name :: THIS TEXT MUST MATCH THE #anchor
	public readonly string[] ProjectNames;  // target device length names
	public readonly string[] ProjectDescriptions;
	public readonly string[] ProjectLanguages;
	/// <summary>
	/// Required key; it is parsed as ushort, so it is limited to 0..65535, and it sets the length
	/// of Targets.
	/// </summary>
	public readonly uint ProjectTargetNumber;
	/// <summary>
	/// Boolean keys in this class are read with byte.Parse and compared with zero, so "1" or "2"
	/// gives true and "0" gives false; text such as "true" throws FormatException and "-1" throws
	/// OverflowException, and both are reported through the constructor's catch.
	/// </summary>
	public readonly bool ProjectFuseTargets = true; // bGroupToSingleTar

	public readonly string ProjectUpdateFile = "";  // strUpdateFile
	public readonly bool ProjectUpdateFileCrypted; // bUpdateFileInCrUA
	/// <summary>
	/// The constructor maps the INI text to this enum; several spellings collapse onto the same
	/// value, and any unlisted text aborts loading.
	/// </summary>
	public readonly UpdateFileFormat ProjectUpdateFileFormat = UpdateFileFormat.ARM_PLATFORM; // frmt_update_file
	public readonly bool ProjectUseUpdateFileInfos; // b_update_file_infos

	public readonly string ProjectUpdatePassword = ""; // strUpdatePwd
	public readonly string ProjectDowngradePassword = ""; // strDowngradePwd

	public readonly string ProjectSupportWebsite = "www.support.example"; // strSupportWebsite
	public readonly string ProjectSupportEmail = "info@support.example";  // strSupportEmail

	public readonly string ProjectAboutLogoFile = "";                       // strAboutLogoFile
	public readonly bool ProjectAboutLogoFileCrypted;                       // bAboutLogoFileCrypted

	public readonly string ProjectIcoFile = "";                             // strIcoFile
	public readonly bool ProjectIcoFileCrypted;                             // bIcoFileCrypted
	public readonly string ProjectWinTitle = "";                            // strPrjWinTitle

	public readonly string ProjectAppLogoFile = "";                         // strAppLogoFile
	public readonly bool ProjectAppLogoFileCrypted;                         // bAppLogoFileCrypted

	public readonly string ProjectManufactorLogoFile = "";                  // strManufactorLogoFile
	public readonly bool ProjectManufactorLogoFileCrypted;                  // bManufactorLogoFileCrypted

	public readonly bool ProjectEnableCrashReport = true;                   // bEnableCrashReport

	public readonly uint ProjectHelpNEntries = 0;                           // n_help
	/// <summary>
	/// Stays null when Project\\HelpNEntries is absent, unparsable or 0, so callers must check the
	/// count before indexing.
	/// </summary>
	public readonly ProjectHelpEntry[] ProjectHelpEntries;

	public readonly uint ProjectPanelNEntries = 0;                          // n_panel
	/// <summary>
	/// Stays null when Project\\PanelNEntries is absent, unparsable or 0, in the same way as the
	/// help entries.
	/// </summary>
	public readonly PanelSettings[] ProjectPanelEntries;

	/// <summary>
	/// Read from the INI but never added to setting_values, so Print does not show it.
	/// </summary>
	public readonly string ProjectWebView2Path;                             // websur2_path

	/// <summary>
	/// Parsed with Enum.TryParse, which also accepts the numeric text "1" or "2".
	/// </summary>
	public enum UiMode { UI=1, UI2=2 }     	
	public readonly UiMode ProjectUiMode = UiMode.UI;                       // uiMode

	public readonly string ProjectPanelArchive;                             // strPanelArchive
	public readonly bool ProjectPanelArchiveCrypted;                        // bPanelArchiveCrypted	

	/// <summary>
	/// Allocated inside the main parsing block once TargetNumber is known, but filled only after
	/// that block completes.
	/// </summary>
	public readonly Target.Settings[] Targets; // from [TARGET x]

	// ----------------------------------------------------- [WORKING]
	public readonly int WorkingWatchPollTime = 250;
	public readonly short WorkingWatchPollN = 16;
	public readonly short WorkingWatchNMax = 256;
	public readonly int WorkingStatusPollTime = 250;
	/// <summary>
	/// Parsed as ushort, so the largest accepted value is 65535; a larger or invalid value keeps
	/// 30.
	/// </summary>
	public readonly uint WorkingDataFlashEraseTimeout = 30; // > 30 seconds for full dataflash!
	public readonly bool WorkingUse32bitPar = false;
	public readonly bool WorkingUseExtUl = false;
	public readonly bool WorkingUseListChange = false;
	public readonly string WorkingDataViewersDir = "";
	public readonly byte WorkingRtInfoMinUl = 2;
	public readonly bool WorkingUseDataViewers = true;
	public readonly bool WorkingUseRtTracing = true;
	public readonly bool WorkingUse32bitTr = false;
	public readonly bool WorkingUseRtInfo2 = false;
	public readonly bool WorkingUseTCfg2 = false;
	public readonly bool WorkingUseTStat2 = false;
	public readonly bool WorkingExpandPtrs = false;
	public readonly byte WorkingRtcSetMinUl = 10;
	public readonly StatusDataRtcFormat WorkingRtcFormat = StatusDataRtcFormat.None;
	public readonly bool WorkingUseStatusPreset2 = false;
	public readonly byte WorkingReinitNTry = 10;
	public readonly uint WorkingReinitMs = 500;
	public readonly byte WorkingStatusPresetMinUl = 3;
	public readonly byte WorkingStatusSaveMinUl = 3;
	public readonly byte WorkingDataViewerSaveMinUl = 0;
	public readonly byte WorkingDataViewerOptionMinUl = 0;
	public readonly byte WorkingStatusDumpMinUl = 1;
	public readonly byte WorkingStatusRestoreMinUl = 3;
	public readonly byte WorkingStatusFormatMinUl = 3;
	public readonly byte WorkingStatusUsrAlrMinUl = 3;
	public readonly byte WorkingStatusUsrEvtMinUl = 3;
	public readonly byte WorkingStatusClrInfoMinUl = 2;
	public readonly byte WorkingStatusRebootMinUl = 1;
	public readonly byte WorkingStatusGoBtlMinUl = 3;
	public readonly byte WorkingOemPresetMinUl = 3;
	public readonly byte WorkingParInfoDisplayMinUl = 3;
	public readonly bool WorkingDetachWks = false;
	public readonly byte WorkingReadParN = 1;
	/// <summary>
	/// Unlike its neighbours it has no initializer, so it is 0 unless Working\\ParSaveMinUl is
	/// present.
	/// </summary>
	public readonly byte WorkingParSaveMinUl;
	/// <summary>
	/// Also 0 unless Working\\ParLoadMinUl is present.
	/// </summary>
	public readonly byte WorkingParLoadMinUl;
	public readonly bool WorkingSaveParName = false;
	public readonly byte WorkingEditDataViewersMinUl = 0;
	public readonly bool WorkingHideConsole = false;
	/// <summary>
	/// Taken verbatim from the INI with no trimming or validation.
	/// </summary>
	public readonly string WorkingServerCmdSep = "__READY__";
	public readonly bool WorkingUseSearchPar = false;
	public readonly bool WorkingReadProcId = false;
	public readonly bool WorkingReadOemData = false;
	public readonly bool WorkingReadParInfoData = false;
	public readonly bool WorkingUseGoBoot = false;
	public readonly bool WorkingEnParNotDef = false;
	public readonly bool WorkingEnParCompare = false;
	public readonly bool WorkingEnPlot = false;
	public readonly bool WorkingEnLogger = false;
	public readonly byte WorkingCfgSaveMinUl = 9;
	public readonly byte WorkingCfgLoadMinUl = 9;
	public readonly bool WorkingCfgUseUlWdg = true;
	/// <summary>
	/// A value above 255 throws instead of being clamped, so a setting of 300 stops loading with
	/// the key named in the message.
	/// </summary>
	public readonly uint WorkingStatusDataNByte = 255;
	public readonly uint WorkingUlTimeout = 500; // 500 ms
	public readonly bool WorkingBtlCmdExt = false;
	/// <summary>
	/// Accepts hex text with or without a "0x" prefix; text that does not parse keeps this default
	/// without raising an error.
	/// </summary>
	public readonly uint WorkingUlLibCrc = 0x12345678;
	public readonly bool WorkingUseSeed = false;
	/// <summary>
	/// "AES128" and "AES128_DH" both select AES128_DH; any other unlisted mode aborts loading.
	/// </summary>
	public readonly CryptoMode WorkingComCryptoMode = CryptoMode.NONE;
	public readonly bool WorkingAllowComDebug = true;
	public readonly bool WorkingUseCanopenViewer = false;

	// ----------------------------------------------------- [SERIAL]
	public readonly SerialSettings SerialConfig = new SerialSettings("8-N-2");
	public readonly SerialSettings SerialBtlConfig = new SerialSettings("8-N-2");
	// baudrate can be in non-standard [N-] form
	// Set "serial" as default
	public readonly bool SerialEnable = true;
	/// <summary>
	/// Each serial speed read from the INI is passed to ComV3.EncodeBaudrate and the result is
	/// discarded; any exception raised there is reported under the speed's key.
	/// </summary>
	public readonly int SerialSpeed = 115200;
	public readonly int SerialBtlSpeed = 57600;
	/// <summary>
	/// When Serial\\HiSpeed is absent it is set to SerialSpeed instead of keeping this initializer,
	/// so a file with Speed=57600 and no HiSpeed ends with 57600 here.
	/// </summary>
	public readonly int SerialHiSpeed = 115200; // 14/11/2023 Flash.Transfer Baudrate Extended
	/// <summary>
	/// When Serial\\BtlHiSpeed is absent it copies SerialBtlSpeed, as the HiSpeed field does with
	/// SerialSpeed.
	/// </summary>
	public readonly int SerialBtlHiSpeed = 115200; // 14/11/2023 Flash.Transfer Baudrate Extended
	/// <summary>
	/// A parsed value below 1 is raised to 1, so "0" or "-3" gives 1; non-numeric text keeps 5.
	/// </summary>
	public readonly short SerialRetries = 5;
	/// <summary>
	/// A parsed value below 5 is raised to 5, so "2" gives 5; it is parsed as ushort, so negative
	/// text is ignored.
	/// </summary>
	public readonly int SerialMinWaitMs = 10;
	/// <summary>
	/// Stays 0 unless Serial\\InterNBit holds a valid ushort.
	/// </summary>
	public readonly int SerialInterNBit; // comV3 inter byte timeout
	public readonly bool SerialFrame4A = false; // comV3 frame format
	public readonly bool SerialPreLen = false; // comV3 frame format added prelen
	public readonly short SerialTracingNByte = 1024; // GatewayV3
	public readonly short SerialBtlDownloadNByte = 1024; // GatewayV3
	public readonly bool SerialAllowUpdate = true;

	// --------------------------------------------------------- [USB]
	public readonly bool UsbEnable = false;
	// Set "hid_vid_pid"
	public readonly ushort UsbVid = 0xa7ca;
	public readonly ushort UsbPid = 0x0001;
	public readonly short UsbTracingNByte = 512;
	public readonly short UsbBtlDownloadNByte = 512;
	public readonly short UsbRetries = 3;
	public readonly int UsbMinWaitMs = 10;
	public readonly bool UsbAllowUpdate = true;

	// ------------------------------------------------------- [UDP]
	public readonly bool UdpEnable = false;
	/// <summary>
	/// Parsed as ushort, so any port 0..65535 is accepted; other text keeps 25113.
	/// </summary>
	public readonly ushort UdpPort = 25113;	
	public readonly short UdpTracingNByte = 1024;
	public readonly short UdpBtlDownloadNByte = 1024;
	public readonly short UdpRetries = 3;
	public readonly int UdpMinWaitMs = 20;
	public readonly bool UdpAllowUpdate = true;

	// ----------------------------------------------------- [FDCAN]
	public readonly bool FdCanEnable = false;
	/// <summary>
	/// Parsed with Enum.TryParse from the enum member name or its numeric text; text that fails to
	/// parse keeps CAN_1000k.
	/// </summary>
	public readonly Norlania.Com.ComV3.BAUDRATE_CODE FdCanBaudrate = Norlania.Com.ComV3.BAUDRATE_CODE.CAN_1000k;
	public readonly Norlania.Com.ComV3.BAUDRATE_CODE FdCanBtlBaudrate = Norlania.Com.ComV3.BAUDRATE_CODE.CAN_1000k;
	public readonly short FdCanTracingNByte = 224;
	public readonly short FdCanBtlDownloadNByte = 224;
	public readonly short FdCanRetries = 3;
	public readonly int FdCanMinWaitMs = 20;
	/// <summary>
	/// A single FdCan\\MsgBase key sets both the Tx and the Rx base; only when it is absent are
	/// MsgBaseRx and MsgBaseTx read separately.
	/// </summary>
	public readonly uint FdCanMsgBaseTx = 0x780; // 11 bit
	public readonly uint FdCanMsgBaseRx = 0x780; // 11 bit
	public readonly bool FdCanMsgBaseExt = false; // 11 bit
	public readonly bool FdCanAllowUpdate = true;
	public readonly bool FdCanAskForNodeId = true;
	/// <summary>
	/// Parsed with Enum.TryParse; text that fails to parse keeps IXXAT.
	/// </summary>
	public readonly MsgCanFdAdapterType FdCanAdapter = MsgCanFdAdapterType.IXXAT;

	// ----------------------------------------------------- [HIL]
	// HIL Gateway usage
	// - download capability
	// - tool compatibility check
	// - config check

	public readonly byte HilUpdateMinUl = 3; // minimum ul required to access Hil Gateway for firmware download
	public readonly byte HilToolMinUl = 3; // ul level to view software and protocol version for compatibility control		
	/// <summary>
	/// Only Param and Param2 cause the ConfigParN and ConfigParValues keys and the fieldbus
	/// profiles to be read; Param2 also reads ConfigParUlN.
	/// </summary>
	public readonly HilConfigMode HilConfigMode = HilConfigMode.None;
	public readonly ushort HilConfigParN;
	public readonly ushort HilConfigParUlN;
	/// <summary>
	/// Its length, taken from the comma-separated ConfigParValues list, also sizes HilFbs, so each
	/// value has its own fieldbus profile at the same index.
	/// </summary>
	public readonly short[] HilConfigParValues;
	public readonly HilFieldbusInfo[] HilFbs;
	public readonly ushort HilDwResetDelay = 5000;
	public readonly bool HilShowIpAddr = false;
	public readonly bool HilNetx52ReqDisable = false;
	/// <summary>
	/// Keeps -1 unless Hil\\OemProtoClassOfs is present; text that is present but not an int aborts
	/// loading.
	/// </summary>
	public readonly int HilOemProtoClassOfs = -1; // 0x26/10/2022 customization option for hil over ethernet different diagnostic class

	// ====== Implementation

	// setting_values
	Dictionary<string, object> setting_values = new Dictionary<string, object>();

	// constructor
	public AppSettings(string appfile)
	{
		// Resolved first so that StartPath is an absolute directory even when appfile is relative.
		Filename = Path.GetFullPath(appfile);
		StartPath = Path.GetDirectoryName(Filename);

		// check for "unfound Application.ini" and "crypted Application.zni"
		string ext = Path.GetExtension(Filename);
		// The extension comparison is case-sensitive, so "Application.INI" falls through to the
		// ".zni" branch.
		if (File.Exists(Filename) && ext == ".ini")
		{ // first priority to the clear text file
			
			// Parse errors here happen before the key-by-key block, so the message names the file
			// rather than a key.
			try
			{ Ini = new IniFile(Filename); }
			catch (Exception ex)
			{ throw new Exception("Error parsing '" + Filename + "': " + ex.Message); }
			IsCrypted = false;
		}
		else
		{
			// Built from appfile as given rather than from the full path, so Filename can be
			// relative in this branch while StartPath stays absolute.
			Filename = Path.ChangeExtension(appfile, "zni");
			if (File.Exists(Filename))
			{
				// try encrypted file
				Stream stream = CrUA.Decrypt(Filename);
				// CrUA.Decrypt is tried first, and CrUD.Decrypt only when it returns null.
				if (stream == null)
				{
					stream = CrUD.Decrypt(Filename);
				}
				try
				{ Ini = new IniFile(stream); }
				catch (Exception ex)
				{ throw new Exception("Error parsing '" + Filename + "': " + ex.Message); }
				// The stream is closed only after IniFile has finished reading it.
				stream.Close();
				IsCrypted = true;
			}
			else
			{
				// Raised when neither the ".ini" file nor its ".zni" counterpart exists.
				throw new Exception("Can't find Application.ini");
			}
		}

		// Holds the key path currently being read, so the catch at the end of the block can name
		// it; entries added by sub-constructors fail under the last path assigned here.
		string mark = "";
		try
		{
			// [PROJECT]
			// 3/10/2023 Language and Languages are optional
			uint nData;
			ushort nDataUi;
			// Optional: spaces are removed and the text is split on commas; without the key, a
			// single-entry list is used so that every count based on the language list is 1.
			mark = "Project\\Languages";
			if (Ini.Contains(mark))
			{
				string tmp = Ini.Value(mark).Replace(" ", "");
				string[] s = tmp.Split(',');
				for (nData = 0; nData < s.Length; nData++)
				{
					s[nData] = s[nData].Trim();
				}
				ProjectLanguages = s;
			}
			else ProjectLanguages = new string[] { "Ita" }; // no language support -> one language
			setting_values.Add(mark, ProjectLanguages);

			// Names and Descriptions are split on commas and trimmed, then passed through
			// CheckLanguageArray; with Languages "Ita,Eng" and Names "A, B, C" the result is
			// {"A","B"}.
			mark = "Project\\Names";
			string str = Ini.Value(mark);			
			string[] a = str.Split(',');
			for (nData = 0; nData < a.Length; nData++) a[nData] = a[nData].Trim();
			a = CheckLanguageArray(ProjectLanguages.Length, a);
			ProjectNames = a;
			setting_values.Add(mark, ProjectNames);

			mark = "Project\\Descriptions";
			str = Ini.Value(mark);
			a = str.Split(',');
			for (nData = 0; nData < a.Length; nData++) a[nData] = a[nData].Trim();
			a = CheckLanguageArray(ProjectLanguages.Length, a);
			ProjectDescriptions = a;
			setting_values.Add(mark, ProjectDescriptions);
			

			// Mandatory; a missing key throws "Key missing", which the outer catch turns into
			// "[Project\\TargetNumber] malformed:" followed by that text.
			mark = "Project\\TargetNumber";
			if (Ini.Contains(mark))
			{
				str = Ini.Value(mark);
				if (ushort.TryParse(str, out nDataUi))
				{
					ProjectTargetNumber = nDataUi;
				}
				else
				{
					throw new Exception(string.Format("'{0}' is invalid", str));
				}
			}
			else
			{
				throw new Exception(string.Format("Key missing"));
			}
			setting_values.Add(mark, ProjectTargetNumber);
			// Allocated here, but the slots stay null until the target loop after the try block
			// runs.
			Targets = new Target.Settings[ProjectTargetNumber];

			mark = "Project\\FuseTargets";
			if (Ini.Contains(mark)) ProjectFuseTargets = byte.Parse(Ini.Value(mark)) > 0;
			setting_values.Add(mark, ProjectFuseTargets);
			
			mark = "Project\\UpdateFile";
			// Path.Combine returns the INI value unchanged when it is rooted, so an absolute path
			// is kept and a relative one is placed under StartPath.
			if (Ini.Contains(mark)) ProjectUpdateFile = Path.Combine(StartPath, Ini.Value(mark));
			setting_values.Add(mark, ProjectUpdateFile);
			mark = "Project\\UseUpdateFileInfos";
			if (Ini.Contains(mark)) ProjectUseUpdateFileInfos = byte.Parse(Ini.Value(mark)) > 0;
			setting_values.Add(mark, ProjectUseUpdateFileInfos);
			mark = "Project\\UpdateFileCrypted";
			if (Ini.Contains(mark)) ProjectUpdateFileCrypted = byte.Parse(Ini.Value(mark)) > 0;
			setting_values.Add(mark, ProjectUpdateFileCrypted);
			mark = "Project\\UpdateFileFormat";
			if (Ini.Contains(mark))
			{
				// The value is upper-cased before matching; CM4 maps to ARM_PLATFORM, while SPKG,
				// CMX and F28388 all map to SPKG.
				string upd_format = Ini.Value(mark).ToUpper();
				switch (upd_format)
				{
					case "NONE":
						ProjectUpdateFileFormat = UpdateFileFormat.NONE;
						break;
					case "CM4":
						ProjectUpdateFileFormat = UpdateFileFormat.ARM_PLATFORM;
						break;
					case "SPKG":
						ProjectUpdateFileFormat = UpdateFileFormat.SPKG;
						break;
					case "CMX":
						ProjectUpdateFileFormat = UpdateFileFormat.SPKG;
						break;
					case "F28388":
						ProjectUpdateFileFormat = UpdateFileFormat.SPKG;
						break;
					case "PKG2":
						ProjectUpdateFileFormat = UpdateFileFormat.PKG2;
						break;
					default:
						// Any other text stops loading through the outer catch.
						throw new Exception(string.Format("Unknown update file format {0}; allowed values are: NONE, CM4, SPKG, PKG2 {1}", 0, upd_format));
				}
			}			
			setting_values.Add(mark, ProjectUpdateFileFormat);
			
			mark = "Project\\UpdatePassword";
			if (Ini.Contains(mark)) ProjectUpdatePassword = Ini.Value(mark);
			setting_values.Add(mark, ProjectUpdatePassword);
			mark = "Project\\DowngradePassword";
			if (Ini.Contains(mark)) ProjectDowngradePassword = Ini.Value(mark);
			setting_values.Add(mark, ProjectDowngradePassword);
			
			mark = "Project\\SupportWebsite";
			if (Ini.Contains(mark)) ProjectSupportWebsite = Ini.Value(mark);
			setting_values.Add(mark, ProjectSupportWebsite);
			mark = "Project\\SupportEmail";
			if (Ini.Contains(mark)) ProjectSupportEmail = Ini.Value(mark);
			setting_values.Add(mark, ProjectSupportEmail);

			mark = "Project\\AboutLogoFile";
			// Unlike UpdateFile, the logo and icon paths are stored exactly as written, without
			// combining them with StartPath.
			if (Ini.Contains(mark)) ProjectAboutLogoFile = Ini.Value(mark);
			setting_values.Add(mark, ProjectAboutLogoFile);
			mark = "Project\\AboutLogoFileCrypted";
			if (Ini.Contains(mark)) ProjectAboutLogoFileCrypted = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, ProjectAboutLogoFileCrypted);
			
			mark = "Project\\IcoFile";
			if (Ini.Contains(mark)) ProjectIcoFile = Ini.Value(mark);
			setting_values.Add(mark, ProjectIcoFile);
			mark = "Project\\IcoFileCrypted";
			if (Ini.Contains(mark)) ProjectIcoFileCrypted = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, ProjectIcoFileCrypted);
			mark = "Project\\WinTitle";
			// Its default is set here rather than in the field initializer, so an absent key
			// always yields "NorlaniaV3".
			if (Ini.Contains(mark)) ProjectWinTitle = Ini.Value(mark); else ProjectWinTitle = "NorlaniaV3";
			setting_values.Add(mark, ProjectWinTitle);
			
			mark = "Project\\AppLogoFile";
			if (Ini.Contains(mark)) ProjectAppLogoFile = Ini.Value(mark);
			setting_values.Add(mark, ProjectAppLogoFile);
			mark = "Project\\AppLogoFileCrypted";
			if (Ini.Contains(mark)) ProjectAppLogoFileCrypted = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, ProjectAppLogoFileCrypted);
			
			mark = "Project\\ManufactorLogoFile";
			if (Ini.Contains(mark)) ProjectManufactorLogoFile = Ini.Value(mark);
			setting_values.Add(mark, ProjectManufactorLogoFile);
			mark = "Project\\ManufactorLogoFileCrypted";
			if (Ini.Contains(mark)) ProjectManufactorLogoFileCrypted = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, ProjectManufactorLogoFileCrypted);

			mark = "Project\\EnableCrashReport";
			if (Ini.Contains(mark)) ProjectEnableCrashReport = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, ProjectEnableCrashReport);

			mark = "Project\\HelpNEntries";
			// A missing key or text that is not a ushort leaves the count at 0, and then no help
			// entries are built.
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				ProjectHelpNEntries = nDataUi;
			}
			setting_values.Add(mark, ProjectHelpNEntries);
			if (ProjectHelpNEntries > 0)
			{
				ProjectHelpEntries = new ProjectHelpEntry[ProjectHelpNEntries];
				for (uint x = 0; x < ProjectHelpNEntries; x++)
				{
					// Each entry receives a 1-based index, the language count and the shared
					// dictionary, from which it reads its own keys and records its values.
					ProjectHelpEntries[x] = new ProjectHelpEntry(ProjectLanguages.Length, Ini, x + 1, setting_values);
				}
			}

			mark = "Project\\PanelNEntries";
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				ProjectPanelNEntries = nDataUi;
			}
			setting_values.Add(mark, ProjectPanelNEntries);
			if (ProjectPanelNEntries > 0)
			{
				ProjectPanelEntries = new PanelSettings[ProjectPanelNEntries];
				for (uint x = 0; x < ProjectPanelNEntries; x++)
				{
					// Panel entries follow the same 1-based indexing and shared dictionary as the
					// help entries.
					ProjectPanelEntries[x] = new PanelSettings(ProjectLanguages.Length, Ini, x + 1, setting_values);
				}
			}

			mark = "Project\\PanelArchive";
			if (Ini.Contains(mark)) ProjectPanelArchive = Ini.Value(mark);
			setting_values.Add(mark, ProjectPanelArchive);
			mark = "Project\\PanelArchiveCrypted";
			if (Ini.Contains(mark)) ProjectPanelArchiveCrypted = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, ProjectPanelArchiveCrypted);

			// Not parsed/editable parameters
			mark = "Project\\WebView2Path";
			// Read only when present and, unlike its neighbours, not recorded in setting_values.
			if (Ini.Contains(mark)) ProjectWebView2Path = Ini.Value(mark);
			
			// 17/12/2023
			mark = "Project\\UiMode";
			// On failure Enum.TryParse writes 0, which is not a defined UiMode, so the field is
			// reset to UI; numeric text such as "2" parses even though it is not a member name.
			if (Ini.Contains(mark) && !Enum.TryParse(Ini.Value(mark), out ProjectUiMode))
			{
				ProjectUiMode = UiMode.UI;
			}
			setting_values.Add(mark, ProjectUiMode);

			// [WORKING]
			// targets cycled poll every xx ms
			mark = "Working\\StatusPollTime";
			// A valid ushort is stored; other text keeps 250.
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				WorkingStatusPollTime = (ushort)nDataUi;
			}
			setting_values.Add(mark, WorkingStatusPollTime);

			// read data used in Watch tab
			mark = "Working\\WatchPollTime";
			if (ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				WorkingWatchPollTime = (ushort)nDataUi;
			}
			setting_values.Add(mark, WorkingWatchPollTime);
			mark = "Working\\WatchPollN";
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				// The ushort is cast to short, so values above 32767 wrap around; for example,
				// 40000 becomes -25536.
				WorkingWatchPollN = (short)nDataUi;
			}
			setting_values.Add(mark, WorkingWatchPollN);
			mark = "Working\\WatchNMax";
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				WorkingWatchNMax = (short)nDataUi;
			}
			setting_values.Add(mark, WorkingWatchNMax);

			// flash access on Sdk Target take a long time, 250+ more seconds for full flash!
			mark = "Working\\DataFlashEraseTimeout";
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				// The ushort parse limits this timeout to 65535.
				WorkingDataFlashEraseTimeout = (uint)nDataUi;
			}
			setting_values.Add(mark, WorkingDataFlashEraseTimeout);

			mark = "Working\\DataViewersDir";
			// Set only when the key exists, so it stays empty when the key is absent.
			string dir = "";
			if (Ini.Contains(mark))
			{
				dir = Path.Combine(StartPath, Ini.Value(mark));
				// The later assignment below decides the final value, so the Directory.Exists
				// result here does not survive.
				if (Directory.Exists(dir)) 	WorkingDataViewersDir = dir; else WorkingDataViewersDir = StartPath;
			}
			else
				WorkingDataViewersDir = StartPath;
			// Final rule: when the key is absent the value is StartPath, otherwise it is the full
			// path of the combined directory, whether or not that directory exists.
			if (!Ini.Contains(mark) || string.IsNullOrEmpty(dir)) WorkingDataViewersDir = StartPath;
			else WorkingDataViewersDir = Path.GetFullPath(dir);
			setting_values.Add(mark, WorkingDataViewersDir);

			mark = "Working\\RtInfoMinUl"; 
			// The MinUl values are plain bytes 0..255; byte.Parse throws on other text, and the
			// error is reported under the key.
			if (Ini.Contains(mark))	WorkingRtInfoMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingRtInfoMinUl);

			mark = "Working\\Use32bitPar";
			if (Ini.Contains(mark)) WorkingUse32bitPar = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, WorkingUse32bitPar);

			mark = "Working\\UseExtUl";
			if (Ini.Contains(mark)) WorkingUseExtUl = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingUseExtUl);

			mark = "Working\\UseListChange";
			if (Ini.Contains(mark)) WorkingUseListChange = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingUseListChange);

			mark = "Working\\UseDataViewers";
			if (Ini.Contains(mark)) WorkingUseDataViewers = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, WorkingUseDataViewers);

			mark = "Working\\UseRtTracing";
			if (Ini.Contains(mark)) WorkingUseRtTracing = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, WorkingUseRtTracing);

			mark = "Working\\ParSaveMinUl"; // "1" if user levels are not supported
			// Without the key this stays 0, because the field has no initializer.
			if (Ini.Contains(mark)) WorkingParSaveMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingParSaveMinUl);

			mark = "Working\\ParLoadMinUl"; // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingParLoadMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingParLoadMinUl);

			mark = "Working\\CfgSaveMinUl"; // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingCfgSaveMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingCfgSaveMinUl);

			mark = "Working\\CfgLoadMinUl"; // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingCfgLoadMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingCfgLoadMinUl);

			mark = "Working\\CfgUseUlWdg";
			if (Ini.Contains(mark)) WorkingCfgUseUlWdg = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingCfgUseUlWdg);
			
			mark = "Working\\EnParNotDef";
			if (Ini.Contains(mark)) WorkingEnParNotDef = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingEnParNotDef);
			
			mark = "Working\\EnParCompare";
			if (Ini.Contains(mark)) WorkingEnParCompare = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingEnParCompare);

			mark = "Working\\Use32bitTr"; // rt tracing
			if (Ini.Contains(mark)) WorkingUse32bitTr = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, WorkingUse32bitTr);

			mark = "Working\\UseRtInfo2"; // rt info include traffic data
			if (Ini.Contains(mark)) WorkingUseRtInfo2 = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingUseRtInfo2);

			mark = "Working\\UseTCfg2"; // rt tracing get send tracing level
			if (Ini.Contains(mark)) WorkingUseTCfg2 = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingUseTCfg2);

			mark = "Working\\UseTStat2"; // rt tracing get running status (running / not running, ecc.)
			if (Ini.Contains(mark)) WorkingUseTStat2 = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingUseTStat2);

			mark = "Working\\ExpandPtrs"; // 0.22.11 expand status trace pointers on reinit
			if (Ini.Contains(mark)) WorkingExpandPtrs = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingExpandPtrs);

			mark = "Working\\RtcSetMinUl"; // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingRtcSetMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingRtcSetMinUl);
			// Matched after upper-casing, so "ns_32bit" is accepted; unlisted text aborts loading.
			mark = "Working\\RtcFormat"; // not available
			if (Ini.Contains(mark))
			{
				string rtc_mode = Ini.Value(mark).ToUpper();
				switch (rtc_mode)
				{
					case "NONE":
						WorkingRtcFormat = StatusDataRtcFormat.None;
						break;
					case "NS_32BIT":
						WorkingRtcFormat = StatusDataRtcFormat.Ns_32bit;
						break;
					case "BIN_16BYTE":
						WorkingRtcFormat = StatusDataRtcFormat.Bin_16byte;
						break;
					case "BCD_16BYTE":
						WorkingRtcFormat = StatusDataRtcFormat.Bcd_16byte;
						break;
					default:
						throw new Exception(string.Format("Unknown Rtc data format {0}; allowed values are: NONE, NS_32BIT, BIN_16BYTE, BCD_16BYTE", rtc_mode));
				}
			}
			setting_values.Add(mark, WorkingRtcFormat);

			mark = "Working\\UseStatusPreset2"; // serverV2
			if (Ini.Contains(mark)) WorkingUseStatusPreset2 = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, WorkingUseStatusPreset2);

			// reinit count when photo on motor
			// reinit_n_try * reinit_timeout_ms = ~5 seconds
			mark = "Working\\ReinitNTry";
			// Clamped to 5..100, so "3" becomes 5 and "200" becomes 100; with the defaults of 10
			// tries and 500 ms the product is about 5 seconds.
			if (Ini.Contains(mark))
			{
				WorkingReinitNTry = byte.Parse(Ini.Value(mark));
				if (WorkingReinitNTry < 5) WorkingReinitNTry = 5;
				if (WorkingReinitNTry > 100) WorkingReinitNTry = 100;
			}
			setting_values.Add(mark, WorkingReinitNTry);
			mark = "Working\\ReinitMs";
			if (Ini.Contains(mark))
			{
				// Clamped to 250..30000 ms; uint.Parse throws on negative or non-numeric text.
				WorkingReinitMs = uint.Parse(Ini.Value(mark));
				if (WorkingReinitMs < 250) WorkingReinitMs = 250;
				if (WorkingReinitMs > 30000) WorkingReinitMs = 30000; // 30 seconds at maximum of timeout			
			}
			setting_values.Add(mark, WorkingReinitMs);

			mark = "Working\\StatusPresetMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingStatusPresetMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingStatusPresetMinUl);
			
			mark = "Working\\StatusSaveMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingStatusSaveMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingStatusSaveMinUl);
						
			mark = "Working\\OemPresetMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingOemPresetMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingOemPresetMinUl);

			
			mark = "Working\\ParInfoDisplayMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingParInfoDisplayMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingParInfoDisplayMinUl);

			mark = "Working\\DataViewerSaveMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingDataViewerSaveMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingDataViewerSaveMinUl);
			
			mark = "Working\\DataViewerOptionMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingDataViewerOptionMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingDataViewerOptionMinUl);

			mark = "Working\\StatusDumpMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingStatusDumpMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingStatusDumpMinUl);

			mark = "Working\\StatusRestoreMinUl"; // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingStatusRestoreMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingStatusRestoreMinUl);

			mark = "Working\\StatusFormatMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingStatusFormatMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingStatusFormatMinUl);
			
			mark = "Working\\StatusUsrAlrMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingStatusUsrAlrMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingStatusUsrAlrMinUl);

			mark = "Working\\StatusUsrEvtMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingStatusUsrEvtMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingStatusUsrEvtMinUl);
			
			// The key text must match the key in the settings file exactly to be found.
			mark = "Working\\StatusClrInfoMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingStatusClrInfoMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingStatusClrInfoMinUl);
			
			mark = "Working\\StatusRebootMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingStatusRebootMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingStatusRebootMinUl);

			mark = "Working\\StatusGoBtlMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingStatusGoBtlMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingStatusGoBtlMinUl);

			mark = "Working\\DetachWks";
			if (Ini.Contains(mark)) WorkingDetachWks = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingDetachWks);
			
			mark = "Working\\ReadParN";
			// Taken as a raw byte with no clamping, so "0" is accepted as it stands.
			if (Ini.Contains(mark)) WorkingReadParN = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingReadParN);
			
			mark = "Working\\SaveParName";
			if (Ini.Contains(mark)) WorkingSaveParName = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, WorkingSaveParName);

			mark = "Working\\EditDataViewersMinUl";  // "1" if user levels are not supported
			if (Ini.Contains(mark)) WorkingEditDataViewersMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingEditDataViewersMinUl);

			mark = "Working\\HideConsole";
			if (Ini.Contains(mark)) WorkingHideConsole = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingHideConsole);

			mark = "Working\\ServerCmdSep";
			if (Ini.Contains(mark)) WorkingServerCmdSep = Ini.Value(mark);
			setting_values.Add(mark, WorkingServerCmdSep);
			
			mark = "Working\\UseSearchPar"; // search params in csv
			if (Ini.Contains(mark)) WorkingUseSearchPar = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingUseSearchPar);

			mark = "Working\\ReadProcId"; // read procid
			if (Ini.Contains(mark)) WorkingReadProcId = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingReadProcId);

			mark = "Working\\ReadOemData"; // read parameters minmax
			if (Ini.Contains(mark)) WorkingReadOemData = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingReadOemData);

			mark = "Working\\ReadParInfoData"; // read parameter infos
			if (Ini.Contains(mark)) WorkingReadParInfoData = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingReadParInfoData);

			mark = "Working\\UseGoBoot";
			if (Ini.Contains(mark)) WorkingUseGoBoot = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingUseGoBoot);

			mark = "Working\\EnPlot"; // enable 2d plot stream on plot tab
			if (Ini.Contains(mark)) WorkingEnPlot = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingEnPlot);

			mark = "Working\\EnLogger"; // enable 2d plot logger on plot tab
			if (Ini.Contains(mark)) WorkingEnLogger = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingEnLogger);

			mark = "Working\\StatusDataNByte";
			if (Ini.Contains(mark))
			{
				// Parsed as uint and then rejected above 255, so the byte limit is enforced by an
				// explicit check rather than by the parse type.
				WorkingStatusDataNByte = uint.Parse(Ini.Value(mark));
				if (WorkingStatusDataNByte > 255) throw new Exception("Cannot use >255 value for Working\\StatusDataNByte");
			}
			setting_values.Add(mark, WorkingStatusDataNByte);
			
			mark = "Working\\UlTimeout";
			// uint.Parse throws on invalid text; no range is enforced.
			if (Ini.Contains(mark)) WorkingUlTimeout = uint.Parse(Ini.Value(mark));
			setting_values.Add(mark, WorkingUlTimeout);

			mark = "Working\\BtlCmdExt";
			if (Ini.Contains(mark)) WorkingBtlCmdExt = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, WorkingBtlCmdExt);

			mark = "Working\\UseSeed";
			if (Ini.Contains(mark)) WorkingUseSeed = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, WorkingUseSeed);

			mark = "Working\\UlLibCrc";
			if (Ini.Contains(mark))
			{
				string u = Ini.Value(mark);
				// The optional "0x" or "0X" prefix is removed because HexNumber parsing does not
				// accept it; "0xABCD" yields 0x0000ABCD.
				if (u.ToUpper().StartsWith("0X")) u = u.Substring(2);
				if (uint.TryParse(u, NumberStyles.HexNumber, null, out nData))
				{
					WorkingUlLibCrc = nData;
				}
			}
			setting_values.Add(mark, WorkingUlLibCrc);

			mark = "Working\\ComCryptoMode";
			if (Ini.Contains(mark))
			{
				// Matched after upper-casing, so "aes128_ec" is accepted.
				string mode = Ini.Value(mark).ToUpper();
				switch (mode) {
					case "NONE":
						WorkingComCryptoMode = CryptoMode.NONE;
						break;
					case "AES128":
						WorkingComCryptoMode = CryptoMode.AES128_DH;
						break;
					case "AES128_DH":
						WorkingComCryptoMode = CryptoMode.AES128_DH;
						break;
					case "AES128_EC":
						WorkingComCryptoMode = CryptoMode.AES128_EC;
						break;
					default:
						throw new Exception("Unknown ComCryptoMode " + mode + "; allowed values are: NONE, AES128_DH, AES128_EC");
				}
			}
			setting_values.Add(mark, WorkingComCryptoMode);

			mark = "Working\\AllowComDebug";
			if (Ini.Contains(mark)) WorkingAllowComDebug = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, WorkingAllowComDebug);

			mark = "Working\\UseCanOpenViewer";
			if (Ini.Contains(mark)) WorkingUseCanopenViewer = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, WorkingUseCanopenViewer);

			// [SERIAL]
			mark = "Serial\\Speed";
			if (Ini.Contains(mark))
			{
				SerialSpeed = int.Parse(Ini.Value(mark));
				// The return value is ignored; any exception from EncodeBaudrate is reported under
				// this key.
				ComV3.EncodeBaudrate(SerialSpeed);
			}
			setting_values.Add(mark, SerialSpeed);

			mark = "Serial\\BtlSpeed";
			if (Ini.Contains(mark))
			{
				SerialBtlSpeed = int.Parse(Ini.Value(mark));
				ComV3.EncodeBaudrate(SerialBtlSpeed);
			}
			setting_values.Add(mark, SerialBtlSpeed);

			mark = "Serial\\HiSpeed";
			if (Ini.Contains(mark))
			{
				SerialHiSpeed = int.Parse(Ini.Value(mark));
				ComV3.EncodeBaudrate(SerialHiSpeed);
			}
			else SerialHiSpeed = SerialSpeed; // force same baudrate as usual
			setting_values.Add(mark, SerialHiSpeed);
			mark = "Serial\\BtlHiSpeed";
			if (Ini.Contains(mark))
			{
				SerialBtlHiSpeed = int.Parse(Ini.Value(mark));
				ComV3.EncodeBaudrate(SerialBtlHiSpeed);
			}
			else SerialBtlHiSpeed = SerialBtlSpeed; // force same baudrate as usual
			setting_values.Add(mark, SerialBtlHiSpeed);

			mark = "Serial\\Config";
			if (Ini.Contains(mark))
			{
				SerialConfig = new SerialSettings(Ini.Value(mark));
			}
			setting_values.Add(mark, SerialConfig);
			mark = "Serial\\BtlConfig";
			if (Ini.Contains(mark))
			{
				SerialBtlConfig = new SerialSettings(Ini.Value(mark));
			}
			setting_values.Add(mark, SerialBtlConfig);

			mark = "Serial\\Retries";
			if (Ini.Contains(mark))
			{
				short y = 0;
				// A value below 1 becomes 1; non-numeric text leaves the default of 5 without
				// raising an error.
				if (short.TryParse(Ini.Value(mark), out y))
				{
					if (y < 1) y = 1;
					SerialRetries = y;
				}
			}
			setting_values.Add(mark, SerialRetries);

			mark = "Serial\\MinWaitMs";
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				// Values 0..4 become 5.
				if (nDataUi < 5) nDataUi = 5;
				SerialMinWaitMs = nDataUi;
			}
			setting_values.Add(mark, SerialMinWaitMs);

			mark = "Serial\\InterNBit";
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				SerialInterNBit = nDataUi;
			}
			setting_values.Add(mark, SerialInterNBit);
			
			mark = "Serial\\Enable";
			if (Ini.Contains(mark)) SerialEnable = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, SerialEnable);

			mark = "Serial\\Frame4A";
			if (Ini.Contains(mark)) SerialFrame4A = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, SerialFrame4A);

			mark = "Serial\\PreLen";
			if (Ini.Contains(mark)) SerialPreLen = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, SerialPreLen);

			mark = "Serial\\TracingNByte";
			// short.Parse throws on text outside -32768..32767 or non-numeric text, unlike the
			// TryParse-based keys above.
			if (Ini.Contains(mark)) SerialTracingNByte = short.Parse(Ini.Value(mark));
			setting_values.Add(mark, SerialTracingNByte);

			mark = "Serial\\BtlDownloadNByte";
			if (Ini.Contains(mark)) SerialBtlDownloadNByte = short.Parse(Ini.Value(mark));
			setting_values.Add(mark, SerialBtlDownloadNByte);

			mark = "Serial\\AllowUpdate";
			if (Ini.Contains(mark)) SerialAllowUpdate = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, SerialAllowUpdate);

			// [USB]
			mark = "Usb\\Enable";
			if (Ini.Contains(mark)) UsbEnable = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, UsbEnable);
			mark = "Usb\\Vid";
			// Hex without a prefix: "A7CA" is accepted, while "0xA7CA" fails and keeps the
			// default.
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), NumberStyles.HexNumber, null, out nDataUi))
			{
				UsbVid = nDataUi;
			}
			setting_values.Add(mark, UsbVid);
			mark = "Usb\\Pid";
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), NumberStyles.HexNumber, null, out nDataUi))
			{
				UsbPid = nDataUi;
			}
			setting_values.Add(mark, UsbPid);
			mark = "Usb\\TracingNByte";
			if (Ini.Contains(mark)) UsbTracingNByte = short.Parse(Ini.Value(mark));
			setting_values.Add(mark, UsbTracingNByte);
			mark = "Usb\\BtlDownloadNByte";
			if (Ini.Contains(mark)) UsbBtlDownloadNByte = short.Parse(Ini.Value(mark));
			setting_values.Add(mark, UsbBtlDownloadNByte);

			mark = "Usb\\Retries";
			if (Ini.Contains(mark))
			{
				short y = 0;
				// Same floor of 1 as Serial\\Retries; non-numeric text keeps 3.
				if (short.TryParse(Ini.Value(mark), out y))
				{
					if (y < 1) y = 1;
					UsbRetries = y;
				}
			}
			setting_values.Add(mark, UsbRetries);

			mark = "Usb\\MinWaitMs";
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				// Values below 5 become 5, as for the serial wait.
				if (nDataUi < 5) nDataUi = 5;
				UsbMinWaitMs = (int)nDataUi;
			}
			setting_values.Add(mark, UsbMinWaitMs);
			
			mark = "Usb\\AllowUpdate";
			if (Ini.Contains(mark)) UsbAllowUpdate = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, UsbAllowUpdate);

			
			mark = "Udp\\Enable";
			if (Ini.Contains(mark)) UdpEnable = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, UdpEnable);

			mark = "Udp\\Port";
			// A failed parse keeps 25113 without raising an error.
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi)) UdpPort = nDataUi;
			setting_values.Add(mark, UdpPort);
			
			mark = "Udp\\TracingNByte";
			if (Ini.Contains(mark)) UdpTracingNByte = short.Parse(Ini.Value(mark));
			setting_values.Add(mark, UdpTracingNByte);

			mark = "Udp\\BtlDownloadNByte";
			if (Ini.Contains(mark)) UdpBtlDownloadNByte = short.Parse(Ini.Value(mark));
			setting_values.Add(mark, UdpBtlDownloadNByte);

			mark = "Udp\\Retries";
			if (Ini.Contains(mark))
			{
				short y = 0;
				// Same floor of 1 as the other retry counts; non-numeric text keeps 3.
				if (short.TryParse(Ini.Value(mark), out y))
				{
					if (y < 1) y = 1;
					UdpRetries = y;
				}
			}
			setting_values.Add(mark, UdpRetries);

			mark = "Udp\\MinWaitMs";
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				// Values below 5 become 5.
				if (nDataUi < 5) nDataUi = 5;
				UdpMinWaitMs = (int)nDataUi;
			}
			setting_values.Add(mark, UdpMinWaitMs);

			mark = "Udp\\AllowUpdate";
			if (Ini.Contains(mark)) UdpAllowUpdate = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, UdpAllowUpdate);


			// [FDCAN]
			mark = "FdCan\\Enable";
			if (Ini.Contains(mark)) FdCanEnable = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, FdCanEnable);
			mark = "FdCan\\Baudrate";
			// The out variable is declared inline; when TryParse fails, it and the default remain
			// untouched.
			if ((Ini.Contains(mark)) && Enum.TryParse(Ini.Value(mark), out Norlania.Com.ComV3.BAUDRATE_CODE code))
			{
				FdCanBaudrate = code;
			}
			setting_values.Add(mark, FdCanBaudrate);
			mark = "FdCan\\BtlBaudrate";
			if ((Ini.Contains(mark)) && Enum.TryParse(Ini.Value(mark), out Norlania.Com.ComV3.BAUDRATE_CODE code2))
			{
				FdCanBtlBaudrate = code2;
			}
			setting_values.Add(mark, FdCanBtlBaudrate);
			mark = "FdCan\\TracingNByte";
			if (Ini.Contains(mark)) FdCanTracingNByte = short.Parse(Ini.Value(mark));
			setting_values.Add(mark, FdCanTracingNByte);
			mark = "FdCan\\BtlDownloadNByte";
			if (Ini.Contains(mark)) FdCanBtlDownloadNByte = short.Parse(Ini.Value(mark));
			setting_values.Add(mark, FdCanBtlDownloadNByte);
			mark = "FdCan\\Retries";
			// Non-numeric text keeps 3, and values below 1 become 1.
			if ((Ini.Contains(mark)) && short.TryParse(Ini.Value(mark), out short retries))
			{
				if (retries < 1) retries = 1;
				FdCanRetries = retries;
			}
			setting_values.Add(mark, FdCanRetries);
			mark = "FdCan\\MinWaitMs";
			if ((Ini.Contains(mark)) && ushort.TryParse(Ini.Value(mark), out nDataUi))
			{
				// "1" becomes 3; larger values are kept as written.
				if (nDataUi < 3) nDataUi = 3; // 3 is minimum wait after each frame
				FdCanMinWaitMs = (int)nDataUi;
			}
			setting_values.Add(mark, FdCanMinWaitMs);
			mark = "FdCan\\MsgBase";
			if (Ini.Contains(mark))
			{
				string gate_base = Ini.Value(mark);
				// The prefix handling matches UlLibCrc, so "0x780" and "780" give the same value.
				if (gate_base.ToUpper().StartsWith("0X")) gate_base = gate_base.Substring(2);
				if (uint.TryParse(gate_base, NumberStyles.HexNumber, null, out nData))
				{
					FdCanMsgBaseTx = nData;
					FdCanMsgBaseRx = nData;
				}
				// The combined key itself is never recorded; both derived keys are added so Print
				// shows the same two entries on either path.
				setting_values.Add("FdCan\\MsgBaseRx", FdCanMsgBaseRx);
				setting_values.Add("FdCan\\MsgBaseTx", FdCanMsgBaseTx);
			}
			else
			{
				mark = "FdCan\\MsgBaseRx";
				if (Ini.Contains(mark))
				{
					string gate_base = Ini.Value(mark);
					if (gate_base.ToUpper().StartsWith("0X")) gate_base = gate_base.Substring(2);
					if (uint.TryParse(gate_base, NumberStyles.HexNumber, null, out nData))
					{
						FdCanMsgBaseRx = nData;
					}
				}
				setting_values.Add(mark, FdCanMsgBaseRx);
				mark = "FdCan\\MsgBaseTx";
				if (Ini.Contains(mark))
				{
					string gate_base = Ini.Value(mark);
					if (gate_base.ToUpper().StartsWith("0X")) gate_base = gate_base.Substring(2);
					if (uint.TryParse(gate_base, NumberStyles.HexNumber, null, out nData))
					{
						FdCanMsgBaseTx = nData;
					}
				}
				setting_values.Add(mark, FdCanMsgBaseTx);
			}

			mark = "FdCan\\MsgBaseExt";
			// Stored as a boolean only; the Tx and Rx base values are not changed by it.
			if (Ini.Contains(mark)) FdCanMsgBaseExt = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, FdCanMsgBaseExt);

			mark = "FdCan\\AllowUpdate";
			if (Ini.Contains(mark)) FdCanAllowUpdate = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, FdCanAllowUpdate);

			mark = "FdCan\\AskForNodeId";
			if (Ini.Contains(mark)) FdCanAskForNodeId = byte.Parse(Ini.Value(mark)) != 0;
			setting_values.Add(mark, FdCanAskForNodeId);
			mark = "FdCan\\Adapter";			
			if ((Ini.Contains(mark)) && Enum.TryParse(Ini.Value(mark), out MsgCanFdAdapterType val))
			{
				FdCanAdapter = val;
			}
			setting_values.Add(mark, FdCanAdapter);

			// [HIL]
			mark = "Hil\\UpdateMinUl";
			if (Ini.Contains(mark)) HilUpdateMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, HilUpdateMinUl);
			
			mark = "Hil\\ToolMinUl";
			if (Ini.Contains(mark)) HilToolMinUl = byte.Parse(Ini.Value(mark));
			setting_values.Add(mark, HilToolMinUl);
			
			mark = "Hil\\ConfigMode";
			if (Ini.Contains(mark))
			{
				// Matched after lower-casing, so "Param2" and "PARAM2" both select Param2.
				switch (Ini.Value(mark).ToLower())
				{
					case "none":
						HilConfigMode = HilConfigMode.None;
						break;
					case "param":
						HilConfigMode = HilConfigMode.Param;
						break;
					case "param2":
						HilConfigMode = HilConfigMode.Param2;
						break;
					default:
						throw new Exception("Unknown Hil\\ConfigMode value " + Ini.Value(mark).ToLower());
				}
			}
			setting_values.Add(mark, HilConfigMode);
			if (HilConfigMode == HilConfigMode.Param || HilConfigMode == HilConfigMode.Param2)
			{
				mark = "Hil\\ConfigParN";
				if (Ini.Contains(mark))
				{
					// Present but unparsable text throws at once, while a missing key keeps 0.
					if (!ushort.TryParse(Ini.Value(mark), out HilConfigParN)) throw new Exception("Cannot parse " + mark);
				}
				setting_values.Add(mark, HilConfigParN);
				mark = "Hil\\ConfigParValues";
				if (Ini.Contains(mark))
				{
					// Spaces are removed, the text is split on commas and each item is parsed with
					// short.Parse; "1, -2,3" gives {1, -2, 3} and sizes HilFbs to 3.
					string values = Ini.Value(mark).Replace(" ", "");
					string[] sa = values.Split(',');
					for (nData = 0; nData < sa.Length; nData++) sa[nData] = sa[nData].Trim();
					HilConfigParValues = new short[sa.Length];
					HilFbs = new HilFieldbusInfo[sa.Length];
					for (nData = 0; nData < sa.Length; nData++)
					{
						HilConfigParValues[nData] = short.Parse(sa[nData]);
					}
				}
				setting_values.Add(mark, HilConfigParValues);

				// Hil fieldbus profile
				for (uint x = 0; x < HilFbs.Length; x++)
				{
					// Profiles are numbered from 1, so profile x+1 pairs with
					// HilConfigParValues[x].
					HilFbs[x] = new HilFieldbusInfo(Ini, x + 1, setting_values);
				}
			}
			if (HilConfigMode == HilConfigMode.Param2)
			{
				mark = "Hil\\ConfigParUlN";
				if (Ini.Contains(mark))
				{
					// Present but unparsable text throws at once, while a missing key keeps 0.
					if (!ushort.TryParse(Ini.Value(mark), out HilConfigParUlN)) throw new Exception("Cannot parse " + mark);
				}
				setting_values.Add(mark, HilConfigParUlN);
			}
			mark = "Hil\\ShowIpAddr";
			if (Ini.Contains(mark)) HilShowIpAddr = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, HilShowIpAddr);
			mark = "Hil\\DwResetDelay";
			// ushort.Parse throws on text outside 0..65535.
			if (Ini.Contains(mark)) HilDwResetDelay = ushort.Parse(Ini.Value(mark));
			setting_values.Add(mark, HilDwResetDelay);

			mark = "Hil\\Netx52ReqDisable";
			if (Ini.Contains(mark)) HilNetx52ReqDisable = byte.Parse(Ini.Value(mark)) != 0; 
			setting_values.Add(mark, HilNetx52ReqDisable);

			mark = "Hil\\OemProtoClassOfs";
			if (Ini.Contains(mark))
			{
				// A failed TryParse writes 0 into the field before the throw, but the throw aborts
				// construction anyway.
				if (!int.TryParse(Ini.Value(mark), out HilOemProtoClassOfs)) throw new Exception("Cannot parse " + mark);
			}
			setting_values.Add(mark, HilOemProtoClassOfs);
		}
		catch (Exception ex)
		{
			// Only the message is kept, prefixed with the key path from mark; errors raised while
			// building Targets after this block are not wrapped this way.
			throw new Exception("[" + mark + "] malformed:\r\n" + ex.Message);
		}

		// targets			
		for (uint n = 1; n <= ProjectTargetNumber; n++)
		{
			// create a Settings class for each target id
			Targets[n - 1] = new Target.Settings(Ini, n, setting_values, ProjectLanguages.Length);
		}
	}

	/// <summary>
	/// For more than one language it returns a new array of exactly nlang items taken from the
	/// front, so extra items are dropped; a shorter input throws IndexOutOfRangeException, which
	/// the constructor reports under the key being read.
	/// </summary>
	public static string[] CheckLanguageArray(int nlang, string[] array_in)
	{
		// With zero or one language the input is returned as is, keeping every item.
		if (nlang <= 1) return array_in; // no language option, and -1 is invalid

		string[] a = new string[nlang];
		for (int i = 0; i < nlang; i++) a[i] = array_in[i];
		return a; 
	}
	
	/// <summary>
	/// Builds a text listing of every recorded setting, one "\tKey = value" line each, in the order
	/// the dictionary enumerates.
	/// </summary>
	public string Print(string filter)
	{
		StringBuilder sb = new StringBuilder();
		// Filename is already a path, so the header repeats the directory in front of it.
		sb.AppendFormat("{0}\\{1}:\r\n", StartPath, Filename);
		foreach (KeyValuePair<string, object> pair in setting_values)
		{
			// The filter is a case-insensitive substring match on the key path; null or empty
			// selects every entry.
			if (string.IsNullOrEmpty(filter) || pair.Key.ToUpper().Contains(filter.ToUpper()))
			{
				// Array values are printed on one line, separated by commas, using the same
				// per-type formatting as single values.
				if (pair.Value is Array)
				{
					var array = pair.Value as Array;
					sb.AppendFormat("\t{0} = ", pair.Key);
					for (int i = 0; i < array.Length; i++)
					{
						object x = array.GetValue(i);

						// uint values print as eight hex digits and ushort as four, so
						// ProjectTargetNumber 2 shows as 0x00000002 and UsbVid as 0xa7ca; bool
						// prints 1 or 0, and every other type, including int and short, uses its
						// default text.
						if (x is uint)
							sb.AppendFormat("0x{0:x8}", (uint)x);
						else if (x is ushort)
							sb.AppendFormat("0x{0:x4}", (ushort)x);
						else if (x is bool)
							sb.AppendFormat("{0}", ((bool)x == true) ? 1 : 0);
						else
							sb.Append(x);

						// No separator follows the last element.
						if (i < array.Length - 1) sb.Append(", ");
					}
					sb.Append("\r\n");
				}
				else
				{
					sb.AppendFormat("\t{0} = ", pair.Key);
					// A null value, such as PanelArchive when its key is absent, falls through to
					// Append and prints nothing after the equals sign.
					object x = pair.Value;
					if (x is uint)
						sb.AppendFormat("0x{0:x8}", (uint)x);
					else if (x is ushort)
						sb.AppendFormat("0x{0:x4}", (ushort)x);
					else if (x is bool)
						sb.AppendFormat("{0}", ((bool)x == true) ? 1 : 0);
					else
						sb.Append(x);
					sb.Append("\r\n");
				}
			}
		}
		return sb.ToString();
	}
	public override string ToString()
	{
		// Passing null disables the filter, so every recorded setting is listed.
		return Print(null);
	}
}
