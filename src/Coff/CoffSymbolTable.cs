/*
 * Walks the COFF symbol table entry by entry. It keeps external data variables keyed by exact
 * name, and struct, union and typedef descriptions keyed by tag index in KnownStruct. Each entry
 * is 18 bytes, and ReadBuffers also pulls in a following auxiliary entry when byte 17 says one
 * exists. Every helper advances the same stream, BlockCounter, Buffer, AuxBuffer and Sym, so they
 * only work in the order the constructor calls them. Function entries are skipped up to their
 * closing entry. Sizes and offsets taken from these entries are divided by 16.
 */
using System;
using System.Text;
using System.Collections.Generic;
 
namespace Coff
{
internal class CoffSymtab : Dictionary<string, CoffSymbol>
{
  /// <summary>
  /// The symbol currently being filled. It is set to null only after it is stored, so the next loop
  /// creates a fresh one. Otherwise it is reused and overwritten.
  /// </summary>
  CoffSymbol Sym;
  byte[] Buffer = new byte[18];
  byte[] AuxBuffer = new byte[18];

  Header Header;
  StringTable StringTable;
  SectionList SectionList;

  /// <summary>
  /// Counts consumed entries, including auxiliary ones. Reading stops once it reaches
  /// Header.SymTableEntryCount.
  /// </summary>
  uint BlockCounter;

  /// <summary>
  /// Struct, union and typedef descriptions, keyed by the tag index read from the auxiliary entry.
  /// </summary>
  public Dictionary<uint, CoffStruct> KnownStruct = 
                                            new Dictionary<uint, CoffStruct>();
  public bool Debug;
  
  /* 
   * The keys of this dictionary are case sensitive so every unique symbol
   * will have an entry
   */
  public 
CoffSymtab(System.IO.Stream fs, Header head, StringTable str_table, 
                                               SectionList sect_list, bool debug) 
    : base(StringComparer.Ordinal)
  {
    Header = head;
    StringTable = str_table;
    SectionList = sect_list;
    Debug = debug;
    System.IO.TextWriter text_writer = null;
    if (debug)
    {
      // The debug dump goes to a fixed file name in the current working directory and is
      // overwritten on each load.
      text_writer = new System.IO.StreamWriter("coff_entries_dump1.txt");
      text_writer.WriteLine("Coff blocks:\r\n");
    }
 
    // Reading starts at SymTablePointer, and each loop iteration consumes one entry plus its
    // auxiliary entry, if any.
    fs.Seek(head.SymTablePointer, System.IO.SeekOrigin.Begin);
    while(ExistsBlock()) 
    {
      if (Sym == null) Sym = new CoffSymbol();
      ReadBuffers(fs);
      Sym.SetupSymInfo(Buffer);

      if (BufferIsFunction()) 
      {
        ConsumeFunction(fs);
      }
      else 
      {
        if (debug)
        { 
          // The name is read here only for the dump. The handlers below read it again for entries
          // they keep.
          Sym.ReadName(StringTable, Buffer, false);
          text_writer.WriteLine("\t{0} - {1}, {2}, {3}", 
            Sym.Name, Sym.StorageClass, Sym.BasicType, Sym.DerivedType);
        }
        if (BufferIsVariable()) 
        {
          if(TryFillVariable())
          {
            // A repeated name makes Add throw, since the table uses an ordinal comparer. A
            // rejected variable leaves Sym to be overwritten by the next entry.
            this.Add(Sym.Name, Sym);
            Sym = null;
          }
        }
        else if (BufferIsStructDefinition()) 
        {
          ReadStructDefinition(fs);        
        }
        else if (BufferIsUnionDefinition()) 
        {
          ReadUnionDefinition(fs);        
        }
        else if (BufferIsTypeDefinition()) 
        {
          ReadTypeDefinition();
        }
      }
    }

    if (text_writer != null)
      text_writer.Close();

    text_writer = null;
  }

