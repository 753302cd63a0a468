namespace Dwarf1
{
	/// <summary>
	/// DWARF 1 location expression operators.
	/// In .debug section, FORM_BLOCK contents begin with a 2-byte length,
	/// followed by 1-byte operations. A location expression computes
	/// the location of a variable or routine.
	/// C++ source: DWARF1_ATTRIB_OPERATORS (misnamed enum) in cwarfdefs1.h
	/// </summary>
	internal enum AT_OPERATOR : int  // int to match EGV_OPERATOR
	{
		/// <summary>
		/// The operators are run on a stack to give the address of a variable or routine.
		/// </summary>
		OP_REG = 0x1,              // Register number (as assigned by Compiler)
		OP_BASEREG = 0x2,          // Register number (frame pointer) followed by offset
		OP_ADDR = 0x3,             // Literal address
		OP_CONST = 0x4,            // Literal constant
		OP_DEREF2 = 0x5,           // Dereference (pop address, push 2-byte data from that address)
		OP_DEREF = 0x6,            // Dereference (pop address, push 4-byte data from that address)
		/// <summary>
		/// Pops two values and pushes their sum.
		/// </summary>
		OP_ADD = 0x7,              // Add (pop w1, add TOS, push sum)

		/// <summary>
		/// Values from 0xE0 to 0xFF are set aside for compiler vendors, and their meaning depends
		/// on the toolchain.
		/// </summary>
		OP_lo_user = 0xE0,         // Compiler vendor use, Implementation defined
		OP_hi_user = 0xFF			// Compiler vendor use, Implementation defined
	}
}
