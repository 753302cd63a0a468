/*
 * Loads a firmware update package for every target of a Network, from either of two text formats,
 * and exposes per-target header info and download data. The SPKG path collects S-records for each
 * MICRO section and can read an ARCA header from the first record of each section. It then lays
 * the records into flash-sized images that are pre-filled with 0xFF. The PKG2 path decodes hex
 * records, each checked with a CRC16, reads the ARCA header from H records and keeps D records as
 * address-tagged blocks instead of building images. Both paths index targets by the 1-based number
 * in the MICRO banner, and both require the last banner to name the final target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Norlania.Com;
using Target;

namespace UpdateDialog
{
    public class CMxUpdateFile
    {
        /// <summary>
        /// One entry per target, at index MICRO number minus one. RelNumber is first set from the
        /// banner and may later be replaced by the ARCA header value.
        /// </summary>
        public HeadInfo[] Infos;
        /// <summary>
        /// S-records per target, filled only by the SPKG constructor.
        /// </summary>
        private List<SLine>[] SLines;
        /// <summary>
        /// Full flash image per target, built only on the SPKG path and left null after PKG2
        /// loading.
        /// </summary>
        public byte[][] Images;
        /// <summary>
        /// On SPKG, the bytes of records that hold at least one non-0xFF byte. On PKG2, the sum of
        /// FlashByteLen over all data blocks.
        /// </summary>
        public uint[] ImagesLength;
        /// <summary>
        /// Data records per target, set only by the PKG2 constructor, which is what FrameOriented
        /// tests.
        /// </summary>
        public List<DownloadBlock>[] Blocks;
        /// <summary>
        /// Largest D-record payload seen per target, allocated only on the PKG2 path.
        /// </summary>
        public uint[] MaxPayloadLen;
        private Network Net;

        public bool FrameOriented { get { return Blocks != null; } }

        /// <summary>
        /// The flag decides whether the first S-record of each target is read as an ARCA header.
        /// Without it, Infos keeps only the banner release number.
        /// </summary>
        public static CMxUpdateFile CreateFromSpkg(StreamReader sr, Network net, bool parse_s0_arca_header)
        {
            return new CMxUpdateFile(sr, net, parse_s0_arca_header);
        }

        public static CMxUpdateFile CreateFromPkg2(StreamReader sr, Network net)
        {
            return new CMxUpdateFile(sr, net);
        }

        private CMxUpdateFile(StreamReader sr, Network net, bool parse_s0_arca_header)
        {
            Net = net;
            // Holds the current 1-based MICRO section. A banner must come before the first S line,
            // since records are stored in SLines[j - 1].
            int j = 0;
            SLines = new List<SLine>[net.Targets.Length];
            Infos = new HeadInfo[net.Targets.Length];
            for (int i = 0; i < net.Targets.Length; i++)
            {
                SLines[i] = new List<SLine>();
                Infos[i] = new HeadInfo();
            }
            int line = 0;
            while (true)
            {
                string x = sr.ReadLine();
                if (null == x)
                    break;
                line++;
                if (x.StartsWith("MICRO"))
                {
                    // The banner has the form 'MICRO <n> <c><rel>', and the first character of the
                    // third field is dropped before parsing. For example, 'MICRO 2 R0105' gives
                    // target 2 with release 105.
                    var s = x.Split(' ');
                    j = int.Parse(s[1]);
                    ushort rel = ushort.Parse(s[2].Substring(1));
                    Infos[j - 1].RelNumber = rel;
                    // Every target after the first must carry target 1's release number.
                    if (j > 1 && rel != Infos[0].RelNumber)
                        throw new Exception("Mismatching software versions");
                }
                else if (x.StartsWith("S"))
                {
                    SLine sl = new SLine();
                    SLine.Result r = SLine.Parse(sl, x);
                    if (r != SLine.Result.Ok)
                        throw new Exception(String.Format("Line:{0}  Error:{1}  Data:{2}", line, r, x));
                    SLines[j - 1].Add(sl);
                }
            }
            // Only the last banner is checked here, and it must name the final target.
            if (j != net.Targets.Length)
                throw new Exception("Wrong number of target");
            if (parse_s0_arca_header)
            {
                for (int i = 0; i < net.Targets.Length; i++)
                {
                    // The header comes from the first record of each section, which must exist and
                    // start with the bytes 'ARCA'.
                    SLine sl = SLines[i][0];
                    if (sl.Data[0] != 'A' || sl.Data[1] != 'R' || sl.Data[2] != 'C' || sl.Data[3] != 'A')
                        throw new Exception("Wrong ARCA header");
                    ParseArcaHeader(Infos[i], sl.Data);
                    // An AES-CTR header is refused on this path and the PKG2 container is demanded
                    // instead.
                    if (Infos[i].Cypher == CypherMode.AES_CTR_128)
                        throw new Exception(string.Format("MICRO {0}: {1} requires the PKG2 container ", i + 1, Infos[i].Cypher) +
                            "(Project\\UpdateFileFormat=PKG2)");
                }
            }
            BuildDownloadImages();
        }

        /// <summary>
        /// Returns the length computed while loading, not the size of the image array. The target
        /// index is 0-based.
        /// </summary>
        public uint GetImageSize(uint target)
        {
            return ImagesLength[target];
        }

        private void BuildDownloadImages()
        {
            Images = new byte[Net.Targets.Length][];
            ImagesLength = new uint[Net.Targets.Length];
            for (int i = 0; i < Net.Targets.Length; i++)
            {
                uint alloc_unit = Net.Targets[i].MachineArch.AllocationUnit;
                uint bytelen = 0;
                Settings s = Net.Targets[i].Settings;
                uint start_addr = s.FlashStart;
                // FlashEnd is raised by setting its low 8 bits, and the range is converted from
                // allocation units to bytes. For example, FlashStart 0x1000, FlashEnd 0x1F00 and
                // unit 2 give (0x1FFF - 0x1000 + 1) * 2 = 8192 bytes.
                uint image_len = ((s.FlashEnd | 255) - start_addr + 1) * alloc_unit;
                Images[i] = new byte[image_len];
                // Areas that no record covers stay 0xFF.
                for (int j = 0; j < image_len; j++)
                    Images[i][j] = 0xff;
                for (int j = 0; j < SLines[i].Count; j++)
                {
                    SLine b = SLines[i][j];
                    // Header and terminator records are not copied into the image.
                    if (!b.Header && !b.Terminator)
                    {
                        bool erased = true;
                        for (int k = 0; k < b.Data.Length; k++)
                        {
                            // Record addresses are in allocation units, so the byte offset is the
                            // unit offset times the unit size.
                            uint ofs = (b.Address - start_addr) * alloc_unit;
                            if (ofs >= image_len) throw new Exception(String.Format(
                                "BuildDownloadImages(): ofs={0:X8} exceed image bytelen={1:X8}", ofs, image_len));
                            Images[i][ofs + k] = b.Data[k];
                            if (b.Data[k] != 0xff) erased = false;
                        }
                        // A record made only of 0xFF bytes adds nothing to the length, because the
                        // image already holds 0xFF there.
                        if (!erased)
                            bytelen += (uint)b.Data.Length;
                    }
                }
                ImagesLength[i] = bytelen;
            }
        }

        /// <summary>
        /// The first character of each PKG2 line gives the record type.
        /// </summary>
        private const char PKG2_TYPE_HEADER = 'H';
        private const char PKG2_TYPE_DATA = 'D';
        private const char PKG2_TYPE_END = 'E';

        private CMxUpdateFile(StreamReader sr, Network net)
        {
            Net = net;
            int relative_index = 0;
            Infos = new HeadInfo[net.Targets.Length];
            Blocks = new List<DownloadBlock>[net.Targets.Length];
            ImagesLength = new uint[net.Targets.Length];
            MaxPayloadLen = new uint[net.Targets.Length];
            // Records which targets got an H record, checked once the whole stream has been read.
            bool[] arca_seen = new bool[net.Targets.Length];
            for (int i = 0; i < net.Targets.Length; i++)
            {
                Infos[i] = new HeadInfo();
                Blocks[i] = new List<DownloadBlock>();
            }
            int line = 0;
            while (true)
            {
                string x = sr.ReadLine();
                if (null == x)
                    break;
                line++;
                // Unlike the SPKG path, whitespace is trimmed and blank lines are skipped.
                x = x.Trim();
                if (0 == x.Length)
                    continue;
                if (x.StartsWith("MICRO"))
                {
                    var s = x.Split(' ');
                    relative_index = int.Parse(s[1]);
                    // The banner index is range-checked before it is used.
                    if (relative_index < 1 || relative_index > net.Targets.Length)
                        throw new Exception(String.Format("Line:{0}  bad target index {1}", line, relative_index));
                    ushort rel = ushort.Parse(s[2].Substring(1));
                    Infos[relative_index - 1].RelNumber = rel;
                    // This compares against Infos[0].RelNumber as it stands now, which may already
                    // come from target 1's ARCA header.
                    if (relative_index > 1 && rel != Infos[0].RelNumber)
                        throw new Exception("Mismatching software versions");
                    continue;
                }
                // Every record needs a current target, so one that appears before the first banner
                // is rejected.
                if (relative_index < 1)
                    throw new Exception(String.Format("Line:{0}  record before the MICRO banner", line));
                int idx = relative_index - 1;
                // r[0] is the type character and the rest are the decoded bytes, with the CRC
                // already checked and stripped.
                byte[] r = DecodePkg2Record(x, line);
                switch ((char)r[0])
                {
                    case PKG2_TYPE_HEADER:
                        // The H layout is a 16-bit length at offset 1, followed by that many ARCA
                        // header bytes from offset 3.
                        ushort header_len = Binutils.GetU16(r, 1, true);
                        if (r.Length != 3 + header_len)
                            throw new Exception(String.Format("Line:{0}  header length mismatch ({1} != {2})",
                                line, r.Length - 3, header_len));
                        // 48 bytes is the minimum because ParseArcaHeader reads up to d[47].
                        if (header_len < 48)
                            throw new Exception(String.Format("Line:{0}  ARCA header too short ({1})", line, header_len));
                        byte[] d = new byte[header_len];
                        Array.Copy(r, 3, d, 0, header_len);
                        if (d[0] != 'A' || d[1] != 'R' || d[2] != 'C' || d[3] != 'A')
                            throw new Exception(String.Format("Line:{0}  Wrong ARCA header", line));
                        ParseArcaHeader(Infos[idx], d);
                        arca_seen[idx] = true;
                        break;

                    case PKG2_TYPE_DATA:
                        // The D layout is payload length at offset 1, address in allocation units
                        // at 3, flash byte count at 7 and payload from 9. For example, a 16-byte
                        // payload needs r.Length 25.
                        ushort payload_len = Binutils.GetU16(r, 1, true);
                        uint address = Binutils.GetU32(r, 3, true);
                        ushort flash_len = Binutils.GetU16(r, 7, true);
                        if (r.Length != 9 + payload_len)
                            throw new Exception(String.Format("Line:{0}  payload length mismatch ({1} != {2})",
                                line, r.Length - 9, payload_len));
                        if (payload_len == 0 || flash_len == 0)
                            throw new Exception(String.Format("Line:{0}  empty record", line));
                        // The payload may be longer than what is written to flash, but never
                        // shorter.
                        if (flash_len > payload_len)
                            throw new Exception(String.Format("Line:{0}  flash length {1} exceeds payload {2}",
                                line, flash_len, payload_len));
                        CheckFlashRange(idx, address, flash_len, line);
                        byte[] p = new byte[payload_len];
                        Array.Copy(r, 9, p, 0, payload_len);
                        // The payload is kept as it was read; this path builds no image.
                        Blocks[idx].Add(new DownloadBlock() { Address = address, Payload = p, FlashByteLen = flash_len });
                        ImagesLength[idx] += flash_len;
                        if (payload_len > MaxPayloadLen[idx])
                            MaxPayloadLen[idx] = payload_len;
                        break;

                    // End records carry nothing that is used here.
                    case PKG2_TYPE_END:
                        break;

                    default:
                        throw new Exception(String.Format("Line:{0}  unknown PKG2 record '{1}'", line, (char)r[0]));
                }
            }
            // As on the SPKG path, only the last banner number is compared with the target count.
            if (relative_index != net.Targets.Length)
                throw new Exception("Wrong number of target");
            // Each target needs both an ARCA header and at least one data block.
            for (int i = 0; i < net.Targets.Length; i++)
            {
                if (!arca_seen[i])
                    throw new Exception(String.Format("Missing ARCA header for MICRO {0}", i + 1));
                if (Blocks[i].Count == 0)
                    throw new Exception(String.Format("No data for MICRO {0}", i + 1));
            }
        }

        /// <summary>
        /// Decodes and CRC-checks a PKG2 record:
        /// 'type' + (hex data byte)* + hex-CRC16 of type and data
        /// </summary>
        private static byte[] DecodePkg2Record(string s, int line)
        {
            // Seven characters is the smallest record: the type, one data byte as two hex digits,
            // and four CRC digits.
            if (s.Length < 7)
                throw new Exception(String.Format("Line:{0}  PKG2 record too short", line));
            if ((s.Length - 1) % 2 != 0)
                throw new Exception(String.Format("Line:{0}  PKG2 record of odd length", line));
            // The two CRC bytes are subtracted from the count. For example, a 15-character line
            // gives 14/2 - 2 = 5 data bytes and a 6-byte result.
            int data_len = (s.Length - 1) / 2 - 2;
            byte[] r = new byte[1 + data_len];
            r[0] = (byte)s[0];
            for (int i = 0; i < data_len; i++)
                r[1 + i] = HexByte(s, 1 + i * 2, line);
            // The CRC sits in the last four characters, high byte first, and covers the type byte
            // plus the data bytes.
            ushort crc_read = (ushort)((HexByte(s, s.Length - 4, line) << 8) | HexByte(s, s.Length - 2, line));
            ushort crc_calc = MsgBaseChannel.CalculateCrc16(r, (uint)r.Length);
            if (crc_read != crc_calc)
                throw new Exception(String.Format("Line:{0}  PKG2 CRC16 error (read {1:X4}, computed {2:X4})",
                    line, crc_read, crc_calc));
            return r;
        }

        private static byte HexByte(string s, int offset, int line)
        {
            // The two characters from offset onward form one byte, high nibble first.
            return (byte)((HexDigit(s[offset], line) << 4) | HexDigit(s[offset + 1], line));
        }

        private static int HexDigit(char c, int line)
        {
            // Hex digits are accepted in both upper and lower case.
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            throw new Exception(String.Format("Line:{0}  '{1}' is not a hex digit", line, c));
        }

        /// <summary>
        /// Bounds the record against the target flash, in allocation units (address is given in
        /// allocation units, the flash length in bytes).
        /// </summary>
        private void CheckFlashRange(int idx, uint addr, uint flash_len, int line)
        {
            Settings s = Net.Targets[idx].Settings;
            uint alloc_unit = Net.Targets[idx].MachineArch.AllocationUnit;
            uint start_addr = s.FlashStart;
            uint end_addr = s.FlashEnd | 255;
            // The flash length is rounded up to whole allocation units. For example, 5 bytes with
            // unit 2 occupy 3 units.
            uint units = (flash_len + alloc_unit - 1) / alloc_unit;
            if (addr < start_addr)
                throw new Exception(String.Format("Line:{0}  address 0x{1:X8} below FlashStart 0x{2:X8}",
                    line, addr, start_addr));
            // The last unit touched must not pass FlashEnd, which is raised as in
            // BuildDownloadImages. For example, with FlashEnd 0x1F00 a 256-unit record at 0x1F00
            // ends at 0x1FFF and passes.
            if (addr + units - 1 > end_addr)
                throw new Exception(String.Format("Line:{0}  address 0x{1:X8}+{2} beyond FlashEnd 0x{3:X8}",
                    line, addr, units, end_addr));
        }

        private static void ParseArcaHeader(HeadInfo info, byte[] d)
        {
            // Fields are read from fixed offsets in the header, and the bytes between them are
            // skipped.
            info.ProductID = Binutils.GetU16(d, 5, true);
            // This overwrites the release number set from the MICRO banner.
            info.RelNumber = Binutils.GetU16(d, 8, true);
            info.RelID = StrUtils.GetString(d, 10, 16);
            info.Crc = Binutils.GetU32(d, 27, true);
            info.StartAddr = Binutils.GetU32(d, 32, true);
            info.EndAddr = Binutils.GetU32(d, 37, true);
            info.RepoId = Binutils.GetU32(d, 42, true);
            ParseArcaFlags(info, d[47]);
        }

        private static void ParseArcaFlags(HeadInfo info, byte c)
        {
            // Bit 0 sets RepoMod and bit 7 sets CrcBlock.
            info.RepoMod = ((c & 1) > 0);
            info.CrcBlock = ((c & 128) > 0);
            // Bit 2 takes precedence over bit 1, so flags 0x06 give AES_CTR_128. With neither bit
            // set, the content is plain text.
            if ((c & 4) > 0) info.Cypher = CypherMode.AES_CTR_128;
            else if ((c & 2) > 0) info.Cypher = CypherMode.XXTEA;
            else info.Cypher = CypherMode.PLAIN_TEXT;
        }
    }

    /// <summary>
    /// One decoded PKG2 D record. The loader keeps FlashByteLen at most Payload.Length and both
    /// above zero.
    /// </summary>
    public class DownloadBlock
    {
        public uint Address;        //!< [allocation unit] downloadable address of the record
        public byte[] Payload;      //!< payload bytes of the record
        public uint FlashByteLen;   //!< number of bytes written to the flash for this record
    }
}