  public override string ToString() 
  {
    StringBuilder sb = new StringBuilder();
    sb.Append("SymbolTable:\r\n");
    foreach (KeyValuePair<string, CoffSymbol> e in this)
    {
      sb.AppendFormat("\t{0}\r\n", e.Value.ToString());
    }
    return sb.ToString();
  }
  
  public string StructList() 
  {
    StringBuilder sb = new StringBuilder();
    foreach (KeyValuePair<uint, CoffStruct> e in KnownStruct)
    {
      sb.AppendFormat("{0} - Tag0x{1:x4}, {2}, Size={3}\r\n", 
        e.Value.Symbol.Name, e.Key, e.Value.Symbol.StorageClass, e.Value.Symbol.Size);
      foreach (CoffSymbol m in e.Value)
      {
        sb.AppendFormat("\t -{0} @+{1}, {2}/{3} - tag={4}\r\n", 
          m.Name, m.Offset, m.BasicType, m.DerivedType, m.TagIndex);
      }
      sb.Append("\r\n");
    }

    return sb.ToString();   
  }

  private bool ExistsBlock() { return BlockCounter < Header.SymTableEntryCount;}

  private void ReadBuffers(System.IO.Stream fs) {
    fs.Read(Buffer, 0, 18);
    // A nonzero byte 17 marks an auxiliary entry. Exactly one 18-byte auxiliary entry is then
    // read, and BlockCounter advances by 2. Without one, AuxBuffer keeps the previous entry's
    // contents.
    if (Buffer[17] != 0)
    {
      BlockCounter++;
      fs.Read(AuxBuffer, 0 ,18);
    }
    BlockCounter++;
  }
  
  /// <summary>
  /// Keeps only C_EXT symbols that are neither functions nor long double. The type must be a basic
  /// type or a pointer, the section number must be 1 to 32767, and the section must not carry the
  /// text flag.
  /// </summary>
  private bool BufferIsVariable() {
    if (Sym.StorageClass != CoffSymbol.CoffStorageClass.C_EXT) return false;
    if (Sym.BasicType == CoffSymbol.CoffBasicType.T_LDOUBLE) return false;
    if (Sym.DerivedType == CoffSymbol.CoffDerivedType.DT_FCN) return false;
    if (Sym.BasicType == 0 && Sym.DerivedType != CoffSymbol.CoffDerivedType.DT_PTR) return false;
    if (Sym.Section == 0 || Sym.Section > 32767) return false;

    Section s = SectionList[(int)Sym.Section];
    if (s == null) return false;
    if ((s.Flags & Section.SectionFlags.STYP_TEXT) != 0) return false;

    return true;
  }

  private bool TryFillVariable()
  {
    Sym.ReadName(StringTable, Buffer, true);
    // The address is the 32-bit value at offset 8. The auxiliary entry gives the tag index at
    // offset 0 and the total size at offset 4, and that size is divided by 16.
    Sym.Address = Binutils.GetU32(Buffer, 8, false);
    Sym.TagIndex = Binutils.GetU32(AuxBuffer, 0, false);
    Sym.Size = Binutils.GetU32(AuxBuffer, 4, false) / 16;

    Coff.Section s = SectionList[(int)Sym.Section];
    if (Sym.Address < s.PhysicalAddress) return false;

    if (Sym.DerivedType == CoffSymbol.CoffDerivedType.DT_ARY)
    {
      // array support, AuxBuffer[8 .. 16], Little Endian rule for u16
      Sym.ArrayDim = (uint)Binutils.GetU16(AuxBuffer, 8, false);
      // Example: an auxiliary size of 0x140 gives Size 20, and with ArrayDim 10 the element Size
      // becomes 2. An ArrayDim of 0 throws DivideByZeroException.
      Sym.Size /= Sym.ArrayDim; // This is the size of a single element
      // The whole variable must lie between the section's physical address and that address plus
      // the section Size.
      if (Sym.Address + Sym.ArrayDim * Sym.Size > s.PhysicalAddress + s.Size) return false;
    }
    else 
    {
      Sym.ArrayDim = 1;
      if (Sym.Address + Sym.Size > s.PhysicalAddress + s.Size) return false;
    }  
    return true;
  }

