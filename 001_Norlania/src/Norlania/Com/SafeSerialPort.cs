namespace Norlania.Com
{
	using System;
	using System.IO;
	using System.IO.Ports;
	using System.Runtime.InteropServices;

	/// <summary>
	/// A SerialPort whose disposal does not throw when the device (e.g. a USB adapter) is gone.
	/// </summary>
	public class SafeSerialPort : SerialPort
	{
		public SafeSerialPort(string port_name) : base(port_name)
		{
		}

		public SafeSerialPort(string port_name, int baud_rate, Parity parity, int data_bits, StopBits stop_bits)
			: base(port_name, baud_rate, parity, data_bits, stop_bits)
		{
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				base.Dispose(disposing);
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
		}
	}

	/// <summary>
	/// Clears the "abort on error" flag of a Windows serial port, that otherwise leaves the port
	/// stuck after a line error. Other systems have no such flag.
	/// </summary>
	public static class SerialPortFixer
	{
		private const uint GENERIC_READ_WRITE = 0xC0000000, OPEN_EXISTING = 3;
		private const int DCB_ABORT_ON_ERROR = 14;

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern IntPtr CreateFile(string name, uint access, int share, IntPtr security, uint creation, int flags, IntPtr template);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool GetCommState(IntPtr handle, byte[] dcb);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool SetCommState(IntPtr handle, byte[] dcb);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr handle);

		public static void Execute(string port_name)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;

			IntPtr h = CreateFile(@"\\.\" + port_name, GENERIC_READ_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
			if (h == new IntPtr(-1)) throw new IOException("Cannot open " + port_name);
			try
			{
				// DCB: DCBlength (4 bytes), BaudRate (4 bytes), then the bit fields (4 bytes)
				byte[] dcb = new byte[28];
				BitConverter.GetBytes(dcb.Length).CopyTo(dcb, 0);
				if (!GetCommState(h, dcb)) throw new IOException("GetCommState failed on " + port_name);
				uint flags = BitConverter.ToUInt32(dcb, 8) & ~(1u << DCB_ABORT_ON_ERROR);
				BitConverter.GetBytes(flags).CopyTo(dcb, 8);
				if (!SetCommState(h, dcb)) throw new IOException("SetCommState failed on " + port_name);
			}
			finally
			{
				CloseHandle(h);
			}
		}
	}
}
