namespace Norlania.Com
{
	/// <summary>
	/// Commands of the HIL packets (requests; the confirmation is the request + 1).
	/// </summary>
	public enum HIL_PCK_CMD : uint
	{
		HIL_READ_SYSINFOBLOCK_REQ = 0x1E32,
		HIL_READ_CHANNELINFOBLOCK_REQ = 0x1E34,
		// the next requests (their codes stand nowhere in the sources)
		HIL_READ_HW_IDENT_REQ = 0x1E36,
		HIL_READ_SYSSTATUS_REQ = 0x1E38,
		HIL_START_STOP_COMM_REQ = 0x2F30,
		HIL_LIST_DIR_REQ = 0x1E70,
		HIL_FW_IDENTIFY_REQ = 0x1EB6,
	}
}
