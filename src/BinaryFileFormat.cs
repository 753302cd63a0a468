/// <summary>
/// Binary file format codes: ELF is 0, the COFF variants are 10 to 12, and COFF2 with DWARF2 is 20.
/// </summary>
public enum BinaryFileFormat
{
	Binary_ELF = 0,
	Binary_COFF0 = 10,
	Binary_COFF1 = 11,
	Binary_COFF2 = 12,
	Binary_COFF2_DWARF2 = 20
}
