/*
 * Sends a request to a USB device and reads its reply as single bulk transfers on endpoint 1. The
 * constructor finds the device by VID and PID, matching either the given registry entry or its
 * symbolic name, and opens it through ReInit; it throws IOException when the device is missing or
 * cannot be opened. WriteRequest and ReadReply share one 4096-byte Buffer, so a request and its
 * reply must not run at the same time. Baud rate and data logging have no effect on this channel.
 */
namespace Norlania.Com
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using LibUsbDotNet;
	using LibUsbDotNet.Main;

	/// <summary>
	/// Channel over a USB device (VID/PID), found through the LibUsbDotNet device list: a request is
	/// one bulk transfer [addr][func][payload][CRC16 lo,hi] on endpoint 1, the reply one transfer of
	/// the same layout back.
	/// </summary>
	public class MsgUsbChannel : MsgBaseChannel
	{
		/// <summary> Location (driver name) of the opened device </summary>
		public readonly string Location;

		private readonly int MinWaitMs;
		private readonly UsbRegistry Reg;
		private UsbDevice Device;
		private UsbEndpointWriter Writer;
		private UsbEndpointReader Reader;
		/// <summary>
		/// Holds one whole request or reply; a payload above 4092 bytes does not fit beside
		/// address, function and CRC, and Array.Copy then throws.
		/// </summary>
		private readonly byte[] Buffer = new byte[4096];

		public MsgUsbChannel(ushort vid, ushort pid, string location, UsbRegistry reg, int min_wait_ms)
		{
			MinWaitMs = min_wait_ms;
			UsbRegistry found = null;
			foreach (UsbRegistry r in ActiveDevices(vid, pid))
			{
				// When several entries match, the last one in the device list wins.
				if (r == reg || DeviceLocation(r) == location) found = r;
			}
			if (found == null) throw new IOException(string.Format("USB device {0:x4}:{1:x4} '{2}' not found", vid, pid, location));
			Location = DeviceLocation(found);
			Reg = found;
			if (!ReInit()) throw new IOException("USB device '" + Location + "' can't be opened");
		}

		/// <summary> Devices present with the given VID and PID </summary>
		public static List<UsbRegistry> ActiveDevices(ushort vid, ushort pid)
		{
			return UsbDevice.AllDevices.FindAll(r => r.Vid == vid && r.Pid == pid);
		}

		/// <summary> Location text of a device (its symbolic name) </summary>
		public static string DeviceLocation(UsbRegistry reg)
		{
			// The symbolic name is what the constructor compares with the location argument and
			// what Location keeps.
			return reg.SymbolicName;
		}

		public override bool ChangeBaudrate(ComV3.BAUDRATE_CODE code) { return true; }

		public override void Dispose()
		{
			// Only the device is closed; Writer and Reader stay referenced, but every transfer
			// method checks Device first.
			if (Device != null) Device.Close();
			Device = null;
		}

		public override bool ReInit()
		{
			// Closing first lets ReInit be called on an open channel to reopen the same registry
			// entry.
			Dispose();
			if (!Reg.Open(out Device)) return false;
			Writer = Device.OpenEndpointWriter(WriteEndpointID.Ep01);
			Reader = Device.OpenEndpointReader(ReadEndpointID.Ep01);
			return true;
		}

		/// <summary>
		/// Only stores the flag; nothing in this channel reads it.
		/// </summary>
		public override bool LogData { get; set; }

		public override void WriteRequest(byte device_addr, byte function, byte[] data, int ndata)
		{
			if (Device == null) return;
			// Input still pending on the reader is discarded before the new request goes out.
			Reader.ReadFlush();
			Buffer[0] = device_addr;
			Buffer[1] = function;
			Array.Copy(data, 0, Buffer, 2, ndata);
			// Address and function sit at the start of Buffer, so the CRC runs directly over the
			// first ndata + 2 bytes without copying.
			ushort crc = CalculateCrc16(Buffer, (uint)ndata + 2);
			Buffer[ndata + 2] = (byte)crc;
			Buffer[ndata + 3] = (byte)(crc >> 8);
			int sent;
			// The number of bytes written is not checked; the write waits at most MinWaitMs.
			Writer.Write(Buffer, 0, ndata + 4, MinWaitMs, out sent);
		}

		public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out, int additional_timeout_ms)
		{
			if (Device == null) return ReplyResult.ERROR_CHANNEL;
			int n;
			// A single read must bring the whole reply; it may take up to the full 4096 bytes.
			ErrorCode ec = Reader.Read(Buffer, 0, Buffer.Length, MinWaitMs + additional_timeout_ms, out n);
			if (ec == ErrorCode.IoTimedOut) return ReplyResult.ERROR_TIMEOUT;
			if (ec != ErrorCode.None) return ReplyResult.ERROR_CHANNEL;
			// The transfer must be exactly ndata_out + 4 bytes: with ndata_out 2 that is 6, CRC
			// over bytes 0 to 3 and stored at 4 and 5, low byte first.
			if (n != ndata_out + 4) return ReplyResult.ERROR_LENGTH;
			if (Buffer[0] != device_addr) return ReplyResult.ERROR_ADDRESS;
			if (Buffer[1] != function) return ReplyResult.ERROR_FUNCTION;
			ushort crc = CalculateCrc16(Buffer, (uint)ndata_out + 2);
			if (Buffer[ndata_out + 2] != (byte)crc || Buffer[ndata_out + 3] != (byte)(crc >> 8)) return ReplyResult.ERROR_CRC;
			Array.Copy(Buffer, 2, data_out, 0, ndata_out);
			return ReplyResult.OK;
		}

		public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out)
		{
			// Uses only the channel's minimum wait, without extra timeout.
			return ReadReply(device_addr, function, data_out, ndata_out, 0);
		}
	}
}
