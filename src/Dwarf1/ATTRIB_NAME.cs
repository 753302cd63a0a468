namespace Dwarf1
{
	/// <summary>
	/// DWARF 1 attribute names (Corrigendum Version 1.1.0).
	/// In the .debug section, (attribute, form) pairs specify
	/// the encoding of each attribute's data field.
	/// C++ source: DWARF1_ATTRIB_NAMES in cwarfdefs1.h
	/// </summary>
	internal enum ATTRIB_NAME : ushort
	{
		/// <summary>
		/// In DWARF 1 the low 4 bits of an attribute code hold its form, so each name here is a
		/// multiple of 0x10.
		/// </summary>
		AT_sibling = 0x0010,           // Reference to sibling DIE (format: FORM_REF)
		/// <summary>
		/// For example 0x0020 combined with form 0x3 gives 0x0023, a location with a 2-byte length
		/// block.
		/// </summary>
		AT_location = 0x0020,          // Variable or routine location (format: FORM_BLOCK2)
		/// <summary>
		/// Combined with form 0x8 this gives 0x0038, a null-terminated name.
		/// </summary>
		AT_name = 0x0030,              // Formal item name (format: FORM_STRING)
		AT_fund_type = 0x0050,         // Fundamental type (ref to base type DIE)
		AT_mod_fund_type = 0x0060,     // Modified fundamental type (ref to base type DIE)
		AT_user_def_type = 0x0070,     // User-defined type (ref to DIE for user-defined type)
		AT_mod_u_d_type = 0x0080,      // Modified user-defined type (ref to DIE for user-defined type)
		AT_ordering = 0x0090,          // Element ordering (format: DATA2)
		AT_subscr_data = 0x00A0,       // Subscript type info (format: BLOCK2)
		AT_byte_size = 0x00B0,         // Element/bitfield size in bytes (format: DATA2 or DATA4)
		AT_bit_offset = 0x00C0,        // Bit offset of bitfield (format: DATA2 or DATA4)
		AT_bit_size = 0x00D0,          // Bit size of bitfield (format: DATA2 or DATA4)
		AT_element_list = 0x00F0,      // Enum list (format: BLOCK2)
		AT_stmt_list = 0x0100,         // Start of line number info in .debug_line (format: DATA4)
		/// <summary>
		/// With FORM_ADDR this gives 0x0111, an address of one word.
		/// </summary>
		AT_low_pc = 0x0110,            // Lowest code address (format: ADDR)
		AT_high_pc = 0x0120,           // First address after function (format: ADDR)
		AT_language = 0x0130,          // Language used by the compiler (format: DATA4)
		AT_member = 0x0140,            // Member of aggregated type - structure, union (format: REF)
		AT_discr = 0x0150,             // Variants - discriminant (format: REF)
		AT_discr_value = 0x0160,       // Variants - value (format: BLOCK2)
		AT_string_length = 0x0190,     // Length of string (format: BLOCK2)
		AT_common_reference = 0x01A0,  // Reference to global common block (format: REF)
		AT_comp_dir = 0x01B0,          // Workgroup directory where compiled (format: STRING)
		AT_const_value = 0x01C0,       // Constant value (format: block)
		AT_containing_type = 0x01D0,   // Links derived tag to base tag (format: REF)
		AT_default_value = 0x01E0,     // Default value for parameter (format: BLOCK2)
		AT_friends = 0x01F0,           // Friends (format: BLOCK2)
		AT_inline = 0x0200,            // Inline flag (format: DATA4)
		AT_is_optional = 0x0210,       // Whether parameter is optional (format: data4)
		AT_lower_bound = 0x0220,       // Lower bound of subscript (format: data2 or data4)
		AT_program = 0x0230,           // Reference to program DIE (format: REF)
		AT_private = 0x0240,           // Flags private access (format: DATA4)
		AT_producer = 0x0250,          // Flags producer identification (format: STRING)
		AT_protected = 0x0260,         // Flags protected access (format: DATA4)
		AT_prototyped = 0x0270,        // Flags function prototype (format: DATA4)
		AT_public = 0x0280,            // Flags public access (format: DATA4)
		AT_pure_virtual = 0x0290,      // Pure virtual member function flag (format: DATA4)
		AT_return_addr = 0x02A0,       // Location for routine return address (format: BLOCK2 or BLOCK4)
		AT_specification = 0x02B0,     // Identifies referenced declaration (format: REF)
		AT_start_scope = 0x02C0,       // Beginning of code where entity is visible (format: DATA2 or DATA4)
		AT_stride_size = 0x02E0,       // Inside stride of subscript in bits (format: DATA2 or DATA4)
		AT_upper_bound = 0x02F0,       // Upper bound of subscript (format: DATA2 or DATA 4)
		/// <summary>
		/// Gaps in the list, such as 0x0040 and 0x00E0, are codes that are not defined here.
		/// </summary>
		AT_virtual = 0x0300,           // Virtual member function flag (format: DATA4)
	}
}
