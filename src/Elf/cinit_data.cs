/*
 * Decodes the .cinit initialization tables of an ELF image into a list of records, each pairing a
 * destination address with the bytes that belong there. The constructor does all the work. It
 * finds the decoder functions and table bounds through the symbol table, and maps each handler
 * table entry to a decoder kind by comparing addresses. It then walks the record table, reading
 * each record's leading handler index and decoding the payload by that kind. Addresses and counts
 * are in the architecture's allocation units, so section offsets are multiplied by the unit size
 * before indexing bytes, and any out-of-range read logs an error and stops parsing while keeping
 * whatever records were already added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Elf
{
    /// <summary>
    /// The object is itself the result list; only the constructor fills it, in record table order.
    /// </summary>
    class CInitData : List<CInitRecord>
    {
        /// <summary>
        /// Section holding both tables and the record payloads; its ShAddr turns target addresses
        /// into unit offsets within it.
        /// </summary>
        Section CInit;
        Section SymTab;
        Section StrTab;
        ElfMachineArch Arch;
        /// <summary>
        /// Decoder kind for each handler table slot, in table order; a record's leading index
        /// selects from this list.
        /// </summary>
        List<CInitRecordType> Handlers = new List<CInitRecordType>();
        public CInitData(Dictionary<string, Section> sections, ElfMachineArch arch)
        {
            // All three sections must be present, since the dictionary indexer throws
            // KeyNotFoundException otherwise.
            CInit = sections[".cinit"];
            SymTab = sections[".symtab"];
            StrTab = sections[".strtab"];
            Arch = arch;

            // Decoder functions are matched as STT_FUNC symbols and table bounds below as
            // STT_NOTYPE symbols; a name that isn't found yields 0.
            uint func = GetFunc("__TI_zero_init");
            uint uncmp = GetFunc("__TI_decompress_none");
            uint rle = GetFunc("__TI_decompress_rle");
            uint lzss = GetFunc("__TI_decompress_lzss");
            uint cinit_start = GetSymbol("__TI_CINIT_Base");
            uint cinit_end = GetSymbol("__TI_CINIT_Limit");

            uint handlerstart = GetSymbol("__TI_Handler_Table_Base");
            uint handlerend = GetSymbol("__TI_Handler_Table_Limit");
            // A zero bound is taken as a missing symbol.
            if (handlerstart == 0 || handlerend == 0)
            {
                LOG.Error("Unable to get .cinit handler table limits; skipping .cinit");
                return;
            }
            uint au_factor = Arch.AllocationUnit;

            uint handler_start_ofs = handlerstart - CInit.Header.ShAddr;
            // Handler entries are 32-bit, so each takes 4/au_factor units. With au_factor 2 and
            // bounds 0x100 and 0x108 that is 2 units per entry and 4 entries, so this value is an
            // entry count.
            uint handler_end_ofs = (handlerend - handlerstart) / (4 / au_factor);
            for (int i = 0; i < handler_end_ofs; i++)
            {
                uint entry_ofs = (uint)(handler_start_ofs + i * (4 / au_factor));
                // Bounds are checked in bytes; an address below the section start wraps to a huge
                // uint offset and is rejected here rather than read.
                if (!InCInit((ulong)entry_ofs * au_factor, 4))
                {
                    LOG.Error(".cinit handler table outside of section data; giving up with .cinit");
                    return;
                }
                uint addr = Binutils.GetU32(CInit.Data, entry_ofs * au_factor, arch.BigEndian);
                // The slot's position, not its address, becomes the handler index that records
                // refer to.
                if (addr == uncmp)
                    Handlers.Add(CInitRecordType.Uncompress);
                else if (addr == func)
                    Handlers.Add(CInitRecordType.ZeroInit);
                else if (addr == rle)
                    Handlers.Add(CInitRecordType.Rle);
                else if (addr == lzss)
                    Handlers.Add(CInitRecordType.Lzss);
                else
                {
                    LOG.Error(String.Format("Unable to find .cinit handler for address {0}, giving up with .cinit", addr));
                    return;
                }
            }
            // Record table entries are two 32-bit words, the record address then the destination,
            // so each takes 8/au_factor units; this is the entry count.
            uint cinit_end_ofs = (cinit_end - cinit_start) / (8 / au_factor);

            for (uint i = 0; i < cinit_end_ofs; i++)
            {
                uint st_ofs = (uint)(cinit_start - CInit.Header.ShAddr + i * (8 / au_factor));
                if (!InCInit((ulong)st_ofs * au_factor, 8))
                {
                    LOG.Error(".cinit record table outside of section data; giving up with .cinit");
                    return;
                }

                uint st_addr = Binutils.GetU32(CInit.Data, st_ofs * au_factor, arch.BigEndian);
                uint st_to = Binutils.GetU32(CInit.Data, ((st_ofs + 4 / au_factor) * au_factor), arch.BigEndian);

                CInitRecord cir = new CInitRecord() { start_addr = st_addr, dest = st_to };
                // The record's address becomes a unit offset within .cinit; its first unit holds
                // the handler index.
                uint ofs = st_addr - CInit.Header.ShAddr;
                if (!InCInit((ulong)ofs * au_factor, au_factor))
                {
                    LOG.Error(".cinit record outside of section data; giving up with .cinit");
                    return;
                }

                // The index fills one allocation unit: a byte when units are bytes, or a 16-bit
                // word read with the image's endianness when units are 16-bit.
                int record_type = 0;
                if (au_factor == 1)
                {
                    record_type = CInit.Data[ofs];
                }
                else if (au_factor == 2)
                {
                    record_type = Binutils.GetU16(CInit.Data, ofs * au_factor, arch.BigEndian);
                }
                else
                {
                    throw new Exception("Cannot manage CINIT with Allocation unit > 2");
                }

                // An index past the handler table stops parsing instead of picking a wrong
                // decoder.
                if (record_type >= Handlers.Count)
                {
                    LOG.Error($".cinit handler index {record_type} for address not existing");
                    return;
                }

                cir.type = Handlers[record_type];
                switch (cir.type)
                {
                    case CInitRecordType.ZeroInit:
                        // Zero-init and uncompressed records both have a 4-byte header before
                        // their 32-bit count: with au_factor 1 this skips 2+2 bytes, with
                        // au_factor 2 it skips 1+1 words. The count is in allocation units.
                        ofs += 2 / au_factor;
                        ofs += 2 / au_factor; // padding
                        if (!InCInit((ulong)ofs * au_factor, 4))
                        {
                            LOG.Error(".cinit zero-init record outside of section data; giving up with .cinit");
                            return;
                        }
                        uint zero_data_count = Binutils.GetU32(CInit.Data, ofs * au_factor, arch.BigEndian);
                        // The byte length is computed in ulong so that a count too large for an
                        // array is caught before allocation.
                        if ((ulong)zero_data_count * au_factor > int.MaxValue)
                        {
                            LOG.Error(".cinit zero-init record size out of range; giving up with .cinit");
                            return;
                        }
                        // A new array is already all zeros, which is the whole payload of a
                        // zero-init record.
                        cir.data = new byte[zero_data_count * au_factor];

                        break;
                    case CInitRecordType.Uncompress:
                        ofs += 2 / au_factor;
                        ofs += 2 / au_factor;//2 pad
                        if (!InCInit((ulong)ofs * au_factor, 4))
                        {
                            LOG.Error(".cinit uncompressed record outside of section data; giving up with .cinit");
                            return;
                        }
                        uint data_count = Binutils.GetU32(CInit.Data, ofs * au_factor, arch.BigEndian);
                        // The payload starts right after the single 32-bit count.
                        ofs += 4 / au_factor;
                        // The whole payload range is checked before copying, so the loop below
                        // stays inside the section.
                        if (!InCInit((ulong)ofs * au_factor, (ulong)data_count * au_factor))
                        {
                            LOG.Error(".cinit uncompressed record data outside of section data; giving up with .cinit");
                            return;
                        }
                        
                        cir.data = new byte[data_count * au_factor];
                        for (int d_i = 0; d_i < data_count * au_factor; d_i++)
                            cir.data[d_i] = CInit.Data[(ofs * au_factor) + d_i];
                        break;
                    case CInitRecordType.Rle:
                        // The record is still added, with type Rle and null data.
                        LOG.Error(".cinit section=" + CInit.Header.ShName + " type=rle: todo");
                        break;
                    case CInitRecordType.Lzss:
                        if (au_factor == 1)
                        {
                            // The decoder gets the record's unit offset and skips the index unit
                            // itself. A null result leaves data null, but the record is still
                            // added.
                            List<byte> res6 = LZSS_Decompress8(CInit, ofs);
                            if (res6 == null)
                                break;
                            cir.data = new byte[res6.Count];
                            for (int c = 0; c < res6.Count; c++)
                                cir.data[c] = res6[c];
                        }
                        else if (au_factor == 2)
                        {
                            List<ushort> res7 = LZSS_Decompress16(CInit, ofs);
                            if (res7 == null)
                                break;
                            // Each decoded 16-bit unit is packed into two bytes in the image's
                            // endianness, so data is measured in bytes like every other record
                            // kind.
                            cir.data = new byte[res7.Count * 2];
                            for (int c = 0; c < res7.Count; c++)
                                Binutils.SetU16(cir.data, (uint)(c * 2), res7[c], arch.BigEndian);
                        }
                        else
                            throw new Exception("Cannot decode LZSS on Allocation unit > 2");
                        break;
                }


                // Every record that gets here is added, including RLE records and failed LZSS ones
                // whose data stays null.
                Add(cir);
            }

            LOG.Info($"C28/Elf: read {Count} .cinit records");
        }

        /// <summary>
        /// Decodes an LZSS stream of 16-bit units, with data_ofs_word as a word index into the
        /// section bytes. Each flags word governs the next 16 items, lowest bit first. A set bit
        /// means one literal word; a clear bit means a reference word, whose low 4 bits plus 2 give
        /// the length (2 to 17) and whose upper 12 bits give the distance. Returns the output at
        /// the end marker, or null on a bad reference or when input runs out first.
        /// </summary>
        private List<ushort> LZSS_Decompress16(Section cinit, uint data_ofs_word)
        {
            List<ushort> ret = new List<ushort>();
            // Skips the unit holding the handler index.
            data_ofs_word += 1;
            do
            {
                ushort flags;
                if (!TryGetU16(cinit.Data, ref data_ofs_word, out flags))
                    goto overflow;
                for (int i = 0; i < 16; i++)
                {
                    if ((flags & 1) != 0)
                    {
                        ushort value;
                        if (!TryGetU16(cinit.Data, ref data_ofs_word, out value))
                            goto overflow;
                        ret.Add(value);
                    }
                    else
                    {
                        ushort data1;
                        if (!TryGetU16(cinit.Data, ref data_ofs_word, out data1))
                            goto overflow;
                        // For example, data1 0x0023 gives length 5 and distance 2, copying five
                        // words starting three back from the end of the output.
                        ushort len = (ushort)((data1 & 15) + 2);
                        ushort offset = (ushort)(data1 >> 4);
                        // The largest 4-bit length signals that one more word follows, and that
                        // word is added to the length.
                        if (len == 17)
                        {
                            ushort extra;
                            if (!TryGetU16(cinit.Data, ref data_ofs_word, out extra))
                                goto overflow;
                            len += extra;
                        }
                        // Distance 0xFFF marks the end of the stream; it is tested only after any
                        // extra length word has been consumed.
                        if (offset == 0x0fff)
                        {
                            return ret;
                        }
                        if (offset >= ret.Count)
                        {
                            LOG.Error(".cinit lzss16 decompression error: invalid back-reference");
                            return null;
                        }
                        // Copying one unit at a time lets a reference overlap its own output, so
                        // distance 0 with length 5 repeats the last word five times.
                        for (int j = 0; j < len; j++)
                        {
                            ushort c = ret[ret.Count - 1 - offset];
                            ret.Add(c);
                        }

                    }
                    flags >>= 1;
                }
            }
            while ((ulong)data_ofs_word * 2 < (ulong)cinit.Data.Length);
        overflow:
            LOG.Error(".cinit lzss16 decompression error: buffer overflow");
            return null;
        }

        /// <summary>
        /// Byte-unit variant, with 8 flag bits per flags byte, lowest first. A reference is two
        /// bytes: the first byte and the high nibble of the second form a 12-bit distance, and the
        /// low nibble plus 3 gives the length (3 to 18). End marker, overlap, error and null rules
        /// match the 16-bit decoder.
        /// </summary>
        private List<byte> LZSS_Decompress8(Section cinit, uint data_ofs_byte)
        {
            List<byte> ret = new List<byte>();
            data_ofs_byte += 1;
            do
            {
                byte flags;
                if (!TryGetU8(cinit.Data, ref data_ofs_byte, out flags))
                    goto overflow;
                for (int i = 0; i < 8; i++)
                {
                    if ((flags & 1)!=0)
                    {
                        byte value;
                        if (!TryGetU8(cinit.Data, ref data_ofs_byte, out value))
                            goto overflow;
                        ret.Add(value);
                    }
                    else
                    {
                        byte b1, b2;
                        if (!TryGetU8(cinit.Data, ref data_ofs_byte, out b1) || !TryGetU8(cinit.Data, ref data_ofs_byte, out b2))
                            goto overflow;
                        ushort data1 = b1;
                        ushort data2 = b2;
                        data1 <<= 4;
                        // Example: b1 0x01 and b2 0x25 give distance 0x012 and length 5+3 = 8.
                        data1 |= (ushort)((data2 & 0xF0) >> 4);
                        data2 = (ushort)((data2 & 0x0F) + 3);
                        // Length 18 takes an extension. It is one more byte, or, if that byte's
                        // top bit is set, its low seven bits joined with the next byte shifted
                        // left by 7. For example, b3 0x85 and b4 0x02 give 5 | 256 = 261, for a
                        // length of 279.
                        if (data2 == 18)
                        {
                            byte b3;
                            if (!TryGetU8(cinit.Data, ref data_ofs_byte, out b3))
                                goto overflow;
                            ushort tmp = b3;
                            if ((tmp & 0x80) != 0)
                            {
                                byte b4;
                                if (!TryGetU8(cinit.Data, ref data_ofs_byte, out b4))
                                    goto overflow;
                                ushort tmp2 = b4;
                                tmp = (ushort)((tmp & 0x7f) | (tmp2 << 7));
                            }
                            data2 += tmp;
                        }
                        if (data1 == 0x0fff)
                            return ret;
                        if (data1 >= ret.Count)
                        {
                            LOG.Error(".cinit lzss8 decompression error: invalid back-reference");
                            return null;
                        }
                        for (int j = 0; j < data2; j++)
                        {
                            byte c = ret[ret.Count - 1 - data1];
                            ret.Add(c);
                        }
                        
                    }
                    flags >>= 1;
                }
            }
            while (data_ofs_byte < cinit.Data.Length);
        overflow:
            LOG.Error(".cinit lzss8 decompression error: buffer overflow");
            return null;
        }

        /// <summary>
        /// Tests that byte_len bytes starting at byte_ofs lie inside .cinit. Checking the offset
        /// first keeps total - byte_ofs from wrapping, and a zero-length range ending exactly at
        /// the section end passes.
        /// </summary>
        private bool InCInit(ulong byte_ofs, ulong byte_len)
        {
            ulong total = (ulong)CInit.Data.Length;
            return byte_ofs <= total && byte_len <= total - byte_ofs;
        }

        /// <summary>
        /// Advances the offset only on success, so a failed read leaves the cursor where it was.
        /// </summary>
        private static bool TryGetU8(byte[] data, ref uint ofs, out byte value)
        {
            value = 0;
            if (ofs >= data.Length)
                return false;
            value = data[ofs];
            ofs++;
            return true;
        }

        /// <summary>
        /// Reads a 16-bit unit at a word index with the image's endianness; the bound is computed
        /// in ulong so a large index can't wrap past the check.
        /// </summary>
        private bool TryGetU16(byte[] data, ref uint ofs_word, out ushort value)
        {
            value = 0;
            if ((ulong)ofs_word * 2 + 2 > (ulong)data.Length)
                return false;
            value = Binutils.GetU16(data, ofs_word * 2, Arch.BigEndian);
            ofs_word++;
            return true;
        }

        /// <summary>
        /// Scans the symbol table in ShEntsize steps and returns the value of the first STT_FUNC
        /// symbol whose name matches, or 0 if none does. GetSymbol below is the same scan for
        /// STT_NOTYPE symbols.
        /// </summary>
        private uint GetFunc(string symbol_name)
        {
            SymbolSectionEntry e = new SymbolSectionEntry();
            for (uint i = 0; i < SymTab.Header.ShSize; i += SymTab.Header.ShEntsize)
            {
                e.Fill(SymTab.Data, i, Arch.BigEndian);
                if (e.sTtype != SymbolSectionEntry.ST_TYPE.STT_FUNC)
                    continue;
                if (StrUtils.GetString(StrTab.Data, e.StName) == symbol_name)
                    return e.StValue;
            }

            return 0;
        }
        private uint GetSymbol(string symbol_name)
        {
            SymbolSectionEntry e = new SymbolSectionEntry();
            for (uint i = 0; i < SymTab.Header.ShSize; i += SymTab.Header.ShEntsize)
            {
                e.Fill(SymTab.Data, i, Arch.BigEndian);
                if (e.sTtype != SymbolSectionEntry.ST_TYPE.STT_NOTYPE)
                    continue;
                if (StrUtils.GetString(StrTab.Data, e.StName) == symbol_name)
                    return e.StValue;
            }

            return 0;
        }

    }

    /// <summary>
    /// One decoded .cinit record. start_addr is where the record sits in .cinit and dest is the
    /// target address from the record table, both in the image's address units. data holds the
    /// bytes to write, or null for RLE and failed LZSS records.
    /// </summary>
    class CInitRecord
    {
        public uint start_addr;
        public uint dest;
        public CInitRecordType type;
        public byte[] data;
    }
    
}

namespace Elf
{
    /// <summary>
    /// Decoder a .cinit record names through its handler table index.
    /// </summary>
    enum CInitRecordType
    {
        /// <summary>
        /// The numeric values don't matter for decoding, because a record's kind comes from
        /// matching its handler table entry to a decoder function address.
        /// </summary>
        ZeroInit,
        Uncompress,
        Rle,
        Lzss
    }
}
