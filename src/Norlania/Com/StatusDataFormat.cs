namespace Norlania.Com
{
	/// <summary> Kind of status data asked with TargetStatus2 (sent as one byte) </summary>
	public enum StatusDataFormat
	{
		StatusData = 0,
		Status1Data = 1,
		Ns_32bit = 2,
		Bin_16byte = 3,
		Bcd_16byte = 4,
		ProcId = 5,
		OemData = 6,
		ParInfoData = 7,
	}
}
