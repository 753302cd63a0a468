/*
 * Reads the COFF file header from the stream's current position and checks it against the release
 * the caller asked for. COFF0 has no version word, so its first 16-bit field is the target ID and
 * the header is 20 bytes. COFF1 and COFF2 start with a version ID of 0xc1 or 0xc2 and append the
 * target ID, which makes 22 bytes. A release that does not match the ID throws with a hint, and
 * only the C3X and C2800 targets pass. HeaderLen later tells SectionList where the section headers
 * start.
 */
using System;

namespace Coff
{
  public class Header
  {
    public enum CoffTarget: ushort
    {                  //Processor family   Note
      TMS320C3X     = 147, //TMS320C2X/C3X/C4X Both are legal
      TMS470        = 151, //
      TMS320C5000   = 152, //all other devices
      TMS320C6000   = 153, //all devices
      TMS320C5500   = 156, //all devices
      TMS320C2800   = 157, //all devices; 16 bit target words
      MSP430         = 160, //
      TMS320C5500PLUS = 161 //all devices
    }

    [Flags]
    public enum HeaderFlags : ushort
    {
      RelocStripped = 0x0001, // file is relocated only for COFF debugging
      Executable   = 0x0002,  // file is executable with no unresolved 
                              // external references
      LineNumbersStripped = 0x0004,  // file is stripped of line number entries
      SymbolsStripped = 0x0008,  // file is stripped of symbol information
      C40_44_Object = 0x0010,  // file is an eight-bit byte object file
      C32_Object = 0x0020,     // file is a thirty-two bit word object file
      _0x40  = 0x0040,         // reserved, must be currently set to 1 to 
                               // ensure compatiblity to future versions
      _0x80  = 0x0080,         // reserved, must be currently set to 1 to 
                               // ensure compatiblity to future versions

      LittleEndian = 0x0100,   // file is a byte object file in little endian
      BigEndian = 0x0200,      // file is a word object file in big endian
      _0x400 = 0x0400,         // reserved, must be currently set to 1 to 
                               // ensure compatiblity to future versions
      _0x800 = 0x0800,         // reserved, must be currently set to 1 to 
                               // ensure compatiblity to future versions
      _0x1000 = 0x1000,        // reserved, must be currently set to 1 to 
                               // ensure compatiblity to future versions
      _0x2000 = 0x2000,        // reserved, must be currently set to 1 to 
                               // ensure compatiblity to future versions
      _0x4000 = 0x4000,        // reserved, must be currently set to 1 to 
                               // ensure compatiblity to future versions
      _0x8000 = 0x8000         // reserved, must be currently set to 1 to 
                               // ensure compatiblity to future versions

    }
    /// <summary>
    /// For COFF0 this holds the target ID itself. For COFF1 and COFF2 it holds the version ID.
    /// </summary>
    public UInt16 CoffId;
    public UInt16 SectHeaderCount;
    public UInt32 TimeStamp;
    public UInt32 SymTablePointer;
    public UInt32 SymTableEntryCount;
    public UInt16 OptHeaderLen;
    public UInt16 HeaderLen;
    public UInt16 Flags;
    public CoffTarget TargetId;

    public Release CoffRelease;

    public Header(System.IO.Stream fs, Release rel)
    {
      // BinaryReader always reads little-endian values. It is not disposed here, so the stream
      // stays open for StringTable and SectionList.
      System.IO.BinaryReader br = new System.IO.BinaryReader(fs);
      CoffRelease = rel;
      CoffId = br.ReadUInt16();

      switch(rel)
      {
      case Release.COFF0:
        // A COFF0 request that meets a version ID is rejected, because the file is really COFF1 or
        // COFF2.
        if (CoffId == 0xc1) throw new CoffLoadException("COFF1 detected, change BinaryFileFormat");
        if (CoffId == 0xc2) throw new CoffLoadException("COFF2 detected, change BinaryFileFormat");
        HeaderLen = 20;
        break;
      case Release.COFF1:
        if (CoffId == 0xc1) 
        {
        }
        else if (CoffId == 0xc2) 
        {
          throw new CoffLoadException("COFF2 detected, change BinaryFileFormat");
        }
        else throw new CoffLoadException("Unknown COFF version ID, try COFF0");
        HeaderLen = 22;
        break;
      case Release.COFF2:
        if (CoffId == 0xc2) 
        {
        }
        else if (CoffId == 0xc1) 
        {
          throw new CoffLoadException("COFF1 detected, change BinaryFileFormat");
        }
        else throw new CoffLoadException("Unknown COFF version ID, try COFF0");
        HeaderLen = 22;
        break;
      // Any other release leaves HeaderLen at 0 and TargetId at 0, and the target check below then
      // throws.
      default:
        break;
      }

      SectHeaderCount = br.ReadUInt16();
      TimeStamp = br.ReadUInt32();
      SymTablePointer = br.ReadUInt32();
      SymTableEntryCount = br.ReadUInt32();
      OptHeaderLen = br.ReadUInt16();
      Flags = br.ReadUInt16();
      switch (rel)
      {
      case Release.COFF0:
        // COFF0 reuses the first word as the target ID.
        TargetId = (CoffTarget)CoffId;
        break;
      case Release.COFF1:
      case Release.COFF2:
        TargetId = (CoffTarget)br.ReadUInt16();  
        break;
      default:
        break;
      }
      // Only 147 (C3X) and 157 (C2800) are accepted. Anything else throws, with the ID shown in
      // hex.
      switch ((CoffTarget)TargetId)
      {
      case CoffTarget.TMS320C3X:
      case CoffTarget.TMS320C2800:
        break;
      default:
        throw new CoffLoadException(string.Format(
          "Unknown target 0x{0:x4}", (uint)TargetId));
      }
    }


    public override string ToString()
    {
      var s = "";
      DateTime ts = DtFormUnix((int)TimeStamp); // Time of build
      s += string.Format("COFF header:\r\n");
      s+= string.Format(" id=0x{0:x}\r\n",CoffId);
      s+= string.Format(" section={0}\r\n",SectHeaderCount);
      s+= string.Format(" timestamp=0x{0:x} (build on "+ts+")\r\n",TimeStamp);
      s+= string.Format(" symtable pointer=0x{0:x}\r\n",SymTablePointer);
      s+= string.Format(" symtable entries={0}\r\n",SymTableEntryCount);
      s+= string.Format(" opt header len=0x{0:x}\r\n",OptHeaderLen);
      s+= string.Format(" flags=({0})\r\n",((HeaderFlags)Flags).ToString());
      s+= string.Format(" target id=0x{0:x}\r\n",TargetId);        
      return s; 
    }

    /// <summary>
    /// Splits the seconds into hours, minutes and seconds and adds them to the Unix epoch. For
    /// example, 3725 becomes 1 h, 2 min and 5 s. Hours may exceed 24 because TimeSpan normalises
    /// them into days.
    /// </summary>
    private static DateTime DtFormUnix(int seconds_from_1970)
    {
      int s = seconds_from_1970 % 60;
      int m = (seconds_from_1970 % 3600) / 60;
      int h = seconds_from_1970 / 3600;
      TimeSpan elm = new TimeSpan(h, m, s);
      return (new DateTime(1970, 1, 1) + elm);
    }
  }
}
