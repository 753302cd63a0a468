/*
 * Represents one configured target device. The constructor loads optional user level credentials,
 * then parses the firmware binary (ELF or COFF, with DWARF or COFF symbols) into SymTable and
 * MachineArch, reads the configured version symbols and computes a local flash checksum. Connect
 * polls the device and compares its release, repository and checksum with those local values,
 * reparsing the binary if its file time changed. It then optionally exchanges session keys and
 * reads extended identification blocks. The remaining methods wrap single datagrams in the same
 * ComLock-guarded retry loop used in Target.Commands.cs and update the shared poll counters. The
 * user level methods layer an offline password check and a challenge/response exchange on top of
 * two of those datagrams.
 */
namespace Target
{
    using Norlania;
    using Norlania.Com;
    using Norlania.Ul;
    using Dwarf1;
    using Dwarf2;
    using System;
    using System.IO;
    using System.Text;
    using Symbol;
    using Coff;
    using Elf;

    public partial class Target
    {
        /// <summary>
        /// Settings of this target
        /// </summary>
        public readonly Settings Settings;

        // Application settings

        private readonly AppSettings AppSet;

        /// <summary>
        /// Symbol table and other information about the software loaded on this target
        /// </summary>
        public ISymbolTable SymTable;

        /// <summary>
        /// Information about the hardware architecture
        /// </summary>
        public IMachineArch MachineArch;

        /// <summary>
        /// Index of this target in the settings. It keys the cached user level sessions in
        /// UlSession and the per-target key pair in ComV3, and it names the Target{Number} settings
        /// quoted in credential error hints.
        /// </summary>
        private readonly uint Number;
        /// <summary>
        /// Set when Connect reaches its final check with a result other than OK; ToString then
        /// prints "unable to connect" instead of "disconnected". The early returns of Connect
        /// (bootloader running, Modbus read failure, configuration error) do not set it.
        /// </summary>
        private bool connection_attempt = false;
        /// <summary>
        /// Starts as ERROR_TARGET_UNKNOWN, so Connected is false until Connect succeeds; Disconnect
        /// puts this value back.
        /// </summary>
        private ReplyResult connect_res = ReplyResult.ERROR_TARGET_UNKNOWN;

        public string Name { get { return Settings.Name; } }

        /// <summary>
        /// Values read from the binary by DetectLocalVersion. Each *Valid flag is true only when
        /// its symbol is configured and found, and Connect compares a value with the target's only
        /// when its flag is set. LocalCrc is a 16-bit or 32-bit checksum depending on FlashChkType,
        /// and zero for None.
        /// </summary>
        public ushort LocalVersion;
        public bool LocalVersionValid;
        public uint LocalRepo;
        public bool LocalRepoValid;
        public bool LocalIdValid;
        public string LocalId = "";
        public uint LocalCrc;

        public ReplyResult ConnectResult { get { return connect_res; } }
        /// <summary>
        /// True only while connect_res is OK. Connect overwrites connect_res on release,
        /// repository, checksum and key-exchange mismatches, so those leave the target not
        /// connected. MemoryRead, VarRead and ResolveAddress consult this flag before going on the
        /// wire.
        /// </summary>
        public bool Connected { get { return connect_res == ReplyResult.OK; } }

        /// <summary>
        /// ParseBinaryFile sets only the one matching Settings.BinaryFileFormat. BuildLoadImage
        /// reads its sections, and the Chk32_Auto checksum reads elf_file directly.
        /// </summary>
        private Elf.File elf_file;
        private Coff.File coff_file;

        /// <summary>
        /// Configuration data of the target read with the COM3 protocol DATAGRAM CONF.
        /// </summary>
        public Norlania.Com.TargetConf2Data ConfData = new Norlania.Com.TargetConf2Data();

        /// <summary>
        /// Information about the status of the target in a COM3 protocol DATAGRAM STATUS.
        /// Also used for TRACING operations
        /// </summary>
        public Norlania.Com.TargetStatus2Data StatusData = new Norlania.Com.TargetStatus2Data();

        /// <summary>
        /// Information about the real time clock (TC_RTC, TC_EXTRTC ONLY MEMORY TYPE) of the target in a COM3 protocol DATAGRAM STATUS.
        /// </summary>
        public Norlania.Com.TargetStatus2Data RtcData = new Norlania.Com.TargetStatus2Data();

        /// <summary>
        /// Information about the processor/platform identification (TC_PROCID ONLY MEMORY TYPE) of the target in a COM3 protocol DATAGRAM STATUS.
        /// </summary>
        public Norlania.Com.TargetStatus2Data ProcIdData = new Norlania.Com.TargetStatus2Data();

        /// <summary>
        /// Information about application specific data (TC_OEM ONLY MEMORY TYPE) of the target in a COM3 protocol DATAGRAM STATUS.
        /// </summary>
        public Norlania.Com.TargetStatus2Data OemData = new Norlania.Com.TargetStatus2Data();

        /// <summary>
        /// Information about application parameters description (TC_PARINFO ONLY MEMORY TYPE) of the target in a COM3 protocol DATAGRAM STATUS.
        /// </summary>
        public Norlania.Com.TargetStatus2Data ParInfoData = new Norlania.Com.TargetStatus2Data();

        /// <summary>
        /// Write time of the binary when it was last parsed. Connect reparses whenever the file on
        /// disk shows a different time, earlier or later.
        /// </summary>
        private System.DateTime BinaryLastWriteTime = new System.DateTime();

        // communication statistics

        private uint _pollOkCounter = 0;
        /// <summary>
        /// Poll statistics shared by the wrappers of both files. An accepted reply adds one to
        /// _pollOkCounter, and a rejected attempt or an exception adds one to _pollKoCounter, so a
        /// call that succeeds on its third try adds 2 and 1. Connect resets both to zero.
        /// </summary>
        private uint _pollKoCounter = 0;

        public uint PollOkCounter { get { return _pollOkCounter; } }
        public uint PollKoCounter { get { return _pollKoCounter; } }

        // used by symtab constructor
        private bool SymTabDebug;


        /// <summary>
        /// Checks the configuration and verifies the values specified
        /// </summary>
        /// <param name="settings">class for current application configuration</param>
        /// <param name="target_n">target number</param>
        public Target(AppSettings settings, int target_n, bool sym_tab_debug)
        {
            // settings.Targets[target_n] selects this target's section. An index outside the
            // configured targets fails here, before anything else is loaded.
            this.Settings = settings.Targets[target_n];
            this.AppSet = settings;
            this.Number = (uint)target_n;
            this.SymTabDebug = sym_tab_debug;

            // Credentials are loaded before the binary is parsed. An unusable credentials file
            // makes LoadUlCredentials rethrow, which aborts the constructor.
            UlCred = LoadUlCredentials();

            // symtable parsing

            string fileName = Path.Combine(AppSet.StartPath, Settings.BinaryFileName);

            // Must precede DetectLocalVersion, which reads the version symbols from the SymTable
            // set here. It also builds the checksum image with the MachineArch and
            // elf_file/coff_file set here.
            ParseBinaryFile(fileName);   // load the symtable, ecc

            
            // Check the version of the programmed application (if specified)

            DetectLocalVersion();

            // The file time is remembered so Connect can tell that the binary was rebuilt after
            // start-up and reparse it.
            var fileInfo = new FileInfo(fileName);
            this.BinaryLastWriteTime = fileInfo.LastWriteTime;

            // various extended info

            this.StatusData.DataLen = this.Settings.StatusDataLength;
            // ProcIdData gets only its length here, no buffer; Connect reads at most 255 bytes of
            // it.
            this.ProcIdData.DataLen = this.Settings.ProcIdDataLength;
            this.OemData.DataLen = this.Settings.OemDataLength;
            // OemData and ParInfoData get buffers of their full configured lengths because Connect
            // fills them chunk by chunk at increasing offsets and then prints every byte up to
            // DataLen.
            this.OemData.Data = new byte[this.OemData.DataLen];
            // The status screen prints the status data and the 16-byte RTC block as soon as the
            // target connects, before the first poll fills them.
            this.StatusData.Data = new byte[this.StatusData.DataLen];
            this.RtcData.Data = new byte[16];
            this.ParInfoData.DataLen = this.Settings.ParInfoDataLength;
            this.ParInfoData.Data = new byte[this.ParInfoData.DataLen];
        }


        /// <summary>
        /// Load the user level credentials of this target, if declared.
        /// The file may be a clear text JSON file or, if ULCredCrypted=1, one
        /// encrypted by Norlania.CrUA (AES) / Norlania.CrUD (DES) like any other credential
        /// file of this tool.
        /// </summary>
        private Norlania.Ul.UlCredentials LoadUlCredentials()
        {
            // Without a credentials setting, UlCred stays null and user level support is off: the
            // user level methods below return null, false or ERROR_UL_NO_CREDENTIALS.
            if (string.IsNullOrEmpty(Settings.ULCred))
            {
                return null;
            }

            // A relative name is resolved against AppSet.StartPath; Path.Combine keeps a rooted
            // ULCred as it is.
            string fileName = Path.Combine(AppSet.StartPath, Settings.ULCred);

            UlCredentials cred;
            try
            {
                // ULCredCrypted picks the loader. Both loaders report problems as
                // UlCredentialsException carrying a hint about this setting.
                cred = Settings.ULCredCrypted ? LoadUlCredentialsCrypted(fileName)
                                              : LoadUlCredentialsPlain(fileName);
            }
            catch (Exception ex)
            {
                LOG.Error($"{Name} - user level credentials unusable: {ex.Message}");
                // The error is logged with the target name and rethrown unchanged, so a broken
                // credentials file stops construction of the target.
                throw;
            }

            LOG.Info($"{Name} - user level credentials loaded from '{fileName}'" +
                     (Settings.ULCredCrypted ? " (crypted)" : ""));
            LOG.Info(cred.Describe());
            // OpenLevelCount counts the levels that need no password; zero is only warned about
            // and the credentials are still used.
            if (cred.OpenLevelCount == 0)
            {
                // Not an error: some firmware variants simply do not declare any
                // free access level, and then a password is always required
                LOG.Warning($"{Name} - no free-access user level in '{fileName}': " +
                    "a password is required to operate");
            }
            return cred;
        }

        /// <summary>
        /// Read a cleartext JSON credentials file.
        /// Gives a hint instead of a bad JSON error if the file
        /// looks like an encrypted one.
        /// </summary>
        private Norlania.Ul.UlCredentials LoadUlCredentialsPlain(string path)
        {
            try
            {
                // The normal case; the file is sniffed only when this parse fails.
                return Norlania.Ul.UlCredentials.Load(path);
            }
            catch (Norlania.Ul.UlCredentialsException ex)
            {
                // A parse error on a file whose first bytes do not look like JSON is raised again
                // with a hint that it may be encrypted, keeping the original exception as inner. A
                // file that does look like JSON keeps its original error.
                if (FileLooksBinary(path))
                {
                    throw new Norlania.Ul.UlCredentialsException(
                        $"{ex.Message} (the file does not start like JSON: if it was produced by " +
                        $"'norlania crypt2' or 'norlania crypt', set Target{Number}\\ULCredCrypted=1)", ex);
                }
                throw;
            }
        }

        /// <summary>
        /// true if the file does not look like plain text or JSON, so it is probably
        /// a piece of encrypted data rather than a malformed credentials file
        /// </summary>
        private static bool FileLooksBinary(string path)
        {
            try
            {
                // Only the first 16 bytes are examined. One Read may return fewer, and n records
                // how many actually arrived.
                byte[] head = new byte[16];
                int n;
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    n = fs.Read(head, 0, head.Length);
                }
                int p = 0;
                // A UTF-8 BOM and leading white space are legal in the JSON
                if ((n >= 3) && (head[0] == 0xEF) && (head[1] == 0xBB) && (head[2] == 0xBF))
                {
                    p = 3;
                }
                // Spaces, tabs, CR and LF are skipped. A file starting with the BOM, two spaces
                // and '{' therefore stops at p = 5, on the brace.
                while ((p < n) && ((head[p] == ' ') || (head[p] == '\t') || (head[p] == '\r') || (head[p] == '\n')))
                {
                    p++;
                }
                // The file counts as binary only when a non-blank byte exists among those read and
                // it is not '{'. An empty file, or a head of blanks only, gives p == n and returns
                // false, so the caller keeps the JSON error.
                return (p < n) && (head[p] != '{');
            }
            catch
            {
                // Any I/O failure also returns false, so the original parse error is rethrown
                // without the encryption hint.
                return false;
            }
        }

