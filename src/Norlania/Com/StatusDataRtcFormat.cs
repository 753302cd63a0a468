namespace Norlania.Com
{
	/// <summary>
	/// Real Time Clock formats defined for the PETExplorer/PET70.
	/// </summary>
	public enum StatusDataRtcFormat
	{
		/// <summary>
		/// Selects how the real-time clock is encoded in status data.
		/// </summary>
		None = 0,
		Ns_32bit = 1,
		Bin_16byte = 2,
		Bcd_16byte = 3,
	};
}
