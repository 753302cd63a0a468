/*
 * Builds, sends and decodes request/confirmation packet pairs exchanged through a ComV3
 * connection, and exposes one static helper per exchange that returns a ReplyResult plus decoded
 * data. Each request class derives from ComV3.Hil_Packet: its constructor sets the header length
 * and command code, and its MapTo writes the payload after HeaderByteSize. Each confirmation class
 * decodes its payload in UnmapData into a plain result class that has a ToString for display. A
 * helper calls Hil_Command_ReqCnf with the request first. Only if that returns OK does it give a
 * confirmation object the request's header and pass it to Hil_Command_GetData, and any non-OK
 * result is returned at once with out-values left at their defaults.
 */
using System;
using System.Text;

namespace Norlania.Com
{
    /// <summary>
    /// Some packet classes are private, so callers reach them only through the static helpers; the
    /// file-system, download and reset packet classes are public and can also be built directly.
    /// </summary>
    public class HilPackets
    {
        /// <summary>
        /// FwIdentifyReq/Cnf to extract firmware name and version
        /// </summary>
        public static ReplyResult FwIdentify(ComV3 com, out FwInfo info)
        {
            // C# requires every out parameter to be assigned before any return, so info starts as
            // an empty FwInfo; a failed exchange hands the caller this empty object.
            info = new FwInfo();
            // Channel id 0 is always requested here; the constructor has no other caller in this
            // file.
            Hil_Packet_FwIdentifyReq req = new Hil_Packet_FwIdentifyReq(0);

            // The request step must succeed before any confirmation data is read; its failure code
            // is passed straight back to the caller.
            ReplyResult rr = com.Hil_Command_ReqCnf(req);
            if (rr != ReplyResult.OK) return rr;

            // The confirmation object is given the request's header so that Hil_Command_GetData
            // works from the same header values, including ulCmd and ulId, as the request just
            // sent.
            Hil_Packet_FwIdentifyCnf cnf = new Hil_Packet_FwIdentifyCnf();
            cnf.tHeader = req.tHeader;
            rr = com.Hil_Command_GetData(cnf);
            if (rr != ReplyResult.OK) return rr;

            // Only the decoded version, name and date are copied out; the confirmation object
            // itself is dropped once this returns.
            info.Ver = cnf.FwVersion;
            info.Name = cnf.FwName;
            info.RelTime = cnf.FwDate;
            return ReplyResult.OK;
        }

        /// <summary>
        /// Holds the decoded firmware identity; a default instance has an empty name, Version 0.0
        /// and DateTime's default value.
        /// </summary>
        public class FwInfo
        {
            public string Name = "";
            public Version Ver = new Version();
            public DateTime RelTime;
            public override string ToString()
            {
                // The date uses an abbreviated month name, so the text depends on the current
                // culture; a date that fell back to the default prints as year 0001.
                return String.Format("{0}, {1}, {2}", Name, Ver.ToString(), RelTime.ToString("yyyy/MMM/dd"));
            }
        }

        /// <summary>
        /// Payload is a single 32-bit channel id, which is why the header length is set to 4.
        /// </summary>
        private class Hil_Packet_FwIdentifyReq : ComV3.Hil_Packet
        {
            private uint ulChannelId;

            public Hil_Packet_FwIdentifyReq(uint ch_id)
            {
                // ulLen counts only payload bytes, not the header, and must match what MapTo
                // writes after HeaderByteSize.
                tHeader.ulLen = 4;
                tHeader.ulCmd = (uint)HIL_PCK_CMD.HIL_FW_IDENTIFY_REQ;
                ulChannelId = ch_id;
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);
                // Every Binutils call in this file passes false as its last argument, so all
                // multi-byte fields are written and read with the same byte-order setting.
                Binutils.SetU32(data, ofs + HeaderByteSize, ulChannelId, false);
            }
        }

        private class Hil_Packet_FwIdentifyCnf : ComV3.Hil_Packet
        {
            public Version FwVersion = new Version();
            public string FwName = "";
            public DateTime FwDate;

            /// <summary>
            /// Offsets here start at ofs with no HeaderByteSize added, unlike the MapTo overrides.
            /// The layout is four 16-bit version parts at 0–7, a name-length byte at 8, name
            /// characters from 9, then a 16-bit year at 72, a month byte at 74 and a day byte at
            /// 75.
            /// </summary>
            public override void UnmapData(byte[] data, uint ofs)
            {
                int maj = Binutils.GetU16(data, ofs, false);
                int mi = Binutils.GetU16(data, ofs + 2, false);
                int ma = Binutils.GetU16(data, ofs + 4, false);
                int bu = Binutils.GetU16(data, ofs + 6, false);
                // Parts are passed in read order as major, minor, build and revision; for example,
                // words 2, 1, 0, 5 give Version 2.1.0.5.
                FwVersion = new Version((int)maj, (int)mi, (int)ma, (int)bu);
                byte num = data[ofs + 8];
                // The length byte, not a terminator, decides how many bytes become the name; for
                // example, num = 6 turns bytes 9–14 into a six-character ASCII string.
                FwName = Encoding.ASCII.GetString(data, (int)(ofs + 9), (int)num);
                var year = Binutils.GetU16(data, ofs + 72, false);
                var month = data[ofs + 74];
                var day = data[ofs + 75];
                // A device that sends a zero or out-of-range year, month or day makes the DateTime
                // constructor throw; the catch swaps in the default DateTime so decoding still
                // completes.
                try
                {
                    FwDate = new DateTime(year, month, day);
                }
                catch (Exception)
                {
                    FwDate = new DateTime();
                }
            }
        }

        /// <summary>
        /// Payload layout is a 32-bit channel number, a 16-bit name length that includes the
        /// terminator, then the ASCII name and a trailing zero byte.
        /// </summary>
        public class Hil_Packet_ListDirReq : ComV3.Hil_Packet
        {
            public uint ulChannelNo = 0;
            public byte[] DirName = new byte[0];

