namespace Norlania.Com
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using LibUsbDotNet;
	using LibUsbDotNet.Main;

	/// <summary>
	/// Channel over a USB device (VID/PID), found through the LibUsbDotNet device list. The
	/// library stand-in lists no device and has no transfers, so opening fails on this machine.
	/// </summary>
	public class MsgUsbChannel : MsgBaseChannel
	{
		/// <summary> Location (driver name) of the opened device </summary>
		public readonly string Location;

		private readonly int MinWaitMs;

		public MsgUsbChannel(ushort vid, ushort pid, string location, UsbRegistry reg, int min_wait_ms)
		{
			MinWaitMs = min_wait_ms;
			UsbRegistry found = null;
			foreach (UsbRegistry r in ActiveDevices(vid, pid))
			{
				if (r == reg || DeviceLocation(r) == location) found = r;
			}
			if (found == null) throw new IOException(string.Format("USB device {0:x4}:{1:x4} '{2}' not found", vid, pid, location));
			Location = DeviceLocation(found);
			throw new NotSupportedException("USB transfers are not available with this LibUsbDotNet");
		}

		/// <summary> Devices present with the given VID and PID </summary>
		public static List<UsbRegistry> ActiveDevices(ushort vid, ushort pid)
		{
			return UsbDevice.AllDevices.FindAll(r => r.Vid == vid && r.Pid == pid);
		}

		/// <summary> Location text of a device (its symbolic name) </summary>
		public static string DeviceLocation(UsbRegistry reg)
		{
			return reg.SymbolicName;
		}

		public override bool ChangeBaudrate(ComV3.BAUDRATE_CODE code) { return true; }

		public override void Dispose() { }

		public override bool ReInit() { return false; }

		public override bool LogData { get; set; }

		public override void WriteRequest(byte device_addr, byte function, byte[] data, int ndata) { }

		public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out, int additional_timeout_ms)
		{
			return ReplyResult.ERROR_CHANNEL;
		}

		public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out)
		{
			return ReadReply(device_addr, function, data_out, ndata_out, 0);
		}
	}
}
