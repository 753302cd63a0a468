using System;

namespace Norlania.Com
{
	/// <summary>
	/// Gives guarded access to ComV3 so callers never use it while it is disconnected.
	/// </summary>
	public interface IHilComGate
	{
		/// <summary>
		/// Run op using ComV3 to execute a packet,
		/// Returns if_disconnected if ComV3 is not in
		/// INTERACTIVE mode or is disconnected.
		/// </summary>
		T ExecPacket<T>(Func<ComV3,T> op, Func<T> if_disconnected);

		/// <summary>
		/// Run op using ComV3 to execute on the target
		/// Returns if_disconnected if ComV3 is not in
		/// INTERACTIVE mode or is disconnected.
		/// </summary>
		T ExecTarget<T>(Func<ComV3, T> op, Func<T> if_disconnected);
	}
}
