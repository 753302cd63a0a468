namespace Norlania.Com
{
	using System;
	using System.IO;
	using System.IO.Ports;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;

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

		/// <summary>
		/// Opens the port. Mono sets DTR and RTS on opening, which a pseudo-terminal (no modem lines)
		/// refuses: there the port is opened with Mono's own calls, without touching those lines.
		/// </summary>
		public new void Open()
		{
			try
			{
				base.Open();
			}
			catch (IOException) when (Type.GetType("Mono.Runtime") != null && !IsOpen)
			{
				const BindingFlags any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
				Type t = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream");
				int fd = (int)t.GetMethod("open_serial", any).Invoke(null, new object[] { PortName });
				if (fd == -1) throw;
				object s = FormatterServices.GetUninitializedObject(t);
				t.GetField("fd", any).SetValue(s, fd);
				t.GetField("read_timeout", any).SetValue(s, ReadTimeout);
				t.GetField("write_timeout", any).SetValue(s, WriteTimeout);
				if (!(bool)t.GetMethod("set_attributes", any).Invoke(null, new object[] { fd, BaudRate, Parity, DataBits, StopBits, Handshake }))
				{
					((IDisposable)s).Dispose();
					throw;
				}
				typeof(SerialPort).GetField("stream", any).SetValue(this, s);
				typeof(SerialPort).GetField("is_open", any).SetValue(this, true);
			}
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
