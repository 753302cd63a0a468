// CoA (CAN over air): the CAN frames of the viewer carried by a serial radio module (EMBIT) on a
// COM port. The framing is this project's own; each standard CAN frame is one packet:
//   [0xAA] [channel] [net address:2] [identifier:2] [dlc 0..8] [data: dlc bytes] [check]
// two-byte fields little endian; channel and net address are the radio channel and network address
// of the settings (Coa\Channel, Coa\NetAddress): a packet of another channel or address is not for
// this link and is dropped; check is the XOR of the bytes from channel to the last data byte.
// A receiver that finds no whole packet with a good check at a 0xAA skips that byte and looks for
// the next 0xAA.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using Ixxat.Vci4;
using Ixxat.Vci4.Bal.Can;
using Norlania.Com;

namespace CanOpenViewer
{
	class CoaMedium : IMedium
	{
		const byte SYNC = 0xAA;

		private readonly byte Channel;
		private readonly UInt16 NetAddr;
		private readonly string ComPort;
		private readonly UInt32 Baud;
		private readonly SerialSettings Set;

		private SafeSerialPort Port;
		private readonly List<byte> RxBytes = new List<byte>();
		private readonly Queue<ICanMessage> RxQueue = new Queue<ICanMessage>();
		private readonly Stopwatch Clock = new Stopwatch();

		public CoaMedium(byte channel, UInt16 netaddr, string comport, UInt32 baud, SerialSettings set)
		{
			Channel = channel;
			NetAddr = netaddr;
			ComPort = comport;
			Baud = baud;
			Set = set;
		}

		/// <summary>
		/// Opens the COM port at the settings' baud rate and line; bytes that came before are
		/// dropped, so reads begin with fresh traffic.
		/// </summary>
		public void Start()
		{
			try
			{
				Port = new SafeSerialPort(ComPort, (int)Baud, Set.Parity, Set.DataBits, Set.StopBits);
				Port.Handshake = Handshake.None;
				Port.Open();
				Port.DiscardInBuffer();
			}
			catch (Exception ex)
			{
				throw new Exception("Error: Cannot open " + ComPort + ", " + ex.Message);
			}
			RxBytes.Clear();
			RxQueue.Clear();
			Clock.Restart();
		}

		public void Stop()
		{
			if (Port != null) Port.Close();
			Port = null;
		}

		public void WriteMessage(ICanMessage msg)
		{
			byte[] p = new byte[8 + msg.DataLength];
			p[0] = SYNC;
			p[1] = Channel;
			p[2] = (byte)NetAddr;
			p[3] = (byte)(NetAddr >> 8);
			p[4] = (byte)msg.Identifier;
			p[5] = (byte)(msg.Identifier >> 8);
			p[6] = msg.DataLength;
			for (int i = 0; i < msg.DataLength; i++) p[7 + i] = msg[i];
			p[p.Length - 1] = Check(p);
			Port.Write(p, 0, p.Length);
		}

		public bool ReadMessage(out ICanMessage msg)
		{
			Receive();
			msg = RxQueue.Count > 0 ? RxQueue.Dequeue() : null;
			return msg != null;
		}

		public double GetBitTime()
		{
			// GetTime counts milliseconds.
			return 1.0 / 1000.0;
		}

		public int ReadFillCount()
		{
			Receive();
			return RxQueue.Count;
		}

		public ICanMessage CreateMsg()
		{
			return (ICanMessage)VciServer.Instance().MsgFactory.CreateMsg(typeof(ICanMessage));
		}

		/// <summary>
		/// Milliseconds since Start.
		/// </summary>
		public uint GetTime()
		{
			return (uint)Clock.ElapsedMilliseconds;
		}

		/// <summary>
		/// XOR of the packet's bytes from channel to the last data byte.
		/// </summary>
		private static byte Check(byte[] p)
		{
			byte x = 0;
			for (int i = 1; i < p.Length - 1; i++) x ^= p[i];
			return x;
		}

		/// <summary>
		/// Reads the bytes that have arrived and queues the frames of the whole packets of this
		/// channel and net address.
		/// </summary>
		private void Receive()
		{
			int n = Port.BytesToRead;
			if (n > 0)
			{
				byte[] b = new byte[n];
				n = Port.Read(b, 0, n);
				for (int i = 0; i < n; i++) RxBytes.Add(b[i]);
			}
			while (RxBytes.Count >= 7)
			{
				int len = 8 + RxBytes[6];
				if (RxBytes[0] != SYNC || RxBytes[6] > 8) { RxBytes.RemoveAt(0); continue; }
				if (RxBytes.Count < len) break;
				byte[] p = RxBytes.GetRange(0, len).ToArray();
				if (p[len - 1] != Check(p)) { RxBytes.RemoveAt(0); continue; }
				RxBytes.RemoveRange(0, len);
				if (p[1] != Channel || (p[2] | p[3] << 8) != NetAddr) continue;
				ICanMessage msg = CreateMsg();
				msg.FrameType = CanMsgFrameType.Data;
				msg.Identifier = (uint)(p[4] | p[5] << 8);
				msg.ExtendedFrameFormat = false;
				msg.DataLength = p[6];
				for (int i = 0; i < p[6]; i++) msg[i] = p[7 + i];
				RxQueue.Enqueue(msg);
			}
		}
	}

}
