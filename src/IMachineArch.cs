/// <summary>
/// Describes a target architecture: its allocation unit, the sizes of C types, byte order,
/// floating-point format, char packing and name.
/// </summary>
public interface IMachineArch
{
	byte AllocationUnit { get; }
	byte SizeofChar { get; }
	byte SizeofShort { get; }
	byte SizeofInt { get; }
	byte SizeofLong { get; }
	byte SizeofPtr { get; }
	bool BigEndian { get; }
	bool TexasFloatingPoint { get; }
	bool CharPacking { get; }
	string ArchName { get; }
}
