/*
 * Converts the parameter-info record between a fixed-size byte buffer and fields: filename, host,
 * user, load date, application version and repo number, and counts and date of parameter changes.
 * The record starts at offset 0 with three string areas (128, 32 and 32 bytes), then a 6-byte
 * date, five integers and another 6-byte date, filling bytes 0..215. A 16-bit CRC over all but the
 * last two bytes is stored in those two bytes. CreateForParamLoad and UpdateForParamModify set the
 * fields before ConvertToRawData, and ParseFromRawData fills them from received data before
 * ConvertToStringList formats them for display.
 */
using System;
using System.Collections.Generic;
namespace Norlania {
    using static Com.ComV3;
    using static Com.MsgBaseChannel;

    /// <summary>
    /// Metodi di conversione tra il tipo parameter_info_t del firmware e gli oggetti del programma.
    /// Questa classe è stata scritta a mano con la massima attenzione, ma è indipendente dalla
    /// definizione del tipo.
    /// Se la ricezione da parte della scheda della struttura fallisce, ad esempio a causa di un
    /// refactor, il problema verrà rilevato durante la prima sessione di lavoro e sarà banale da
    /// risolvere. Se invece il software non viene revisionato correttamente e si verifica il
    /// contrario, i parametri caricati potrebbero erroneamente apparire modificati.
    /// Anche se non ho conferme in merito, poichè ora nel firmware la dimensione di questo tipo è
    /// limitata a 256 byte, ritengo che non potrà mai più accadere.
    /// </summary>
    class ParInfoDataType {
        /// <summary>
        /// These lengths set both the string area sizes in the buffer and the truncation limits in
        /// CreateForParamLoad.
        /// </summary>
        const int FilenameMaxLen = 128;
        const int HostnameMaxLen = 32;
        const int UsernameMaxLen = 32;

        /// <summary>
        /// Replaced by the constructor argument, which sets the buffer length and the CRC position
        /// at BufferSize - 2.
        /// </summary>
        readonly uint BufferSize = 1024;
        string FileName;
        string HostName;
        string UserName;
        Byte[] DateOfFileLoad = new Byte[6];
        UInt16 AppVer;
        UInt32 AppRepo;
        UInt16 NParLoad;
        UInt16 NParModified;
        UInt16 LastParModified;
        Byte[] DateOfLastModified = new Byte[6];

        public ParInfoDataType(uint buffersize) {
            this.BufferSize = buffersize;
        }