  private bool BufferIsFunction() { return Sym.DerivedType == CoffSymbol.CoffDerivedType.DT_FCN; }
  
  /// <summary>
  /// Reads and discards entries until CoffSymbol.IsEf matches, so nothing inside a function is
  /// recorded.
  /// </summary>
  private void ConsumeFunction(System.IO.Stream fs) 
  {
    do 
    {
      ReadBuffers(fs);
    } while (!CoffSymbol.IsEf(Buffer));
  }

  private bool BufferIsStructDefinition()
  {
    if (Sym.StorageClass != CoffSymbol.CoffStorageClass.C_STRTAG) return false;
    if (Sym.BasicType != CoffSymbol.CoffBasicType.T_STRUCT) return false; 
    return true;
  }

  // CoffBasicType.T_STRUCT, CoffStorageClass.C_STRTAG
  private void ReadStructDefinition(System.IO.Stream fs) 
  {
    Sym.ReadName(StringTable, Buffer, true);
    CoffStruct st = new CoffStruct();
    st.Symbol = Sym;
    Sym = new CoffSymbol();

    while(true)
    {
      ReadBuffers(fs);
      Sym.SetupSymInfo(Buffer);
      // The end-of-members entry stops the loop. Its auxiliary data gives the size and tag stored
      // after the loop. The fresh Sym left over here is reused by the constructor's next
      // iteration.
      if (CoffSymbol.IsEos(Buffer)) break;
      Sym.ReadName(StringTable, Buffer, true);
      if (Sym.StorageClass == CoffSymbol.CoffStorageClass.C_MOS)
      {
        // Ordinary members keep their size, array element size and byte offset divided by 16. Only
        // struct or union members get a tag index.
        Sym.Size = Binutils.GetU32(AuxBuffer, 4, false)/16; 
        if (Sym.DerivedType == CoffSymbol.CoffDerivedType.DT_ARY)
        {
          // array support, AuxBuffer[8 .. 16], Little Endian rule for u16
          Sym.ArrayDim = (uint)Binutils.GetU16(AuxBuffer, 8, false);
          Sym.Size /= Sym.ArrayDim; // This is the size of a single element
        }

        if (Sym.BasicType == CoffSymbol.CoffBasicType.T_STRUCT || 
            Sym.BasicType == CoffSymbol.CoffBasicType.T_UNION)
        {
          Sym.TagIndex = Binutils.GetU32(AuxBuffer, 0, false); // Tag of sub struct
        }
        Sym.Offset = Binutils.GetU32(Buffer, 8, false)/16;  
      }
      if (Sym.StorageClass == CoffSymbol.CoffStorageClass.C_FIELD)
      {
        // Bit fields pack units and a remainder. For example, size 0x23 gives Size 2 and BitSize
        // 3, and Size then becomes 3. Offset 0x25 gives Offset 2 and BitOffset 5.
        uint packed_size = Binutils.GetU32(AuxBuffer, 4, false);
        Sym.Size = packed_size / 16; 
        Sym.BitSize = (byte)(packed_size % 16);
        if (Sym.BitSize != 0) // Size is expected to be at least 1 in case of bitsize
          Sym.Size = Sym.Size + 1;

        uint packed_offset = Binutils.GetU32(Buffer, 8, false);
        Sym.Offset = packed_offset / 16;  
        Sym.BitOffset = (byte)(packed_offset % 16);
      }

      st.Add(Sym);
      Sym = new CoffSymbol();
    }
    // Struct size and tag come from the closing entry's auxiliary data, not the tag entry's.
    // Structs with no members are not recorded, and a repeated tag index makes Add throw.
    st.Symbol.Size = Binutils.GetU32(AuxBuffer, 4, false)/16; // Size is set here
    st.TagIndex = Binutils.GetU32(AuxBuffer, 0, false);
    if (st.Count > 0)
      KnownStruct.Add(st.TagIndex, st);
  }

