namespace Norlania.Com
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Base of the communication channels (UDP, RS232, RS232 4A, crypto): one request frame is
	/// written, then the fixed-length reply is read and checked.
	/// </summary>
	public abstract class MsgBaseChannel : IDisposable
	{
		/// <summary> Result of a frame read on the channel </summary>
		public enum ReplyResult
		{
			OK = 0,
			ERROR_TIMEOUT,
			ERROR_LENGTH,
			ERROR_ADDRESS,
			ERROR_FUNCTION,
			ERROR_CRC,
			ERROR_CHANNEL
		}

		public abstract bool ChangeBaudrate(ComV3.BAUDRATE_CODE code);

		public abstract void Dispose();

		public abstract bool ReInit();

		public abstract bool LogData { get; set; }

		public abstract void WriteRequest(byte device_addr, byte function, byte[] data, int ndata);

		public abstract ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out, int additional_timeout_ms);

		public abstract ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out);

		/// <summary> CRC16 (Modbus: polynomial 0xA001 reflected, start 0xFFFF); sent low byte first </summary>
		public static ushort CalculateCrc16(byte[] data, uint len)
		{
			ushort crc = 0xFFFF;
			for (uint i = 0; i < len; i++)
			{
				crc ^= data[i];
				for (int b = 0; b < 8; b++)
				{
					crc = (ushort)(((crc & 1) != 0) ? ((crc >> 1) ^ 0xA001) : (crc >> 1));
				}
			}
			return crc;
		}

		/// <summary> CRC32 (IEEE 802.3: polynomial 0xEDB88320 reflected, start and final xor 0xFFFFFFFF) </summary>
		public static uint CalculateCrc32(byte[] data, uint len)
		{
			uint crc = 0xFFFFFFFF;
			for (uint i = 0; i < len; i++)
			{
				crc ^= data[i];
				for (int b = 0; b < 8; b++)
				{
					crc = ((crc & 1) != 0) ? ((crc >> 1) ^ 0xEDB88320) : (crc >> 1);
				}
			}
			return ~crc;
		}

		/// <summary> 8-bit checksum: sum of the bytes modulo 256 </summary>
		public static byte CalculateChk8(byte[] data, uint start, uint len)
		{
			byte chk = 0;
			for (uint i = start; i < start + len; i++)
			{
				chk += data[i];
			}
			return chk;
		}

		[DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
		private static extern uint WinTimeBeginPeriod(uint period);

		[DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
		private static extern uint WinTimeEndPeriod(uint period);

		private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

		/// <summary> Raises the Windows timer resolution; elsewhere (Mono) there is nothing to raise </summary>
		protected static uint timeBeginPeriod(uint period)
		{
			return IsWindows ? WinTimeBeginPeriod(period) : 0;
		}

		protected static uint timeEndPeriod(uint period)
		{
			return IsWindows ? WinTimeEndPeriod(period) : 0;
		}
	}
}
