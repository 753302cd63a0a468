/// <summary>
/// Firmware check kinds: none, 16- and 32-bit checksums, CRC16, CRC32, and an automatic 32-bit
/// checksum coded 0x0c.
/// </summary>
public enum FirmwareChkType
{
	None = 0x00,
	Chk16 = 0x01,
	Chk32 = 0x02,
	Crc16 = 0x03,
	Crc32 = 0x04,
	Chk32_Auto = 0x0c,
}
