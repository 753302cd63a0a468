using System;
using System.Collections.Generic;
using System.Text;

namespace Dwarf1
{
    /// <summary>
    /// Debug information entry.
    /// </summary>
    class DebugEntry
    {
        /// <summary>
        /// The tag decides how SymbolTable reads this entry.
        /// </summary>
        public TAG_TYPE Tag;
        /// <summary>
        /// The key: i.e: related to TID(10) offset in .debug section.
        /// </summary>
        public UInt32 Key;
        /// <summary>
        /// Storage for all the entry attribues.
        /// </summary>
        public Dictionary<ATTRIB_NAME, DebugAttribute> Attribs = new Dictionary<ATTRIB_NAME, DebugAttribute>();

        /// <summary>
        /// One line per entry: its offset, its tag, then each attribute.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("0x{0:x4} {1}: ", Key, Tag);
            foreach (KeyValuePair<ATTRIB_NAME, DebugAttribute> pair in Attribs) { sb.Append(pair.Value.ToString()); }
            sb.Append("\r\n");
            return sb.ToString();
        }
    }
}
