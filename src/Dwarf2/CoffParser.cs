/*
 * Adapts a COFF file for DWARF parsing. The constructor rejects files without .debug_info and
 * .debug_abbrev and copies the raw bytes of those sections, plus an optional .debug_str, into the
 * base parser's fields. It then calls BuildParser. Architecture and symbol lookups are forwarded
 * to the wrapped file.
 */
using System;

namespace Dwarf2
{
    internal class CoffParser : Parser
    {
        Coff.File File;

        #region IMachineArch

        public override IMachineArch Arch => File.Arch;

        #endregion

        public CoffParser(Coff.File f, string[] cu_exclusion, bool debug)
        {
            File = f;
            Debug = debug;
            if (!IsDwarf2(f))
            {
                throw new Exception("File doesn't seems a valid DWARF2");
            }

            DebugInfo = f.SectList.GetByName(".debug_info").Data;
            DebugAbbrev = f.SectList.GetByName(".debug_abbrev").Data;
            // The string section is optional, so DebugStr stays unassigned when it is absent; all
            // section fields are filled before BuildParser is called.
            var debug_str = f.SectList.GetByName(".debug_str");
            if (debug_str != null)
            {
                DebugStr = debug_str.Data;
            }

            BuildParser(cu_exclusion);
        }

        /// <summary>
        /// Only .debug_info and .debug_abbrev are required; checking them here lets the constructor
        /// read their Data without a null check.
        /// </summary>
        public static bool IsDwarf2(Coff.File f)
        {
            if (f.SectList.GetByName(".debug_info") == null)
                return false;
            if (f.SectList.GetByName(".debug_abbrev") == null)
                return false;
            return true;
        }

        public override void FetchSymbolValues(ISymbolTable sym_tab)
        {
            File.FetchSymbolValues(sym_tab);
        }
    }
}
