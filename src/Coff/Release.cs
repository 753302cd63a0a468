namespace Coff
{
	/// <summary>
	/// Enum defining the COFF release variant.
	/// Direct port of the SELMERA COFF_RELEASES enum.
	/// </summary>
	public enum Release
	{
		/// <summary>
		/// The values match the COFF0, COFF1 and COFF2 entries of BinaryFileFormat, shifted down by
		/// 10.
		/// </summary>
		COFF0 = 0,
		COFF1 = 1,
		COFF2 = 2
	}
}
