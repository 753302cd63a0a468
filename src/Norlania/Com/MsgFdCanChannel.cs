/*
 * Sends a request to one device over a CAN or CAN-FD adapter and collects its reply. WriteRequest
 * builds the whole datagram in one array, computes the CRC over address, function and payload,
 * cuts the array into frames of FrameSize bytes and waits until transmission ends. ReadReply polls
 * the adapter once per millisecond, appends frames until the length prefix says the datagram is
 * complete, then checks length, address, function and CRC in that order. Both methods share the
 * 64-byte Frame buffer and the Adapter, which ChangeBaudrate replaces and Dispose sets to null;
 * after Dispose every call returns early.
 */
namespace Norlania.Com
{
	using System;
	using System.IO;

	/// <summary>
	/// Channel over CAN / CAN-FD (Ixxat or PEAK adapter). A datagram is the byte stream
	/// [length:2 big-endian][addr][func][payload][CRC16 lo,hi] (length counts from addr to CRC),
	/// cut in frames of 64 bytes (CAN-FD) or 8 (CAN) sent on the TX identifier; the reply comes
	/// back the same way on the RX identifier.
	/// </summary>
	public class MsgFdCanChannel : MsgBaseChannel
	{
		private CanAdapter Adapter;
		private readonly uint TxId, RxId;
		private readonly bool Ext;
		private readonly MsgCanFdAdapterType Type;
		private readonly int MinWaitMs;
		private TextWriter LogFile;
		/// <summary>
		/// Scratch buffer for one frame in either direction; 64 is the largest CAN-FD payload, so
		/// it also holds any classic 8-byte frame.
		/// </summary>
		private byte[] Frame = new byte[64];

		public MsgFdCanChannel(ComV3.BAUDRATE_CODE baud, int min_wait_ms, uint tx_id, uint rx_id, bool ext, MsgCanFdAdapterType type)
		{
			MinWaitMs = min_wait_ms;
			TxId = tx_id;
			RxId = rx_id;
			Ext = ext;
			Type = type;
			Adapter = new CanAdapter(baud, tx_id, rx_id, ext, type);
		}

		private static readonly byte[] FdLengths = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64 };

		/// <summary> Smallest DLC whose frame holds len bytes </summary>
		public static byte CanMsgLenToDlc(byte len)
		{
			// Linear search for the first length not below len; for example len 10 stops at DLC 9
			// (12 bytes), and any len above 64 stops at 15 (64 bytes).
			byte dlc = 0;
			while (dlc < 15 && FdLengths[dlc] < len) dlc++;
			return dlc;
		}

		/// <summary> Bytes of a frame with the given DLC (bits 3:0) </summary>
		public static byte CanMsgLenFromDlc(byte dlc)
		{
			// Masking with 0x0F keeps any byte inside the 16-entry table, so upper DLC bits are
			// ignored.
			return FdLengths[dlc & 0x0F];
		}

		/// <summary>
		/// Read on every loop pass in WriteRequest, so the split follows the mode of the current
		/// adapter.
		/// </summary>
		private int FrameSize { get { return Adapter.UseFd ? 64 : 8; } }

		public override bool ChangeBaudrate(ComV3.BAUDRATE_CODE code)
		{
			try
			{
				Adapter.Dispose();
				// The adapter is rebuilt with the same identifiers, addressing and adapter type;
				// only the baud rate changes.
				Adapter = new CanAdapter(code, TxId, RxId, Ext, Type);
				return true;
			}
			catch (Exception ex)
			{
				LOG.Error("CAN baudrate change to " + code + " failed: " + ex.Message);
				return false;
			}
		}

		public override void Dispose()
		{
			if (Adapter != null) Adapter.Dispose();
			Adapter = null;
			// Going through the LogData setter also closes an open dump file.
			LogData = false;
		}

		public override bool ReInit()
		{
			if (Adapter == null) return false;
			Adapter.ReInit();
			return true;
		}

		public override bool LogData
		{
			get { return LogFile != null; }
			set
			{
				if (value && LogFile == null)
				{
					// The file name is relative, so it lands in the current directory, and the
					// writer appends to an existing file.
					LogFile = new StreamWriter("FDCAN_data_dump.log", true);
					LogFile.WriteLine(" ** {0}, LOG Started on {1}", ToString(), DateTime.Now.ToString("HH:mm:ss.fff"));
				}
				if (!value && LogFile != null)
				{
					LogFile.Close();
					LogFile = null;
				}
			}
		}

