/*
 * Loads a COFF object file from a path or a stream. It first checks that the requested release is
 * COFF0, COFF1 or COFF2. It then parses in a fixed order: header, string table, section list
 * (which needs the string table for long names), the optional symbol table, and finally the
 * machine architecture. FetchSymbolValues later copies each symbol's initial contents out of the
 * section that holds it, using the architecture's allocation unit and byte order.
 */
using System.IO;
using System.Collections.Generic;

namespace Coff
{
  internal class File
  {
    public Header Header;
    public StringTable StringTable;
    public SectionList SectList;
    public CoffSymtab Symtab;
    public IMachineArch Arch;

    public File(string object_file, Release r, bool build_coff_symtab, bool debug) 
    {
      if (r != Release.COFF0 && r != Release.COFF1 && r != Release.COFF2)
      {
        throw new CoffLoadException(string.Format(
          "COFF parser: unknown release {0}", r));
      }
      FileStream fs = new FileStream(object_file, FileMode.Open, FileAccess.Read);
      ParseCoff(fs, r, build_coff_symtab, debug);
      fs.Close();
      return;
    }

    public File(System.IO.Stream s, Release r, bool build_coff_symtab, bool debug)
    {
      if (r != Release.COFF0 && r != Release.COFF1 && r != Release.COFF2)
      {
        throw new CoffLoadException(string.Format(
          "COFF parser: unknown release {0}", r));
      }
      // A stream passed in by the caller is left open, whereas the path constructor closes the
      // stream it opened.
      ParseCoff(s, r, build_coff_symtab, debug);
      return;
    }

    private void ParseCoff(System.IO.Stream s, 
              Release r, bool build_coff_symtab, bool debug)
    {
      Header = new Header(s, r);
      StringTable = new StringTable(s, Header);
      SectList = new SectionList(s, Header, StringTable);
      if (build_coff_symtab)
        Symtab = new CoffSymtab(s, Header, StringTable, SectList, debug);
      // Arch is built from the same Header, after the sections and symbols have been read.
      Arch = new CoffMachineArch(Header);
      return;
    }

    /*
     * This method goes through the given symbol table and fetches the
     * value of all variables into their <Value> member, taking the data
     * from the initialised data section that holds the variable
     */
    public void FetchSymbolValues(ISymbolTable sym_tab)
    {
      bool big_endian = Arch.BigEndian;
      foreach (KeyValuePair<string, Symbol.Symbol> v in sym_tab) 
      {
        Symbol.Symbol s = v.Value;
        uint base_address = s.BaseAddress;
        // Value gets one entry per allocation unit. For example, Size 2 × ArrayDim 10 gives 20
        // entries, all initially zero.
        uint size_of_variable = s.TypeNode.Size * s.TypeNode.ArrayDim;
        s.Value = new uint[size_of_variable];
        Section data_region = null;

        for (int k=0; k<SectList.Count; k++)
        {
          uint section_start = SectList[k].PhysicalAddress;
          uint section_size = SectList[k].Size;

          // The search stops at the first section that fully contains the variable and is flagged
          // data or bss. Only a data section supplies bytes, so a bss variable keeps all-zero
          // values.
          if ((base_address >= section_start) && 
                                    (base_address + size_of_variable <=
                                     section_start + section_size))
          {
            bool isDataSection = ((SectList[k].Flags &
                              Section.SectionFlags.STYP_DATA) == 
                              Section.SectionFlags.STYP_DATA);
            bool isBssSection = ((SectList[k].Flags &
                              Section.SectionFlags.STYP_BSS) == 
                              Section.SectionFlags.STYP_BSS);
            if (isDataSection == true) data_region = SectList[k];
            if (isDataSection || isBssSection) break; 
          }
        }

        if (data_region != null)
        {
          if (data_region.Data !=null)
          {
            for (uint i = 0; i < size_of_variable; i++)
            {
              // The byte offset is (address − section start + i) × AllocationUnit. For example, on
              // C2800 a variable at 0x8002 in a section at 0x8000 gives 3 × 2 = 6 for i = 1, and a
              // 16-bit value is read there.
              uint addr = (uint)(s.BaseAddress - data_region.PhysicalAddress + i)
                * Arch.AllocationUnit;
              if (Arch.AllocationUnit == 1) 
                s.Value[i] = data_region.Data[addr];
              else if (Arch.AllocationUnit == 2) 
                s.Value[i] = Binutils.GetU16(data_region.Data, addr, big_endian);
              else 
                s.Value[i] = Binutils.GetU32(data_region.Data, addr, big_endian);
            }
          }
        } 
      }
    }

  }

}