        /// <summary>
        /// Decrypt the credentials file exactly as Crypt/Crypt2 expect and parse it.
        /// </summary>
        private Norlania.Ul.UlCredentials LoadUlCredentialsCrypted(string path)
        {
            // Built once and appended to every decryption failure message of this method.
            string hint = $"With Target{Number}\\ULCredCrypted=1 the file must be produced by " +
                          "'norlania crypt2 <in> <out>' (AES) or 'norlania crypt <in> <out>' (DES)";
            string json;
            try
            {
                // A null from CrUA.Decrypt means that routine could not decode the file, so
                // CrUD.Decrypt is tried next. Only when both return null is the file rejected.
                Stream plain = CrUA.Decrypt(path);
                if (plain == null) plain = CrUD.Decrypt(path);
                if (plain == null)
                {
                    throw new Norlania.Ul.UlCredentialsException($"Unable to decrypt '{path}'. {hint}");
                }
                // The decrypted stream is disposed together with its reader as soon as the text
                // has been read.
                using (plain)
                using (var reader = new StreamReader(plain))
                {
                    json = reader.ReadToEnd();
                }
            }
            catch (Norlania.Ul.UlCredentialsException)
            {
                // Lets this method's own exception, with its hint, pass without being wrapped
                // again by the generic catch below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure while decrypting or reading becomes a UlCredentialsException,
                // so the caller handles a single exception type.
                throw new Norlania.Ul.UlCredentialsException($"Unable to decrypt credentials file '{path}': " +
                    $"{ex.Message}. {hint}", ex);
            }

            try
            {
                return Norlania.Ul.UlCredentials.Parse(json, path);
            }
            catch (Norlania.Ul.UlCredentialsException ex)
            {
                // A parse error after decryption is raised again with a note that the file was
                // decrypted because ULCredCrypted is set, keeping the parser's error as inner.
                throw new Norlania.Ul.UlCredentialsException($"{ex.Message} (the file was decrypted " +
                    "first, as Target" + Number + "\\ULCredCrypted is set: " +
                    "check that the setting matches how the file was produced)", ex);
            }
        }


        /// <summary>
        /// Detect the version of the loaded SW on this target
        /// </summary>
        private void DetectLocalVersion()
        {

            // Each of the three symbols is optional. When one is configured but missing, or its
            // value cannot be read, an exception is thrown, which aborts the constructor or the
            // reparse in Connect.
            if (!String.IsNullOrEmpty(Settings.SwVersionSym))
            {
                if (SymTable.GetSymbolField(Settings.SwVersionSym) != null)
                {
                    try
                    {
                        // The value comes from the binary image through the symbol table, not from
                        // the target, and is truncated to 16 bits.
                        LocalVersion = (ushort)SymTable.GetUShort(Settings.SwVersionSym);
                        LocalVersionValid = true;
                    }
                    catch (Exception ex)
                    {
                        LOG.Error($"Target {Name}: Cannot get value of symbol {Settings.SwVersionSym}", ex);
                        throw new Exception($"Target {Name}: Cannot get value of symbol {Settings.SwVersionSym}");
                    }
                }
                else
                {
                    throw new Exception($"Target {Name}: Cannot find symbol {Settings.SwVersionSym}");
                }
            }

            if (!String.IsNullOrEmpty(Settings.SwRepoSym))
            {
                if (SymTable.GetSymbolField(Settings.SwRepoSym) != null)
                {
                    try
                    {
                        LocalRepo = SymTable.GetUInt(Settings.SwRepoSym);
                        LocalRepoValid = true;
                    }
                    catch (Exception ex)
                    {
                        LOG.Error($"Target {Name}: Cannot get value of symbol {Settings.SwRepoSym}", ex);
                        throw new Exception($"Target {Name}: Cannot get value of symbol {Settings.SwRepoSym}");
                    }
                }
                else
                {
                    throw new Exception($"Target {Name}: Cannot find symbol {Settings.SwRepoSym}");
                }
            }

            if (!String.IsNullOrEmpty(Settings.SwIdSym))
            {
                if (SymTable.GetSymbolField(Settings.SwIdSym) != null)
                {
                    try
                    {
                        LocalId = SymTable.GetString(Settings.SwIdSym);
                        LocalIdValid = true;
                    }
                    catch (Exception ex)
                    {
                        LOG.Error($"Target {Name}: Cannot get value of symbol {Settings.SwIdSym}", ex);
                        throw new Exception($"Target {Name}: Cannot get value of symbol {Settings.SwIdSym}");
                    }
                }
                else
                {
                    throw new Exception($"Target {Name}: Cannot find symbol {Settings.SwIdSym}");
                }
            }

            // report
            if (LocalVersionValid)
            {
                // The report is printed only when the version symbol was read; repository and Id
                // are appended after the release.
                var sb = new StringBuilder();
                _ = sb.AppendFormat("'{0}' LOCAL RELEASE ", Name);

                int v0, v1;

                // DEC1000 splits the release at 1000: 2015 gives V2.015. HEX8BIT uses the high and
                // low bytes: 0x0203 gives V2.3. Any other format prints no number after "LOCAL
                // RELEASE".
                switch (this.Settings.VersionFmt)
                {
                    case VersionFormat.DEC1000:
                        v0 = LocalVersion % 1000;
                        v1 = LocalVersion / 1000;
                        _ = sb.AppendFormat($"V{v1}.{v0:d3}");
                        break;
                    case VersionFormat.HEX8BIT:
                        v0 = LocalVersion & 0xff;
                        v1 = LocalVersion >> 8;
                        _ = sb.AppendFormat($"V{v1}.{v0}");
                        break;
                    default:
                        break;
                }

                if (LocalRepoValid)
                {
                    // The repository follows as one more dotted field, for example V2.015.7 for
                    // LocalRepo 7.
                    _ = sb.AppendFormat($".{LocalRepo}");
                }
                if (LocalIdValid)
                {
                    _ = sb.AppendFormat(" Id={0}", LocalId);
                }

                LOG.Info(sb.ToString());
            }

            // Reset first so that FlashChkType None leaves zero and a reparse in Connect does not
            // keep the old checksum.
            LocalCrc = 0;
            switch (Settings.FlashChkType)
            {
                case FirmwareChkType.Chk16:
                    {
                        // The image spans the whole configured flash range with unused bytes at
                        // 0xFF, so the checksum covers unused flash too.
                        byte[] image = BuildLoadImage();
                        // The image length is (FlashEnd − FlashStart + 1) × AllocationUnit. With a
                        // one-byte allocation unit, a range 0x0000..0x7FFF (32768 bytes) passes,
                        // while 0x0000..0x7FFE (32767 bytes) throws.
                        if (image.Length % 2 != 0)
                         {
                            throw new Exception("VerifyChkFirmware: FlashEndAddr not correctly aligned for CHK16 computation");
                        }
                        ushort chk16 = 0;
                        // Words are read in the target's byte order and added into a ushort, which
                        // wraps modulo 65536: 0xFFFF plus 0x0002 gives 0x0001.
                        for (uint i = 0; i < image.Length; i += 2)
                        {
                            chk16 += Binutils.GetU16(image, i, MachineArch.BigEndian);
                        }
                        LocalCrc = (uint)chk16;
                        LOG.Info($"FlashChk: Chk16=0x{chk16:X4}");
                        break;
                    }
                case FirmwareChkType.Chk32:
                    {
                        byte[] image = BuildLoadImage();
                        if (image.Length % 4 != 0)
                        {
                            throw new Exception("VerifyChkFirmware: FlashEndAddr not correctly aligned for CHK32 computation");
                        }
                        uint chk32 = 0;
                        // Same as Chk16, with 32-bit words summed modulo 2^32 over an image whose
                        // length must be a multiple of 4.
                        for (uint i = 0; i < image.Length; i += 4)
                        {
                            chk32 += Binutils.GetU32(image, i, MachineArch.BigEndian);
                        }
                        LocalCrc = (uint)chk32;
                        LOG.Info($"FlashChk: Chk32=0x{chk32:X8}");
                        break;
                    }
                case FirmwareChkType.Chk32_Auto:
                    {
                        // Needs elf_file, which only the ELF format sets.
                        if (Settings.BinaryFileFormat != BinaryFileFormat.Binary_ELF)
                        {
                            throw new Exception($"Unable to use Chk32_Auto on non-elf binary files");
                        }
                        // Ignores FlashStart/FlashEnd and covers the sections' own span, widened
                        // to whole 32-byte blocks. Start 0x1005 is rounded down to 0x1000 and end
                        // 0x20A2 up to 0x20BF, so the words at 0x1000, 0x1004 … 0x20BC are summed.
                        uint startAddr = (uint)(this.elf_file.SectHeaderTable.StartAddr & ~(ulong)31);
                        uint endAddr = this.elf_file.SectHeaderTable.EndAddr | 31u;
                        uint chk32 = 0;
                        for (uint a = startAddr; a < endAddr; a += 4) 
                        {
                            chk32 += this.elf_file.SectList.GetU32(a, MachineArch.BigEndian);
                        }
                        LocalCrc = chk32;
                        LOG.Info($"FlashChk: Chk32_Auto=0x{chk32:X8}");
                        break;
                    }
                case FirmwareChkType.Crc16:
                    {
                        byte[] image = BuildLoadImage();
                        if (image.Length % 2 != 0)
                        {
                            throw new Exception("VerifyChkFirmware: FlashEndAddr not correctly aligned for CRC16 computation");
                        }
                        // The CRC routines are the ones the message channel class exposes. A
                        // 16-bit result is later compared only with the low half of the target's
                        // value.
                        LocalCrc = Norlania.Com.MsgBaseChannel.CalculateCrc16(image, (uint)image.Length);
                        LOG.Info($"FlashChk: Crc16=0x{LocalCrc:X4}");
                        break;
                    }
                case FirmwareChkType.Crc32:
                    {
                        byte[] image = BuildLoadImage();
                        if (image.Length % 4 != 0)
                        {
                            throw new Exception("VerifyChkFirmware: FlashEndAddr not correctly aligned for CRC32 computation");
                        }
                        LocalCrc = Norlania.Com.MsgBaseChannel.CalculateCrc32(image, (uint)image.Length);
                        LOG.Info($"FlashChk: Size={image.Length}byte - Crc32=0x{LocalCrc:X8}");
                        break;
                    }
                case FirmwareChkType.None:
                    {
                        break;
                    }
                default:
                    // An unknown FlashChkType throws; VerifyChkFirmware handles the same set of
                    // cases.
                    throw new Exception("Unable to handle FirmwareChkType='" + Settings.FlashChkType.ToString() + "'");
            }
        }

