/*
 * Reads a text file into parsed SLine records and writes them back with a chosen address type. It
 * can also cut out an address range, shift every address, or splice another file's records in
 * before the last record. Each input line goes through SLine.Parse, and any result other than OK
 * stops the read with SFileException. Select works on clones of the records and trims their Data
 * to fit the range.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class SFile
{
    public List<SLine> Lines = new List<SLine>();

    /// <summary>
    /// Leaves Lines empty; Select uses it to build its result.
    /// </summary>
    protected SFile() { }

    public SFile(string source_file)
    {
        StreamReader sr = new StreamReader(source_file);
        ReadLines(sr);
        sr.Close();
    }

    /// <summary>
    /// The reader is not closed here, so the caller still owns it.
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

            if (line == null)
                break;

            SLine sl = new SLine();
            var result = SLine.Parse(sl, line);

            if (result != SLine.Result.OK)
                throw new SFileException(string.Format("SFile format error ({0})", result));
            
            Lines.Add(sl);           
        }
    }

    /// <summary>
    /// Records are written in list order, each through SLine.Dump with the same address type.
    /// </summary>
    public void Save(SLine.AddressType at, string dest_file)
    {
        TextWriter tw = new StreamWriter(dest_file);

        for (int i = 0; i < Lines.Count; i++)
            tw.WriteLine(SLine.Dump(Lines[i], at));

        tw.Close();
    }

    /// <summary>
    /// select an address range
    /// </summary>
    public SFile Select(UInt32 start, UInt32 len)
    {
        SFile result = new SFile();

        for (int i = 0; i < Lines.Count; i++)
        {
            SLine sl = Lines[i];

            // Header and terminator records are skipped, so the selection contains neither.
            if (!sl.Header && !sl.Terminator)
            {
                if (Intersect(start, len, sl.Address, sl.Length))
                {
                    SLine seg = sl.Clone();

                    if (seg.Address >= start && seg.Address + seg.Length - 1 <= start + len - 1)
                    {
                        // inferior
                        result.Lines.Add(seg);                        
                    }
                    else
                    {
                        // Example: for range 0x100 with length 0x10, a record at 0x0FC with length
                        // 8 gets 4 bytes copied from offset 4 and moves to 0x100.
                        if (seg.Address < start)
                        {
                            seg.Address = start;
                            seg.Data = new byte[sl.Length - (start - sl.Address)];
                            seg.Length = (byte) seg.Data.Length;
                            Array.Copy(sl.Data, (long) (start - sl.Address), seg.Data, 0, seg.Length);
                        }
                        // Example: with range end 0x10F, a record at 0x10C with length 8 ends at
                        // 0x113, so 4 bytes are dropped and the first 4 are kept. A record
                        // spanning the whole range gets both trims.
                        if (seg.Address + seg.Length - 1 > start + len - 1)
                        {
                            uint endo = start + len - 1;
                            uint endp = seg.Address + seg.Length - 1;

                            byte[] src = seg.Data;
                            seg.Data = new byte[seg.Length - (endp - endo)];
                            seg.Length = (byte) seg.Data.Length;
                            Array.Copy(src, 0, seg.Data, 0, seg.Length);
                        }

                        result.Lines.Add(seg);
                    }
                }                
            }
        }

        return result;
    }

    /// <summary>
    /// Header and terminator addresses shift too, and a negative delta moves records down.
    /// </summary>
    public void Rebase(int delta_addr)
    {
        for (int i = 0; i < Lines.Count; i++)
        {
            SLine sl = Lines[i];
            sl.Address = (UInt32) (sl.Address + delta_addr);
        }
    }

    /// <summary>
    /// merge lines of source into this before terminator line
    /// </summary>
    public void Merge(SFile source)
    {
        // Takes the last record as the terminator. Every source record, including the source's own
        // header and terminator, is cloned in before it.
        SLine terminator = Lines[Lines.Count - 1];
        
        Lines.Remove(terminator);        

        for (int i = 0; i < source.Lines.Count; i++)
        {
            SLine sl = source.Lines[i];
            Lines.Add(sl.Clone());
        }

        Lines.Add(terminator);
    }

    /// <summary>
    /// Both ends are inclusive. For example, start1 0x100 with len1 0x10 and start2 0x10F with len2
    /// 1 intersect.
    /// </summary>
    private static bool Intersect(UInt32 start1, UInt32 len1, UInt32 start2, UInt32 len2)
    {
        UInt32 end1 = start1 + len1 - 1;
        
        // l2 end is after l1 start, and l2 start is before l1 end
        if (start2 + len2 - 1 >= start1 && start2 <= end1)
            return true;

        return false;
    }

    private static UInt32 Min(UInt32 a, UInt32 b)
    {
        return a < b ? a : b;
    }

    private static UInt32 Max(UInt32 a, UInt32 b)
    {
        return a > b ? a : b;
    }
}
