/*
 * Loads the string table, which runs from the end of the symbol table (18 bytes per entry) to the
 * end of the stream. It returns zero-terminated names from that table by offset.
 */
namespace Coff
{
  public class StringTable
  {
    char[] str_table;

    public StringTable(System.IO.Stream s, Header head)
    {
      // If the symbol table is empty, the string table does not exist:
      // no 4 bytes 0 after the symbol table
      long str_table_start = head.SymTablePointer + head.SymTableEntryCount * 18;
      // If the symbol table claims to end past the stream, the table is left empty and every
      // lookup throws.
      long str_table_size = s.Length - str_table_start;
      if (str_table_size < 0)
      {
        str_table_size = 0;
        str_table_start = s.Length;
      }
      byte[] buff = new byte[str_table_size];
      s.Seek(str_table_start, System.IO.SeekOrigin.Begin);
      s.Read(buff, 0, (int)str_table_size);
      str_table = new char[str_table_size];
      // Each byte maps directly to the char with the same code (U+0000 to U+00FF), with no text
      // decoding.
      for (int i = 0; i < str_table_size; i++)
        str_table[i] = (char)buff[i];
    }

    // Returns zero terminated string at a given offset from
    // the beginning of the string table
    public string GetStringAt(uint offset)
    {
      if (offset >= str_table.Length)
        throw new CoffLoadException(string.Format(
          "String table offset 0x{0:x} out of range", offset));
      int i = 0;
      // The scan stops at a zero or at the table's end, so an unterminated last string is still
      // returned.
      for (; offset + i < str_table.Length && str_table[offset + i] != 0; i++) ;
      return new string(str_table, (int)offset, i);
    }
  }

}
