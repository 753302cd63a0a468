namespace Norlania.Com
{
	/// <summary>
	/// Virtual defines used as templates for packet handling that are usually converted to
	/// ulong defines.
	/// </summary>
	public enum RCX_PACKET
	{
		/// <summary>
		/// The low 6 bits hold a sequence number from 0 to 63, and the top 2 bits mark where the
		/// packet falls in a sequence.
		/// </summary>
		SEQ_NR_MASK = 0x3f,
		SEQ_MASK = 0xc0,
		SEQ_NONE = 0x00,
		SEQ_FIRST = 0x80,
		SEQ_MIDDLE = 0xc0,
		/// <summary>
		/// SEQ_NONE marks a single packet. For example a flags byte of 0x85 is SEQ_FIRST with
		/// sequence number 5.
		/// </summary>
		SEQ_LAST = 0x40,
	};
}
