/*
 * Reads S-record text into a list of SLine records, one per line, lets callers cut out an address
 * window, shift addresses or append another file's records, and writes the list back out.
 * SLine.Parse checks each line's hex characters, length and checksum, then decodes the record type
 * into Header, Terminator, Address and Data; SLine.Dump rebuilds a line using the record type for
 * a requested address width. After parsing, Length holds the count of bytes in Data, which Select
 * and Dump rely on. A line that fails to parse stops loading with an SFileException naming the
 * Result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public class SFileException : Exception
{
    public SFileException(string s) : base(s)
    {

    }
}

public class SFile
{
    protected SFile() { }
    /// <summary>
    /// Reads the whole file; Lines keeps the records in file order.
    /// </summary>
    public SFile(string source_file)
    {
        StreamReader sr = new StreamReader(source_file);

        ReadLines(sr);

        sr.Close();
    }

    /// <summary>
    /// The caller owns the reader: it is read to its end but not closed here.
    /// </summary>
    public SFile(StreamReader sr)
    {
        ReadLines(sr);
    }

    private void ReadLines(StreamReader sr)
    {
        while (true)
        {
            string line = sr.ReadLine();

            if (line == null) break;

            SLine sline = new SLine();

            SLine.Result ret = SLine.Parse(sline, line);

            // The constructor throws on the first bad line, so no partly loaded SFile is returned.
            if (ret != SLine.Result.Ok)
            {
                throw new SFileException($"SFile format error ({ret})");
            }

            Lines.Add(sline);
        }
    }

    /// <summary>
    /// Non-header lines are written with the record type for at, whatever type they were read as:
    /// an S1 line saved with _32bit becomes S3 and an S9 becomes S7. Addresses wider than the
    /// chosen width lose their upper bytes.
    /// </summary>
    public void Save(SLine.AddressType at, string dest_file)
    {
        TextWriter tw = new StreamWriter(dest_file);

        for (int x = 0; x < Lines.Count; x++)
        {
            tw.WriteLine(SLine.Dump(Lines[x], at));
        }

        tw.Close();
    }

    public List<SLine> Lines = new List<SLine>();

    /// <summary>
    /// Ranges are inclusive: 0x100 with length 0x10 ends at 0x10F and a line at 0x10F of length 4
    /// ends at 0x112, so they intersect.
    /// </summary>
    private static bool Intersect(uint start1, uint len1, uint start2, uint len2)
    {
        uint end1 = start1 + len1 - 1;
        uint end2 = start2 + len2 - 1;

        if (end2 < start1) return(false);
        if (start2 > end1) return(false);

        return(true);
    }

    /// <summary>
    /// Copies the parts of data lines that fall inside the inclusive window [start, start+len-1]
    /// into a new SFile, trimming lines that hang over either edge. The source lines are cloned,
    /// never changed.
    /// </summary>
    public SFile Select(uint start, uint len)
    {
        SFile ret = new SFile();

        for (int x = 0; x < Lines.Count; x++)
        {
            SLine line = Lines[x];

            // The result therefore holds no header or terminator lines.
            if (line.Header || line.Terminator) continue;

            if (Intersect(start, len, line.Address, line.Length))
            {
                SLine destline = line.Clone();

                // A line wholly inside the window is kept as cloned.
                if ((destline.Address >= start) && ((destline.Address + destline.Length - 1) <= (start+len-1)))
                {
                    ret.Lines.Add(destline);
                    continue;
                }

                // Window 0x100 to 0x10F, line at 0xFC of length 8 ending at 0x103: the copy starts
                // at 0x100 with min(0x103, 0x10F) - 0x100 + 1 = 4 bytes taken from offset 4 of the
                // original data.
                if (destline.Address < start)
                {
                    destline.Address = start;
                    destline.Data = new byte[(int)(Min(line.Address + line.Length - 1, start + len - 1) - start + 1)];
                    destline.Length = (byte)destline.Data.Length;

                    Array.Copy(line.Data, start - line.Address, destline.Data, 0, destline.Length);

                    ret.Lines.Add(destline);
                    continue;
                }

                // Window 0x100 to 0x10F, line at 0x10C of length 8 ending at 0x113: 4 bytes lie
                // past the end, so the first 8 - 4 = 4 bytes are kept at the same address.
                if ((destline.Address + destline.Length - 1) > (start + len - 1))
                {
                    uint end = start + len - 1;
                    uint end2 = destline.Address + destline.Length - 1;

                    destline.Data = new byte[line.Length - (int)(end2 - end)];
                    destline.Length = (byte)destline.Data.Length;

                    Array.Copy(line.Data, 0, destline.Data, 0, destline.Length);

                    ret.Lines.Add(destline);
                    continue;
                }
            }
        }

        return(ret);
    }


    private static uint Min(uint a, uint b)
    {
        return(a<b?a:b);
    }

    private static uint Max(uint a, uint b)
    {
        return(a>b?a:b);
    }

    /// <summary>
    /// Shifts every line, header and terminator included. A negative delta subtracts through
    /// unsigned wrap-around, so 0x8000 with -0x1000 becomes 0x7000.
    /// </summary>
    public void Rebase(int delta_addr)
    {
        for (int x = 0; x < Lines.Count; x++)
        {
            SLine line = Lines[x];

            line.Address = (uint)(line.Address + delta_addr);
        }
    }

    /// <summary>
    /// Sets aside this file's last line, appends clones of all source lines, then puts that line
    /// back at the end, so a trailing terminator stays last. The list must not be empty, since Last
    /// throws on an empty sequence; any header or terminator in source is copied too.
    /// </summary>
    public void Merge(SFile source)
    {
        SLine stLine = Lines.Last();
        Lines.Remove(stLine);

        for (int x = 0; x < source.Lines.Count; x++)
        {
            SLine dummy = source.Lines[x];
            Lines.Add(dummy.Clone());
        }

        Lines.Add(stLine);
    }
}

public class SLine
{
    /// <summary>
    /// After Parse this is the number of bytes in Data: zero for terminators, and for a header it
    /// includes the two address bytes kept in Data.
    /// </summary>
    public byte Length;
    public uint Address;
    public byte[] Data;
    public bool Terminator;
    public bool Header;

    public enum Result
    {
        Ok,
        // More specific reasons
        WrongFormat,
        ChecksumError,
        STypeUnknown,
        WrongLength
    }

    /// <summary>
    /// Fills buffer from one text line and reports the first check that fails. Example
    /// "S1030000FC": count 0x03 gives Length 2, the sum 03+00+00 = 3 gives checksum 255-3 = 0xFC,
    /// which matches, and the S1 branch leaves address 0 and Length 0.
    /// </summary>
    public static Result Parse(SLine buffer, string source)
    {
        if ((source[0] != 'S') && (source[0] != 's')) return(Result.WrongFormat);

        for (int x = 1; x < source.Length; x++)
        {
            if (!IsHexChar(source[x])) return(Result.WrongFormat);
        }

        uint checksum = 0;

        // The count byte covers address, data and checksum; subtracting one drops the checksum.
        buffer.Length = (byte)(GetByte(source, 2) - 1);

        // Makes sure the checksum pair at offset Length*2+4 lies inside the string before it is
        // read.
        if ((buffer.Length*2+5) > source.Length)
        {
            return(Result.WrongLength);
        }

        // Sums Length+1 bytes starting at offset 2: the count byte plus every address and data
        // byte.
        for (int x = 0; x <= buffer.Length; x++)
        {
            checksum += GetByte(source, (x*2)+2);
        }

        // One's complement of the low byte of the sum.
        checksum = 255 - (checksum & 0xFF);

        if (GetByte(source, (buffer.Length*2)+4) != checksum)
        {
            return(Result.ChecksumError);
        }

        buffer.Terminator = false;
        buffer.Header = false;

        switch (source[1])
        {
            // Data starts right after the count, so the header's two address bytes become part of
            // Data and Address stays 0.
            case '0':
                buffer.Address = 0;
                buffer.Data = GetData(source, 4, buffer.Length);
                buffer.Header = true;
                return(Result.Ok);
            
            case '1':
                buffer.Address = (((uint)GetByte(source, 4)) << 8) + GetByte(source, 6);
                // Removes the address bytes from the count so Length equals the data byte count.
                buffer.Length-=2;
                buffer.Data = GetData(source, 8, buffer.Length);
                return(Result.Ok);

            case '2':
                buffer.Address = (((uint)GetByte(source, 4)) << 16) + (((uint)GetByte(source, 6)) << 8) + GetByte(source, 8);
                buffer.Length-=3;
                buffer.Data = GetData(source, 10, buffer.Length);
                return(Result.Ok);

            case '3':
                buffer.Address = (((uint)GetByte(source, 4)) << 24) + (((uint)GetByte(source, 6)) << 16) + (((uint)GetByte(source, 8)) << 8) + GetByte(source, 10);
                buffer.Length-=4;
                buffer.Data = GetData(source, 12, buffer.Length);
                return(Result.Ok);

            // Terminators carry only a start address; for a well-formed record Length ends at 0,
            // matching the empty Data.
            case '7':
                buffer.Address = (((uint)GetByte(source, 4)) << 24) + (((uint)GetByte(source, 6)) << 16) + (((uint)GetByte(source, 8)) << 8) + GetByte(source, 10);
                buffer.Length-=4;
                buffer.Data = new byte[0];
                buffer.Terminator = true;
                return(Result.Ok);

            case '8':
                buffer.Address = (((uint)GetByte(source, 4)) << 16) + (((uint)GetByte(source, 6)) << 8) + GetByte(source, 8);
                buffer.Length-=3;
                buffer.Data = new byte[0];
                buffer.Terminator = true;
                return(Result.Ok);

            case '9':
                buffer.Address = (((uint)GetByte(source, 4)) << 8) + GetByte(source, 6);
                buffer.Length-=2;
                buffer.Data = new byte[0];
                buffer.Terminator = true;
                return(Result.Ok);
        }
        
        // Any other type character, such as '5', ends here with the buffer's Address and Data not
        // set.
        return(Result.STypeUnknown);
    }

    public enum AddressType
    {
        _16bit,
        _24bit,
        _32bit
    }

    /// <summary>
    /// len starts as data count plus checksum byte and grows by the address width, so one data byte
    /// at 0x1234 in _16bit gives count 4 and the line "S1041234" + data + checksum.
    /// </summary>
    public static string Dump(SLine buffer, AddressType at)
    {
        StringBuilder sb = new StringBuilder();
        byte len = (byte)(buffer.Length+1);
        uint checksum = 0;

        // No address bytes are added because a parsed header already holds them in Data.
        if (buffer.Header)
        {
            sb.Append("S0");
            sb.Append(MsbChar(len));
            sb.Append(LsbChar(len));
            checksum += len;
        }
        else
        {
            switch (at)
            {
                case AddressType._16bit:
                    if (buffer.Terminator)
                    {
                        sb.Append("S9");
                    }
                    else
                    {
                        sb.Append("S1");
                    }
                    len += 2;
                    sb.Append(MsbChar(len));
                    sb.Append(LsbChar(len));
                    sb.Append(MsbChar((byte)((buffer.Address >> 8))));
                    sb.Append(LsbChar((byte)((buffer.Address >> 8))));
                    sb.Append(MsbChar((byte)((buffer.Address & 255))));
                    sb.Append(LsbChar((byte)((buffer.Address & 255))));
                    checksum += len;
                    checksum += ((byte)(buffer.Address >> 8));
                    checksum += ((byte)(buffer.Address & 255));
                    break;

                case AddressType._24bit:
                    if (buffer.Terminator)
                    {
                        sb.Append("S8");
                    }
                    else
                    {
                        sb.Append("S2");
                    }
                    len += 3;
                    sb.Append(MsbChar(len));
                    sb.Append(LsbChar(len));
                    sb.Append(MsbChar((byte)((buffer.Address >> 16))));
                    sb.Append(LsbChar((byte)((buffer.Address >> 16))));
                    sb.Append(MsbChar((byte)((buffer.Address >> 8))));
                    sb.Append(LsbChar((byte)((buffer.Address >> 8))));
                    sb.Append(MsbChar((byte)((buffer.Address & 255))));
                    sb.Append(LsbChar((byte)((buffer.Address & 255))));
                    checksum += len;
                    checksum += ((byte)(buffer.Address >> 16));
                    checksum += ((byte)(buffer.Address >> 8));
                    checksum += ((byte)(buffer.Address & 255));
                    break;

                case AddressType._32bit:
                    if (buffer.Terminator)
                    {
                        sb.Append("S7");
                    }
                    else
                    {
                        sb.Append("S3");
                    }
                    len += 4;
                    sb.Append(MsbChar(len));
                    sb.Append(LsbChar(len));
                    sb.Append(MsbChar((byte)((buffer.Address >> 24))));
                    sb.Append(LsbChar((byte)((buffer.Address >> 24))));
                    sb.Append(MsbChar((byte)((buffer.Address >> 16))));
                    sb.Append(LsbChar((byte)((buffer.Address >> 16))));
                    sb.Append(MsbChar((byte)((buffer.Address >> 8))));
                    sb.Append(LsbChar((byte)((buffer.Address >> 8))));
                    sb.Append(MsbChar((byte)((buffer.Address & 255))));
                    sb.Append(LsbChar((byte)((buffer.Address & 255))));
                    checksum += len;
                    checksum += ((byte)(buffer.Address >> 24));
                    checksum += ((byte)(buffer.Address >> 16));
                    checksum += ((byte)(buffer.Address >> 8));
                    checksum += ((byte)(buffer.Address & 255));
                    break;
            }
        }

        if (buffer.Length > 0)
        {
            for (int x = 0; x < buffer.Length; x++)
            {
                byte data = buffer.Data[x];
                checksum += data;
                sb.Append(MsbChar(data));
                sb.Append(LsbChar(data));
            }           
        }

        checksum = 255 - (checksum & 0xFF);

        sb.Append(MsbChar((byte)checksum));
        sb.Append(LsbChar((byte)checksum));

        return(sb.ToString());
    }

    /// <summary>
    /// Data is copied into a new array so that Select and Merge never share bytes with the source
    /// file.
    /// </summary>
    public SLine Clone()
    {
        SLine dest = new SLine();

        dest.Length = this.Length;
        dest.Address = this.Address;
        dest.Header = this.Header;
        dest.Terminator = this.Terminator;
        dest.Data = new byte[this.Data.Length];

        Array.Copy(this.Data, dest.Data, this.Data.Length);

        return(dest);
    }
    
    private static bool IsHexChar(char c)
    {
        if ((c >= '0') && (c <= '9')) return(true);
        if ((c >= 'A') && (c <= 'F')) return(true);
        if ((c >= 'a') && (c <= 'f')) return(true);
        return(false);
    }

    /// <summary>
    /// Returns 0 for non-hex characters; Parse checks every character first, so its reads never
    /// take that path.
    /// </summary>
    private static byte HexValue(char c)
    {
        if (c >= '0' && c <= '9')
            return (byte)(c - '0');
        if (c >= 'A' && c <= 'F')
            return (byte)(c - 'A' + 10);
        if (c >= 'a' && c <= 'f')
            return (byte)(c - 'a' + 10);

        return(0);
    }

    /// <summary>
    /// Combines the two characters at offset into one byte, high nibble first: "3F" gives 0x3F.
    /// </summary>
    private static byte GetByte(string s, int offset)
    {
        return((byte)((HexValue(s[offset]) << 4) + HexValue(s[offset + 1])));
    }

    /// <summary>
    /// Decodes length bytes from consecutive character pairs starting at offs.
    /// </summary>
    private static byte[] GetData(string source, int offs, int length)
    {
        byte[] ret = new byte[length];

        for (int x = 0; x < length; x++)
        {
            ret[x] = GetByte(source, offs + x * 2);
        }

        return(ret);
    }

    /// <summary>
    /// LsbChar and MsbChar pass only values 0 to 15, so the 'Z' fallback is not reached from them.
    /// </summary>
    private static char ToHex(byte value)
    {
        switch (value)
        {
            case 0: return '0';
            case 1: return '1';
            case 2: return '2';
            case 3: return '3';
            case 4: return '4';
            case 5: return '5';
            case 6: return '6';
            case 7: return '7';
            case 8: return '8';
            case 9: return '9';
            case 10: return 'A';
            case 11: return 'B';
            case 12: return 'C';
            case 13: return 'D';
            case 14: return 'E';
            case 15: return 'F';
        }
        return 'Z';

    }
    private static char LsbChar(byte value)
    {
        return ToHex((byte)(value & 0xF));
    }

    private static char MsbChar(byte value)
    {
        return ToHex((byte)(value >> 4));
    }
}
