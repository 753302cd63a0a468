/*
 * Derives the target's memory model from a parsed COFF header: the allocation unit in bytes, type
 * sizes counted in allocation units, byte order and floating-point format. The constructor picks
 * one fixed profile per target ID and rejects every other ID. File then uses AllocationUnit and
 * BigEndian to read variable values out of section data. The pointer size always equals the long
 * size.
 */
using System;
using System.Text;

namespace Coff
{
  class CoffMachineArch : IMachineArch
  {
    /// <summary>
    /// These defaults match the TMS320C2800 profile, and the constructor overwrites all of them.
    /// The exception is texas_floatingpoint, which stays false unless the C3X branch sets it.
    /// </summary>
    byte alloc_unit = 2;
    byte sizeof_char = 1;
    byte sizeof_short = 1;
    byte sizeof_int = 1;
    byte sizeof_long = 2;
    bool char_pack = false;
    bool bigendian = false;
    string arch_name="TMS320C2000";
    bool texas_floatingpoint;

    Header head; 

    public CoffMachineArch(Header h)
    {
      head = h;
      switch(h.TargetId)
      {
      case Header.CoffTarget.TMS320C3X:
        char_pack = false;
        // On C3X every type takes one 4-byte unit, so sizeof(long) is 4 bytes. Byte order here
        // comes from the header's BigEndian flag bit.
        alloc_unit = 4;
        sizeof_char = 1;
        sizeof_short = 1;
        sizeof_int = 1;
        sizeof_long = 1;
        bigendian = ((h.Flags & (uint)Header.HeaderFlags.BigEndian) > 0);
        arch_name = "TMS320C3X";        
        texas_floatingpoint = true;       
        break;
      case Header.CoffTarget.TMS320C2800:
        char_pack = false;
        alloc_unit = 2;
        sizeof_char = 1;
        sizeof_short = 1;
        sizeof_int = 1;
        sizeof_long = 2;
        bigendian = false;
        arch_name = "TMS320C2000";        
        break;
      // Header's constructor already throws for these targets, so only a Header whose TargetId was
      // changed afterwards can reach this branch.
      default:
        throw new CoffLoadException(string.Format(
          "Architecture {0} not supported", head.TargetId));
      }
    }

    public byte AllocationUnit    {get{return alloc_unit;}}
    public byte SizeofChar        {get{return sizeof_char;}}
    public byte SizeofShort       {get{return sizeof_short;}}
    public byte SizeofInt         {get{return sizeof_int;}}
    public byte SizeofLong        {get{return sizeof_long;}}
    public byte SizeofPtr         {get{return sizeof_long;}}
    public bool BigEndian        {get{return bigendian;}}
    public bool TexasFloatingPoint {get{return texas_floatingpoint;}}
    public bool CharPacking       {get{return char_pack;}}
    public string ArchName        {get{return arch_name;}}

    
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      sb.AppendFormat("Architecture: {0} ({1})\r\n", ArchName, 
                (BigEndian ? "big endian" : "little endian"));
      sb.AppendFormat(" Allocation unit: 1au = {0} bytes\r\n", AllocationUnit);
      // The byte counts are the size in units times AllocationUnit. For example, long on C2800 is
      // 2 au × 2 = 4 bytes.
      sb.AppendFormat(" sizeof(char): {0} au - {1} bytes\r\n", SizeofChar, SizeofChar*AllocationUnit);
      sb.AppendFormat(" sizeof(short): {0} au - {1} bytes\r\n", SizeofShort, SizeofShort*AllocationUnit);
      sb.AppendFormat(" sizeof(int): {0} au - {1} bytes\r\n", SizeofInt, SizeofInt*AllocationUnit);
      sb.AppendFormat(" sizeof(long): {0} au - {1} bytes\r\n", SizeofLong, SizeofLong*AllocationUnit);
      sb.AppendFormat(" sizeof(void*): {0} au - {1} bytes\r\n", SizeofPtr, SizeofPtr*AllocationUnit);
      sb.AppendFormat("\r\n");
      sb.AppendFormat("{0}\r\n", head.ToString());

      return sb.ToString(); 

    }
  }

}
