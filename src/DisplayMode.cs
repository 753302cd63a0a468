/// <summary>
/// Controls where received and sent CAN traffic is printed.
/// </summary>
public enum DisplayMode
{
	/// <summary>
	/// The mode in which all transmitted and received data is simply 
	/// printed to the screen without any modifications.
	/// </summary>
	Log = 0,

	/// <summary>
	/// The mode that shows each CANopen NodeId in a separate window.
	/// If a window is used for a specific NodeId, as determined while
	/// the logger is running, then all non-SDO data for that NodeId
	/// will be written to that NodeId's window, instead of to the log
	/// window.  SDO data counts as non-SDO data and will still go to
	/// the log window.
	/// 
	/// NMT...00, 00 and PSYNC..00..80 are sent to all windows.  The NMT
	/// command is sent to windows that (already) claimed the NodeId,
	/// also.  Data is sent to all Overlay windows without regard to the
	/// Data's NodeId.
	/// </summary>
	Overlay = 1
}
