using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Work shared by the symbol tables: field lookup by path and reads of the values fetched
/// from the symbol file.
/// </summary>
static class Utils
{
    public static string Dump(ISymbolTable st, bool show_data)
    {
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<string, Symbol.Symbol> p in st)
        {
            sb.Append(p.Value.Dump());
            if (show_data && p.Value.Value != null)
                sb.Append(" = " + p.Value.PrintData());
            sb.Append("\r\n");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Selects a field by a C-like path such as "sym[2].inner.x"; null when the symbol or a
    /// member is not found. Pointers are descended only when exp_ptrs is set.
    /// </summary>
    public static Symbol.Field GetSymbolField(ISymbolTable st, string sfname, bool exp_ptrs)
    {
        if (string.IsNullOrEmpty(sfname))
            return null;
        string[] parts = sfname.Split('.');
        uint idx;
        string name = SplitIndex(parts[0], out idx);
        Symbol.Symbol s;
        if (name == null || !st.TryGetValue(name, out s))
            return null;

        Symbol.Field f = new Symbol.Field(s) { ExpPtr = exp_ptrs };
        Symbol.TypeNode node = s.TypeNode;
        f.AddNode(node, idx);
        for (int i = 1; i < parts.Length; i++)
        {
            if (node.Childs == null || (node.CType == Symbol.CTYPE.FT_POINTER && !exp_ptrs))
                return null;
            name = SplitIndex(parts[i], out idx);
            node = node.Childs.Find(c => c.Name == name);
            if (node == null)
                return null;
            f.AddNode(node, idx);
        }
        return f;
    }

    /// <summary>
    /// "name[3]" gives "name" and 3; a name without index gives 0; a bad index gives null.
    /// </summary>
    static string SplitIndex(string token, out uint idx)
    {
        idx = 0;
        int b = token.IndexOf('[');
        if (b < 0)
            return token;
        if (!token.EndsWith("]") || !uint.TryParse(token.Substring(b + 1, token.Length - b - 2), out idx))
            return null;
        return token.Substring(0, b);
    }

    /// <summary>
    /// The symbol's initial value as a zero-terminated string, one character per allocation
    /// unit, or two (low byte first) when the target packs characters.
    /// </summary>
    public static string GetString(ISymbolTable st, string sym_name)
    {
        Symbol.Symbol s = GetValued(st, sym_name);
        bool packed = st.GetArch().CharPacking;
        StringBuilder sb = new StringBuilder();
        foreach (uint u in s.Value)
        {
            uint c = u & 0xFF;
            if (c == 0)
                break;
            sb.Append((char)c);
            if (packed)
            {
                c = (u >> 8) & 0xFF;
                if (c == 0)
                    break;
                sb.Append((char)c);
            }
        }
        return sb.ToString();
    }

    public static uint GetUShort(ISymbolTable st, string sym_name)
    {
        return GetUnsigned(GetValued(st, sym_name), 2);
    }

    public static uint GetUInt(ISymbolTable st, string sym_name)
    {
        return GetUnsigned(GetValued(st, sym_name), 4);
    }

    static Symbol.Symbol GetValued(ISymbolTable st, string sym_name)
    {
        Symbol.Symbol s;
        if (!st.TryGetValue(sym_name, out s))
            throw new Exception("Unknown symbol " + sym_name);
        if (s.Value == null)
            throw new Exception("No value for symbol " + sym_name);
        return s;
    }

    /// <summary>
    /// Joins the first units of the value into a number of the given bytes, in the symbol's
    /// byte order.
    /// </summary>
    static uint GetUnsigned(Symbol.Symbol s, int bytes)
    {
        int au = Math.Max((int)s.AllocationSize, 1);
        int units = Math.Max(bytes / au, 1);
        if (units > s.Value.Length)
            throw new Exception("Symbol " + s.Name + " is too small");
        int bits = 8 * au;
        uint ret = 0;
        for (int i = 0; i < units; i++)
        {
            uint u = (bits >= 32) ? s.Value[i] : s.Value[i] & ((1u << bits) - 1);
            if (s.IsBigEndian)
                ret = (bits >= 32) ? u : (ret << bits) | u;
            else
                ret |= (bits >= 32) ? u : u << (bits * i);
        }
        return ret;
    }
}