        /// <summary>
        /// Parse the raw data coming from NORLANIA
        /// </summary>
        public bool ParseFromRawData(byte[] raw_data) {
            // Rejects short buffers and checksum mismatches before any field is assigned, so a
            // failed parse leaves the object unchanged.
            if (raw_data.Length < BufferSize)
                return false;
            UInt16 crc_have = CalculateCrc16(raw_data, BufferSize - 2);
            UInt16 crc_got = raw_data.GetU16(BufferSize - 2);
            if (crc_have != crc_got)
                return false;

            var sb = new System.Text.StringBuilder();
            var cur = 0;

            sb.Clear();
            // Each byte becomes one char; reading stops at the first zero byte or at the area
            // size, and cur then moves past the whole area whatever the string length.
            for (int i = 0; i < FilenameMaxLen; i++) {
                if (raw_data[i + cur] == 0)
                    break;
                sb.Append((char)raw_data[i + cur]);
            }
            cur = cur + FilenameMaxLen;
            this.FileName = sb.ToString();
            sb.Clear();

            for (int i = 0; i < HostnameMaxLen; i++) {
                if (raw_data[i + cur] == 0)
                    break;
                sb.Append((char)raw_data[i + cur]);
            }
            cur = cur + HostnameMaxLen;
            this.HostName = sb.ToString();
            sb.Clear();

            for (int i = 0; i < UsernameMaxLen; i++) {
                if (raw_data[i + cur] == 0)
                    break;
                sb.Append((char)raw_data[i + cur]);
            }
            cur = cur + UsernameMaxLen;
            this.UserName = sb.ToString();

            for (int i = 0; i < this.DateOfFileLoad.Length; i++)
                this.DateOfFileLoad[i] = raw_data[cur + i];
            cur = cur + this.DateOfFileLoad.Length;

            // Numeric fields follow from offset 198: AppVer 198, AppRepo 200, NParLoad 204,
            // NParModified 206, LastParModified 208, then the second date at 210..215.
            this.AppVer = raw_data.GetU16((uint)cur);
            cur = cur + 2;
            this.AppRepo = raw_data.GetU32((uint)cur);
            cur = cur + 4;
            this.NParLoad = raw_data.GetU16((uint)cur);
            cur = cur + 2;
            this.NParModified = raw_data.GetU16((uint)cur);
            cur = cur + 2;
            this.LastParModified = raw_data.GetU16((uint)cur);
            cur = cur + 2;

            for (int i = 0; i < this.DateOfLastModified.Length; i++)
                this.DateOfLastModified[i] = raw_data[cur + i];
            cur = cur + this.DateOfLastModified.Length;

            return true;
        }
        /// <summary>
        /// Starts a fresh record for a parameter file load: it fills the identity fields, stamps
        /// the load date, and clears the change counters and the last-change date.
        /// </summary>
        public bool CreateForParamLoad(
            string filename,
            string hostname,
            string username,
            ushort app_ver,
            uint app_repo,
            ushort npar_load) {
            // Long file names keep their tail: a 150-character path drops its first 22 characters
            // and keeps the last 128.
            if (filename.Length > FilenameMaxLen) {
                int len = filename.Length - FilenameMaxLen;
                filename = filename.Substring(len);
            }
            this.FileName = filename;

            // Host and user names keep their head instead, cut to the first 32 characters.
            if (hostname.Length > HostnameMaxLen)
                hostname = hostname.Substring(0, HostnameMaxLen);
            this.HostName = hostname;

            if (username.Length > UsernameMaxLen)
                username = username.Substring(0, UsernameMaxLen);
            this.UserName = username;

            this.DateOfFileLoad = StrUtils.DateTime_TB48(DateTime.Now);
            this.AppVer = app_ver;
            this.AppRepo = app_repo;
            this.NParLoad = npar_load;
            this.LastParModified = 0;
            this.NParModified = 0;
            for (int i = 0; i < this.DateOfLastModified.Length; i++)
                this.DateOfLastModified[i] = 0;
            return true;
        }
        /// <summary>
        /// Records one parameter change on top of whatever load state the object holds;
        /// NParModified is a UInt16 and counts up by one per call.
        /// </summary>
        public void UpdateForParamModify(UInt16 par_idx) {
            this.LastParModified = par_idx;
            this.NParModified++;
            this.DateOfLastModified = StrUtils.DateTime_TB48(DateTime.Now);
        }