  private bool BufferIsUnionDefinition()
  {
    if (Sym.StorageClass != CoffSymbol.CoffStorageClass.C_UNTAG) return false; 
    if (Sym.BasicType != CoffSymbol.CoffBasicType.T_UNION) return false; 
    return true;
  }

  // CoffBasicType.T_UNION, CoffStorageClass.C_UNTAG
  private void ReadUnionDefinition(System.IO.Stream fs) 
  {
    Sym.ReadName(StringTable, Buffer, true);
    CoffStruct st = new CoffStruct();
    st.Symbol = Sym;
    Sym = new CoffSymbol();

    while(true)
    {
      ReadBuffers(fs);
      Sym.SetupSymInfo(Buffer);
      if (CoffSymbol.IsEos(Buffer)) break;
      Sym.ReadName(StringTable, Buffer, true);

      // Any union member other than C_MOU throws a plain Exception, not a CoffLoadException.
      if (Sym.StorageClass != CoffSymbol.CoffStorageClass.C_MOU)
      {
        throw new Exception("CoffSymbolTable: Unable to handle C_FIELD in a union");
      }
      Sym.Size = Binutils.GetU32(AuxBuffer, 4, false)/16;
      if (Sym.DerivedType == CoffSymbol.CoffDerivedType.DT_ARY)
      {
        // array support, AuxBuffer[8 .. 16], Little Endian rule for u16
        Sym.ArrayDim = (uint)Binutils.GetU16(AuxBuffer, 8, false);
        Sym.Size /= Sym.ArrayDim; // This is the size of a single element
      }
      
      if (Sym.BasicType == CoffSymbol.CoffBasicType.T_STRUCT || 
          Sym.BasicType == CoffSymbol.CoffBasicType.T_UNION)
      {
        Sym.TagIndex = Binutils.GetU32(AuxBuffer, 0, false); // Tag of sub struct
      }

      Sym.Offset = Binutils.GetU32(Buffer, 8, false)/16;  
      st.Add(Sym);
      Sym = new CoffSymbol();
    }
    st.TagIndex = Binutils.GetU32(AuxBuffer, 0, false);
    st.Symbol.Size = Binutils.GetU32(AuxBuffer, 4, false)/16;
    if (st.Count > 0)
      KnownStruct.Add(st.TagIndex, st);
  }

  private bool BufferIsTypeDefinition()
  {
    if (Sym.StorageClass != CoffSymbol.CoffStorageClass.C_TPDEF)  return false;
    return true;
  }

  // CoffStorageClass.C_TPDEF
  private void ReadTypeDefinition() 
  {
    // A typedef takes its tag and size from its own auxiliary entry. It is stored only if the tag
    // is new, so it never replaces an earlier entry. A later struct or union with the same tag
    // then makes KnownStruct.Add throw.
    Sym.ReadName(StringTable, Buffer, true);
    CoffStruct st = new CoffStruct();
    st.Symbol = Sym;
    Sym = new CoffSymbol();
    st.TagIndex = Binutils.GetU32(AuxBuffer, 0, false);
    st.Symbol.Size = Binutils.GetU32(AuxBuffer, 4, false)/16;
    if (!KnownStruct.ContainsKey(st.TagIndex))
      KnownStruct.Add(st.TagIndex, st);
  }

}

/// <summary>
/// Member symbols in file order. Symbol is the tag or typedef entry and carries the total size.
/// </summary>
internal class CoffStruct: List<CoffSymbol>
{
  public uint TagIndex;
  public CoffSymbol Symbol; // points to the head <CoffSymbol> instance  
}
}