        /// <summary>
        /// called by the constructor and by the refresh menu item
        /// </summary>
        private void ParseBinaryFile(string file_name)
        {
            // Start time for the parse duration logged at the end.
            System.DateTime startTime = System.DateTime.Now;
            string symTabMsg = "";

            Stream stream;
            // An encrypted binary is decoded in memory, trying CrUA and then CrUD when the first
            // returns null; a plain one is opened read-only.
            if (Settings.BinaryFileCrypted)
            {
                stream = CrUA.Decrypt(file_name);
                if (stream == null)
                {
                    stream = CrUD.Decrypt(file_name);
                }
            }
            else
            {
                stream = new FileStream(file_name, FileMode.Open, FileAccess.Read);
            }

            // Each branch closes the stream in finally, whether or not parsing succeeds, and
            // raises parse errors again with the file name prefixed.
            switch (Settings.BinaryFileFormat)
            {
                case BinaryFileFormat.Binary_ELF:
                    try
                    {
                        elf_file = new Elf.File(stream);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(file_name + ": " + ex.Message);
                    }
                    finally
                    {
                        stream.Close();
                    }

                    // DWARF 1 is checked before DWARF 2. An ELF file recognised as neither is
                    // rejected after logging nothing but the exception.
                    if (Dwarf1.Parser.IsDwarf1(elf_file))
                    { // it is DWARF version 1
                        Dwarf1.Parser p = new Dwarf1.Parser(elf_file);
                        SymTable = new Dwarf1.SymbolTable(p);
                        symTabMsg = file_name + ": ELF/DWARF1.1 binary";

                    }
                    else if (Dwarf2.ElfParser.IsDwarf2(elf_file))
                    { // it is DWARF version 2
                        // DwarfExcludeCu goes to the DWARF 2 parser, and WorkingExpandPtrs to the
                        // symbol table built from it.
                        ElfParser p = new ElfParser(elf_file, Settings.DwarfExcludeCu, SymTabDebug);
                        SymTable = new Dwarf2.SymbolTable(p, AppSet.WorkingExpandPtrs, SymTabDebug);
                        symTabMsg = file_name + ": ELF/DWARF2.0 binary";
                    }
                    else
                    {
                        symTabMsg = file_name + ": unable to parse ELF/DWARF file, aborting";
                        throw new Exception("ELF/DWARF format error");
                    }
                    break;
                case BinaryFileFormat.Binary_COFF0:
                    try
                    {
                        // The symbol table is built from the COFF file's own symbols, with the
                        // third constructor argument true.
                        coff_file = new Coff.File(stream, Coff.Release.COFF0, true, SymTabDebug);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(file_name + ": " + ex.Message);
                    }
                    finally
                    {
                        stream.Close();
                    }
                    SymTable = new Coff.SymbolTable(coff_file);
                    symTabMsg = file_name + ": COFF0/TI binary";
                    break;
                case BinaryFileFormat.Binary_COFF2:
                    try
                    {
                        coff_file = new Coff.File(stream, Coff.Release.COFF2, true, SymTabDebug);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(file_name + ": " + ex.Message);
                    }
                    finally
                    {
                        stream.Close();
                    }
                    SymTable = new Coff.SymbolTable(coff_file);
                    symTabMsg = file_name + ": COFF2/TI binary";
                    break;
                case BinaryFileFormat.Binary_COFF2_DWARF2:
                    try
                    {
                        // Opened with the third argument false, unlike the plain COFF formats, and
                        // then required to carry DWARF sections.
                        coff_file = new Coff.File(stream, Coff.Release.COFF2, false, SymTabDebug);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(file_name + ": " + ex.Message);
                    }
                    finally
                    {
                        stream.Close();
                    }
                    if (!Dwarf2.CoffParser.IsDwarf2(coff_file))
                    {
                        LOG.Error(file_name + ": Binary file does not contain DWARF sections, aborting");
                        throw new Exception("Binary file does not contain DWARF sections, aborting");
                    }

                    Dwarf2.CoffParser d = new Dwarf2.CoffParser(coff_file, Settings.DwarfExcludeCu, SymTabDebug);
                    SymTable = new Dwarf2.SymbolTable(d, AppSet.WorkingExpandPtrs, SymTabDebug);
                    symTabMsg = file_name + ": COFF2/DWARF2 binary";
                    // A COFF symbol table alongside the DWARF data only produces a light-debug
                    // warning; the DWARF table is the one used.
                    if (coff_file.Symtab != null)
                    {
                        LOG.Add(LOG.Level.D1_LIGHTDBG, LOG.Kind.WARNING,file_name + ": Warning, duplicate symbol table in COFF/DWARF2");
                    }
                    break;
            }

            // make deductions about the hardware architecture
            MachineArch = this.SymTable.GetArch();

            // The logged time covers decryption, parsing and the architecture lookup from
            // SymTable, rounded to whole milliseconds.
            System.TimeSpan deltaTime = System.DateTime.Now - startTime;
            LOG.Info(symTabMsg + string.Format(" ({0} ms)", (int)Math.Round(deltaTime.TotalMilliseconds)));
        }


