/*
 * Adapts an ELF file for DWARF parsing. The constructor rejects files without .debug_info and
 * .debug_abbrev and copies the bytes of those sections, plus optional .debug_str and .debug_types,
 * into the base parser's fields. It then builds the parser and logs how long construction took.
 * Architecture and symbol value lookups are forwarded to the wrapped file.
 */
using System;

namespace Dwarf2
{
    internal class ElfParser : Parser
    {
        Elf.File File;

        #region IMachineArch

        public override IMachineArch Arch => File.Arch;

        #endregion

        public ElfParser(Elf.File f, string[] cu_exclusion, bool debug)
        {
            // The start time is taken before validation, so the logged duration covers the section
            // lookups as well as BuildParser.
            var start = DateTime.Now;
            File = f;
            Debug = debug;
            if (!IsDwarf2(f))
            {
                throw new Exception("File doesn't seems a valid DWARF2");
            }

            DebugInfo = f.SectList.GetByName(".debug_info").Data;
            DebugAbbrev = f.SectList.GetByName(".debug_abbrev").Data;
            var debug_str = f.SectList.GetByName(".debug_str");
            if (debug_str != null)
            {
                DebugStr = debug_str.Data;
            }
            // Unlike the COFF parser, this one also reads .debug_types; when that section is
            // missing, DebugTypes is left unassigned.
            var debug_types = f.SectList.GetByName(".debug_types");
            if (debug_types != null)
            {
                DebugTypes = debug_types.Data;
            }

            BuildParser(cu_exclusion);
            var elapsedTime = (DateTime.Now - start);
            // The elapsed time is truncated to whole milliseconds before logging.
            LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, string.Format("DWARF2 elf parser: {0}ms", (int)elapsedTime.TotalMilliseconds));
        }

        public static bool IsDwarf2(Elf.File f)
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