        /// <summary>
        /// Conversion to raw data to be sent to NORLANIA
        /// </summary>
        public byte[] ConvertToRawData() {
            // The new array is zero-filled, so any unwritten bytes, including every string area
            // whose string is null or empty, stay 0.
            byte[] raw_data = new byte[BufferSize];

            int cur = 0;
            if (!string.IsNullOrEmpty(this.FileName))
                for (int i = 0; i < FilenameMaxLen; i++) {
                    // Each char is cast to a byte, and the rest of the area is padded with spaces,
                    // not zeros; ParseFromRawData therefore reads the padding back as part of the
                    // string, and ConvertToStringList removes it with Trim.
                    if (i < this.FileName.Length)
                        raw_data[cur + i] = (byte)this.FileName[i];
                    else
                        raw_data[cur + i] = (byte)' ';
                }
            cur = cur + FilenameMaxLen;

            if (!string.IsNullOrEmpty(this.HostName))
                for (int i = 0; i < HostnameMaxLen; i++) {
                    if (i < this.HostName.Length)
                        raw_data[cur + i] = (byte)this.HostName[i];
                    else
                        raw_data[cur + i] = (byte)' ';
                }
            cur = cur + HostnameMaxLen;

            if (!string.IsNullOrEmpty(this.UserName))
                for (int i = 0; i < UsernameMaxLen; i++) {
                    if (i < this.UserName.Length)
                        raw_data[cur + i] = (byte)this.UserName[i];
                    else
                        raw_data[cur + i] = (byte)' ';
                }
            cur = cur + UsernameMaxLen;

            for (int i = 0; i < this.DateOfFileLoad.Length; i++)
                raw_data[cur + i] = this.DateOfFileLoad[i];
            cur = cur + this.DateOfFileLoad.Length;

            raw_data.SetU16((uint)cur, this.AppVer);
            cur = cur + 2;
            raw_data.SetU32((uint)cur, this.AppRepo);
            cur = cur + 4;
            raw_data.SetU16((uint)cur, this.NParLoad);
            cur = cur + 2;
            raw_data.SetU16((uint)cur, this.NParModified);
            cur = cur + 2;
            raw_data.SetU16((uint)cur, this.LastParModified);
            cur = cur + 2;

            for (int i = 0; i < this.DateOfLastModified.Length; i++)
                raw_data[i + cur] = this.DateOfLastModified[i];
            cur = cur + this.DateOfLastModified.Length;

            // The CRC covers bytes 0..Length-3 and is written into the last two bytes, the same
            // span that ParseFromRawData checks.
            UInt16 crc = CalculateCrc16(raw_data, (uint)(raw_data.Length - 2));
            raw_data.SetU16((uint)(raw_data.Length - 2), crc);
            return raw_data;
        }

        /// <summary>
        /// Create a string representation for the PARAMATERS menu page
        /// </summary>
        public List<string> ConvertToStringList(Target.VersionFormat fmt) {
            var l = new List<string>();

            string app_ver_str = "";
            switch (fmt) {
                case Target.VersionFormat.DEC1000:
                    // DEC1000 splits the value by thousands: 1234 gives "V1.234". HEX8BIT uses the
                    // high and low bytes: 0x0203 gives "V2.003".
                    app_ver_str = $"V{this.AppVer / 1000}.{this.AppVer % 1000:d3}";
                    break;
                case Target.VersionFormat.HEX8BIT:
                    app_ver_str = $"V{this.AppVer >> 8}.{this.AppVer & 0xFF:d3}";
                    break;
                default:
                    // Any other format ends the call with an exception before any line is built.
                    throw new Exception("Unknown release format");
            }

            // The three load lines are added only when the trimmed file name is non-empty; a
            // record that only has parameter changes lists just those.
            bool file_loaded = false;
            var filename = this.FileName.Trim();
            if (!string.IsNullOrEmpty(filename)) {
                file_loaded = true;
                l.Add(string.Format("FileName: {0}", this.FileName.Trim()));
                l.Add(string.Format("Loaded by {0}@{1} on {2}",
                    this.UserName.Trim(),
                    this.HostName.Trim(),
                    StrUtils.RtcPrint_Bin6byte(this.DateOfFileLoad)));
                l.Add(string.Format("Loaded on BMS {0}.{1} ({2} parameter changed)",
                    app_ver_str,
                    this.AppRepo,
                    this.NParLoad));
            }

            // With changes, two lines give the count and the last parameter index padded to three
            // digits, for example P007. Without changes, a single line is added, and only when a
            // file was loaded.
            if (this.NParModified > 0) {
                l.Add(string.Format("{0} parameter changed {1}",
                    this.NParModified,
                    file_loaded ? "after file load" : ""));
                l.Add(string.Format("Last change was P{0:d3} on {1}",
                    this.LastParModified,
                    StrUtils.RtcPrint_Bin6byte(this.DateOfLastModified)));
            } else if (file_loaded) {
                l.Add("No parameter changed after file load");
            }

            return l;
        }
    }
}