        /// <summary>
        /// Check the communication with a target polling it with multiple retries.
        /// </summary>
        public Norlania.Com.ReplyResult Connect(Norlania.Com.ComV3 com)
        {
            // Statistics restart with each connection attempt.
            _pollOkCounter = 0;
            _pollKoCounter = 0;

            // With TargetConf2, the configuration reply is written straight into ConfData and
            // TC2Delay is handed to the wait.
            if (AppSet.WorkingUseTCfg2)
            {
                ComLock.Wait();
                try
                {
                    for (int i = 0; i < com.Retries; i++)
                    {
                        com.TargetConf2_Request(this.Settings.SerialAddress);
                        this.connect_res = com.TargetConf2_WaitReply(this.Settings.SerialAddress, ref this.ConfData, (int)this.Settings.TC2Delay);
                        if (connect_res == ReplyResult.OK)
                        {
                            break;
                        }
                        // The attempt index is zero-based, so the first failure of three logs
                        // "(0/3)".
                        LOG.Warning($"Connect: {connect_res} ({i}/{com.Retries})");
                        _pollKoCounter++;
                    }
                }
                catch (Exception ex)
                {
                    _pollKoCounter++;
                    LOG.Warning($"Connect exception", ex);
                    this.connect_res = ReplyResult.ERROR_COM_PORT;
                }
                finally
                {
                    ComLock.Release();
                }

                // goes in this state after each reset
                if ((this.connect_res == ReplyResult.OK) && (this.ConfData.BtlRunning))
                {
                    // A valid reply from a bootloader stops Connect here. ConfData keeps that
                    // reply for display, the release, checksum and key steps below are skipped,
                    // and connection_attempt is left unchanged.
                    this.connect_res = ReplyResult.ERROR_BTL_RUNNING;
                    return connect_res;
                }
            }
            else
            {
                // read the release and the product id registers
                ushort bootVer = 0;
                // Without TargetConf2, the release register is read first over Modbus; a failure
                // is returned as it is.
                this.connect_res = Modbus_ReadHolding(com, Settings.RelMdbRegister, out bootVer);
                if (this.connect_res != ReplyResult.OK)
                {
                    return connect_res;
                }
                LOG.Info($"Connect: {Name}, 0x{Settings.RelMdbRegister:x4}=0x{bootVer:x4}");

                ushort prodId = 0;
                this.connect_res = Modbus_ReadHolding(com, Settings.PidMdbRegister, out prodId);
                if (this.connect_res != ReplyResult.OK)
                {
                    return connect_res;
                }
                // The product id register holds two ASCII characters, high byte first: 0x4142
                // prints as 'AB'.
                LOG.Info($"Connect: {Name}, 0x{Settings.PidMdbRegister:x4}='{(char)(prodId >> 8)}{(char)(prodId & 0xff)}'");

                // the bootloader check needs the DEC1000 version format:
                // hint to the operator and exit
                if (Settings.VersionFmt != VersionFormat.DEC1000)
                {
                    LOG.Error($"Cannot check bootloader by modbus and VersionFmt!=DEC1000");
                    System.Windows.Forms.MessageBox.Show("Unable to check bootloader if VersionFmt!=DEC1000.\r\nCheck configuration.", "Config error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    // Application.Exit only asks the message loops to close and then returns, so
                    // this method still goes on to report ERROR_BTL_RUNNING.
                    System.Windows.Forms.Application.Exit();
                    this.connect_res = ReplyResult.ERROR_BTL_RUNNING;
                    return connect_res;
                }

                // In DEC1000, a release below 1000 has major number 0 (950 is V0.950), which this
                // code takes as the bootloader running. ConfData is then filled from the two
                // registers instead of polling.
                if (bootVer < 1000)
                {
                    // the bootloader is running
                    // update ui and exit
                    ConfData.BtlRel = bootVer;
                    ConfData.AplRel = bootVer;
                    ConfData.BtlRunning = true;
                    ConfData.ProductID = prodId;
                    this.connect_res = ReplyResult.ERROR_BTL_RUNNING;
                    return connect_res;
                }
                else
                {
                    // A release of 1000 or more (2015 is V2.015) is followed by a legacy
                    // TargetConf poll under ComLock.
                    ComLock.Wait();
                    try
                    {
                        for (int i = 0; i < com.Retries; i++)
                        {
                            com.TargetConf_Request(this.Settings.SerialAddress);
                            this.connect_res = com.TargetConf_WaitReply(this.Settings.SerialAddress, ref this.ConfData);
                            if (connect_res == ReplyResult.OK)
                            {
                                break;
                            }
                            _pollKoCounter++;
                        }
                    }
                    catch (Exception ex)
                    {
                        _pollKoCounter++;
                        LOG.Warning($"Connect exception", ex);
                        this.connect_res = ReplyResult.ERROR_COM_PORT;
                    }
                    finally
                    {
                        ComLock.Release();
                    }
                    // The product id is taken from the Modbus register after the poll, whatever
                    // the poll returned.
                    ConfData.ProductID = prodId;
                }
            }


            if (this.connect_res == ReplyResult.OK)
            {
                // A successful connect counts as one good poll.
                _pollOkCounter++;
                int aplVV1;
                int aplVV2;
                int btlVV1;
                int btlVV2;
                // DEC1000: AplRel 2015 splits into 2 and 15 and prints as V2.015. HEX8BIT: 0x0203
                // splits into 2 and 3 and prints as V2.003 because of the d3 format. A BtlRel of
                // 1005 in DEC1000 prints as BOOT V01.05.
                switch (this.Settings.VersionFmt)
                {
                    case VersionFormat.DEC1000:
                        aplVV1 = ConfData.AplRel / 1000;
                        aplVV2 = ConfData.AplRel % 1000;
                        btlVV1 = ConfData.BtlRel / 1000;
                        btlVV2 = ConfData.BtlRel % 1000;
                        break;
                    case VersionFormat.HEX8BIT:
                        aplVV1 = ConfData.AplRel >> 8;
                        aplVV2 = ConfData.AplRel & 0xff;
                        btlVV1 = ConfData.BtlRel >> 8;
                        btlVV2 = ConfData.BtlRel & 0xff;
                        break;
                    default:
                        aplVV1 = 0;
                        aplVV2 = 0;
                        btlVV1 = 0;
                        btlVV2 = 0;
                        break;
                }
                LOG.Info($"Online: V{aplVV1}.{aplVV2:d3}.{ConfData.AplRepo}, CRC=0x{ConfData.AplCrc:X4}, BOOT V{btlVV1:d2}.{btlVV2:d2}");

                // A release or repository mismatch replaces connect_res, so Connected turns false
                // and the target is reported with that error.
                if (LocalVersionValid && (LocalVersion != ConfData.AplRel))
                {
                    this.connect_res = ReplyResult.ERROR_APL_VER;
                    return connect_res;
                }

                if (LocalRepoValid && (LocalRepo != ConfData.AplRepo))
                {
                    this.connect_res = ReplyResult.ERROR_APL_REPO;
                    return connect_res;
                }

                // handle real-time changes in binary files
                // file date should be in the past to prevent this occurring incorrectly
                string fileName = Path.Combine(AppSet.StartPath, Settings.BinaryFileName);
                // Equality, not ordering, is tested, so restoring an older file also triggers a
                // refresh.
                var fileInfo = new FileInfo(fileName);
                DateTime newDate = fileInfo.LastWriteTime;
                if (newDate != this.BinaryLastWriteTime)
                {
                    LOG.Info("Binary date mismatch, refreshing binary image");
                    // Reparsing replaces SymTable and MachineArch; DetectLocalVersion then takes
                    // the Local* values and the checksum from the new image.
                    ParseBinaryFile(fileName);
                    DetectLocalVersion();
                    this.BinaryLastWriteTime = newDate;
                }

                // possibly check stored data CRC
                if (!VerifyChkFirmware())
                {
                    this.connect_res = ReplyResult.ERROR_APL_CRC;
                    return connect_res;
                }

                // Key exchange (AES-128)
                switch (AppSet.WorkingComCryptoMode)
                {
                    case Norlania.Com.ComV3.CryptoMode.AES128_DH:
                        {
                            // The local key pair is kept per target Number inside ComV3. The DH
                            // mode sends it with EXCHANGE_KEYS_32, whose payload must be 4 bytes.
                            // An array of another size makes TargetCmd return ERROR_COM_PORT, and
                            // connecting stops.
                            byte[] k_pc = com.GenerateLocalKeyPair(Number);
                            ReplyResult exchRr = TargetCmd(com, TargetCmdType.EXCHANGE_KEYS_32, 0, k_pc, out byte[] mcu_data);
                            if (exchRr != ReplyResult.OK)
                            {
                                LOG.Error($"Unable to exchange keys, stop ({exchRr})");
                                // Without a shared key the target is not connected.
                                this.connect_res = exchRr;
                                return connect_res;
                            }
                            // The shared key is derived from the target's reply for the same
                            // Number, so GenerateLocalKeyPair must come before ComputeSharedKey.
                            com.ComputeSharedKey(Number, mcu_data);
                            break;
                        }
                    case Norlania.Com.ComV3.CryptoMode.AES128_EC:
                        {
                            byte[] k_pc = com.GenerateLocalKeyPair(Number);
                            // EC mode uses the 64-byte EXCHANGE_KEYS_512 exchange with the same
                            // failure handling.
                            ReplyResult exchRr = TargetCmd(com, TargetCmdType.EXCHANGE_KEYS_512, 0, k_pc, out byte[] mcu_data);
                            if (exchRr != ReplyResult.OK)
                            {
                                LOG.Error($"Unable to exchange keys, stop ({exchRr})");
                                this.connect_res = exchRr;
                                return connect_res;
                            }
                            com.ComputeSharedKey(Number, mcu_data);
                            break;
                        }
                    // NONE and unknown modes skip the exchange.
                    case Norlania.Com.ComV3.CryptoMode.NONE:
                        break;
                    default:
                        break;
                }

                if (AppSet.WorkingReadProcId)
                {
                    // StatusRefresh takes a byte count, so the read is capped: a ProcIdDataLength
                    // of 300 reads and prints 255 bytes.
                    ushort nbyte = ProcIdData.DataLen;
                    if (nbyte > 255) nbyte = 255;
                    var rr = StatusRefresh(com, 0, (byte)nbyte, StatusDataFormat.ProcId);
                    if (rr == ReplyResult.OK)
                    {
                        var sb = new StringBuilder();
                        _ = sb.AppendFormat("{0}: ProcId=[", Name);
                        for (int i = 0; i < nbyte; i++)
                        {
                            _ = sb.AppendFormat($"{ProcIdData.Data[i]:x2}");
                            if (i != (nbyte - 1))
                            {
                                _ = sb.AppendFormat($", ");
                            }
                        }
                        _ = sb.AppendFormat($"]");
                        LOG.Info(sb.ToString());
                    }
                    else
                    {
                        LOG.Warning($"{Name}: Cannot get processor ID ({rr})");
                        // A failed read is returned to the caller while connect_res stays OK, so
                        // Connected remains true.
                        return rr;
                    }
                }

                if (AppSet.WorkingReadOemData)
                {
                    // The OEM block is read in chunks no larger than WorkingStatusDataNByte. For
                    // example, 100 bytes with a limit of 40 are fetched at offsets 0, 40 and 80 as
                    // 40, 40 and 20 bytes. The first failing chunk ends Connect with its error.
                    ushort totn = this.OemData.DataLen;
                    ushort cmdOfs = 0;
                    ushort maxb = (ushort)AppSet.WorkingStatusDataNByte;
                    while (cmdOfs < totn)
                    {
                        ushort nb = (ushort)(totn - cmdOfs);
                        if (nb > maxb) nb = maxb;
                        var rr = StatusRefresh(com, cmdOfs, (byte)nb, StatusDataFormat.OemData);
                        if (rr != ReplyResult.OK)
                        {
                            LOG.Error($"{Name}: Cannot get OEM data (err={rr})");
                            return rr;
                        }
                        cmdOfs += nb;
                    }
                    var sb = new StringBuilder();
                    _ = sb.AppendFormat("{0}: OemData=[", Name);
                    for (int i = 0; i < totn; i++)
                    {
                        _ = sb.AppendFormat($"{OemData.Data[i]:x2}");
                        if (i != (totn - 1))
                        {
                            _ = sb.AppendFormat($", ");
                        }
                    }
                    _ = sb.AppendFormat($"]");
                    LOG.Info(sb.ToString());
                }

                if (AppSet.WorkingReadParInfoData)
                {
                    // Same chunked read as the OEM block, into ParInfoData.
                    ushort totn = this.ParInfoData.DataLen;
                    ushort cmdOfs = 0;
                    ushort maxb = (ushort)AppSet.WorkingStatusDataNByte;
                    while (cmdOfs < totn)
                    {
                        ushort nb = (ushort)(totn - cmdOfs);
                        if (nb > maxb) nb = maxb;
                        var rr = StatusRefresh(com, cmdOfs, (byte)nb, StatusDataFormat.ParInfoData);
                        if (rr != ReplyResult.OK)
                        {
                            LOG.Error($"{Name}: Cannot get PARINFO data (err={rr})");
                            return rr;
                        }
                        cmdOfs += nb;
                    }
                    var sb = new StringBuilder();
                    _ = sb.AppendFormat("{0}: ParInfoData=[", Name);
                    for (int i = 0; i < totn; i++)
                    {
                        _ = sb.AppendFormat($"{ParInfoData.Data[i]:x2}");
                        if (i != (totn - 1))
                        {
                            _ = sb.AppendFormat($", ");
                        }
                    }
                    _ = sb.AppendFormat($"]");
                    LOG.Info(sb.ToString());
                }
            }
            else
            {
                // Records the failed attempt for ToString.
                connection_attempt = true;
            }

            return connect_res;
        }

        public bool VerifyChkFirmware()
        {
            // Compares LocalCrc with the AplCrc received at connect. The 16-bit kinds compare only
            // the low half, so an AplCrc of 0x0001ABCD matches a LocalCrc of 0xABCD.
            switch (Settings.FlashChkType)
            {
                case FirmwareChkType.None:
                    return true;
                case FirmwareChkType.Chk16:
                    return (LocalCrc == (ConfData.AplCrc & 0xffff));
                case FirmwareChkType.Chk32:
                    return (LocalCrc == ConfData.AplCrc);
                case FirmwareChkType.Chk32_Auto:
                    return (LocalCrc == ConfData.AplCrc);
                case FirmwareChkType.Crc16:
                    return (LocalCrc == (ConfData.AplCrc & 0xffff));
                case FirmwareChkType.Crc32:
                    return (LocalCrc == ConfData.AplCrc);
                default:
                    throw new Exception("Unable to handle FirmwareChkType='" + Settings.FlashChkType.ToString() + "'");
            }
        }

        /// <summary>
        /// Flash addresses are in allocation units, while the image is in bytes. FlashStart 0x8000,
        /// FlashEnd 0xFFFF and AllocationUnit 2 give (0x7FFF + 1) × 2 = 65536 bytes, and a section
        /// at 0x9000 lands at byte offset 0x2000.
        /// </summary>
        private byte[] BuildLoadImage()
        {
            // allocate the injectable buffer from the flash area to the end of loaded sections,
            // in octets. Don't care if some locations are not usable
            byte[] fwImage = new byte[(this.Settings.FlashEnd - this.Settings.FlashStart + 1) * this.MachineArch.AllocationUnit];

            // clear buffer
            for (int k = 0; k < fwImage.Length; k++)
            {
                // Locations no section covers keep 0xFF and still enter the checksum.
                fwImage[k] = 0xff;
            }

            switch (Settings.BinaryFileFormat)
            {
                case BinaryFileFormat.Binary_ELF:
                    for (int i = 0; i < this.elf_file.SectList.Count; i++)
                    {
                        // An ELF section is copied only if its type is not SHT_NULL, it has
                        // SHF_ALLOC, and its physical start address lies in the flash range.
                        Elf.Section s = (Elf.Section)this.elf_file.SectList[i];
                        // it must be loadable
                        if ((s.Header.ShType != Elf.SectionHeader.SH_TYPE.SHT_NULL) &&
                            ((s.Header.ShFlags & Elf.SectionHeader.SH_FLAGS.SHF_ALLOC) != 0) && // it must be loadable
                            (s.Header.ShPAddr >= this.Settings.FlashStart) && (s.Header.ShPAddr <= this.Settings.FlashEnd))
                        {
                            uint sizeb = s.Header.ShSize;
                            if (sizeb > 0)
                            {
                                uint fpage = sizeb / MachineArch.AllocationUnit;
                                // A section that runs past FlashEnd is trimmed. At 0xFF00 with
                                // 0x400 bytes and AllocationUnit 2 it spans 0x200 units and would
                                // end at 0x100FF, so it is cut to 0x100 units, that is 0x200
                                // bytes.
                                if ((s.Header.ShPAddr + fpage - 1) > this.Settings.FlashEnd)
                                {
                                    fpage = this.Settings.FlashEnd - s.Header.ShPAddr + 1;
                                    sizeb = fpage * MachineArch.AllocationUnit;
                                }
                                uint offs = (s.Header.ShPAddr - Settings.FlashStart) * MachineArch.AllocationUnit;
                                Array.Copy(s.Data, 0, fwImage, offs, sizeb);
                            }
                        }
                    }
                    break;
                case BinaryFileFormat.Binary_COFF0:
                case BinaryFileFormat.Binary_COFF2:
                case BinaryFileFormat.Binary_COFF2_DWARF2:
                    for (int i = 0; i < this.coff_file.SectList.Count; i++)
                    {
                        Coff.Section s = (Coff.Section)this.coff_file.SectList[i];
                        uint startAddr = s.VirtualAddress;
                        // A COFF section must be TEXT or DATA, not NOLOAD, non-empty, and entirely
                        // inside the range. One crossing FlashEnd is left out instead of being
                        // trimmed.
                        if (((s.Flags & (Coff.Section.SectionFlags.STYP_TEXT | Coff.Section.SectionFlags.STYP_DATA)) != 0) && ((s.Flags & Coff.Section.SectionFlags.STYP_NOLOAD) == 0) &&
                            (s.Size != 0) &&
                            (startAddr >= this.Settings.FlashStart) && ((startAddr + s.Size - 1) <= this.Settings.FlashEnd)
                            )
                        {
                            uint offs = s.VirtualAddress - this.Settings.FlashStart;
                            offs *= MachineArch.AllocationUnit;
                            if (s.Data == null)
                            {
                                // A loadable section without data stops the image build with an
                                // exception naming it.
                                throw new Exception($"Section '{coff_file.SectList[i].Name}' has no data, STOP");
                            }
                            Array.Copy(s.Data, 0, fwImage, offs, s.Data.Length);
                        }
                    }
                    break;
                default:
                    throw new Exception($"Cannot build load image for type {Settings.BinaryFileFormat.ToString()}");
            }
            return fwImage;
        }

        public void Disconnect()
        {
            // Only the local state changes; nothing is sent to the target.
            this.connect_res = ReplyResult.ERROR_TARGET_UNKNOWN;
        }


        /// <summary>
        /// send a TC2 command to this target
        /// </summary>
        public Norlania.Com.ReplyResult TargetConf2(Norlania.Com.ComV3 com, out Norlania.Com.TargetConf2Data tc2_data)
        {
            // Reads the configuration into a fresh object, leaving ConfData and connect_res
            // untouched, so it can be used without changing the connection state.
            ReplyResult ret = Norlania.Com.ReplyResult.OK;
            tc2_data = new TargetConf2Data();

            ComLock.Wait();
            try
            {
                for (int i = 0; i < com.Retries; i++)
                {
                    com.TargetConf2_Request(this.Settings.SerialAddress);
                    ret = com.TargetConf2_WaitReply(this.Settings.SerialAddress, ref tc2_data, (int)this.Settings.TC2Delay);
                    if (ret == ReplyResult.OK)
                    {
                        break;
                    }
                    LOG.Warning($"Connect: {ret} ({i}/{com.Retries})");
                    _pollKoCounter++;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"Connect exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }


        /// <summary>
        /// Generate a string with a brief target status information
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            // Produces, for example, "'Main'@0x0A : connected".
            sb.AppendFormat("'{0}'@0x{1:X2} : ", Name, this.Settings.SerialAddress);

            if (connect_res == ReplyResult.OK)
            {
                sb.Append("connected");
            }
            else if (connection_attempt)
            {
                sb.AppendFormat($"unable to connect ({connect_res})");
            }
            else
            {
                sb.AppendFormat($"disconnected");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Generate a string with the whole information about the target
        /// </summary>
        public string DumpData()
        {
            StringBuilder sb = new StringBuilder();

            // Combines the one-line state with the configuration and status blocks, each followed
            // by CRLF.
            sb.Append(ToString());
            sb.Append("\r\n");
            sb.Append(ConfData.ToString());
            sb.Append("\r\n");
            sb.Append(StatusData.ToString());
            sb.Append("\r\n");

            return sb.ToString();
        }


        /// <summary>
        /// check a target returning its status
        /// nbyte is the numer of bytes to read in the Rx data band. At least 10 bytes shall be read to get all possible target
        /// flags
        /// </summary>
        public Norlania.Com.ReplyResult StatusRefresh(Norlania.Com.ComV3 com, ushort offset, byte nbyte, StatusDataFormat fmt)
        {
            ReplyResult ret = ReplyResult.OK;
            // StatusData is the destination when the second status datagram is off or fmt is
            // StatusData.
            Norlania.Com.TargetStatus2Data data = StatusData;

            if (AppSet.WorkingUseTStat2)
            {
                // With the second status datagram, fmt selects the buffer, and the three RTC
                // formats share RtcData. An unknown fmt throws before ComLock is taken, so nothing
                // is sent.
                switch (fmt)
                {
                    case StatusDataFormat.StatusData:
                        data = StatusData;
                        break;
                    case StatusDataFormat.Ns_32bit:
                        data = RtcData;
                        break;
                    case StatusDataFormat.Bin_16byte:
                        data = RtcData;
                        break;
                    case StatusDataFormat.Bcd_16byte:
                        data = RtcData;
                        break;
                    case StatusDataFormat.ProcId:
                        data = ProcIdData;
                        break;
                    case StatusDataFormat.OemData:
                        data = OemData;
                        break;
                    case StatusDataFormat.ParInfoData:
                        data = ParInfoData;
                        break;
                    default:
                        throw new Exception($"Unknown status data format {fmt}");
                }
            }

            ComLock.Wait();
            try
            {
                for (int i = 0; i < com.Retries; i++)
                {
                    if (AppSet.WorkingUseTStat2)
                    {
                        com.TargetStatus2_Request(this.Settings.SerialAddress, offset, nbyte, fmt);
                        ret = com.TargetStatus2_WaitReply(this.Settings.SerialAddress, offset, nbyte, data);
                    }
                    else
                    {
                        // The legacy datagram ignores offset and fmt and always fills StatusData.
                        com.TargetStatus_Request(this.Settings.SerialAddress, nbyte, StatusDataFormat.StatusData);
                        ret = com.TargetStatus_WaitReply(this.Settings.SerialAddress, nbyte, StatusData);
                    }

                    // Only OK ends the retries; every other reply is repeated.
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"StatusRefresh exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// Kind of generic action, protected by exclusive mutex. Some comVx implementations (Def) are multi-thread
        /// compatible, others not
        /// </summary>
        public Norlania.Com.ReplyResult SetUserLevel(Norlania.Com.ComV3 com, byte new_ul, string pwd, ushort seed)
        {
            // Plain level change that hands the password and seed to the datagram; unlike
            // SetUserLevelCra, it does not consult UlCred.
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                bool done = false;

                for (int t = 0; t < com.Retries; t++)
                {
                    com.SetUserLevel_Request(this.Settings.SerialAddress, new_ul, pwd, seed);
                    ret = com.SetUserLevel_WaitReply(this.Settings.SerialAddress);

                    // even from the TC2, 121 (OP1) and 122 (OP2) means that the UL was set
                    if ((ret == ReplyResult.OK) || (ret == ReplyResult.ERROR_UL_OP1) || (ret == ReplyResult.ERROR_UL_OP2))
                    {
                        _pollOkCounter++;
                        OemData.UserLevel = new_ul; // OemData was read at connect: the OEM preset rows follow the new level
                        done = true;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }
                return ret;
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"SetUserLevel exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        // generic datagram wrappers
        public enum TargetCmdType
        {
            /// <summary>
            /// Each value is sent as the command byte of the TargetCmd datagram.
            /// </summary>
            SET_USER_ALARM = 0x01,
            SET_USER_EVENT = 0x02,
            CLEAR_ALARMS = 0x03,
            CLEAR_RT_INFO = 0x0B,
            REBOOT = 0x15,
            REBOOT_AND_STAY = 0x16,
            GEN_SEED = 0x1f,
            SET_UL_WDGTIME = 0x20,
            EXCHANGE_KEYS_32 = 0x21,
            EXCHANGE_KEYS_512 = 0x22,
            GET_UL_CHALLENGE = 0x33,
            SET_UL_TOKEN_256 = 0x34
        }

        public Norlania.Com.ReplyResult TargetCmd(Norlania.Com.ComV3 com, TargetCmdType cmd, uint add_time_ms, byte[] cmd_data, out byte[] res_data)
        {
            ReplyResult ret = ReplyResult.OK;
            res_data = null;
            // The challenge and token commands are refused with an exception thrown before ComLock
            // and outside the try, so it reaches the caller.
            if ((cmd == TargetCmdType.GET_UL_CHALLENGE) || (cmd == TargetCmdType.SET_UL_TOKEN_256))
            {
                throw new Exception($"TargetCmd: {cmd} must be issued through GetULChallenge/SetULToken");
            }

            ComLock.Wait();
            try
            {
                bool done = false;

                for (int t = 0; t < com.Retries; t++)
                {
                    // The payload is 2 bytes, 4 for EXCHANGE_KEYS_32 and 64 for EXCHANGE_KEYS_512.
                    // A size mismatch throws inside the try, and the catch turns it into
                    // ERROR_COM_PORT.
                    byte packetLen = 2;
                    if (cmd == TargetCmdType.EXCHANGE_KEYS_32) packetLen = 4;
                    if (cmd == TargetCmdType.EXCHANGE_KEYS_512) packetLen = 64;
                    if (cmd_data.Length != packetLen) throw new Exception($"TargetCmd: data size mismatch, cmd_data.Lenght({cmd_data.Length}) != cmd({packetLen})");
                    com.TargetCmd_Request(this.Settings.SerialAddress, (byte)cmd, cmd_data, packetLen);
                    // add_time_ms extends the reply wait; res_data holds what the last attempt
                    // returned.
                    ret = com.TargetCmd_WaitReply(this.Settings.SerialAddress, (byte)cmd, (int)add_time_ms, out res_data, packetLen);

                    // even from the TC2, 101-104 (Access) are valid answers, no retry
                    if ((ret == ReplyResult.OK) || 
                        ((ret >= ReplyResult.ERROR_UL_ACCESS_MIN) && (ret <= ReplyResult.ERROR_UL_ACCESS_MAX)))
                    {
                        _pollOkCounter++;
                        done = true;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"TargetCmd exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// The value is packed big-endian (the flag true). For a 2-byte command, 0x00051234 sends
        /// 0x12, 0x34, dropping the upper half. EXCHANGE_KEYS_512 keeps length 2 here and so fails
        /// the 64-byte check of the array overload; send it with the array overload.
        /// </summary>
        public Norlania.Com.ReplyResult TargetCmd(Norlania.Com.ComV3 com, TargetCmdType cmd, uint add_time_ms, UInt32 cmd_data, out UInt32 res_data)
        {
            res_data = 0;

            byte packetLen = 2;
            if (cmd == TargetCmdType.EXCHANGE_KEYS_32) packetLen = 4;
            byte[] cmd_data_array = new byte[packetLen];
            if (packetLen == 4)
            { 
                Binutils.SetU32(cmd_data_array, 0, cmd_data, true);
            }
            else
            {
                Binutils.SetU16(cmd_data_array, 0, (UInt16)cmd_data, true);
            }

            var ret = TargetCmd(com, cmd, add_time_ms, cmd_data_array, out byte[] res_data_array);
            // The reply is decoded only on OK; the access-level replies leave res_data at 0.
            if (ret == ReplyResult.OK)
            {
                if (packetLen == 4)
                {
                    res_data = Binutils.GetU32(res_data_array, 0, true);
                    return ret;
                }
                else
                {
                    res_data = Binutils.GetU16(res_data_array, 0, true);
                }
            }
            return ret;
        }

        public Norlania.Com.ReplyResult TargetCmd(Norlania.Com.ComV3 com, TargetCmdType cmd, uint add_time_ms)
        {
            // Sends a zero payload and discards the reply value.
            UInt32 dummy = 0;
            return TargetCmd(com, cmd, add_time_ms, 0, out dummy);
        }

        public Norlania.Com.ReplyResult TargetCmd(Norlania.Com.ComV3 com, TargetCmdType cmd)
        {
            return TargetCmd(com, cmd, 0);
        }

        // user level management - supported targets only
        //
        // VerifyUserLevelOffline  - verify a password while the target is unreachable
        //                           (e.g. while it is booting) and cache the derived key
        // SetUserLevelCra         - perform the active request/response authentication
        //                           of a user level and open a session

        /// <summary>
        /// User level credentials loaded for this target (null if none declared)
        /// </summary>
        public readonly Norlania.Ul.UlCredentials UlCred;

        /// <summary>
        /// true if this target declares user level credentials
        /// </summary>
        public bool UlCredEnabled => UlCred != null;

        public Norlania.Ul.UlLevel GetUlLevel(byte user_level)
        {
            // Returns whatever UlCred.Get gives, which the callers below check for null.
            if (UlCred == null) return null;
            return UlCred.Get(user_level);
        }

        /// <summary>
        /// Verify a password against the offline verifier for the given user level.
        /// This does not talk to the target at all: the result is used to enable or disable
        /// the corresponding GUI elements while the target is disconnected.
        /// If the check succeeds the password-derived session key is cached locally
        /// so that a later user level change can authenticate against the target.
        /// </summary>
        public Norlania.Com.ReplyResult VerifyUserLevelOffline(byte new_ul, string password)
        {
            if (UlCred == null) return ReplyResult.ERROR_UL_NO_CREDENTIALS;

            // Each step below returns at the first failure: level defined, then free access, then
            // offline verifier present, then password check.
            Norlania.Ul.UlLevel lev = UlCred.Get(new_ul);
            if (lev == null)
            {
                LOG.Error($"{Name} - user level {new_ul} is not defined in '{UlCred.FileName}'");
                return ReplyResult.ERROR_UL_NO_CREDENTIALS;
            }

            if (lev.NoPassword)
            {
                // Free access level: there is nothing to verify, any password is accepted
                return ReplyResult.OK;
            }

            if (!lev.CanVerifyOffline)
            {
                LOG.Error($"{Name} - user level {new_ul} '{lev.Name}' has no pc section, cannot be verified offline");
                return ReplyResult.ERROR_UL_NO_CREDENTIALS;
            }

            byte[] k_mcu = null;
            try
            {
                if (!Norlania.Ul.UlCrypto.VerifyOffline(lev, password))
                {
                    // Do not clear a previously cached session: if a wrong password is typed
                    // the last verified password must still be usable
                    return ReplyResult.ERROR_WRONG_UL_PASSWORD;
                }

                // The key for online authentication is derived only when the level has an online
                // record; otherwise the session is stored with a null key.
                if (lev.CanAuthOnline)
                {
                    k_mcu = Norlania.Ul.UlCrypto.DeriveMcuKey(lev, password);
                }

                // Remembers the verified level, and its key if any, under this target's Number for
                // SetUserLevelCraCached.
                Norlania.Ul.UlSession.Store(Number, new_ul, k_mcu);
                return ReplyResult.OK;
            }
            catch (Exception ex)
            {
                LOG.Error($"{Name} - offline user level check failed: {ex.Message}");
                // Exceptions from verification or key derivation are logged and reported as
                // ERROR_UL_NO_CREDENTIALS.
                return ReplyResult.ERROR_UL_NO_CREDENTIALS;
            }
            finally
            {
                // k_mcu is wiped on every exit, including after Store.
                Norlania.Ul.UlCrypto.Zero(k_mcu);
            }
        }

        /// <summary>
        /// Generic wrapper for a datagram without request information, returns:
        /// the challenge and the salt for the requested user level.
        /// </summary>
        public Norlania.Com.ReplyResult GetULChallenge(Norlania.Com.ComV3 com, byte user_level, out byte[] nonce, out byte[] salt)
        {
            ReplyResult ret = ReplyResult.OK;
            nonce = null;
            salt = null;

            ComLock.Wait();
            try
            {
                bool done = false;

                for (int t = 0; t < com.Retries; t++)
                {
                    // Always asks for a PBKDF2 challenge and waits ULCredTimeMs for nonce and
                    // salt.
                    com.GetULChallenge_Request(this.Settings.SerialAddress, user_level, Norlania.Com.ComV3.UlChallengeType.PBKDF2);
                    ret = com.GetULChallenge_WaitReply(this.Settings.SerialAddress, Norlania.Com.ComV3.UlChallengeType.PBKDF2,
                                (int)this.Settings.ULCredTimeMs, out nonce, out salt);

                    // Wrong challenge type and a pending challenge are target answers, so they end
                    // the retries instead of being repeated.
                    if ((ret == ReplyResult.OK) || (ret == ReplyResult.ERROR_UL_CHALLENGE_TYPE) || (ret == ReplyResult.ERROR_UL_CHALLENGE_PENDING))
                    {
                        _pollOkCounter++;
                        done = true;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"GetULChallenge exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// Generic wrapper for a datagram returning the user level currently active on the target.
        /// </summary>
        public Norlania.Com.ReplyResult SetULToken(ComV3 com, byte[] token, out byte current_ul)
        {
            ReplyResult ret = ReplyResult.OK;
            current_ul = 0;

            ComLock.Wait();
            try
            {
                // A single attempt: the token is sent once and not repeated, and the result alone
                // decides which counter moves.
                com.SetULToken_Request(this.Settings.SerialAddress, token);
                ret = com.SetULToken_WaitReply(this.Settings.SerialAddress, (int)Settings.ULCredTimeMs, out current_ul);
                if (ret == ReplyResult.OK)
                {
                    _pollOkCounter++;
                }
                else
                {
                    _pollKoCounter++;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"SetULToken exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// Change the user level of the target (challenge-response method).
        /// Asks the challenge and the salt to the target, computes the token from the
        /// password and sends it to the target, which verifies it and sends back the
        /// applied user level.
        /// On success the token key is cached in Norlania.Ul.UlSession so that subsequent
        /// datagrams can be authenticated.
        /// Returns an error if:
        ///   - the user level is not defined in the credentials file
        ///   - the target answers with a salt which does not match the one used for
        ///     the offline verification
        ///   - the target refuses the token (wrong password)
        /// </summary>
        public Norlania.Com.ReplyResult SetUserLevelCra(ComV3 com, byte new_ul, string password)
        {
            if (UlCred == null) return ReplyResult.ERROR_UL_NO_CREDENTIALS;

            // A level missing from the credentials file fails before anything is sent.
            Norlania.Ul.UlLevel lev = UlCred.Get(new_ul);
            if (lev == null)
            {
                LOG.Error($"{Name} - user level {new_ul} is not defined in '{UlCred.FileName}'");
                return ReplyResult.ERROR_UL_NO_CREDENTIALS;
            }

            if (lev.NoPassword)
            {
                // Free access levels take the open-token path and ignore the password.
                return SetUserLevelOpen(com, new_ul);
            }

            if (!lev.CanAuthOnline)
            {
                LOG.Error($"{Name} - user level {new_ul} '{lev.Name}' has no mcu section, cannot authenticate online");
                return ReplyResult.ERROR_UL_NO_CREDENTIALS;
            }

            byte[] k_mcu = null;
            try
            {
                // The key is derived from the typed password. It is stored for later use only when
                // the target accepted the token and applied the level.
                k_mcu = Norlania.Ul.UlCrypto.DeriveMcuKey(lev, password);
                ReplyResult ret = RunUlChallengeResponse(com, lev, k_mcu);
                if (ret == ReplyResult.OK)
                {
                    Norlania.Ul.UlSession.Store(Number, new_ul, k_mcu);
                }
                return ret;
            }
            catch (Exception ex)
            {
                LOG.Error($"{Name} - user level challenge-response failed: {ex.Message}");
                // Exceptions from key derivation or the exchange are logged and reported as
                // ERROR_UL_CHALLENGE_DATA.
                return ReplyResult.ERROR_UL_CHALLENGE_DATA;
            }
            finally
            {
                // The derived key is wiped on every exit, including after Store.
                Norlania.Ul.UlCrypto.Zero(k_mcu);
            }
        }

        /// <summary>
        /// Same as SetUserLevelCra, but reuses the password-derived key cached by a
        /// previous VerifyUserLevelOffline or SetUserLevelCra.
        /// </summary>
        public Norlania.Com.ReplyResult SetUserLevelCraCached(ComV3 com, byte new_ul)
        {
            if (UlCred == null) return ReplyResult.ERROR_UL_NO_CREDENTIALS;

            Norlania.Ul.UlLevel lev = UlCred.Get(new_ul);
            if (lev == null)
            {
                LOG.Error($"{Name} - user level {new_ul} is not defined in '{UlCred.FileName}'");
                return ReplyResult.ERROR_UL_NO_CREDENTIALS;
            }

            if (lev.NoPassword)
            {
                return SetUserLevelOpen(com, new_ul);
            }

            // No cached key is reported as ERROR_WRONG_UL_PASSWORD: a password has to be verified
            // first through VerifyUserLevelOffline or SetUserLevelCra.
            byte[] k_mcu = Norlania.Ul.UlSession.GetKey(Number, new_ul);
            if (k_mcu == null)
            {
                return ReplyResult.ERROR_WRONG_UL_PASSWORD;
            }

            try
            {
                return RunUlChallengeResponse(com, lev, k_mcu);
            }
            catch (Exception ex)
            {
                LOG.Error($"{Name} - user level challenge-response failed: {ex.Message}");
                return ReplyResult.ERROR_UL_CHALLENGE_DATA;
            }
            finally
            {
                Norlania.Ul.UlCrypto.Zero(k_mcu);
            }
        }

        /// <summary>
        /// true if a session secure enough to change user level already exists for this
        /// target and user level. Free access levels are always authenticated.
        /// </summary>
        public bool UlAlreadyAuthenticated(byte user_level)
        {
            // Without credentials the answer is false. Free access levels are true without looking
            // at any session.
            if (UlCred == null) return false;

            Norlania.Ul.UlLevel lev = UlCred.Get(user_level);
            if ((lev != null) && lev.NoPassword)
            {
                return true;
            }
            return Norlania.Ul.UlSession.IsAuthenticated(Number, user_level);
        }

        /// <summary>
        /// Change user level without entering a password, for free access levels.
        /// The challenge is still requested, while the token is the fixed open-level one.
        /// </summary>
        private ReplyResult SetUserLevelOpen(ComV3 com, byte new_ul)
        {
            // Resolves the level again and runs the exchange with a null key, since the open token
            // needs none.
            Norlania.Ul.UlLevel lev = UlCred.Get(new_ul);
            if (lev == null) return ReplyResult.ERROR_UL_NO_CREDENTIALS;

            ReplyResult ret;
            try
            {
                ret = RunUlChallengeResponse(com, lev, null);
            }
            catch (Exception ex)
            {
                LOG.Error($"{Name} - free access user level change failed: {ex.Message}");
                return ReplyResult.ERROR_UL_CHALLENGE_DATA;
            }

            if (ret == ReplyResult.OK)
            {
                // A successful free access change is stored with a null key.
                Norlania.Ul.UlSession.Store(Number, new_ul, null);
            }

            return ret;
        }

        /// <summary>
        /// One pass of the request/response protocol, common to password
        /// protected and free access levels:
        ///   -> give me the challenge and salt of this user level
        ///   <- nonce, salt
        ///   -> the token (from k_mcu and nonce, or the open-level token)
        ///   <- applied user level
        /// Returns OK only if the target accepted the token AND applied the
        /// requested user level.
        /// </summary>
        private ReplyResult RunUlChallengeResponse(ComV3 com, Norlania.Ul.UlLevel lev, byte[] k_mcu)
        {
            // Step one: the challenge. Any non-OK result, including a pending or wrong-type
            // challenge, ends the exchange with that code.
            ReplyResult ret = GetULChallenge(com, lev.UserLevel, out byte[] nonce, out byte[] salt);
            if (ret != ReplyResult.OK)
            {
                LOG.Error($"{Name} - GetULChallenge for user level {lev.UserLevel} '{lev.Name}' failed: {ret}");
                return ret;
            }

            // The target answers a salt: it tells which password produced this request.
            // A mismatch means the offline verifier does not belong to this firmware.
            if (lev.NoPassword)
            {
                // A free access level must come with an all-zero salt. Anything
                // else means this firmware also has a password protected record for it:
                // refuse instead of guessing which one to authenticate with
                if (!Norlania.Ul.UlCrypto.IsAllZero(salt))
                {
                    LOG.Error($"{Name} - UL={lev.UserLevel} '{lev.Name}': '{UlCred.FileName}' declares it " +
                        $"free access but the target answered with a salt, so the firmware has a record for it");
                    return ReplyResult.ERROR_UL_SALT_MISMATCH;
                }
            }
            else if (!Norlania.Ul.UlCrypto.SaltMatches(lev, salt))
            {
                LOG.Error($"{Name} - UL={lev.UserLevel} '{lev.Name}': target salt does not match " +
                    $"'{UlCred.FileName}', firmware and credentials file are out of sync");
                return ReplyResult.ERROR_UL_SALT_MISMATCH;
            }

            byte[] token = null;
            try
            {
                // Password levels turn k_mcu and the nonce into the token; free levels send the
                // fixed open token.
                token = lev.NoPassword ? Norlania.Ul.UlCrypto.OpenLevelToken()
                                       : Norlania.Ul.UlCrypto.TokenFromKey(k_mcu, nonce);
                ret = SetULToken(com, token, out byte applied_ul);

                // A denied token is reported as a wrong password so callers can ask again.
                if (ret == ReplyResult.ERROR_UL_ACCESS_DENIED)
                {
                    LOG.Info($"{Name} - UL={lev.UserLevel} '{lev.Name}': token refused by target");
                    return ReplyResult.ERROR_WRONG_UL_PASSWORD;
                }
                if (ret != ReplyResult.OK)
                {
                    LOG.Error($"{Name} - SetULToken for user level {lev.UserLevel} '{lev.Name}' failed: {ret}");
                    return ret;
                }

                // Even an accepted token fails when the target applied a different level than
                // requested.
                if (applied_ul != lev.UserLevel)
                {
                    LOG.Error($"{Name} - target applied user level {applied_ul} instead of {lev.UserLevel}");
                    return ReplyResult.ERROR_WRONG_UL_VALUE;
                }

                OemData.UserLevel = applied_ul; // OemData was read at connect: the OEM preset rows follow the new level
                return ReplyResult.OK;
            }
            finally
            {
                // The token is wiped on every exit.
                Norlania.Ul.UlCrypto.Zero(token);
            }
        }

        // Preset the status data (necessarily in normal communication mode)
        public Norlania.Com.ReplyResult TargetStatusPreset(ComV3 com, byte nbyte, byte[] preset_data)
        {
            // Readback, busy, wrong length and unknown preset are answers from the target, so they
            // end the retries.
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                bool done = false;
                for (int t = 0; t < com.Retries; t++)
                {
                    com.TargetStatusPreset_Request(this.Settings.SerialAddress, nbyte, preset_data);
                    ret = com.TargetStatusPreset_WaitReply(this.Settings.SerialAddress, nbyte);
                    switch (ret)
                    {
                        case ReplyResult.OK:
                        case ReplyResult.ERROR_TARGET_READBACK:
                        case ReplyResult.ERROR_TARGET_PRESET_BUSY:
                        case ReplyResult.ERROR_TARGET_PRESET_WRONGLEN:
                        case ReplyResult.ERROR_TARGET_PRESET_UNKNOWN:
                            _pollOkCounter++;
                            done = true;
                            break;
                        default:
                            _pollKoCounter++;
                            break;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"TargetStatusPreset exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// On OK, the local mirror for the preset kind is replaced by preset_data itself. The array
        /// reference is assigned, so later changes to the caller's array show in the mirror. ProcId
        /// has no branch, so presetting it leaves ProcIdData as it was.
        /// </summary>
        public Norlania.Com.ReplyResult TargetStatusPreset2(ComV3 com, byte nbyte, StatusDataFormat type, byte[] preset_data, ushort ofs)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                bool done = false;
                for (int t = 0; t < com.Retries; t++)
                {
                    com.TargetStatusPreset2_Request(this.Settings.SerialAddress, nbyte, (byte)type, preset_data, ofs);
                    ret = com.TargetStatusPreset2_WaitReply(this.Settings.SerialAddress, nbyte);
                    switch (ret)
                    {
                        case ReplyResult.OK:
                            if (type == StatusDataFormat.StatusData)
                            {
                                StatusData.Data = preset_data;
                            }
                            else if (type == StatusDataFormat.Ns_32bit)
                            {
                                RtcData.Data = preset_data;
                            }
                            else if (type == StatusDataFormat.Bcd_16byte)
                            {
                                RtcData.Data = preset_data;
                            }
                            else if (type == StatusDataFormat.Bin_16byte)
                            {
                                RtcData.Data = preset_data;
                            }
                            else if (type == StatusDataFormat.OemData)
                            {
                                OemData.Data = preset_data;
                            }
                            else if (type == StatusDataFormat.ParInfoData)
                            {
                                ParInfoData.Data = preset_data;
                            }
                            _pollOkCounter++;
                            done = true;
                            break;
                        case ReplyResult.ERROR_TARGET_READBACK:
                        case ReplyResult.ERROR_TARGET_PRESET_BUSY:
                        case ReplyResult.ERROR_TARGET_PRESET_WRONGLEN:
                        case ReplyResult.ERROR_TARGET_PRESET_UNKNOWN:
                        case ReplyResult.ERROR_TARGET_PRESET_WRONGFRMT:
                            _pollOkCounter++;
                            break;
                        default:
                            _pollKoCounter++;
                            break;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"TargetStatusPreset2 exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        // Acqusiition of informations about tasks (necessarily in normal communication mode)
        public Norlania.Com.ReplyResult TargetRtInfo(ComV3 com, byte task_start, byte task_n, ComV3.TaskRtInfo[] rt)
        {
            // rt receives the information of task_n tasks starting at task_start. Readback and
            // task-number errors end the retries.
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                bool done = false;
                for (int t = 0; t < com.Retries; t++)
                {
                    com.TargetRtInfo_Request(this.Settings.SerialAddress, task_start, task_n);
                    ret = com.TargetRtInfo_WaitReply(this.Settings.SerialAddress, task_start, task_n, rt);
                    switch (ret)
                    {
                        case ReplyResult.OK:
                        case ReplyResult.ERROR_TARGET_READBACK:
                        case ReplyResult.ERROR_TARGET_TASK_NUMBER:
                            _pollOkCounter++;
                            done = true;
                            break;
                        default:
                            _pollKoCounter++;
                            break;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"TargetRtInfo exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// Same as TargetRtInfo, using the second RtInfo datagram.
        /// </summary>
        public Norlania.Com.ReplyResult TargetRtInfo2(ComV3 com, byte task_start, byte task_n, ComV3.TaskRtInfo[] rt)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                bool done = false;
                for (int t = 0; t < com.Retries; t++)
                {
                    com.TargetRtInfo2_Request(this.Settings.SerialAddress, task_start, task_n);
                    ret = com.TargetRtInfo2_WaitReply(this.Settings.SerialAddress, task_start, task_n, rt);
                    switch (ret)
                    {
                        case ReplyResult.OK:
                        case ReplyResult.ERROR_TARGET_READBACK:
                        case ReplyResult.ERROR_TARGET_TASK_NUMBER:
                            _pollOkCounter++;
                            done = true;
                            break;
                        default:
                            _pollKoCounter++;
                            break;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"TargetRtInfo2 exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }


        // MEMORY read/write: given the pgm auto variables, read a symbol in the target
        // static reserved buffers, not to allocate them each time

        static Norlania.Com.ComV3.MemoryAccessSize[] ReadSize = new Norlania.Com.ComV3.MemoryAccessSize[256];
        /// <summary>
        /// Request buffers shared by every Target for MemoryRead, 256 entries each, so one call can
        /// read at most 256 fields.
        /// </summary>
        static uint[] ReadAddresses = new uint[256];
        static object[] ReadValues = new object[256];

        public Norlania.Com.ReplyResult MemoryRead(Norlania.Com.ComV3 com, global::Symbol.Field[] field_array, object[] values_array, uint first_field, uint n_fields)
        {
            ReplyResult ret = ReplyResult.OK;
            // if data band comunication is in use (possibly with a different ComObj from the current),
            // it must be checked from the outside

            if (((n_fields + first_field) > field_array.Length) || ((n_fields + first_field) > values_array.Length))
            {
                // first_field + n_fields must fit both arrays: first_field 10 and n_fields 5 need
                // at least 15 entries in each.
                throw new ArgumentException("Wrong argument length");
            }

            for (uint i = 0; i < n_fields; i++)
            { 
                global::Symbol.Field f = field_array[first_field + i];
                // Addresses are resolved before ComLock is taken because a pointer chain calls the
                // single-value MemoryRead, which takes ComLock itself. Doing it under the lock
                // would block the non-reentrant semaphore.
                ret = ResolveAddress(com, f, out ReadAddresses[i]);
                if (ret != ReplyResult.OK) return ret;
                ReadSize[i] = ConvertToMemorySize(f.GetByteSize());
            }


            // While not connected, the method returns OK with values_array unchanged, so callers
            // learn about freshness from Connected.
            if (!this.Connected)
            {
                LOG.Info("MemoryRead, stop as not connected");
                return ret;
            }

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.MemoryRead_Request(this.Settings.SerialAddress, n_fields, ReadSize, ReadAddresses);
                    ret = com.MemoryRead_WaitReply(this.Settings.SerialAddress, n_fields, ReadSize, ReadValues);
                    if (ret == ReplyResult.OK)
                    {
                        for (uint i = 0; i < n_fields; i++)
                        {
                            // Results land at the same offset they were requested from:
                            // first_field 10 and n_fields 3 fill slots 10, 11 and 12.
                            values_array[first_field + i] = ReadValues[i];
                        }
                        _pollOkCounter++;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_MEMREAD_ARG)
                    {
                        // if a request includes a variable that does not belong to the target
                        // the whole request is invalid for that target. Abort as it is useless
                        // to retry.
                        _pollKoCounter++;
                        // Argument and length errors end the retries, since the same request would
                        // fail again.
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_MEMREAD_LEN)
                    {
                        // if a request has an extra field
                        // the whole request is invalid for that target. Abort as it is useless
                        // to retry.
                        _pollKoCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"MemoryRead exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult MemoryRead(Norlania.Com.ComV3 com, UInt32 adr, out System.Object value, uint nbyte)
        {
            ReplyResult ret = ReplyResult.OK;

            // Sizes other than 1, 2, 4 or 8 bytes throw here, before the lock is taken.
            ComV3.MemoryAccessSize acc_size = ConvertToMemorySize(nbyte);
            value = null;

            ComLock.Wait();
            try
            {
                bool done = false;
                for (int t = 0; t < com.Retries; t++)
                {
                    com.MemoryRead_Request(this.Settings.SerialAddress, acc_size, adr);
                    ret = com.MemoryRead_WaitReply(this.Settings.SerialAddress, acc_size, out value);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        done = true;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_MEMREAD_ARG)
                    {
                        // if a request includes a variable that does not belong to the target
                        // the whole request is invalid for that target. Abort as it is useless
                        // to retry.
                        _pollKoCounter++;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_MEMREAD_LEN)
                    {
                        // if a request has an extra field
                        // the whole request is invalid for that target. Abort as it is useless
                        // to retry.
                        _pollKoCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"MemoryRead exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult MemoryWrite(Norlania.Com.ComV3 com, global::Symbol.Field field, System.Object value)
        {
            ReplyResult ret = ReplyResult.OK;
            
            // The access size comes from the field's byte size, with the same 1/2/4/8 rule.
            ComV3.MemoryAccessSize acc_size = ConvertToMemorySize(field.GetByteSize());
            uint address = 0;

            // Resolved before the lock for the same reason as in MemoryRead; a failure is returned
            // without writing.
            ret = ResolveAddress(com, field, out address);
            if (ret != ReplyResult.OK) return ret;

            object value_readback = value;

            ComLock.Wait();
            try
            {
                bool done = false;
                for (int t = 0; t < com.Retries; t++)
                {
                    com.MemoryWrite_Request(this.Settings.SerialAddress, acc_size, address, value);
                    ret = com.MemoryWrite_WaitReply(this.Settings.SerialAddress, acc_size, value, ref value_readback);
                    // A readback mismatch is the target's answer and ends the retries like OK.
                    if ((ret == ReplyResult.OK) || (ret == ReplyResult.ERROR_MEMWRITE_READBACK))
                    {
                        _pollOkCounter++;
                        done = true;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_MEMWRITE_ARG)
                    {
                        // if a request includes a variable that does not belong to the target
                        // the whole request is invalid for that target. Abort as it is useless
                        // to retry.
                        _pollKoCounter++;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_MEMWRITE_LEN)
                    {
                        // if a request has an extra field
                        // the whole request is invalid for that target. Abort as it is useless
                        // to retry.
                        _pollKoCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"MemoryWrite exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }


        // utility
        private static Norlania.Com.ComV3.MemoryAccessSize ConvertToMemorySize(uint bytesize)
        {
            // Maps a byte count to the access sizes of the memory datagrams; any other count
            // throws.
            switch (bytesize)
            {
                default:
                    throw new Exception($"Don't know how to handle ByteSize={bytesize}");
                case 1:
                    return Norlania.Com.ComV3.MemoryAccessSize.u8;
                case 2:
                    return Norlania.Com.ComV3.MemoryAccessSize.u16;
                case 4:
                    return Norlania.Com.ComV3.MemoryAccessSize.u32;
                case 8:
                    return Norlania.Com.ComV3.MemoryAccessSize.u64;
            }
        }

        public static Norlania.Com.ComV3.MemoryAccessSize FieldMemorySize(global::Symbol.Field f)
        {
            // Only value-type symbols have a memory size; aggregates throw.
            if (!f.IsValueType())
            {
                throw new Exception($"Error: symbol {f.GetName()} is not a value type");
            }
            return ConvertToMemorySize(f.GetByteSize());
        }


        // need to chase pointer
        public Norlania.Com.ReplyResult ResolveAddress(Norlania.Com.ComV3 com, global::Symbol.Field f, out uint effective_addr) 
        {
            ReplyResult ret = ReplyResult.OK;

            // A null or non-value field is rejected with ArgumentException.
            if ((f == null) || (!f.IsValueType()))
            {
                throw new ArgumentException("ResolveAddress: wrong arguments");
            }

            // GetAddresses returns the base address followed by the offsets of a pointer chain.
            uint[] addrs = f.GetAddresses();

            // the simplest case
            if (addrs.Length == 1)
            {
                effective_addr = addrs[0];
                return ret;
            }

            // A chain cannot be followed offline: the address is reported as 0, with OK.
            if ((com == null) || (!this.Connected))
            {
                // don't know
                effective_addr = 0;
                return ret;
            }

            // need to chase pointers
            uint value = addrs[0];
            object rv;
            for (int i = 1; i < addrs.Length; i++)
            {
                ret = MemoryRead(com, value, out rv, (uint)this.MachineArch.SizeofPtr);
                if (ret != ReplyResult.OK)
                {
                    effective_addr = 0;
                    return ret;
                }
                value = (uint)rv;
                value = value + addrs[i];
            }

            effective_addr = value;
            return ret;
        }


        // read of variables by their IDs instead of their addresses
        static private ComV3.MemoryAccessSize[] VarSize = new ComV3.MemoryAccessSize[256];
        /// <summary>
        /// Shared static buffers, capped at 256 ids per request. They are filled and read only
        /// under ComLock.
        /// </summary>
        static private ushort[] VarId = new ushort[256];
        /// <summary>
        /// Reply values land here before being copied into the caller's array.
        /// </summary>
        static private object[] VarValues = new object[256];

        public Norlania.Com.ReplyResult VarRead(ComV3 com, 
            ushort[] var_ids, ComV3.MemoryAccessSize[] sizes, object[] values, uint first_id, uint n_id)
        {
            ReplyResult ret = ReplyResult.OK;

            // first_id + n_id must fit all three caller arrays.
            if (((n_id + first_id) > var_ids.Length) || ((n_id + first_id) > sizes.Length) || ((n_id + first_id) > values.Length))
            {
                throw new ArgumentException("Wrong argument length");
            }

            // While not connected, the method returns OK with values unchanged.
            if (!this.Connected)
            {
                LOG.Info("VarRead, stop as not connected");
                return ret;
            }

            ComLock.Wait();
            try
            {
                // The shared buffers are filled only after ComLock is held.
                for (uint i = 0; i < n_id; i++)
                {
                    VarId[i] = var_ids[i + first_id];
                    VarSize[i] = sizes[i + first_id];
                }

                for (int t = 0; t < com.Retries; t++)
                {
                    com.VarRead_Request(this.Settings.SerialAddress, n_id, VarSize, VarId);
                    ret = com.VarRead_WaitReply(this.Settings.SerialAddress, n_id, VarSize, VarValues);
                    if (ret == ReplyResult.OK)
                    {
                        for (uint i = 0; i < n_id; i++)
                        {
                            values[first_id + i] = VarValues[i];
                        }
                        _pollOkCounter++;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_MEMREAD_ARG)
                    {
                        // if a request includes a variable that does not belong to the target
                        // the whole request is invalid for that target. Abort as it is useless
                        // to retry.
                        _pollKoCounter++;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_MEMREAD_LEN)
                    {
                        // if a request has an extra field
                        // the whole request is invalid for that target. Abort as it is useless
                        // to retry.
                        _pollKoCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }

            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"VarRead exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        // Tracing 
        public Norlania.Com.ReplyResult TracingSetup(ComV3 com, byte trig_cond, byte trig_ch, bool trig_fp, bool trig_signed, ComV3.MemoryAccessSize[] ch_sizes, ushort pretrig, byte decim, UInt32[] addrs, object trig_value)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.TracingSetup_Request(this.Settings.SerialAddress, trig_cond, trig_ch, trig_fp, trig_signed, ch_sizes, pretrig, decim, addrs, trig_value);
                    ret = com.TracingSetup_WaitReply(this.Settings.SerialAddress);
                    // A saturated-values reply counts as success and ends the retries.
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_TRACINGSETUP_VALUES)
                    {
                        // even few parameters are not saturated, ignore
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"TracingSetup exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult TracingSetup32(ComV3 com, byte trig_cond, byte trig_ch, bool trig_fp, bool trig_signed, ComV3.MemoryAccessSize[] ch_sizes, uint pretrig, byte decim, UInt32[] addrs, object trig_value)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.TracingSetup32_Request(this.Settings.SerialAddress, trig_cond, trig_ch, trig_fp, trig_signed, ch_sizes, pretrig, decim, addrs, trig_value);
                    // Same as TracingSetup with a 32-bit pretrigger count and the 32-bit datagram
                    // pair.
                    ret = com.TracingSetup32_WaitReply(this.Settings.SerialAddress);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_TRACINGSETUP_VALUES)
                    {
                        // even few parameters are not saturated, ignore
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"TracingSetup32 exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult TracingCtr(ComV3 com, byte ctr, out byte status_readback)
        {
            ReplyResult ret = ReplyResult.OK;
            status_readback = 0;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.TracingCtrl_Request(this.Settings.SerialAddress, ctr);
                    // status_readback holds the tracing state reported by the last reply.
                    ret = com.TracingCtrl_WaitReply(this.Settings.SerialAddress, out status_readback);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"TracingCtr exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult TracingDownload(ComV3 com, ushort start_sample, ushort download_nsamples, uint sample_size, byte[] raw_buffer, bool clear)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.TracingDownload_Request(this.Settings.SerialAddress, start_sample, download_nsamples, clear);
                    // Data is placed at byte sample_size × start_sample of raw_buffer: 8-byte
                    // samples from sample 100 start at byte 800. The expected length is
                    // sample_size × download_nsamples.
                    ret = com.TracingDownload_WaitReply(this.Settings.SerialAddress, (UInt16)(sample_size*download_nsamples), raw_buffer, sample_size*start_sample);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_TRACINGDOWNLOAD_SIZE)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"TracingDownload exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult TracingDownload32(ComV3 com, uint start_sample, uint download_nsamples, uint sample_size, byte[] raw_buffer, bool clear)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.TracingDownload32_Request(this.Settings.SerialAddress, start_sample, download_nsamples, clear);
                    // Same placement as TracingDownload, with 32-bit sample indexes in the
                    // request.
                    ret = com.TracingDownload32_WaitReply(this.Settings.SerialAddress, (UInt16)(sample_size*download_nsamples), raw_buffer, sample_size*start_sample);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_TRACINGDOWNLOAD_SIZE)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"TracingDownload32 exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }


        // logger
        public Norlania.Com.ReplyResult LoggerSetup(ComV3 com, byte sample_task, byte decim, ComV3.MemoryAccessSize[] ch_sizes, UInt32[] addrs, out byte sample_size, out uint n_samples)
        {
            sample_size = 0;
            n_samples = 0;
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.LoggerSetup_Request(this.Settings.SerialAddress, sample_task, decim, ch_sizes, addrs);
                    // The target reports back the sample size and sample count it set up.
                    ret = com.LoggerSetup_WaitReply(this.Settings.SerialAddress, out sample_size, out n_samples);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else if (ret == ReplyResult.ERROR_LOGGERSETUP_VALUES)
                    {
                        // even few parameters are not saturated, ignore
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"LoggerSetup exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult LoggerCtr(ComV3 com, byte ctr, out byte status_readback)
        {
            ReplyResult ret = ReplyResult.OK;
            status_readback = 0;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.LoggerCtrl_Request(this.Settings.SerialAddress, ctr);
                    // status_readback holds the logger state reported by the last reply.
                    ret = com.LoggerCtrl_WaitReply(this.Settings.SerialAddress, out status_readback);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"LoggerCtr exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }


        public Norlania.Com.ReplyResult LoggerDownload(ComV3 com, uint sample_size, uint ack_sample, byte[] raw_buffer, out ushort n_samples_recv, out uint total_samples_in_target)
        {
            ReplyResult ret = ReplyResult.OK;
            total_samples_in_target = 0;
            // The request is as many whole samples as fit in raw_buffer: a 1000-byte buffer with
            // 12-byte samples asks for 83 samples, 996 bytes. A sample_size of zero throws here,
            // before the lock.
            uint n_samples_req = (uint)(raw_buffer.Length / sample_size);
            uint n_bytes_req = n_samples_req * sample_size;
            ushort n_bytes_recv = 0;
            n_samples_recv = 0;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.LoggerDownload_Request(this.Settings.SerialAddress, ack_sample, n_samples_req);
                    ret = com.LoggerDownload_WaitReply(this.Settings.SerialAddress, raw_buffer, n_bytes_req, out n_bytes_recv, out total_samples_in_target);
                    if (ret == ReplyResult.OK)
                    {
                        // The received byte count is converted back to samples: 996 bytes of
                        // 12-byte samples give 83.
                        n_samples_recv = (ushort)(n_bytes_recv / sample_size);
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"LoggerDownload exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        // NV: non volatile memory

        public enum NvCmdType
        {
            /// <summary>
            /// Each value is sent as the command byte of NvCmd.
            /// </summary>
            FORMAT = 0x01,
            QUERY_STATUS = 0x02,
            CLEAR_STATUS = 0x03
        }

        public Norlania.Com.ReplyResult NvCmd(ComV3 com, NvCmdType cmd, out byte data1, out byte data2)
        {
            ReplyResult ret = ReplyResult.OK;
            data1 = 0;
            data2 = 0;

            ComLock.Wait();
            try
            {
                bool done = false;

                for (int t = 0; t < com.Retries; t++)
                {
                    com.NvCmd_Request(this.Settings.SerialAddress, (byte)cmd);
                    ret = com.NvCmd_WaitReply(this.Settings.SerialAddress, (byte)cmd, out data1, out data2);
                    // Busy and disabled are target answers and end the retries with data1/data2 as
                    // received.
                    if ((ret == ReplyResult.OK) || (ret == ReplyResult.ERROR_NV_BUSY) || 
                        (ret == ReplyResult.ERROR_NV_DISABLED))
                    {
                        _pollOkCounter++;
                        done = true;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"NvStartFormat exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult NvDump(ComV3 com, UInt32 addr, ushort nbyte, byte[] buffer)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                bool done = false;

                for (int t = 0; t < com.Retries; t++)
                {
                    com.NvDump_Request(this.Settings.SerialAddress, addr, nbyte);
                    ret = com.NvDump_WaitReply(this.Settings.SerialAddress, nbyte, buffer);
                    // Busy, disabled and bad address are target answers and end the retries.
                    if ((ret == ReplyResult.OK) || (ret == ReplyResult.ERROR_NV_BUSY) || 
                        (ret == ReplyResult.ERROR_NV_DISABLED) || (ret == ReplyResult.ERROR_NV_BADADDRESS))
                    {
                        _pollOkCounter++;
                        done = true;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"NvDump exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult NvRestore(ComV3 com, UInt32 addr, ushort nbyte, byte[] buffer)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                bool done = false;

                for (int t = 0; t < com.Retries; t++)
                {
                    com.NvRestore_Request(this.Settings.SerialAddress, addr, nbyte, buffer);
                    ret = com.NvRestore_WaitReply(this.Settings.SerialAddress);
                    // Same acceptance as NvDump; buffer supplies the nbyte bytes written at addr.
                    if ((ret == ReplyResult.OK) || (ret == ReplyResult.ERROR_NV_BUSY) || 
                        (ret == ReplyResult.ERROR_NV_DISABLED) || (ret == ReplyResult.ERROR_NV_BADADDRESS))
                    {
                        _pollOkCounter++;
                        done = true;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"NvRestore exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// read a holding register  
        /// </summary>
        public Norlania.Com.ReplyResult Modbus_ReadHolding(ComV3 com, ushort reg_addr, out ushort read_value)
        {
            ReplyResult ret = ReplyResult.OK;
            read_value = 0;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    // Reads exactly one register at reg_addr.
                    com.ReadHoldingRequest(this.Settings.SerialAddress, reg_addr, 1);
                    ret = com.ReadHoldingWaitReply(this.Settings.SerialAddress, reg_addr, out read_value);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"Modbus_ReadHolding exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }


        public Norlania.Com.ReplyResult Modbus_ReadHolding(ComV3 com, ushort reg_addr, byte nregs, ushort[] read_values)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.ReadHoldingRequest(this.Settings.SerialAddress, reg_addr, nregs);
                    // Reads nregs consecutive registers from reg_addr into read_values.
                    ret = com.ReadHoldingWaitReply(this.Settings.SerialAddress, reg_addr, nregs, read_values);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"Modbus_ReadHolding exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// Write holding registers
        /// </summary>
        public Norlania.Com.ReplyResult Modbus_WriteRegs(ComV3 com, ushort reg_addr, byte nregs, ushort[] value, uint additional_timeout_ms)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.WriteRegsRequest(this.Settings.SerialAddress, reg_addr, nregs, value);
                    // additional_timeout_ms only extends the reply wait.
                    ret = com.WriteRegsWaitReply(this.Settings.SerialAddress, reg_addr, nregs, additional_timeout_ms);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"Modbus_WriteRegs exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// Same as Modbus_WriteRegs, without retries.
        /// </summary>
        public Norlania.Com.ReplyResult Modbus_WriteRegs_NoRetry(ComV3 com, ushort reg_addr, byte nregs, ushort[] value)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                // A single attempt with no extra wait time.
                com.WriteRegsRequest(this.Settings.SerialAddress, reg_addr, nregs, value);
                ret = com.WriteRegsWaitReply(this.Settings.SerialAddress, reg_addr, nregs, 0);
                if (ret == ReplyResult.OK)
                {
                    _pollOkCounter++;
                }
                else
                {
                    _pollKoCounter++;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"Modbus_WriteRegs_NoRetry exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// Utility with write multiple regs with only one address and value
        /// </summary>
        public Norlania.Com.ReplyResult Modbus_WriteReg10(ComV3 com, ushort reg_addr, ushort value, uint additional_timeout_ms)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    // One address and one value sent with WriteRegRequest; only OK ends the
                    // retries.
                    com.WriteRegRequest(this.Settings.SerialAddress, reg_addr, value);
                    ret = com.WriteRegWaitReply(this.Settings.SerialAddress, reg_addr, additional_timeout_ms);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"Modbus_WriteReg10 exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// Utility with write a single holding resgister
        /// </summary>
        public Norlania.Com.ReplyResult Modbus_WriteReg6(ComV3 com, ushort reg_addr, ushort value, int add_time_ms)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.PresetSingleRegRequest(this.Settings.SerialAddress, reg_addr, value);
                    // The written value is passed to the wait call as well as the request.
                    ret = com.PresetSingleRegWaitReply(this.Settings.SerialAddress, reg_addr, value, add_time_ms);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"Modbus_WriteReg6 exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }
    }
}
