/// <summary>
/// Specifies that this is the medium to use.
/// Some of the options available may not be supported by all network adapters.
/// </summary>
public enum CanOpenLoggerMedium
{
	/// <summary>
	/// Canbus logger is active.  Serial port adapters will show up as
	/// COM ports.  Or, maybe they really are COM ports.
	/// </summary>
	Canbus = 1,

	/// <summary>
	/// COA logger is active.  In most cases, these adapters show up
	/// as COM ports, as well.  Although KVaser may not behave this way.
	/// Nor will the CANUSB adapter which has its own windows driver and
	/// show up as its own device.
	/// </summary>
	Coa = 2
}