            public Hil_Packet_ListDirReq(string dirname, bool findfirst)
            {
                // The 6 covers the channel number and length field and the 1 covers the trailing
                // zero; for example, a 6-character dirname gives ulLen 13. This assumes one byte
                // per character, which holds for the ASCII encoding used below.
                tHeader.ulLen = (uint)(6 + dirname.Length + 1);
                tHeader.ulCmd = (uint)HIL_PCK_CMD.HIL_LIST_DIR_REQ;
                // The header's ulExt carries the first/next choice: 0 for the first entry and 192
                // (0xC0) for each following call.
                tHeader.ulExt = findfirst ? (uint)0 : 192;
                ulChannelNo = 0;
                DirName = Encoding.ASCII.GetBytes(dirname);
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);
                Binutils.SetU32(data, ofs + HeaderByteSize, ulChannelNo, false);
                // The length written here is DirName.Length + 1, so it counts the terminating zero
                // byte stored just after the name.
                Binutils.SetU16(data, ofs + HeaderByteSize + 4, (ushort)(DirName.Length + 1), false);
                Array.Copy(DirName, 0, data, ofs + HeaderByteSize + 6, DirName.Length);
                // The zero is written explicitly because the target buffer may hold old bytes at
                // that position.
                data[ofs + HeaderByteSize + 6 + DirName.Length] = 0;
            }
        }
        /// <summary>
        /// One directory entry as decoded from a list-directory confirmation.
        /// </summary>
        public class Hil_PacketData_ListDirCnfData
        {
            public string FileName = "";
            public uint FileSize = 0;
            public byte FileType = 0;

            /// <summary>
            /// The text opens with a blank line and shows only the name and a Dir/File label;
            /// FileType 1 prints Dir and every other value prints File, and FileSize is not shown.
            /// </summary>
            public override string ToString()
            {
                StringBuilder ret = new StringBuilder();
                ret.AppendLine();
                ret.Append("File Name: " + FileName + " Type: ");
                if (FileType == 1)
                {
                    ret.AppendLine("Dir");
                }
                else
                {
                    ret.AppendLine("File");
                }
                return ret.ToString();
            }
        }

        /// <summary>
        /// Decodes one entry: a 16-byte name field at offset 0, a 32-bit size at 16 and a type byte
        /// at 20.
        /// </summary>
        public class Hil_Packet_ListDirCnf : ComV3.Hil_Packet
        {
            public Hil_PacketData_ListDirCnfData tData = new Hil_PacketData_ListDirCnfData();

            public override void UnmapData(byte[] data, uint ofs)
            {
                // The whole 16-byte field is decoded first and then cut at the first zero
                // character; for example, "BOOT.NXF" followed by zeros becomes "BOOT.NXF", and a
                // field with no zero keeps all 16 characters.
                string filename = Encoding.ASCII.GetString(data, (int)ofs, 16);
                int l = filename.IndexOf((char)0);
                if (l < 0) l = filename.Length;
                tData.FileName = filename.Substring(0, l);
                tData.FileSize = Binutils.GetU32(data, ofs + 16, false);
                tData.FileType = data[ofs + 20];
            }
        }

        /// <summary>
        /// Same payload layout as the list-directory request: channel number, 16-bit name length
        /// including the terminator, the ASCII name and a zero byte.
        /// </summary>
        public class Hil_Packet_DeleteFileReq : ComV3.Hil_Packet
        {
            public uint ulChannelNo = 0;
            public byte[] FileName = new byte[0];

            public Hil_Packet_DeleteFileReq(uint channel, string filename)
            {
                // Same length rule as ListDirReq: 4 + 2 payload bytes plus the name plus its
                // terminator.
                tHeader.ulLen = (uint)(6 + filename.Length + 1);
                // The command code is set from a numeric literal here rather than from
                // HIL_PCK_CMD.
                tHeader.ulCmd = 7786;
                ulChannelNo = channel;
                FileName = Encoding.ASCII.GetBytes(filename);
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);
                Binutils.SetU32(data, ofs + HeaderByteSize, ulChannelNo, false);
                Binutils.SetU16(data, ofs + HeaderByteSize + 4, (ushort)(FileName.Length + 1), false);
                Array.Copy(FileName, 0, data, ofs + HeaderByteSize + 6, FileName.Length);
                data[ofs + HeaderByteSize + 6 + FileName.Length] = 0;
            }
        }

        /// <summary>
        /// The confirmation carries no fields to decode, so only the status from
        /// Hil_Command_GetData matters to DeleteFile.
        /// </summary>
        public class Hil_Packet_DeleteFileCnf : ComV3.Hil_Packet
        {
            public override void UnmapData(byte[] data, uint ofs)
            {
            }
        }

        /// <summary>
        /// Payload layout is transfer type, maximum block size, file length and channel number as
        /// four 32-bit words, then a 16-bit name length including the terminator, the ASCII name
        /// and a zero byte.
        /// </summary>
        public class Hil_Packet_DownloadFileReq : ComV3.Hil_Packet
        {
            public uint ulXferType = 0;
            public uint ulMaxBlockSize = 0;
            public uint ulFileLength = 0;
            public uint ulChannelNo = 0;
            public byte[] abFileName = new byte[0];

            public Hil_Packet_DownloadFileReq(uint channel, uint max_block, string file_name, uint file_len)
            {
                // Four 32-bit words, a 2-byte length, the name and its terminator; for example, a
                // 5-character name gives 16 + 2 + 5 + 1 = 24.
                tHeader.ulLen = (uint)(4 * 4 + 2 + file_name.Length + 1);
                tHeader.ulCmd = 7778;
                // The transfer type is fixed at 1 by this constructor; callers can change it only
                // through the public field before MapTo runs.
                ulXferType = 1;
                ulMaxBlockSize = max_block;
                ulFileLength = file_len;
                ulChannelNo = channel;
                abFileName = Encoding.ASCII.GetBytes(file_name);
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);
                Binutils.SetU32(data, ofs + HeaderByteSize, ulXferType, false);
                Binutils.SetU32(data, ofs + HeaderByteSize + 4, ulMaxBlockSize, false);
                Binutils.SetU32(data, ofs + HeaderByteSize + 8, ulFileLength, false);
                Binutils.SetU32(data, ofs + HeaderByteSize + 12, ulChannelNo, false);
                Binutils.SetU16(data, ofs + HeaderByteSize + 16, (ushort)(abFileName.Length + 1), false);
                Array.Copy(abFileName, 0, data, ofs + HeaderByteSize + 18, abFileName.Length);
                // Terminator byte right after the name, at HeaderByteSize + 18 + name length,
                // matching the +1 in both ulLen and the length field.
                data[ofs + HeaderByteSize + 18 + abFileName.Length] = 0;
            }
        }

        /// <summary>
        /// Decodes the block size the device reports in its confirmation, read as the first 32-bit
        /// word of the payload.
        /// </summary>
        public class Hil_Packet_DownloadFileCnf : ComV3.Hil_Packet
        {
            public uint ulMaxBlockSize = 0;

            public override void UnmapData(byte[] data, uint ofs)
            {
                ulMaxBlockSize = Binutils.GetU32(data, ofs, false);
            }
        }

        /// <summary>
        /// Carries one data block: block number and checksum as 32-bit words, followed by the raw
        /// block bytes.
        /// </summary>
        public class Hil_Packet_DownloadFileDataReq : ComV3.Hil_Packet
        {
            public uint ulBlockNo = 0;
            public uint ulChksum = 0;
            public byte[] abData = new byte[0];

            public Hil_Packet_DownloadFileDataReq(RCX_PACKET pkt_type, uint block_no, uint chk_sum, byte[] data_blk)
            {
                // 8 bytes for block number and checksum plus the block itself; a 1024-byte block
                // gives ulLen 1032.
                tHeader.ulLen = (uint)(2 * 4 + data_blk.Length);
                // The header id is set to the block number as well, so each block's header differs
                // even when other fields match.
                tHeader.ulId = block_no;
                tHeader.ulCmd = 7780;
                // The packet type chosen by the caller goes into the header's ulExt, not into the
                // payload.
                tHeader.ulExt = (uint)pkt_type;
                ulBlockNo = block_no;
                ulChksum = chk_sum;
                abData = data_blk;
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);
                Binutils.SetU32(data, ofs + HeaderByteSize, ulBlockNo, false);
                Binutils.SetU32(data, ofs + HeaderByteSize + 4, ulChksum, false);
                // Block bytes are copied as they are, with no terminator or padding; the caller's
                // array is kept by reference in abData, not copied, until MapTo runs.
                Array.Copy(abData, 0, data, ofs + HeaderByteSize + 8, abData.Length);
            }
        }

        /// <summary>
        /// Payload is two 32-bit words: time to reset, then reset mode.
        /// </summary>
        public class Hil_Packet_FwResetReq : ComV3.Hil_Packet
        {
            private uint ulTimeToReset = 0;
            private uint ulResetMode = 0;

            public Hil_Packet_FwResetReq(uint timeToReset, uint resetMode)
            {
                // ulId and ulExt are cleared explicitly so that the header carries only the length
                // and command code.
                tHeader.ulLen = 8;
                tHeader.ulId = 0;
                tHeader.ulCmd = 7680;
                tHeader.ulExt = 0;
                ulTimeToReset = timeToReset;
                ulResetMode = resetMode;
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);
                Binutils.SetU32(data, ofs + HeaderByteSize, ulTimeToReset, false);
                Binutils.SetU32(data, ofs + HeaderByteSize + 4, ulResetMode, false);
            }
        }

        /// <summary>
        /// Reset mode values; FwResetReq and its packet take the mode as uint, so a value from this
        /// enum must be cast before it is passed in.
        /// </summary>
        public enum FW_RESET_MODE
        {
            HIL_RESET_MODE_COLDSTART = 0,
            HIL_RESET_MODE_WARMSTART = 1,
            HIL_RESET_MODE_BOOTSTART = 2,
            HIL_RESET_MODE_UPDATESTART = 3,
            HIL_RESET_MODE_CONSOLESTART = 4,
            HIL_CLR_REMANENT = 256
        }

        /// <summary>
        /// Decodes one 32-bit value from the start of the payload into ulExpectedCrc32.
        /// </summary>
        public class Hil_Packet_DownloadFileDataCnf : ComV3.Hil_Packet
        {
            public uint ulExpectedCrc32 = 0;

            public override void UnmapData(byte[] data, uint ofs)
            {
                ulExpectedCrc32 = Binutils.GetU32(data, ofs, false);
            }
        }

        /// <summary>
        /// Decoded system information block; ToString formats nearly every field as hex, and
        /// DpmSize as kilobytes.
        /// </summary>
        public class SystemInfo
        {
            public byte[] abCookie = new byte[4];
            public uint ulDpmTotalSize = 0;
            public uint ulDeviceNumber = 0;
            public uint ulSerialNumber = 0;
            public ushort[] ausHwOptions = new ushort[4];
            public ushort usManufacturer = 0;
            public ushort usProductionDate = 0;
            public uint ulLicenseFlags1 = 0;
            public uint ulLicenseFlags2 = 0;
            public ushort usNetxLicenseID = 0;
            public ushort usNetxLicenseFlags = 0;
            public ushort usDeviceClass = 0;
            public byte bHwRevision = 0;
            public byte bHwCompatibility = 0;
            public byte bDevIdNumber = 0;

            public override string ToString()
            {
                StringBuilder ret = new StringBuilder();

                // The four cookie bytes are shown as characters between quotes, one char per byte.
                ret.AppendFormat("'{0}{1}{2}{3}'", (char)abCookie[0], (char)abCookie[1],
                    (char)abCookie[2], (char)abCookie[3]);
                // Dividing by 1024.0 keeps fractions, so 65536 prints as 64 and 1000 as 0.9765625.
                ret.AppendFormat(", DpmSize={0}kb, DevNum={1}, SerNum={2}", ulDpmTotalSize / 1024.0,
                    ulDeviceNumber, ulSerialNumber);
                // The high byte is shown as year and the low byte as week; for example, 0x1234
                // prints as "yr18/wk52".
                string prod = string.Format("yr{0}/wk{1}", (byte)(usProductionDate >> 8), (byte)(usProductionDate & 255));
                ret.AppendFormat(", HwOpt=[{0:X2},{1:X2},{2:X2},{3:X2}], Mnf={4:X4}, Prod={5}",
                    ausHwOptions[0], ausHwOptions[1], ausHwOptions[2], ausHwOptions[3], usManufacturer, prod);
                ret.AppendFormat(", LF1={0:X4}, LF2={1:X4}, LID={2:X4}, NLF={3:X4}",
                    ulLicenseFlags1, ulLicenseFlags2, usNetxLicenseID, usNetxLicenseFlags);
                ret.AppendFormat(", DevClass={0:X4}, HwRev={1:X2}, HwComp={2:X2}, DevId={3:X2}",
                    usDeviceClass, bHwRevision, bHwCompatibility, bDevIdNumber);

                return ret.ToString();
            }
        }

        private class Hil_Packet_ReadSysInfoReq : ComV3.Hil_Packet
        {
            public Hil_Packet_ReadSysInfoReq()
            {
                tHeader.ulLen = 0;
                tHeader.ulCmd = (uint)HIL_PCK_CMD.HIL_READ_SYSINFOBLOCK_REQ;
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);
            }
        }

        /// <summary>
        /// Reads 45 payload bytes: cookie at 0–3, three 32-bit words at 4, 8 and 12, four 16-bit
        /// hardware options at 16–23, then 16-bit and 32-bit fields up to 41, and three single
        /// bytes at 42, 43 and 44.
        /// </summary>
        private class Hil_Packet_ReadSysInfoCnf : ComV3.Hil_Packet
        {
            public SystemInfo Info = new SystemInfo();

            public override void UnmapData(byte[] data, uint ofs)
            {
                for (int i = 0; i < 4; i++)
                    Info.abCookie[i] = data[ofs + i];
                Info.ulDpmTotalSize = Binutils.GetU32(data, ofs + 4, false);
                Info.ulDeviceNumber = Binutils.GetU32(data, ofs + 8, false);
                Info.ulSerialNumber = Binutils.GetU32(data, ofs + 12, false);
                for (int i = 0; i < 4; i++)
                    Info.ausHwOptions[i] = Binutils.GetU16(data, (uint)(ofs + 16 + i * 2), false);
                Info.usManufacturer = Binutils.GetU16(data, ofs + 24, false);
                Info.usProductionDate = Binutils.GetU16(data, ofs + 26, false);
                Info.ulLicenseFlags1 = Binutils.GetU32(data, ofs + 28, false);
                Info.ulLicenseFlags2 = Binutils.GetU32(data, ofs + 32, false);
                Info.usNetxLicenseID = Binutils.GetU16(data, ofs + 36, false);
                Info.usNetxLicenseFlags = Binutils.GetU16(data, ofs + 38, false);
                Info.usDeviceClass = Binutils.GetU16(data, ofs + 40, false);
                Info.bHwRevision = data[ofs + 42];
                Info.bHwCompatibility = data[ofs + 43];
                Info.bDevIdNumber = data[ofs + 44];
            }
        }

        /// <summary>
        /// ReadSysInfoReq/Cnf transaction to retrieve system information block
        /// </summary>
        public static ReplyResult ReadSysInfoBlock(ComV3 com, out SystemInfo si)
        {
            // Pre-filled for the same out-parameter rule as FwIdentify; on success it is replaced
            // by the confirmation's own SystemInfo instance, not a copy.
            si = new SystemInfo();
            Hil_Packet_ReadSysInfoReq req = new Hil_Packet_ReadSysInfoReq();

            ReplyResult rr = com.Hil_Command_ReqCnf(req);
            if (rr != ReplyResult.OK) return rr;

            Hil_Packet_ReadSysInfoCnf cnf = new Hil_Packet_ReadSysInfoCnf();
            cnf.tHeader = req.tHeader;
            rr = com.Hil_Command_GetData(cnf);
            if (rr != ReplyResult.OK) return rr;

            si = cnf.Info;
            return ReplyResult.OK;
        }

        /// <summary>
        /// Decoded channel information block; the ChType, ComClass and ProtClass properties turn
        /// the raw codes into short fixed-width labels.
        /// </summary>
        public class ChannelInfo
        {
            public byte bChannelType = 0;
            public byte bChannelId = 0;
            public byte bSizePositionOfHandshake = 0;
            public byte bNumberOfBlocks = 0;
            public uint ulSizeOfChannel = 0;
            public ushort usCommunicationClass = 0;
            public ushort usProtocolClass = 0;
            public ushort usConformanceClass = 0;

            /// <summary>
            /// Codes 0–6 have fixed labels. Other values fall through to the range checks below.
            /// </summary>
            public string ChType
            {
                get
                {
                    switch (bChannelType)
                    {
                        case 0x00: return "00-UNDEFN";
                        case 0x01: return "01-NOTAVL";
                        case 0x02: return "02-RESERV";
                        case 0x03: return "03-SYSTEM";
                        case 0x04: return "04-HNDSHK";
                        case 0x05: return "05-COMUNC";
                        case 0x06: return "06-APPLIC";
                        default: break;
                    }
                    // Values below 127 are labelled RESERV and all others USRDEF; for example,
                    // 0x10 gives "10-RESERV" and 0x7F gives "7F-USRDEF".
                    if (bChannelType < 127) return string.Format("{0:X2}-RESERV", bChannelType);
                    return string.Format("{0:X2}-USRDEF", bChannelType);
                }
            }

            /// <summary>
            /// Codes 0x00–0x17 map to fixed labels; any other value is printed in hex with a RESER
            /// suffix.
            /// </summary>
            public string ComClass
            {
                get
                {
                    switch (usCommunicationClass)
                    {
                        case 0x00: return "0-UNDEFN";
                        case 0x01: return "1-UNCLAS";
                        case 0x02: return "2-MASTER";
                        case 0x03: return "3-SLAVE";
                        case 0x04: return "4-SCANNR";
                        case 0x05: return "5-ADAPTR";
                        case 0x06: return "6-MESSGN";
                        case 0x07: return "7-CLIENT";
                        case 0x08: return "8-SERVER";
                        case 0x09: return "9-IOCNTR";
                        case 0x0A: return "A-IODEVC";
                        case 0x0B: return "B-IOSUPV";
                        case 0x0C: return "C-GATEWY";
                        case 0x0D: return "D-MONITR";
                        case 0x0E: return "E-PRODUC";
                        case 0x0F: return "E-CONSUM";
                        case 0x10: return "10-SWITC";
                        case 0x11: return "11-HUB";
                        case 0x12: return "12-CMBFW";
                        case 0x13: return "13-MANND";
                        case 0x14: return "14-CTRND";
                        case 0x15: return "15-PLC";
                        case 0x16: return "16-HMI";
                        case 0x17: return "17-ITEM";
                        default: return string.Format("{0:X2}-RESER", usCommunicationClass);
                    }
                }
            }

            /// <summary>
            /// Codes 0x00–0x28 map to fixed labels; any other value is printed in hex with a RESRVD
            /// suffix, for example "29-RESRVD".
            /// </summary>
            public string ProtClass
            {
                get
                {
                    switch (usProtocolClass)
                    {
                        case 0x00: return "00-UNDEFN";
                        case 0x01: return "01-3964R";
                        case 0x02: return "02-ASINTF";
                        case 0x03: return "03-ASCII";
                        case 0x04: return "04-CANOPN";
                        case 0x05: return "05-CCLINK";
                        case 0x06: return "06-CMPNET";
                        case 0x07: return "07-CNTNET";
                        case 0x08: return "08-DEVNET";
                        case 0x09: return "09-ETHCAT";
                        case 0x0A: return "0A-ETH/IP";
                        case 0x0B: return "0B-FNDFBS";
                        case 0x0C: return "0C-FLNET";
                        case 0x0D: return "0D-INTBUS";
                        case 0x0E: return "0E-IOLINK";
                        case 0x0F: return "0F-LON";
                        case 0x10: return "10-MDBPLS";
                        case 0x11: return "11-MDBRTU";
                        case 0x12: return "12-MDBTCP";
                        case 0x13: return "13-PBUSDP";
                        case 0x14: return "14-PBUSMP";
                        case 0x15: return "15-PNETIO";
                        case 0x16: return "16-RK512";
                        case 0x17: return "17-SERCS2";
                        case 0x18: return "18-SERCS3";
                        case 0x19: return "19-TCPIP";
                        case 0x1A: return "1A-PWRLNK";
                        case 0x1B: return "1B-HART";
                        case 0x1C: return "1C-CMBFW";
                        case 0x1D: return "1D-PRGGW";
                        case 0x1E: return "1E-PRGSER";
                        case 0x1F: return "1F-CODSYS";
                        case 0x20: return "20-PROCON";
                        case 0x21: return "21-IBHS7";
                        case 0x22: return "22-ISAGRF";
                        case 0x23: return "23-QVIS";
                        case 0x24: return "24-ETHERN";
                        case 0x25: return "25-RF1006";
                        case 0x26: return "26-DF1";
                        case 0x27: return "27-VARAN";
                        case 0x28: return "28-3SPLC";
                        default: return string.Format("{0:X2}-RESRVD", usProtocolClass);
                    }
                }
            }

            public override string ToString()
            {
                StringBuilder ret = new StringBuilder();
                ret.AppendFormat("ChType={0}", ChType);
                // A channel type of 0 prints only the type label. Any other type adds the
                // remaining fields, and the size is divided by 1024 in integer math, so 1000 bytes
                // shows as 0kb.
                if (bChannelType != 0)
                    ret.AppendFormat(", ChId={0}, SizeHnd={1:X2}, NBlk={2}, ChSize={3}kb, ComCl={4}, ProtoCl={5}, ConfCl={6}", bChannelId, bSizePositionOfHandshake,
                        bNumberOfBlocks, ulSizeOfChannel / 1024, ComClass, ProtClass, usConformanceClass);
                return ret.ToString();
            }
        }

        private class Hil_Packet_ReadChInfoReq : ComV3.Hil_Packet
        {
            public uint ulChannelId;

            public Hil_Packet_ReadChInfoReq(uint ch_id)
            {
                tHeader.ulLen = 4;
                tHeader.ulCmd = (uint)HIL_PCK_CMD.HIL_READ_CHANNELINFOBLOCK_REQ;
                ulChannelId = ch_id;
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);
                Binutils.SetU32(data, ofs + HeaderByteSize, ulChannelId, false);
            }
        }

        /// <summary>
        /// Decodes 14 payload bytes: four single bytes at 0–3, a 32-bit channel size at 4, then
        /// three 16-bit class codes at 8, 10 and 12.
        /// </summary>
        private class Hil_Packet_ReadChInfoCnf : ComV3.Hil_Packet
        {
            public ChannelInfo Info = new ChannelInfo();

            public override void UnmapData(byte[] data, uint ofs)
            {
                Info.bChannelType = data[ofs];
                Info.bChannelId = data[ofs + 1];
                Info.bSizePositionOfHandshake = data[ofs + 2];
                Info.bNumberOfBlocks = data[ofs + 3];
                Info.ulSizeOfChannel = Binutils.GetU32(data, ofs + 4, false);
                Info.usCommunicationClass = Binutils.GetU16(data, ofs + 8, false);
                Info.usProtocolClass = Binutils.GetU16(data, ofs + 10, false);
                Info.usConformanceClass = Binutils.GetU16(data, ofs + 12, false);
            }
        }

        /// <summary>
        /// ReadChInfoReq/Cnf transaction to retrieve channel information block
        /// </summary>
        public static ReplyResult ReadChInfoBlock(ComV3 com, uint ch_id, out ChannelInfo ci)
        {
            // ch_id is sent unchanged as the request payload; on success ci becomes the
            // confirmation's ChannelInfo instance.
            ci = new ChannelInfo();
            Hil_Packet_ReadChInfoReq req = new Hil_Packet_ReadChInfoReq(ch_id);

            ReplyResult rr = com.Hil_Command_ReqCnf(req);
            if (rr != ReplyResult.OK) return rr;

            Hil_Packet_ReadChInfoCnf cnf = new Hil_Packet_ReadChInfoCnf();
            cnf.tHeader = req.tHeader;
            rr = com.Hil_Command_GetData(cnf);
            if (rr != ReplyResult.OK) return rr;

            ci = cnf.Info;
            return ReplyResult.OK;
        }

        /// <summary>
        /// The payload is two 32-bit words; this constructor fixes them at command 2 and parameter
        /// 0, and nothing in this file changes them.
        /// </summary>
        private class Hil_Packet_SysErrLogReadCountReq : ComV3.Hil_Packet
        {
            public uint ulCommand;
            public uint ulParameter;

            public Hil_Packet_SysErrLogReadCountReq()
            {
                tHeader.ulLen = 8;
                tHeader.ulCmd = 7698;
                ulCommand = 2;
                ulParameter = 0;
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);

                Binutils.SetU32(data, ofs + HeaderByteSize, ulCommand, false);
                Binutils.SetU32(data, ofs + HeaderByteSize + 4, ulParameter, false);
            }
        }

        /// <summary>
        /// The first payload word is decoded into ulCommand and the second into ulResult, which
        /// SysErrLogReadCount returns as the count.
        /// </summary>
        private class Hil_Packet_SysErrLogReadCountCnf : ComV3.Hil_Packet
        {
            public uint ulCommand = 0;
            public uint ulResult = 0;

            public override void UnmapData(byte[] data, uint ofs)
            {
                ulCommand = Binutils.GetU32(data, ofs, false);
                ulResult = Binutils.GetU32(data, ofs + 4, false);
            }
        }

        /// <summary>
        /// SysErrLogReadCountReq/Cnf to retrieve nr of error log entries
        /// </summary>
        public static ReplyResult SysErrLogReadCount(ComV3 com, out uint n)
        {
            // n stays 0 unless both steps return OK, so a caller cannot tell a failed query from
            // an empty log by n alone.
            n = 0;
            Hil_Packet_SysErrLogReadCountReq req = new Hil_Packet_SysErrLogReadCountReq();

            ReplyResult rr = com.Hil_Command_ReqCnf(req);
            if (rr != ReplyResult.OK) return rr;

            Hil_Packet_SysErrLogReadCountCnf cnf = new Hil_Packet_SysErrLogReadCountCnf();
            cnf.tHeader = req.tHeader;
            rr = com.Hil_Command_GetData(cnf);
            if (rr != ReplyResult.OK) return rr;

            n = cnf.ulResult;
            return ReplyResult.OK;
        }

        /// <summary>
        /// Decoded hardware identification block.
        /// </summary>
        public class HwIdent
        {
            public uint ulDeviceNumber = 0;
            public uint ulSerialNumber = 0;
            public ushort[] ausHwOptions = new ushort[4];
            public ushort usDeviceClass = 0;
            public byte bHwRevision = 0;
            public byte bHwCompatibility = 0;
            public uint ulBootType = 0;
            public uint ulChipType = 0;
            public uint ulChipStep = 0;
            public uint ulRomcodeRevision = 0;

            public override string ToString()
            {
                // Each field is formatted with X4, so the byte bHwRevision still prints four hex
                // digits, such as 0003; ausHwOptions and bHwCompatibility are decoded but do not
                // appear in this text.
                return "DevNum=" + String.Format("{0:X4}, ", ulDeviceNumber) +
                       "SerNum=" + String.Format("{0:X4}, ", ulSerialNumber) +
                       "DevClass=" + String.Format("{0:X4}, ", usDeviceClass) +
                       "HwRev=" + String.Format("{0:X4}, ", bHwRevision) +
                       "BootType=" + String.Format("{0:X4}, ", ulBootType) +
                       "ChipType=" + String.Format("{0:X4}, ", ulChipType) +
                       "ChipStep=" + String.Format("{0:X4}, ", ulChipStep) +
                       "RomCode=" + String.Format("{0:X4}", ulRomcodeRevision);
            }
        }

        private class Hil_Packet_ReadHwIdentReq : ComV3.Hil_Packet
        {
            public Hil_Packet_ReadHwIdentReq()
            {
                tHeader.ulLen = 0;
                tHeader.ulCmd = (uint)HIL_PCK_CMD.HIL_READ_HW_IDENT_REQ;
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);
            }
        }

        private class Hil_Packet_ReadHwIdentCnf : ComV3.Hil_Packet
        {
            public HwIdent Info = new HwIdent();

            /// <summary>
            /// Layout: two 32-bit words at 0 and 4, four 16-bit options at 8–15, a 16-bit device
            /// class at 16, two bytes at 18 and 19, then four 32-bit words at 20, 24, 28 and 32.
            /// </summary>
            public override void UnmapData(byte[] data, uint ofs)
            {
                Info.ulDeviceNumber = Binutils.GetU32(data, ofs, false);
                Info.ulSerialNumber = Binutils.GetU32(data, ofs + 4, false);
                for (int i = 0; i < 4; i++)
                    Info.ausHwOptions[i] = Binutils.GetU16(data, (uint)(ofs + 8 + i * 2), false);
                Info.usDeviceClass = Binutils.GetU16(data, ofs + 16, false);
                Info.bHwRevision = data[ofs + 18];
                Info.bHwCompatibility = data[ofs + 19];
                Info.ulBootType = Binutils.GetU32(data, ofs + 20, false);
                Info.ulChipType = Binutils.GetU32(data, ofs + 24, false);
                Info.ulChipStep = Binutils.GetU32(data, ofs + 28, false);
                Info.ulRomcodeRevision = Binutils.GetU32(data, ofs + 32, false);
            }
        }

        /// <summary>
        /// ReadHwIdentReq/Cnf reads manufacturer HW identification block
        /// </summary>
        public static ReplyResult ReadHwIdent(ComV3 com, out HwIdent hi)
        {
            hi = new HwIdent();
            Hil_Packet_ReadHwIdentReq req = new Hil_Packet_ReadHwIdentReq();

            ReplyResult rr = com.Hil_Command_ReqCnf(req);
            if (rr != ReplyResult.OK) return rr;

            Hil_Packet_ReadHwIdentCnf cnf = new Hil_Packet_ReadHwIdentCnf();
            cnf.tHeader = req.tHeader;
            rr = com.Hil_Command_GetData(cnf);
            if (rr != ReplyResult.OK) return rr;

            hi = cnf.Info;
            return ReplyResult.OK;
        }

        /// <summary>
        /// Decoded system status block; ToString prints the numeric fields in hex and leaves out
        /// the reserved fields.
        /// </summary>
        public class SystemStatus
        {
            public uint ulSystemCOS = 0;
            public uint ulSystemStatus = 0;
            public uint ulSystemError = 0;
            public uint ulBootError = 0;
            public uint ulTimeSinceStart = 0;
            public ushort usCpuLoad = 0;
            /// <summary>
            /// usReserved and abReserved are never filled by the confirmation decoder, so they keep
            /// their initial zero values.
            /// </summary>
            public ushort usReserved = 0;
            public uint ulHWFeatures = 0;
            public byte[] abReserved = new byte[36];

            public override string ToString()
            {
                StringBuilder ret = new StringBuilder();

                ret.Append(String.Format("ulSystemCOS={0:X8}, ulSystemStatus={1:X8}, ulSystemError={2:X8}, ",
                    ulSystemCOS, ulSystemStatus, ulSystemError));
                ret.Append(String.Format("ulBootError={0:X8}, ulTimeSinceStart={1:X8}, usCpuLoad={2:X4}, ",
                    ulBootError, ulTimeSinceStart, usCpuLoad));
                ret.Append(String.Format("ulHWFeatures={0:X8}",
                    ulHWFeatures));

                return ret.ToString();
            }
        }

        private class Hil_Packet_ReadSysStatusReq : ComV3.Hil_Packet
        {
            public Hil_Packet_ReadSysStatusReq()
            {
                tHeader.ulLen = 0;
                tHeader.ulCmd = (uint)HIL_PCK_CMD.HIL_READ_SYSSTATUS_REQ;
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);
            }
        }

        private class Hil_Packet_ReadSysStatusCnf : ComV3.Hil_Packet
        {
            public SystemStatus Stat = new SystemStatus();

            /// <summary>
            /// Reads five 32-bit words at 0–19 and the CPU load at 20, skips bytes 22–23, and reads
            /// the hardware features word at 24.
            /// </summary>
            public override void UnmapData(byte[] data, uint ofs)
            {
                Stat.ulSystemCOS = Binutils.GetU32(data, ofs, false);
                Stat.ulSystemStatus = Binutils.GetU32(data, ofs + 4, false);
                Stat.ulSystemError = Binutils.GetU32(data, ofs + 8, false);
                Stat.ulBootError = Binutils.GetU32(data, ofs + 12, false);
                Stat.ulTimeSinceStart = Binutils.GetU32(data, ofs + 16, false);
                Stat.usCpuLoad = Binutils.GetU16(data, ofs + 20, false);
                Stat.ulHWFeatures = Binutils.GetU32(data, ofs + 24, false);
            }
        }

        /// <summary>
        /// ReadSysStatusReq/Cnf to extract system status information block
        /// </summary>
        public static ReplyResult ReadSysStatusBlock(ComV3 com, out SystemStatus ss)
        {
            // ss keeps this empty instance unless both steps succeed.
            ss = new SystemStatus();
            Hil_Packet_ReadSysStatusReq req = new Hil_Packet_ReadSysStatusReq();

            ReplyResult rr = com.Hil_Command_ReqCnf(req);
            if (rr != ReplyResult.OK) return rr;

            Hil_Packet_ReadSysStatusCnf cnf = new Hil_Packet_ReadSysStatusCnf();
            cnf.tHeader = req.tHeader;
            rr = com.Hil_Command_GetData(cnf);
            if (rr != ReplyResult.OK) return rr;

            ss = cnf.Stat;
            return ReplyResult.OK;
        }

        /// <summary>
        /// DirListReq/Cnf to list directory content in firmware file system
        /// returns bool last = true if no next entry is available
        /// </summary>
        public static ReplyResult DirList(ComV3 com, string dirname, bool findfirst, out bool last, out string name, out uint size)
        {
            // Defaults report "no entry": last is true, name is empty and size is 0, which is also
            // what the caller sees on any failed step.
            last = true;
            name = "";
            size = 0;
            // findfirst is encoded in the request header's ulExt, 0 or 192, by the ListDirReq
            // constructor.
            Hil_Packet_ListDirReq req = new Hil_Packet_ListDirReq(dirname, findfirst);

            ReplyResult rr = com.Hil_Command_ReqCnf(req);
            if (rr != ReplyResult.OK) return rr;

            Hil_Packet_ListDirCnf cnf = new Hil_Packet_ListDirCnf();
            cnf.tHeader = req.tHeader;
            rr = com.Hil_Command_GetData(cnf);
            if (rr != ReplyResult.OK) return rr;

            // The entry is returned, and last cleared, unless the 0xC0 bits of req.tHeader.ulExt
            // equal 0x40. The values the constructor writes, 0 and 192, mask to 0 and 0xC0, and
            // neither equals 0x40.
            if ((req.tHeader.ulExt & 0xC0) != 0x40)
            {
                last = false;
                name = cnf.tData.FileName;
                size = cnf.tData.FileSize;
            }
            return ReplyResult.OK;
        }

        /// <summary>
        /// DeleteFile firmware file system
        /// </summary>
        public static ReplyResult DeleteFile(ComV3 com, string filename)
        {
            // Channel 0 is always used for the delete request.
            Hil_Packet_DeleteFileReq req = new Hil_Packet_DeleteFileReq(0, filename);

            // This overload receives an explicit timeout of 1000, while the read helpers above use
            // the overload without one.
            ReplyResult rr = com.Hil_Command_ReqCnf(req, 1000);
            if (rr != ReplyResult.OK) return rr;

            Hil_Packet_DeleteFileCnf cnf = new Hil_Packet_DeleteFileCnf();
            cnf.tHeader = req.tHeader;
            // The status from Hil_Command_GetData is returned directly; the confirmation has no
            // data fields to copy out.
            return com.Hil_Command_GetData(cnf);
        }

        /// <summary>
        /// DownloadFileReq/Cnf starts a file download
        /// </summary>
        public static ReplyResult DownloadFile(ComV3 com, uint max_block, string file_name, uint file_length)
        {
            // The channel is fixed at 0, and the other values are passed straight into the request
            // payload.
            Hil_Packet_DownloadFileReq req = new Hil_Packet_DownloadFileReq(0, max_block, file_name, file_length);

            // A larger timeout than the 1000 used by the other file and reset helpers.
            int timeout = 2500;

            ReplyResult rr = com.Hil_Command_ReqCnf(req, timeout);
            if (rr != ReplyResult.OK) return rr;

            Hil_Packet_DownloadFileCnf cnf = new Hil_Packet_DownloadFileCnf();
            cnf.tHeader = req.tHeader;
            // Only the status is returned; the block size decoded into cnf.ulMaxBlockSize is not
            // passed back to the caller.
            return com.Hil_Command_GetData(cnf);
        }

        /// <summary>
        /// DownloadFileDataReq/Cnf, sends a block of file content of certain type
        /// </summary>
        public static ReplyResult DownloadFileData(ComV3 com, RCX_PACKET pkt_type, uint block_no, uint chk_sum, byte[] data_blk)
        {
            // The block number goes into both the header id and the payload, and pkt_type into the
            // header's ulExt.
            Hil_Packet_DownloadFileDataReq req = new Hil_Packet_DownloadFileDataReq(pkt_type, block_no, chk_sum, data_blk);

            // The result depends only on this request step; no confirmation object is created and
            // Hil_Command_GetData is not called.
            ReplyResult rr = com.Hil_Command_ReqCnf(req, 1000);
            if (rr != ReplyResult.OK) return rr;

            return ReplyResult.OK;
        }

        /// <summary>
        /// Payload is one 32-bit parameter chosen by the start flag.
        /// </summary>
        private class Hil_Packet_StartStopCommReq : ComV3.Hil_Packet
        {
            private uint ulParam;

            public Hil_Packet_StartStopCommReq(bool start)
            {
                // 1 starts the communication between module and host, 2 stops it.
                tHeader.ulLen = 4;
                tHeader.ulCmd = (uint)HIL_PCK_CMD.HIL_START_STOP_COMM_REQ;
                ulParam = start ? 1u : 2u;
            }

            public override void MapTo(byte[] data, uint ofs)
            {
                base.MapTo(data, ofs);
                Binutils.SetU32(data, ofs + HeaderByteSize, ulParam, false);
            }
        }

        /// <summary>
        /// StartStopCommReq/Cnf switches the module/host communication on or off
        /// </summary>
        public static ReplyResult StartStopComm(ComV3 com, bool start)
        {
            // Only the request step runs; its ReplyResult is the whole result of the call.
            return com.Hil_Command_ReqCnf(new Hil_Packet_StartStopCommReq(start), 1000);
        }

        /// <summary>
        /// FwResetReq
        /// </summary>
        public static ReplyResult FwResetReq(ComV3 com, uint rst_time, uint rst_mode)
        {
            // rst_time and rst_mode are written unchanged as the two 32-bit payload words.
            Hil_Packet_FwResetReq req = new Hil_Packet_FwResetReq(rst_time, rst_mode);

            // Only the request step runs here; no confirmation data is read, and the method
            // returns whatever that step reports.
            ReplyResult rr = com.Hil_Command_ReqCnf(req, 1000);
            if (rr != ReplyResult.OK) return rr;

            return ReplyResult.OK;
        }
    }
}