		private void Log(string what, byte[] b, int n)
		{
			if (LogFile == null) return;
			LogFile.Write("{0} - {1} [{2}byte] = ", DateTime.Now.ToString("HH:mm:ss.fff"), what, n);
			for (int i = 0; i < n; i++) LogFile.Write("{0:x2} ", b[i]);
			LogFile.WriteLine();
			// Flushed after every line so the dump is on disk even if the program stops without
			// closing it.
			LogFile.Flush();
		}

		public override void WriteRequest(byte device_addr, byte function, byte[] data, int ndata)
		{
			if (Adapter == null) return;
			Adapter.Flush();
			byte[] s = new byte[ndata + 6];
			// The length field is ndata + 4, counting address, function, payload and both CRC
			// bytes; the two prefix bytes themselves are not counted. With ndata 3 the array is 9
			// bytes and the field reads 0x0007.
			s[0] = (byte)((ndata + 4) >> 8);
			s[1] = (byte)(ndata + 4);
			s[2] = device_addr;
			s[3] = function;
			Array.Copy(data, 0, s, 4, ndata);
			// The CRC covers bytes 2 to ndata + 3, i.e. address, function and payload, so those
			// bytes are copied out first because the checksum routine starts at index 0.
			ushort crc = CalculateCrc16(Slice(s, 2, ndata + 2), (uint)ndata + 2);
			s[ndata + 4] = (byte)crc;
			s[ndata + 5] = (byte)(crc >> 8);
			// With ndata 3 the 9 bytes go out as frames of 8 and 1 on classic CAN, or as a single
			// 9-byte frame on CAN-FD.
			for (int ofs = 0; ofs < s.Length; ofs += FrameSize)
			{
				byte n = (byte)Math.Min(FrameSize, s.Length - ofs);
				Array.Copy(s, ofs, Frame, 0, n);
				Adapter.SendMsg(Frame, n);
			}
			Adapter.WaitForTxDone();
			Log("REQ", s, s.Length);
		}

		private static byte[] Slice(byte[] b, int ofs, int n)
		{
			byte[] r = new byte[n];
			Array.Copy(b, ofs, r, 0, n);
			return r;
		}

		public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out, int additional_timeout_ms)
		{
			if (Adapter == null) return ReplyResult.ERROR_CHANNEL;
			// The extra 64 bytes leave room for a last frame padded to its DLC size, which may run
			// past the expected datagram end.
			byte[] s = new byte[ndata_out + 6 + 64];
			int got = 0;
			int want = ndata_out + 6;
			// ms counts only the idle polls that received nothing, so time spent copying frames
			// does not use up the timeout.
			for (int ms = 0; got < want; )
			{
				byte len;
				if (Adapter.ReceiveMsg(Frame, out len))
				{
					// More data than the buffer can take means the reply is longer than expected,
					// so it is rejected without waiting for the rest.
					if (got + len > s.Length) return ReplyResult.ERROR_LENGTH;
					Array.Copy(Frame, 0, s, got, len);
					got += len;
					// the length prefix tells the whole datagram; frames are padded to the DLC
					if (got >= 2) want = Math.Min(want, ((s[0] << 8) | s[1]) + 2);
					continue;
				}
				if (ms++ >= MinWaitMs + additional_timeout_ms)
				{
					Log("TIMEOUT", s, got);
					return ReplyResult.ERROR_TIMEOUT;
				}
				// The 1 ms timer resolution makes Sleep(1) last about one millisecond rather than
				// a full default timer tick, and it is released right after.
				timeBeginPeriod(1);
				System.Threading.Thread.Sleep(1);
				timeEndPeriod(1);
			}
			Log("REPLY", s, got);
			// A prefix smaller than expected ends the loop early through want, and this comparison
			// then reports it; with ndata_out 7 the field must read 11.
			if (((s[0] << 8) | s[1]) != ndata_out + 4) return ReplyResult.ERROR_LENGTH;
			if (s[2] != device_addr) return ReplyResult.ERROR_ADDRESS;
			if (s[3] != function) return ReplyResult.ERROR_FUNCTION;
			ushort crc = CalculateCrc16(Slice(s, 2, ndata_out + 2), (uint)ndata_out + 2);
			// The CRC is carried low byte first, matching the order WriteRequest uses.
			if (s[ndata_out + 4] != (byte)crc || s[ndata_out + 5] != (byte)(crc >> 8)) return ReplyResult.ERROR_CRC;
			Array.Copy(s, 4, data_out, 0, ndata_out);
			return ReplyResult.OK;
		}

		public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out)
		{
			// Uses only the channel's minimum wait, without extra timeout.
			return ReadReply(device_addr, function, data_out, ndata_out, 0);
		}
	}
}
