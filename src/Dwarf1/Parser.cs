using System;
using System.Text;
using Elf;
using System.Collections.Generic;
namespace Dwarf1
{
    /// <summary>
    /// DWARF1 parser for the '.debug' section of an ELF file.
    /// </summary>
    class Parser
    {
        private Section DebugSect;
        /// <summary>
        /// My DWARF1 parser stores intermediate binary in these objects for postprocessing
        /// </summary>
        public Dictionary<uint, DebugEntry> Entries;
        /// <summary>
        /// Allows indexing by position (for prev/next queries)
        /// </summary>
        public List<DebugEntry> ListEntries;
        /// <summary>
        /// To access the Elf related to this DWARF1
        /// </summary>
        public Elf.File ElfFile;
        /// <summary>
        /// To access the end-user (hypothetical) to build custom debug Analizers
        /// the Machine abstarct Architecture.
        /// </summary>
        public IMachineArch Arch { get { return ElfFile.Arch; } }

        /// <summary>
        /// Constructor for DWARF1, the input is ELF which uses a different section for debug_info and .debug
        /// </summary>
        public Parser (Elf.File f)
        {
            /// Get the .debug section of this Elf f
            ElfFile = f;
            // Checked first so a file without the section fails with a clear message instead of a
            // null reference below.
            if (IsDwarf1(f) == false)
            { throw new Exception("Can't find '.debug' section: file doesn't seems in DWARF1"); }
            DebugSect = f.SectList.GetByName(".debug");
            /// Create a reference to the section and process that binary data.
            /// instance a map to store all the DebugInfo entries.
            Entries = new Dictionary<uint, DebugEntry>();
            ListEntries = new List<DebugEntry>();
            ParseEntries(DebugSect.Data);
        }
        /// <summary>
        /// Is input ELF a DWARF1? to check it here we look for the non-DWARF2 '.debug' sect
        /// </summary>
        /// <param name="f">the ELF file to check</param>
        public static bool IsDwarf1(Elf.File f)
        {
            if (f.SectList.GetByName(".debug") == null)
            { return false; }
            return true;
        }
        /// <summary>
        /// Parse .debug to build LIE, LDC, and other debug information tables
        /// </summary>
        private void ParseEntries(byte[] data)
        {
            UInt32 entry_addr = 0;
            // Entries are laid end to end, each starting with a 4-byte length that counts itself.
            while (entry_addr < data.Length)
            {
                /* Read lenght */
                UInt32 entry_len = Binutils.GetU32(data, entry_addr, ElfFile.Arch.BigEndian);
                /* Avoid 'padding' entries...In DWARF2 unused debug info was filled with \0, however DWARF1 looks unused */
                if (entry_len < 8) { entry_addr += (entry_len < 4) ? 4u : entry_len; continue; }
                /* Create a DebugEntry object */
                DebugEntry node = ReadEntry (entry_addr, entry_len, data);
                // Key is the entry's offset in the section; references in other attributes resolve
                // through this map, and a duplicate key would throw.
                Entries.Add(node.Key, node);
                // The list keeps file order, which BuildUserType relies on to find struct members
                // following their parent.
                ListEntries.Add(node);
                entry_addr += entry_len;
                // Stops when one byte or less is left, since no length field fits in it.
                if (entry_addr >= data.Length - 1)
                { break; }
            }
        }
        /// <summary>
        /// An entry is a 4-byte length, a 2-byte tag, then attributes up to the end of the entry.
        /// </summary>
        private DebugEntry ReadEntry(UInt32 entry_base, UInt32 entry_len, byte[] data)
        {
            DebugEntry node = new DebugEntry();
            node.Tag = (TAG_TYPE) Binutils.GetU16(data, entry_base+4, ElfFile.Arch.BigEndian);
            node.Key = entry_base;
            /* Increment offsetbase */
            uint len = entry_base + 6;
            // The bound comes from the entry length; an attribute that runs past it makes the loop
            // end there.
            while (len < entry_len + entry_base)
            {
                DebugAttribute da = new DebugAttribute();
                len += FillAttribute (da, data, len, ElfFile.Arch.BigEndian);
                // Add throws if one entry carries the same attribute twice.
                node.Attribs.Add(da.Attrib, da);
            }
            return node;
        }
        /// <summary>
        /// Fill attribute and setup related datas switching the FMT_TYP type.
        /// It returns the total length of the ID+AT_DATA args.
        /// </summary>
        public static uint FillAttribute (DebugAttribute da, byte[] data, uint offs, bool is_be)
        {
            ushort d = Binutils.GetU16(data, offs, is_be); /* Handle big/little endian */
            da.Format = (ATTRIB_FORM)(d & 0xF);
            da.Attrib = (ATTRIB_NAME) (d & 0xFFF0);
            offs += 2;

            uint bub_len, bub_blocklen;
            switch (da.Format)
            {
                #region Data pickers
                case ATTRIB_FORM.FORM_ADDR: /* Is the same as FORM.REF (address) */
                case ATTRIB_FORM.FORM_REF:
                case ATTRIB_FORM.FORM_DATA4:
                    da.Data = Binutils.GetU32(data, offs, is_be);
                    // Every return counts the 2-byte header as well as the payload, e.g. 2 + 4 = 6
                    // here.
                    return 6u;
                case ATTRIB_FORM.FORM_DATA2:
                    da.Data = Binutils.GetU16(data, offs, is_be);
                    return 4u;
                case ATTRIB_FORM.FORM_DATA8:
                    da.Data = Binutils.GetU64(data, offs, is_be);
                    return 10u;
                case ATTRIB_FORM.FORM_STRING:
                    da.SData = StrUtils.GetString(data, offs);
                    // Header plus the characters plus the terminating zero byte; this assumes one
                    // byte per character.
                    return (uint)(2 + (da.SData.Length + 1));
                #endregion
                #region BLOCK managing
                case ATTRIB_FORM.FORM_BLOCK2:
                    bub_blocklen = Binutils.GetU16(data, offs, is_be);
                    offs += 2;
                    // Compared as ulong so a huge length cannot wrap past the check.
                    if ((ulong)offs + bub_blocklen > (ulong)data.Length)
                    { throw new Exception(string.Format("DWARF1: block length 0x{0:x} exceeds available data", bub_blocklen)); }
                    da.BData = new byte[bub_blocklen];
                    for (uint k = 0; k < bub_blocklen; k++)
                    { da.BData[k] = data[offs + k]; }
                    // 2-byte header plus 2-byte length field plus the block.
                    return 4u + bub_blocklen;
                case ATTRIB_FORM.FORM_BLOCK4:
                    bub_len = Binutils.GetU32(data, offs, is_be);
                    offs += 4;
                    if ((ulong)offs + bub_len > (ulong)data.Length)
                    { throw new Exception(string.Format("DWARF1: block length 0x{0:x} exceeds available data", bub_len)); }
                    da.BData = new byte[bub_len];
                    for (uint k = 0; k < bub_len; k++)
                    { da.BData[k] = data[offs +k]; }
                    // 2-byte header plus 4-byte length field plus the block.
                    return 6u + bub_len;
                #endregion
                default:
                    // An unknown form leaves the parser unable to find the next attribute, so
                    // parsing stops.
                    throw new Exception(string.Format("DWARF1: unknown Attribute type 0x{0:x4}", (ushort)da.Format));
            }
        }
        /// <summary>
        /// Return a string which describes my debug information
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder (16 * 1024);
            sb.AppendFormat("DWARF1: 0x{0:x4} bytes in .debug:\r\n", DebugSect.Data.Length);
            sb.AppendFormat("DWARF1: {0} debugging entries:\r\n", Entries.Count);
            foreach (KeyValuePair<UInt32, DebugEntry> pair in Entries)
            { sb.Append(pair.Value.ToString()); }
            return sb.ToString();
        }
    } // Debug section
} // namespace
