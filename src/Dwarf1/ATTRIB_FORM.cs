namespace Dwarf1
{
	/// <summary>
	/// DWARF 1 attribute forms (Corrigendum Version 1.1.0).
	/// In .debug section: (attribute, form) pairs specify the encoding
	/// of each attribute's data field.
	/// C++ source: DWARF1_ATTRIB_FORMS in cwarfdefs1.h
	/// </summary>
	internal enum ATTRIB_FORM : ushort
	{
		/// <summary>
		/// The form decides how many bytes the reader must consume for an attribute value.
		/// </summary>
		FORM_ADDR = 0x1,    // 1-word body, address of item in program memory (ALWAYS used for addresses)
		FORM_REF = 0x2,     // 1-word body, reference to another DIE
		/// <summary>
		/// Blocks start with a length prefix, so the reader skips exactly that many bytes after it.
		/// </summary>
		FORM_BLOCK2 = 0x3,  // 2-byte length + <length> bytes of data
		FORM_BLOCK4 = 0x4,  // 4-byte length + <length> bytes of data
		FORM_DATA2 = 0x5,   // 2-byte body (halfword)
		FORM_DATA4 = 0x6,   // 4-byte body (word, most commonly used for constants)
		FORM_DATA8 = 0x7,   // 8-byte body
		/// <summary>
		/// The value is read up to the first zero byte.
		/// </summary>
		FORM_STRING = 0x8,  // Implicit length, null-terminated string follows body0
	}
}
