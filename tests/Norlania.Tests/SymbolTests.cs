/*
 * Checks symbol lookup in the sample ELF through the DWARF 2 path. Each test loads a fresh symbol
 * table and asks for variables, array elements and struct members by their C expression. It checks
 * the addresses, sizes, C types, enum names, bit sizes and initial values that come back, and that
 * unknown names give null.
 */
using System.IO;
using Xunit;

// The loaders share static state (StrUtils' string builder, LOG), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norlania.Tests
{
    public class SymbolTests
    {
        /// <summary>
        /// Loads sample/sample.elf the way Target.ParseBinaryFile loads an ELF BinaryFileName.
        /// </summary>
        static ISymbolTable LoadSample(bool expand_ptrs = false)
        {
            // Walks up from the working directory to the first folder that holds
            // sample/sample.elf, so the tests work from any output depth.
            string dir = Directory.GetCurrentDirectory();
            while (!File.Exists(Path.Combine(dir, "sample", "sample.elf")))
                dir = Path.GetDirectoryName(dir);
            Stream stream = new FileStream(Path.Combine(dir, "sample", "sample.elf"), FileMode.Open, FileAccess.Read);
            Elf.File elf_file;
            // The stream is closed whether or not Elf.File throws, and before either parser looks
            // at elf_file.
            try { elf_file = new Elf.File(stream); }
            finally { stream.Close(); }

            // The sample must be DWARF 2 and not DWARF 1, since only the DWARF 2 parser is used.
            Assert.False(Dwarf1.Parser.IsDwarf1(elf_file));
            Assert.True(Dwarf2.ElfParser.IsDwarf2(elf_file));
            Dwarf2.ElfParser p = new Dwarf2.ElfParser(elf_file, new string[0], false);
            return new Dwarf2.SymbolTable(p, expand_ptrs, false);
        }

        [Fact]
        public void StructArrayMemberHasAddressSizeAndType()
        {
            Symbol.Field f = LoadSample().GetSymbolField("motors[1].current", false);

            // The expected address, 0x08049030 + 12 + 4, is 0x08049040, for a 4-byte float.
            Assert.Equal(0x08049030u + 12 + 4, f.GetAddresses()[0]);
            Assert.Equal(4u, f.GetByteSize());
            Assert.Equal(Symbol.CTYPE.FT_FLOAT, f.GetCType());
            Assert.Equal("motors[1].current", f.GetName());
        }

        [Fact]
        public void ArrayAndEnumTypes()
        {
            ISymbolTable st = LoadSample();
            Symbol.Field table = st.GetSymbolField("table[2]");
            Assert.True(table.IsArray());
            Assert.Equal(4, table.ArrayElements());
            Assert.Equal(Symbol.CTYPE.FT_SINT, table.GetCType());
            Assert.Equal(0x08049020u + 8, table.GetAddresses()[0]);

            Symbol.Field state = st.GetSymbolField("state");
            Assert.True(state.IsEnum());
            // EnumValues looked up with 7 gives FAULT.
            Assert.Equal("FAULT", state.EnumValues()[7]);

            Symbol.Field mode = st.GetSymbolField("motors[0].mode");
            Assert.Equal(3u, mode.GetBitSize());
            Assert.Equal(0x08049030u + 8, mode.GetAddresses()[0]);
        }

        [Fact]
        public void InitialValuesComeFromTheFile()
        {
            ISymbolTable st = LoadSample();

            Assert.Equal(0x0102u, st.GetUShort("sw_version"));
            Assert.Equal(0xdeadbeefu, st.GetUInt("sw_repo"));
            Assert.Equal("SAMPLE1", st.GetString("sw_id"));
        }

        [Fact]
        public void UnknownSymbolOrMemberGivesNull()
        {
            ISymbolTable st = LoadSample();

            Assert.Null(st.GetSymbolField("no_such_var"));
            Assert.Null(st.GetSymbolField("motors[0].no_such_member"));
        }

        [Fact]
        public void PointerIsFollowedOnlyWhenExpanded()
        {
            // Without pointer expansion, a member reached through active_motor is not found at
            // all.
            Assert.Null(LoadSample().GetSymbolField("active_motor.current", true));

            Symbol.Field f = LoadSample(true).GetSymbolField("active_motor.current", true);
            // The pointer's own address, then the member's offset past the address it holds.
            Assert.Equal(new uint[] { 0x0804904c, 4 }, f.GetAddresses());
        }
    }
}
