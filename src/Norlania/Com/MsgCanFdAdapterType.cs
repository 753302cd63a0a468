using System.Runtime.CompilerServices;

namespace Norlania.Com
{
	/// <summary>
	/// Currently support adapters.
	/// </summary>
	public enum MsgCanFdAdapterType
	{
		/// <summary>
		/// Starts at 1, so a zero value means no adapter was chosen.
		/// </summary>
		IXXAT = 1,
		PEAK = 2,
	}
}
