/*
 * Reads the section headers that follow the file and optional headers. Each 40-byte (COFF0/COFF1)
 * or 48-byte (COFF2) record is decoded into a Section, and then each section's raw bytes are
 * loaded. Sections are kept both by their 0-based position in header order and by name. A name of
 * up to 8 bytes is stored inline in the record. A leading zero byte means bytes 4..7 hold an
 * offset into the StringTable, so the string table must be built before this list. On the
 * TMS320C2800 the byte count read for a section is twice its Size, except for four named sections.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Coff
{
  public class Section
  {
    [Flags]
    public enum SectionFlags: uint
    {
      STYP_DSECT = 0x00000001, // dummy section
      STYP_NOLOAD = 0x00000002, // no load section
      STYP_GROUP = 0x00000004,  // grouped section formed of input sections
      STYP_PAD = 0x00000008,    // padding section
      STYP_COPY = 0x00000010,   // no load, but is relocated at load time
      STYP_TEXT = 0x00000020,   // executable program section
      STYP_DATA = 0x00000040,   // initialised data section
      STYP_BSS = 0x00000080,    // uninitialised data section
      STYP_ALIGN1 = 0x00000100, // coff v1 (byte)
      STYP_ALIGN2 = 0x00000200, // bit 9, COFF v1
      STYP_ALIGN4 = 0x00000400, // coff v1 (short)
      STYP_ALIGN8 = 0x00000800, // bit 11, Coff v1
      STYP_BLOCK  = 0x00001000, // bit 12, COFF v2
      STYP_PASS   = 0x00002000, // line number
      STYP_CLINK  = 0x00004000, // conditionally linked section bit 14
      STYP_0x8000 = 0x00008000
    }

    public string Name;
    public uint PhysicalAddress;
    public uint VirtualAddress;
    public uint Size;
    public SectionFlags Flags;
    public uint MemoryPageNumber;
    public uint FilePointer;
    /// <summary>
    /// Raw section bytes. This stays null when FilePointer is 0, because such sections have no data
    /// in the file.
    /// </summary>
    public byte[] Data;
    
    public Section() {}
 
    public void BuildCoffSectionV0 (byte[] buffer, StringTable str_table)
    {
      if (buffer.Length != 40)
        throw new Exception("CoffSection() error: buffer has to be 40 byte long");

      // A nonzero first byte means an inline name, copied byte by byte up to the first zero or 8
      // bytes. Otherwise the name is looked up in the string table at the offset stored in bytes
      // 4..7.
      if (buffer[0] != 0) 
      {
        Name = "";
        for (int k = 0; k < 8; k++)
        {
          if (buffer[k] == 0) break;
          Name += ((char)buffer[k]).ToString();
        }
      }
      else 
      {
        Name = str_table.GetStringAt(Binutils.GetU32(buffer, 4, false));
      }

      PhysicalAddress = Binutils.GetU32(buffer, 8, false);
      VirtualAddress = Binutils.GetU32(buffer, 12, false);
      Size = Binutils.GetU32(buffer, 16, false);
      FilePointer = Binutils.GetU32(buffer, 20, false);
      // In the 40-byte layout the flags are a little-endian 16-bit value at offset 36.
      Flags = (SectionFlags)(uint)Binutils.GetU16(buffer, 36, false);
      // reserved field at 38, skip
      MemoryPageNumber = (uint)buffer[39]; // For COFF1 just one byte page number
    }
 
    public void BuildCoffSectionV2 (byte[] buffer, StringTable str_table)
    {
      if (buffer.Length != 48)
        throw new Exception("CoffSection() error: buffer has to be 48 byte long");

      if (buffer[0] != 0) 
      {
        Name = "";
        for (int k = 0; k < 8; k++)
        {
          if (buffer[k] == 0) break;
          Name += ((char)buffer[k]).ToString();
        }
      }
      else 
      {
        Name = str_table.GetStringAt(Binutils.GetU32(buffer, 4, false));
      }

      PhysicalAddress = Binutils.GetU32(buffer, 8, false);
      VirtualAddress = Binutils.GetU32(buffer, 12, false);
      Size = Binutils.GetU32(buffer, 16, false);
      FilePointer = Binutils.GetU32(buffer, 20, false);
      // In the 48-byte layout the flags widen to 32 bits at offset 40, and the page number is 16
      // bits at offset 46.
      Flags = (SectionFlags)(uint)Binutils.GetU32(buffer, 40, false);
      MemoryPageNumber = Binutils.GetU16(buffer,46,false);
    }
    public override string ToString()
    {
      string ret = Name + string.Format(" Ph@0x{0:x}", PhysicalAddress);
      // The virtual address is printed only when it differs from the physical one.
      if (PhysicalAddress != VirtualAddress)
        ret += string.Format(" Vi@0x{0:x}", VirtualAddress);
      ret += string.Format(" Size 0x{0:x}, ({1}), Page{2}", Size, Flags, MemoryPageNumber);
      return ret;
    }

  }

  /*
   * COFF section dictionary 
   */
  internal class SectionList : Dictionary<int, Section>
  {
    /// <summary>
    /// Second index by section name. Dictionary.Add throws on a duplicate key, so a file with two
    /// sections of the same name fails to load.
    /// </summary>
    Dictionary<string, Section> NameTable = new Dictionary<string, Section>();

    public SectionList(Stream s, Header header, StringTable str_table)
    {
      byte[] buffer;
      // Section headers begin right after the file header (20 or 22 bytes, per Header.HeaderLen)
      // and the optional header.
      s.Seek(header.HeaderLen + header.OptHeaderLen, SeekOrigin.Begin);
      if (header.CoffRelease == Release.COFF0 || header.CoffRelease == Release.COFF1) 
      {
        buffer = new byte[40];
        for (int counter = 0; counter < header.SectHeaderCount; counter++)
        {
          s.Read(buffer, 0, 40);
          Section us = new Section();
          us.BuildCoffSectionV0(buffer, str_table);
          // Keys run from 0 in header order. BufferIsVariable and File.FetchSymbolValues index the
          // list by these keys.
          this.Add(counter, us);
          NameTable.Add(us.Name, us);
        }
      } 
      else 
      {
        buffer = new byte[48];
        for (int counter = 0; counter < header.SectHeaderCount; counter++)
        {
          s.Read(buffer, 0, 48);
          Section us = new Section();
          us.BuildCoffSectionV2(buffer, str_table);
          this.Add(counter, us);
          NameTable.Add(us.Name, us);
        }
      }
      
      foreach (KeyValuePair<int, Section> e in this)
      {
        // On C2800, Size is doubled to get the number of bytes to read. For example, Size 0x100
        // reads 0x200 bytes. The four named sections keep their Size unchanged.
        long section_size = e.Value.Size;
        if (header.TargetId == Header.CoffTarget.TMS320C2800)
        {
          string s_name = e.Value.Name;
          if (s_name=="$build.attributes" ||
              s_name==".debug_info" ||
              s_name==".debug_line" ||
              s_name==".debug_abbrev")
          {
            // NOTHING TO DO
          }
          else
            section_size *=2;
        }        

        if (e.Value.FilePointer != 0)
        { // Sections without data in the file are not read

          // The bound is checked by subtraction so the sum cannot overflow. For example, with a
          // file length of 1000, pointer 900 and size 200, 200 > 100 and the section is rejected.
          if (e.Value.FilePointer > s.Length ||
              section_size > s.Length - e.Value.FilePointer)
          {
            throw new CoffLoadException(string.Format(
              "Section {0} exceeds the file size", e.Value.Name));
          }
          byte[] dataBuffer = new byte[section_size];
          s.Seek(e.Value.FilePointer, SeekOrigin.Begin);
          s.Read(dataBuffer, 0, (int)section_size);
          e.Value.Data = dataBuffer;
        }
      }    
    }

    public override string ToString()
    {
      string ret = "Sections:\r\n";
      for (int counter = 0; counter < Count; counter++)
      {
        // Each line starts with the section's index in hex, followed by its summary.
        ret = ret + "\t" + string.Format("0x{0:x}) ", counter) + this[counter].ToString() + "\r\n"; 
      }
      return ret;
    }
    /// <summary>
    /// This constructor builds an empty list whose name index is also empty.
    /// </summary>
    public SectionList() {}

    /// <summary>
    /// Returns null rather than throwing for an unknown name. Matching uses the default comparer,
    /// which is case-sensitive.
    /// </summary>
    public Section GetByName(string name)
    {
      if (NameTable.ContainsKey(name))
      {
        return NameTable[name];
      }

      return null;
    }
  }
}
