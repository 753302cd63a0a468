namespace Norlania
{
	/// <summary>
	/// Little-endian numbers in raw target data (structures such as ParInfoData as the firmware
	/// lays them out).
	/// </summary>
	public static class ByteArrayExt
	{
		public static ushort GetU16(this byte[] b, uint ofs) { return Binutils.GetU16(b, ofs, false); }

		public static uint GetU32(this byte[] b, uint ofs) { return Binutils.GetU32(b, ofs, false); }

		public static void SetU16(this byte[] b, uint ofs, ushort v) { Binutils.SetU16(b, ofs, v, false); }

		public static void SetU32(this byte[] b, uint ofs, uint v) { Binutils.SetU32(b, ofs, v, false); }
	}
}
