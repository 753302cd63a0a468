/*
 * Implements the request and reply halves of a datagram protocol over one MsgBaseChannel. Every
 * X_Request packs its arguments into the shared Tx buffer and sends them under one function code.
 * The matching X_WaitReply reads a reply of known length into the shared Rx buffer, checks the
 * echoed fields and unpacks the rest. Byte 0 of every reply is the status that Receive returns.
 * Because Tx and Rx are reused, a request must be followed by its own WaitReply before the next
 * request is sent. Multi-byte datagram fields are big-endian through Put16/Put32 and Get16/Get32.
 */
namespace Norlania.Com
{
	using System;
	using System.Text;

	/// <summary>
	/// Datagrams to the targets over one channel. Each X_Request builds the payload from its
	/// arguments and sends it; X_WaitReply reads the fixed-length reply and parses it. Function
	/// codes and layouts: ComV3.Func. Callers hold the communication lock (ComV3 takes none).
	/// </summary>
	public partial class ComV3 : IDisposable
	{
		/// <summary>
		/// All traffic passes through this channel. It may be a crypto channel wrapping another
		/// one, which IsSerial and the key exchange inspect.
		/// </summary>
		private readonly MsgBaseChannel Channel;

		/// <summary>
		/// ComV3 only stores these three values and exposes them through properties; its own
		/// methods send each datagram once.
		/// </summary>
		private readonly short retries;
		private readonly short tracing_nbyte;
		private readonly short btl_download_nbyte;

		/// <summary> Bootloader commands with 32 bit flash addresses </summary>
		private readonly bool BtlCmdExt;

		/// <summary>
		/// Both buffers start at 2048 bytes. Reserve and Receive replace them with larger arrays
		/// when needed and never shrink them.
		/// </summary>
		private byte[] Tx = new byte[2048];
		private byte[] Rx = new byte[2048];

		public ComV3(MsgBaseChannel channel, short retries, short tracing_nbyte, short btl_download_nbyte, bool btl_cmd_ext)
		{
			Channel = channel;
			this.retries = retries;
			this.tracing_nbyte = tracing_nbyte;
			this.btl_download_nbyte = btl_download_nbyte;
			BtlCmdExt = btl_cmd_ext;
		}

		public short Retries { get { return retries; } }

		public short TracingNByte { get { return tracing_nbyte; } }

		public short BtlDownloadNByte { get { return btl_download_nbyte; } }

		public MsgBaseChannel GetChannel() { return Channel; }

		public bool IsSerial()
		{
			MsgBaseChannel ch = Channel;
			// Only the AES128_EC wrapper is looked through, so an EC crypto channel over RS-232
			// still counts as serial.
			if (ch is MsgCryptoChannel_AES128_EC) ch = ((MsgCryptoChannel_AES128_EC)ch).InnerChannel;
			return ch is MsgRs232Channel || ch is MsgRs232Channel_4A;
		}

		public bool ReInit() { return Channel.ReInit(); }

		public bool ChangeBaudrate(BAUDRATE_CODE code) { return Channel.ChangeBaudrate(code); }

		public void Dispose() { Channel.Dispose(); }

		#region --- baud rates ---

		/// <summary> Baud rate codes (sent as one byte by BTL_ChangeBauds) </summary>
		public enum BAUDRATE_CODE
		{
			/// <summary>
			/// Serial codes 0 to 7 are the only ones EncodeBaudrate returns. CAN codes start at
			/// 0x10 and CAN FD codes at 0x20, and each value is sent as one byte.
			/// </summary>
			B9600 = 0,
			B19200 = 1,
			B38400 = 2,
			B57600 = 3,
			B115200 = 4,
			B230400 = 5,
			B460800 = 6,
			B921600 = 7,
			CAN_125k = 0x10,
			CAN_250k = 0x11,
			CAN_500k = 0x12,
			CAN_800k = 0x13,
			CAN_1000k = 0x14,
			CAN_1m_FD_1m = 0x20,
			CAN_1m_FD_2m = 0x21,
			CAN_1m_FD_4m = 0x22,
			CAN_1m_FD_5m = 0x23,
			CAN_1m_FD_6m666 = 0x24,
			CAN_1m_FD_8m = 0x25,
			CAN_1m_FD_10m = 0x26,
		}

		/// <summary> Code of a serial baud rate; throws on a rate that has none </summary>
		public static BAUDRATE_CODE EncodeBaudrate(int baud)
		{
			// Only these exact serial rates map to a code, so 100000, or any CAN rate, throws.
			switch (baud)
			{
				case 9600: return BAUDRATE_CODE.B9600;
				case 19200: return BAUDRATE_CODE.B19200;
				case 38400: return BAUDRATE_CODE.B38400;
				case 57600: return BAUDRATE_CODE.B57600;
				case 115200: return BAUDRATE_CODE.B115200;
				case 230400: return BAUDRATE_CODE.B230400;
				case 460800: return BAUDRATE_CODE.B460800;
				case 921600: return BAUDRATE_CODE.B921600;
				default: throw new Exception(string.Format("Baudrate {0} not supported", baud));
			}
		}

		/// <summary> Nominal rate of a code (bit/s; the arbitration rate for CAN FD) </summary>
		public static int DecodeNomBaudrate(BAUDRATE_CODE code)
		{
			switch (code)
			{
				case BAUDRATE_CODE.B9600: return 9600;
				case BAUDRATE_CODE.B19200: return 19200;
				case BAUDRATE_CODE.B38400: return 38400;
				case BAUDRATE_CODE.B57600: return 57600;
				case BAUDRATE_CODE.B115200: return 115200;
				case BAUDRATE_CODE.B230400: return 230400;
				case BAUDRATE_CODE.B460800: return 460800;
				case BAUDRATE_CODE.B921600: return 921600;
				case BAUDRATE_CODE.CAN_125k: return 125000;
				case BAUDRATE_CODE.CAN_250k: return 250000;
				case BAUDRATE_CODE.CAN_500k: return 500000;
				case BAUDRATE_CODE.CAN_800k: return 800000;
				// The default covers CAN_1000k, every code from 0x20 up and any value not listed,
				// all as 1000000.
				default: return 1000000;
			}
		}

		#endregion

		#region --- crypto ---

		public enum CryptoMode { NONE, AES128_DH, AES128_EC }

		/// <summary> New local key pair of the crypto channel; returns the public part to send </summary>
		public byte[] GenerateLocalKeyPair(uint target)
		{
			// The DH or EC channel creates the pair itself; any other channel type throws.
			// ComputeSharedKey for the same target completes the exchange.
			if (Channel is MsgCryptoChannel_AES128_DH) return ((MsgCryptoChannel_AES128_DH)Channel).GenerateLocalKeyPair32(target);
			if (Channel is MsgCryptoChannel_AES128_EC) return ((MsgCryptoChannel_AES128_EC)Channel).GenerateLocalKeyPair512(target);
			throw new Exception("Channel has no key exchange");
		}

		/// <summary> Shared key from the target's public part; the crypto channel then encrypts </summary>
		public void ComputeSharedKey(uint target, byte[] remote)
		{
			// Uses the same channel-type dispatch as GenerateLocalKeyPair; remote is the public
			// part received from the target.
			if (Channel is MsgCryptoChannel_AES128_DH) { ((MsgCryptoChannel_AES128_DH)Channel).ComputeSharedKey32(target, remote); return; }
			if (Channel is MsgCryptoChannel_AES128_EC) { ((MsgCryptoChannel_AES128_EC)Channel).ComputeSharedKey256(target, remote); return; }
			throw new Exception("Channel has no key exchange");
		}

		#endregion

		#region --- nested types ---

		public enum MemoryAccessSize { u8, u16, u32, u64 }

		public enum UlChallengeType { PBKDF2 = 1 }

		public static class ComStatus
		{
			/// <summary>
			/// ComStatus.OK is ReplyResult.OK under another name, so the two compare equal.
			/// </summary>
			public const ReplyResult OK = ReplyResult.OK;
		}

		/// <summary> Real time figures of a target task </summary>
		public class TaskRtInfo
		{
			public uint TaskPeriod;
			public uint TaskLastLen;
			public uint TaskMaxLen;
			public uint StackUsage;
			public uint StackSize;
		}

		/// <summary> Value and attributes of one parameter </summary>
		public partial class ParamData
		{
			public uint Value, Min, Max, Default;
			public byte Access;
			public ushort Attribs;
			public byte Table;
			public bool Valid;

			/// <summary>
			/// Use32bit sets the Value width in both directions: values are masked to 16 bits when
			/// a file is read, and written with 4 or 8 hex digits.
			/// </summary>
			private readonly bool Use32bit;

			public ParamData(bool use32bit, bool ext_ul)
			{
				Use32bit = use32bit;
			}

			/// <summary> Reads a Param element of a parameter file </summary>
			public ParamData(System.Xml.Linq.XElement el, out int par_number, bool use32bit, bool ext_ul)
				: this(use32bit, ext_ul)
			{
				// Number and Value must be present, or ParseNum throws XmlException; Table and
				// Access default to 0.
				par_number = (int)ParseNum((string)el.Attribute("Number"));
				Table = (byte)ParseNum((string)el.Attribute("Table") ?? "0");
				Value = ParseNum((string)el.Attribute("Value"));
				Access = (byte)ParseNum((string)el.Attribute("Access") ?? "0");
				// A 16-bit parameter keeps only the low 16 bits, so "0x12345678" loads as 0x5678.
				if (!Use32bit) Value &= 0xffff;
				Valid = true;
			}

			/// <summary>
			/// Whitespace is trimmed, and a 0x or 0X prefix means hex while anything else is parsed
			/// as decimal. So "0x00FF" and "255" both give 255, and text that is neither throws a
			/// format or overflow exception.
			/// </summary>
			private static uint ParseNum(string s)
			{
				if (s == null) throw new System.Xml.XmlException("Param attribute missing");
				s = s.Trim();
				if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
					return Convert.ToUInt32(s.Substring(2), 16);
				return uint.Parse(s);
			}
		}

		/// <summary> HIL packet header (10 x u32, little-endian on the wire) </summary>
		public class HilHeader
		{
			public uint ulDest, ulSrc, ulDestId, ulSrcId, ulLen, ulId, ulSta, ulCmd, ulExt, ulRout;
		}

		/// <summary> HIL packet: header plus data written by MapTo / read by UnmapData </summary>
		public class Hil_Packet
		{
			/// <summary>
			/// The caller fills this header before a request, and Hil_Command_ReqCnf overwrites it
			/// with the confirmation header.
			/// </summary>
			public HilHeader tHeader = new HilHeader();

			/// <summary>
			/// Ten u32 fields at 4 bytes each.
			/// </summary>
			public const uint HeaderByteSize = 40;

			/// <summary> Data length of the packet (used when ulLen is 0) </summary>
			public virtual int DataByteSize { get { return 0; } }

			/// <summary> Writes the header; derived packets write their data after it </summary>
			public virtual void MapTo(byte[] data, uint ofs)
			{
				uint[] h = { tHeader.ulDest, tHeader.ulSrc, tHeader.ulDestId, tHeader.ulSrcId, tHeader.ulLen,
					tHeader.ulId, tHeader.ulSta, tHeader.ulCmd, tHeader.ulExt, tHeader.ulRout };
				// Field i goes to ofs + 4*i in the order HilHeader declares them, written through
				// Binutils rather than the big-endian Put32 used for datagram fields.
				for (int i = 0; i < h.Length; i++) Binutils.SetU32(data, ofs + (uint)(4 * i), h[i], false);
			}

			/// <summary>
			/// ComV3 calls both spellings, so a derived packet may override either one. The base
			/// mapTo repeats MapTo and the base unmapData does nothing.
			/// </summary>
			public virtual void mapTo(byte[] data, uint ofs) { MapTo(data, ofs); }

			/// <summary> Reads the data of a confirmation (data[ofs] is its first byte) </summary>
			public virtual void UnmapData(byte[] data, uint ofs) { }

			public virtual void unmapData(byte[] data, uint ofs) { }

			/// <summary>
			/// Reads the ten fields in the same order and at the same offsets that MapTo writes
			/// them.
			/// </summary>
			internal void UnmapHeader(byte[] data, uint ofs)
			{
				tHeader.ulDest = Binutils.GetU32(data, ofs, false);
				tHeader.ulSrc = Binutils.GetU32(data, ofs + 4, false);
				tHeader.ulDestId = Binutils.GetU32(data, ofs + 8, false);
				tHeader.ulSrcId = Binutils.GetU32(data, ofs + 12, false);
				tHeader.ulLen = Binutils.GetU32(data, ofs + 16, false);
				tHeader.ulId = Binutils.GetU32(data, ofs + 20, false);
				tHeader.ulSta = Binutils.GetU32(data, ofs + 24, false);
				tHeader.ulCmd = Binutils.GetU32(data, ofs + 28, false);
				tHeader.ulExt = Binutils.GetU32(data, ofs + 32, false);
				tHeader.ulRout = Binutils.GetU32(data, ofs + 36, false);
			}
		}

		#endregion

		#region --- frame helpers ---

		/// <summary>
		/// Big-endian: Put32(b, o, 0x11223344) writes 11 22 33 44. Put16 keeps only the low 16 bits
		/// of v, and Get32 reassembles the two halves in the same order.
		/// </summary>
		private static void Put16(byte[] b, int o, uint v) { b[o] = (byte)(v >> 8); b[o + 1] = (byte)v; }
		private static void Put32(byte[] b, int o, uint v) { Put16(b, o, v >> 16); Put16(b, o + 2, v & 0xffff); }
		private static ushort Get16(byte[] b, int o) { return (ushort)((b[o] << 8) | b[o + 1]); }
		private static uint Get32(byte[] b, int o) { return ((uint)Get16(b, o) << 16) | Get16(b, o + 2); }

		/// <summary>
		/// u8, u16, u32 and u64 give 1, 2, 4 and 8 bytes through the enum's order.
		/// </summary>
		private static int SizeOf(MemoryAccessSize s) { return 1 << (int)s; }

		private static void PutValue(byte[] b, int o, MemoryAccessSize s, ulong v)
		{
			// Writes the most significant byte first, so a u16 value 0x1234 gives b[o]=0x12 and
			// b[o+1]=0x34; bits above the size are dropped.
			for (int i = SizeOf(s) - 1; i >= 0; i--, v >>= 8) b[o + i] = (byte)v;
		}

		private static ulong GetValue(byte[] b, int o, MemoryAccessSize s)
		{
			ulong v = 0;
			// Reads the same big-endian layout that PutValue writes.
			for (int i = 0; i < SizeOf(s); i++) v = (v << 8) | b[o + i];
			return v;
		}

		/// <summary> Boxed value of its size: byte, ushort, uint or ulong </summary>
		private static object Box(ulong v, MemoryAccessSize s)
		{
			// Truncates to the type of the access size, so callers get byte, ushort, uint or ulong
			// objects to match the request.
			switch (s)
			{
				case MemoryAccessSize.u8: return (byte)v;
				case MemoryAccessSize.u16: return (ushort)v;
				case MemoryAccessSize.u32: return (uint)v;
				default: return v;
			}
		}

		/// <summary> Raw bits of a value given as any number (float/double as IEEE bits) </summary>
		private static ulong Unbox(object value)
		{
			// Floats become their IEEE bit patterns through BitConverter in both directions.
			// Signed integers are sign-extended to 64 bits, so a short -1 becomes all ones and
			// PutValue with u16 writes FF FF.
			if (value is float) return BitConverter.ToUInt32(BitConverter.GetBytes((float)value), 0);
			if (value is double) return BitConverter.ToUInt64(BitConverter.GetBytes((double)value), 0);
			if (value is sbyte || value is short || value is int || value is long) return (ulong)Convert.ToInt64(value);
			return Convert.ToUInt64(value);
		}

		private void Send(byte addr, byte func, int n)
		{
			// The first n bytes of Tx are sent with this address and function code; framing and
			// checking are left to the channel.
			Channel.WriteRequest(addr, func, Tx, n);
		}

		/// <summary> Reads a reply of n payload bytes into Rx; returns the channel error or R </summary>
		private ReplyResult Receive(byte addr, byte func, int n, int add_ms = 0)
		{
			// Grows Rx when a reply is longer than the buffer, so Rx always holds at least the
			// last reply.
			if (Rx.Length < n) Rx = new byte[n];
			MsgBaseChannel.ReplyResult r = Channel.ReadReply(addr, func, Rx, n, add_ms);
			switch (r)
			{
				// On a good frame the status is the target's byte Rx[0] cast to ReplyResult, so
				// target errors reach the caller as that value. Channel failures map to the
				// matching ERROR_ code and anything else to ERROR_CHANNEL.
				case MsgBaseChannel.ReplyResult.OK: return (ReplyResult)Rx[0];
				case MsgBaseChannel.ReplyResult.ERROR_TIMEOUT: return ReplyResult.ERROR_TIMEOUT;
				case MsgBaseChannel.ReplyResult.ERROR_LENGTH: return ReplyResult.ERROR_LENGTH;
				case MsgBaseChannel.ReplyResult.ERROR_ADDRESS: return ReplyResult.ERROR_ADDRESS;
				case MsgBaseChannel.ReplyResult.ERROR_FUNCTION: return ReplyResult.ERROR_FUNCTION;
				case MsgBaseChannel.ReplyResult.ERROR_CRC: return ReplyResult.ERROR_CRC;
				default: return ReplyResult.ERROR_CHANNEL;
			}
		}

		private void Reserve(int n)
		{
			// Variable-length requests call this before writing Tx. Replacing the array is
			// harmless because they fill it only after the call.
			if (Tx.Length < n) Tx = new byte[n];
		}

		#endregion

		#region --- connect, status, user level ---

		public void TargetConf2_Request(byte a) { Send(a, Func.TARGET_CONF2, 0); }

		public ReplyResult TargetConf2_WaitReply(byte a, ref TargetConf2Data d, int add_ms)
		{
			// The reply holds status, product ID, bootloader release and repo, application
			// release, repo and CRC, then the flag byte at 19 and 16 ASCII bytes of application ID
			// from 20 with trailing zero bytes trimmed. d is created when null and otherwise
			// updated in place.
			ReplyResult r = Receive(a, Func.TARGET_CONF2, TARGET_CONF2_LEN, add_ms);
			if (r != ReplyResult.OK) return r;
			if (d == null) d = new TargetConf2Data();
			d.ProductID = Get16(Rx, 1);
			d.BtlRel = Get16(Rx, 3);
			d.BtlRepo = Get32(Rx, 5);
			d.AplRel = Get16(Rx, 9);
			d.AplRepo = Get32(Rx, 11);
			d.AplCrc = Get32(Rx, 15);
			SetFlags(d, Rx[19]);
			d.Apl_ID = Encoding.ASCII.GetString(Rx, 20, 16).TrimEnd('\0');
			return r;
		}

		/// <summary>
		/// Each flag is one bit of the byte tested against its CONF_ mask, and all seven fields are
		/// overwritten every time.
		/// </summary>
		private static void SetFlags(TargetConf2Data d, byte f)
		{
			d.BtlRunning = (f & CONF_BTL_RUNNING) != 0;
			d.FlashBlank = (f & CONF_FLASH_BLANK) != 0;
			d.AplValid = (f & CONF_APL_VALID) != 0;
			d.BtlRepoMod = (f & CONF_BTL_REPO_MOD) != 0;
			d.AplRepoMod = (f & CONF_APL_REPO_MOD) != 0;
			d.JtagSwSupported = (f & CONF_JTAG_SW) != 0;
			d.JtagEnabled = (f & CONF_JTAG_EN) != 0;
		}

		public void TargetConf_Request(byte a) { Send(a, Func.TARGET_CONF, 0); }

		public ReplyResult TargetConf_WaitReply(byte a, ref TargetConf2Data d)
		{
			// This shorter reply has application release at 1, repo at 3, CRC at 7 and flags at
			// 11. The fields it does not carry keep their previous values in d.
			ReplyResult r = Receive(a, Func.TARGET_CONF, TARGET_CONF_LEN);
			if (r != ReplyResult.OK) return r;
			if (d == null) d = new TargetConf2Data();
			d.AplRel = Get16(Rx, 1);
			d.AplRepo = Get32(Rx, 3);
			d.AplCrc = Get32(Rx, 7);
			SetFlags(d, Rx[11]);
			return r;
		}

		public void TargetStatus_Request(byte a, byte nbyte, StatusDataFormat fmt)
		{
			Tx[0] = nbyte;
			Tx[1] = (byte)fmt;
			Send(a, Func.TARGET_STATUS, 2);
		}

		public ReplyResult TargetStatus_WaitReply(byte a, byte nbyte, TargetStatus2Data d)
		{
			// The reply is 7 + nbyte bytes: status, the six header bytes FillStatus reads from
			// index 1, then nbyte data bytes placed at d.Data[0].
			ReplyResult r = Receive(a, Func.TARGET_STATUS, 7 + nbyte);
			if (r != ReplyResult.OK) return r;
			d.DataType = (int)StatusDataFormat.StatusData;
			FillStatus(d, 1, 0, nbyte);
			return r;
		}

		public void TargetStatus2_Request(byte a, ushort ofs, byte nbyte, StatusDataFormat fmt)
		{
			Put16(Tx, 0, ofs);
			Tx[2] = nbyte;
			Tx[3] = (byte)fmt;
			Send(a, Func.TARGET_STATUS2, 4);
		}

		public ReplyResult TargetStatus2_WaitReply(byte a, ushort ofs, byte nbyte, TargetStatus2Data d)
		{
			// The reply holds status, the echoed offset (2) and the data type (1), then the
			// FillStatus block from 4, giving 1 + 2 + 1 + 6 = 10 bytes before the data. A wrong
			// offset echo returns ERROR_TARGET_READBACK without touching d.
			ReplyResult r = Receive(a, Func.TARGET_STATUS2, 10 + nbyte);
			if (r != ReplyResult.OK) return r;
			if (Get16(Rx, 1) != ofs) return ReplyResult.ERROR_TARGET_READBACK;
			d.DataType = Rx[3];
			FillStatus(d, 4, ofs, nbyte);
			return r;
		}

		/// <summary> [UL][alarm:2][machine:2][tracing][data] at Rx[p] into d, data at offset ofs </summary>
		private void FillStatus(TargetStatus2Data d, int p, int ofs, int nbyte)
		{
			d.UserLevel = Rx[p];
			d.AlarmCode = Get16(Rx, p + 1);
			d.MachineStatus = Get16(Rx, p + 3);
			d.TracingStatus = (TargetStatus2Data.TracingStatusType)Rx[p + 5];
			// d.Data grows to ofs + nbyte and keeps its old contents, so windows read at different
			// offsets build one image. With a 64-byte Data, ofs 100 and nbyte 20, a new 120-byte
			// array gets the old 64 bytes, and bytes 100 to 119 come from this reply.
			if (d.Data == null || d.Data.Length < ofs + nbyte)
			{
				byte[] data = new byte[ofs + nbyte];
				if (d.Data != null) Array.Copy(d.Data, data, d.Data.Length);
				d.Data = data;
			}
			Array.Copy(Rx, p + 6, d.Data, ofs, nbyte);
		}

		public void TargetStatusPreset_Request(byte a, byte nbyte, byte[] data)
		{
			Reserve(1 + nbyte);
			Tx[0] = nbyte;
			// data supplies nbyte bytes from its start.
			Array.Copy(data, 0, Tx, 1, nbyte);
			Send(a, Func.TARGET_STATUS_PRESET, 1 + nbyte);
		}

		public ReplyResult TargetStatusPreset_WaitReply(byte a, byte nbyte)
		{
			ReplyResult r = Receive(a, Func.TARGET_STATUS_PRESET, 2);
			// The target echoes the byte count at Rx[1]; a mismatch is reported as
			// ERROR_TARGET_READBACK.
			if (r == ReplyResult.OK && Rx[1] != nbyte) return ReplyResult.ERROR_TARGET_READBACK;
			return r;
		}

		public void TargetStatusPreset2_Request(byte a, byte nbyte, byte type, byte[] data, ushort ofs)
		{
			Reserve(4 + nbyte);
			Tx[0] = type;
			Put16(Tx, 1, ofs);
			Tx[3] = nbyte;
			// Unlike the first preset, data is read at ofs, the same offset sent to the target, so
			// data is expected to be the whole status image.
			Array.Copy(data, ofs, Tx, 4, nbyte);
			Send(a, Func.TARGET_STATUS_PRESET2, 4 + nbyte);
		}

		public ReplyResult TargetStatusPreset2_WaitReply(byte a, byte nbyte)
		{
			ReplyResult r = Receive(a, Func.TARGET_STATUS_PRESET2, 2);
			if (r == ReplyResult.OK && Rx[1] != nbyte) return ReplyResult.ERROR_TARGET_READBACK;
			return r;
		}

		public void SetUserLevel_Request(byte a, byte ul, string pwd, ushort seed)
		{
			Tx[0] = ul;
			Put16(Tx, 1, seed);
			// The password field is cleared because Tx still holds bytes from earlier requests.
			// The ASCII password is cut to UL_PWD_LEN bytes, a shorter one is padded with zeros,
			// and null is sent as all zeros.
			Array.Clear(Tx, 3, UL_PWD_LEN);
			byte[] p = Encoding.ASCII.GetBytes(pwd ?? "");
			Array.Copy(p, 0, Tx, 3, Math.Min(p.Length, UL_PWD_LEN));
			Send(a, Func.SET_USER_LEVEL, 3 + UL_PWD_LEN);
		}

		public ReplyResult SetUserLevel_WaitReply(byte a)
		{
			return Receive(a, Func.SET_USER_LEVEL, 1);
		}

		public void TargetCmd_Request(byte a, byte cmd, byte[] data, byte len)
		{
			Reserve(2 + len);
			Tx[0] = cmd;
			Tx[1] = len;
			Array.Copy(data, 0, Tx, 2, len);
			Send(a, Func.TARGET_CMD, 2 + len);
		}

		public ReplyResult TargetCmd_WaitReply(byte a, byte cmd, int add_ms, out byte[] res, byte len)
		{
			// res is always a new array of len bytes and stays all zeros unless the reply is OK
			// and echoes cmd at Rx[1].
			res = new byte[len];
			ReplyResult r = Receive(a, Func.TARGET_CMD, 2 + len, add_ms);
			if (r != ReplyResult.OK) return r;
			if (Rx[1] != cmd) return ReplyResult.ERROR_TARGET_READBACK;
			Array.Copy(Rx, 2, res, 0, len);
			return r;
		}

		public void GetULChallenge_Request(byte a, byte ul, UlChallengeType t)
		{
			Tx[0] = ul;
			Tx[1] = (byte)t;
			Send(a, Func.GET_UL_CHALLENGE, 2);
		}

		public ReplyResult GetULChallenge_WaitReply(byte a, UlChallengeType t, int add_ms, out byte[] nonce, out byte[] salt)
		{
			nonce = null;
			salt = null;
			// The reply holds status, the echoed challenge type, the nonce and the salt. nonce and
			// salt stay null on any failure, including a type mismatch.
			ReplyResult r = Receive(a, Func.GET_UL_CHALLENGE, 2 + UL_NONCE_LEN + UL_SALT_LEN, add_ms);
			if (r != ReplyResult.OK) return r;
			if (Rx[1] != (byte)t) return ReplyResult.ERROR_UL_CHALLENGE_TYPE;
			nonce = new byte[UL_NONCE_LEN];
			salt = new byte[UL_SALT_LEN];
			Array.Copy(Rx, 2, nonce, 0, UL_NONCE_LEN);
			Array.Copy(Rx, 2 + UL_NONCE_LEN, salt, 0, UL_SALT_LEN);
			return r;
		}

		public void SetULToken_Request(byte a, byte[] token)
		{
			if (token.Length != UL_TOKEN_LEN) throw new ArgumentException("UL token must be 32 byte");
			// The token is the whole payload, copied into Tx from index 0.
			Array.Copy(token, Tx, UL_TOKEN_LEN);
			Send(a, Func.SET_UL_TOKEN, UL_TOKEN_LEN);
		}

		public ReplyResult SetULToken_WaitReply(byte a, int add_ms, out byte ul)
		{
			ReplyResult r = Receive(a, Func.SET_UL_TOKEN, 2, add_ms);
			// The level at Rx[1] is returned only on success; otherwise ul is 0.
			ul = r == ReplyResult.OK ? Rx[1] : (byte)0;
			return r;
		}

		public void TargetRtInfo_Request(byte a, byte start, byte n) { Tx[0] = start; Tx[1] = n; Send(a, Func.TARGET_RT_INFO, 2); }

		public ReplyResult TargetRtInfo_WaitReply(byte a, byte start, byte n, TaskRtInfo[] rt)
		{
			// Each task record is 6 bytes (period, last and max length as u16) after status and
			// the echoed start and count, so n = 4 gives 3 + 24 = 27 bytes.
			ReplyResult r = Receive(a, Func.TARGET_RT_INFO, 3 + 6 * n);
			if (r != ReplyResult.OK) return r;
			if (Rx[1] != start || Rx[2] != n) return ReplyResult.ERROR_TARGET_READBACK;
			for (int i = 0; i < n; i++)
			{
				// rt is indexed from start and must hold start + n entries; missing entries are
				// created. This reply leaves the stack fields untouched.
				TaskRtInfo t = rt[start + i] ?? (rt[start + i] = new TaskRtInfo());
				t.TaskPeriod = Get16(Rx, 3 + 6 * i);
				t.TaskLastLen = Get16(Rx, 5 + 6 * i);
				t.TaskMaxLen = Get16(Rx, 7 + 6 * i);
			}
			return r;
		}

		public void TargetRtInfo2_Request(byte a, byte start, byte n) { Tx[0] = start; Tx[1] = n; Send(a, Func.TARGET_RT_INFO2, 2); }

		public ReplyResult TargetRtInfo2_WaitReply(byte a, byte start, byte n, TaskRtInfo[] rt)
		{
			ReplyResult r = Receive(a, Func.TARGET_RT_INFO2, 3 + 20 * n);
			if (r != ReplyResult.OK) return r;
			if (Rx[1] != start || Rx[2] != n) return ReplyResult.ERROR_TARGET_READBACK;
			for (int i = 0; i < n; i++)
			{
				TaskRtInfo t = rt[start + i] ?? (rt[start + i] = new TaskRtInfo());
				// The layout holds five u32 per task, with task i at 3 + 20*i, so the second task
				// (i = 1) occupies bytes 23 to 42.
				int p = 3 + 20 * i;
				t.TaskPeriod = Get32(Rx, p);
				t.TaskLastLen = Get32(Rx, p + 4);
				t.TaskMaxLen = Get32(Rx, p + 8);
				t.StackUsage = Get32(Rx, p + 12);
				t.StackSize = Get32(Rx, p + 16);
			}
			return r;
		}

		#endregion

		#region --- modbus registers ---

		public void ReadHoldingRequest(byte a, ushort reg, byte nregs)
		{
			Put16(Tx, 0, reg);
			Tx[2] = nregs;
			// The count is one byte, so one request covers at most 255 registers.
			Send(a, Func.READ_HOLDING, 3);
		}

		public ReplyResult ReadHoldingWaitReply(byte a, ushort reg, out ushort v)
		{
			// The one-register form goes through the array overload; v is 0 when the reply fails.
			ushort[] values = new ushort[1];
			ReplyResult r = ReadHoldingWaitReply(a, reg, 1, values);
			v = values[0];
			return r;
		}

		public ReplyResult ReadHoldingWaitReply(byte a, ushort reg, byte nregs, ushort[] v)
		{
			// The reply holds status, the echoed register (2) and count (1), then nregs big-endian
			// values from 4; v must hold nregs entries.
			ReplyResult r = Receive(a, Func.READ_HOLDING, 4 + 2 * nregs);
			if (r != ReplyResult.OK) return r;
			if (Get16(Rx, 1) != reg || Rx[3] != nregs) return ReplyResult.ERROR_TARGET_READBACK;
			for (int i = 0; i < nregs; i++) v[i] = Get16(Rx, 4 + 2 * i);
			return r;
		}

		public void PresetSingleRegRequest(byte a, ushort reg, ushort value)
		{
			Put16(Tx, 0, reg);
			Put16(Tx, 2, value);
			Send(a, Func.PRESET_SINGLE_REG, 4);
		}

		public ReplyResult PresetSingleRegWaitReply(byte a, ushort reg, ushort value, int add_ms)
		{
			ReplyResult r = Receive(a, Func.PRESET_SINGLE_REG, 5, add_ms);
			// Both the register and the written value must come back; any difference gives
			// ERROR_TARGET_READBACK.
			if (r == ReplyResult.OK && (Get16(Rx, 1) != reg || Get16(Rx, 3) != value)) return ReplyResult.ERROR_TARGET_READBACK;
			return r;
		}

		public void WriteRegsRequest(byte a, ushort reg, byte nregs, ushort[] values)
		{
			Put16(Tx, 0, reg);
			Tx[2] = nregs;
			for (int i = 0; i < nregs; i++) Put16(Tx, 3 + 2 * i, values[i]);
			// The payload is the first register, the count, then the values at 3 + 2*i; values
			// must hold nregs entries.
			Send(a, Func.WRITE_REGS, 3 + 2 * nregs);
		}

		public ReplyResult WriteRegsWaitReply(byte a, ushort reg, byte nregs, uint add_ms)
		{
			ReplyResult r = Receive(a, Func.WRITE_REGS, 4, (int)add_ms);
			// The reply echoes the register and the count only, not the values.
			if (r == ReplyResult.OK && (Get16(Rx, 1) != reg || Rx[3] != nregs)) return ReplyResult.ERROR_TARGET_READBACK;
			return r;
		}

		public void WriteRegRequest(byte a, ushort reg, ushort value)
		{
			WriteRegsRequest(a, reg, 1, new ushort[] { value });
		}

		public ReplyResult WriteRegWaitReply(byte a, ushort reg, uint add_ms)
		{
			return WriteRegsWaitReply(a, reg, 1, add_ms);
		}

		#endregion

		#region --- parameters and lists ---

		/// <summary> Length of a parameter record of the given kind </summary>
		private static int ParRecordLen(byte kind, int vlen)
		{
			// Each selected value field takes vlen bytes and the access field takes 3 (access byte
			// plus 16-bit attributes). With vlen 4, VALUE|ACCESS gives 7 and all five bits give
			// 19.
			int n = 0;
			if ((kind & PAR_INFO_VALUE) != 0) n += vlen;
			if ((kind & PAR_INFO_MIN) != 0) n += vlen;
			if ((kind & PAR_INFO_MAX) != 0) n += vlen;
			if ((kind & PAR_INFO_DEFAULT) != 0) n += vlen;
			if ((kind & PAR_INFO_ACCESS) != 0) n += 3;
			return n;
		}

		private void ParamReadRequest(byte func, byte a, byte kind, ushort first, byte n, byte table)
		{
			// The request holds the info kind, the first parameter (2), the count and the table.
			Tx[0] = kind;
			Put16(Tx, 1, first);
			Tx[3] = n;
			Tx[4] = table;
			Send(a, func, 5);
		}

		private ReplyResult ParamReadReply(byte func, int vlen, byte a, byte kind, ushort first, byte n, ParamData[] data)
		{
			int rec = ParRecordLen(kind, vlen);
			// The reply holds status, the echoed first parameter (2) and count, the table byte at
			// 4, then n records of rec bytes each.
			ReplyResult r = Receive(a, func, 5 + rec * n);
			if (r != ReplyResult.OK) return r;
			if (Get16(Rx, 1) != first || Rx[3] != n) return ReplyResult.ERROR_PAR_READBACK_NUMBER;
			for (int i = 0; i < n; i++)
			{
				// data is indexed by parameter number and data[first + i] must already exist;
				// unlike the task info replies, missing entries are not created.
				ParamData d = data[first + i];
				int p = 5 + rec * i;
				// Reads one vlen-byte value at p and advances p, so fields arrive in the order
				// value, min, max, default. Fields not in kind keep their old values.
				uint next() { uint v = vlen == 2 ? Get16(Rx, p) : Get32(Rx, p); p += vlen; return v; }
				if ((kind & PAR_INFO_VALUE) != 0) d.Value = next();
				if ((kind & PAR_INFO_MIN) != 0) d.Min = next();
				if ((kind & PAR_INFO_MAX) != 0) d.Max = next();
				if ((kind & PAR_INFO_DEFAULT) != 0) d.Default = next();
				if ((kind & PAR_INFO_ACCESS) != 0) { d.Access = Rx[p]; d.Attribs = Get16(Rx, p + 1); }
				// Every record takes the table byte of the reply.
				d.Table = Rx[4];
				d.Valid = true;
			}
			return r;
		}

		public void Param16_ReadData_Request(byte a, byte info_kind, ushort first, byte n, byte table)
		{
			ParamReadRequest(Func.PARAM16_READ_DATA, a, info_kind, first, n, table);
		}

		public ReplyResult Param16_ReadData_WaitReply(byte a, byte info_kind, ushort first, byte n, ParamData[] data)
		{
			// The 16 and 32-bit reads differ only in function code and value width (2 or 4).
			return ParamReadReply(Func.PARAM16_READ_DATA, 2, a, info_kind, first, n, data);
		}

		public void Param32_ReadData_Request(byte a, byte info_kind, ushort first, byte n, byte table)
		{
			ParamReadRequest(Func.PARAM32_READ_DATA, a, info_kind, first, n, table);
		}

		public ReplyResult Param32_ReadData_WaitReply(byte a, byte info_kind, ushort first, byte n, ParamData[] data)
		{
			return ParamReadReply(Func.PARAM32_READ_DATA, 4, a, info_kind, first, n, data);
		}

		public void Param16_WriteValue_Request(byte a, ushort par, ushort value, bool save_all, byte table)
		{
			Put16(Tx, 0, par);
			Put16(Tx, 2, value);
			// save_all goes on the wire as 0 or 1.
			Tx[4] = (byte)(save_all ? 1 : 0);
			Tx[5] = table;
			Send(a, Func.PARAM16_WRITE_VALUE, 6);
		}

		public ReplyResult Param16_WriteValue_WaitReply(byte a, ushort par, out ushort rb)
		{
			ReplyResult r = Receive(a, Func.PARAM16_WRITE_VALUE, 5);
			// The reply holds status, the echoed parameter, then the value the target now holds.
			// rb is read whatever r is, so it means something only on OK.
			rb = Get16(Rx, 3);
			if (r == ReplyResult.OK && Get16(Rx, 1) != par) return ReplyResult.ERROR_PAR_READBACK_NUMBER;
			return r;
		}

		public void Param32_WriteValue_Request(byte a, ushort par, uint value, bool save_all, byte table)
		{
			Put16(Tx, 0, par);
			Put32(Tx, 2, value);
			Tx[6] = (byte)(save_all ? 1 : 0);
			Tx[7] = table;
			Send(a, Func.PARAM32_WRITE_VALUE, 8);
		}

		public ReplyResult Param32_WriteValue_WaitReply(byte a, ushort par, out uint rb)
		{
			ReplyResult r = Receive(a, Func.PARAM32_WRITE_VALUE, 7);
			// Same as the 16-bit form, with a 32-bit readback at 3.
			rb = Get32(Rx, 3);
			if (r == ReplyResult.OK && Get16(Rx, 1) != par) return ReplyResult.ERROR_PAR_READBACK_NUMBER;
			return r;
		}

		public void ListCmd_Request(byte a, byte list_n, byte cmd, bool is16)
		{
			Tx[0] = list_n;
			Tx[1] = cmd;
			Tx[2] = (byte)(is16 ? 1 : 0);
			Send(a, Func.LIST_CMD, 3);
		}

		public ReplyResult ListCmd_WaitReply(byte a, byte list_n, byte cmd, bool is16, out ushort data)
		{
			ReplyResult r = Receive(a, Func.LIST_CMD, 5);
			// The reply echoes list and command at 1 and 2 and carries one 16-bit result at 3;
			// data is read whatever r is.
			data = Get16(Rx, 3);
			if (r == ReplyResult.OK && (Rx[1] != list_n || Rx[2] != cmd)) return ReplyResult.ERROR_LIST_READBACK_NUMBER;
			return r;
		}

		public void List16_ReadData_Request(byte a, byte list_n, ushort n_record, ushort nbyte)
		{
			Tx[0] = list_n;
			Put16(Tx, 1, n_record);
			Put16(Tx, 3, nbyte);
			Send(a, Func.LIST16_READ_DATA, 5);
		}

		public ReplyResult List16_ReadData_WaitReply(byte a, byte list_n, ushort n_record, ushort nbyte, byte[] buffer)
		{
			// The reply holds status, the echoed list (1) and record number (2), then nbyte bytes;
			// buffer must hold nbyte.
			ReplyResult r = Receive(a, Func.LIST16_READ_DATA, 4 + nbyte);
			if (r != ReplyResult.OK) return r;
			if (Rx[1] != list_n || Get16(Rx, 2) != n_record) return ReplyResult.ERROR_LIST_READBACK_NUMBER;
			Array.Copy(Rx, 4, buffer, 0, nbyte);
			return r;
		}

		public void List8_ReadData_Request(byte a, byte list_n, byte n_record, ushort nbyte)
		{
			Tx[0] = list_n;
			Tx[1] = n_record;
			Put16(Tx, 2, nbyte);
			Send(a, Func.LIST8_READ_DATA, 4);
		}

		public ReplyResult List8_ReadData_WaitReply(byte a, byte list_n, byte n_record, ushort nbyte, byte[] buffer)
		{
			// Same as List16 with an 8-bit record number, so the data starts at 3.
			ReplyResult r = Receive(a, Func.LIST8_READ_DATA, 3 + nbyte);
			if (r != ReplyResult.OK) return r;
			if (Rx[1] != list_n || Rx[2] != n_record) return ReplyResult.ERROR_LIST_READBACK_NUMBER;
			Array.Copy(Rx, 3, buffer, 0, nbyte);
			return r;
		}

		#endregion

		#region --- non volatile memory ---

		public void NvCmd_Request(byte a, byte cmd) { Tx[0] = cmd; Send(a, Func.NV_CMD, 1); }

		public ReplyResult NvCmd_WaitReply(byte a, byte cmd, out byte d1, out byte d2)
		{
			ReplyResult r = Receive(a, Func.NV_CMD, 4);
			// d1 and d2 come from bytes 2 and 3 whatever r is.
			d1 = Rx[2];
			d2 = Rx[3];
			if (r == ReplyResult.OK && Rx[1] != cmd) return ReplyResult.ERROR_TARGET_READBACK;
			return r;
		}

		public void NvDump_Request(byte a, uint addr, ushort nbyte)
		{
			// The request holds a 32-bit address and a 16-bit byte count.
			Put32(Tx, 0, addr);
			Put16(Tx, 4, nbyte);
			Send(a, Func.NV_DUMP, 6);
		}

		public ReplyResult NvDump_WaitReply(byte a, ushort nbyte, byte[] buffer)
		{
			ReplyResult r = Receive(a, Func.NV_DUMP, 1 + nbyte);
			// buffer is written only when the reply is OK.
			if (r == ReplyResult.OK) Array.Copy(Rx, 1, buffer, 0, nbyte);
			return r;
		}

		public void NvRestore_Request(byte a, uint addr, ushort nbyte, byte[] buffer)
		{
			Reserve(6 + nbyte);
			Put32(Tx, 0, addr);
			Put16(Tx, 4, nbyte);
			Array.Copy(buffer, 0, Tx, 6, nbyte);
			Send(a, Func.NV_RESTORE, 6 + nbyte);
		}

		public ReplyResult NvRestore_WaitReply(byte a) { return Receive(a, Func.NV_RESTORE, 1); }

		#endregion

		#region --- memory and variables ---

		public void MemoryRead_Request(byte a, uint n, MemoryAccessSize[] sizes, uint[] addrs)
		{
			// Each item is 5 bytes (size code plus 32-bit address) after a count byte.
			Reserve(1 + 5 * (int)n);
			Tx[0] = (byte)n;
			for (int i = 0; i < n; i++)
			{
				Tx[1 + 5 * i] = (byte)sizes[i];
				Put32(Tx, 2 + 5 * i, addrs[i]);
			}
			Send(a, Func.MEMORY_READ, 1 + 5 * (int)n);
		}

		public void MemoryRead_Request(byte a, MemoryAccessSize size, uint addr)
		{
			MemoryRead_Request(a, 1, new[] { size }, new[] { addr });
		}

		private ReplyResult ValuesReply(byte func, byte a, uint n, MemoryAccessSize[] sizes, object[] values)
		{
			// The reply length is one status byte plus the item sizes, so u8, u32, u16 give 1 + 1
			// + 4 + 2 = 8. Values are unpacked in request order, so sizes must match the request.
			int len = 1;
			for (int i = 0; i < n; i++) len += SizeOf(sizes[i]);
			ReplyResult r = Receive(a, func, len);
			if (r != ReplyResult.OK) return r;
			int p = 1;
			for (int i = 0; i < n; i++)
			{
				values[i] = Box(GetValue(Rx, p, sizes[i]), sizes[i]);
				p += SizeOf(sizes[i]);
			}
			return r;
		}

		public ReplyResult MemoryRead_WaitReply(byte a, uint n, MemoryAccessSize[] sizes, object[] values)
		{
			return ValuesReply(Func.MEMORY_READ, a, n, sizes, values);
		}

		public ReplyResult MemoryRead_WaitReply(byte a, MemoryAccessSize size, out object value)
		{
			object[] v = new object[1];
			ReplyResult r = ValuesReply(Func.MEMORY_READ, a, 1, new[] { size }, v);
			value = v[0];
			return r;
		}

		public void MemoryWrite_Request(byte a, MemoryAccessSize size, uint addr, object value)
		{
			// The frame is the size code, the 32-bit address and a value of SizeOf(size) bytes, so
			// a u32 write sends 9 bytes.
			Tx[0] = (byte)size;
			Put32(Tx, 1, addr);
			PutValue(Tx, 5, size, Unbox(value));
			Send(a, Func.MEMORY_WRITE, 5 + SizeOf(size));
		}

		public ReplyResult MemoryWrite_WaitReply(byte a, MemoryAccessSize size, object value, ref object readback)
		{
			ReplyResult r = Receive(a, Func.MEMORY_WRITE, 1 + SizeOf(size));
			if (r != ReplyResult.OK) return r;
			ulong rb = GetValue(Rx, 1, size);
			readback = Box(rb, size);
			// The sent value is cut to the access size before comparing; u16 gives mask 0xFFFF.
			// u64 needs its own mask because C# takes a ulong shift count modulo 64, so 1UL << 64
			// would be 1 and the mask 0.
			ulong mask = size == MemoryAccessSize.u64 ? ulong.MaxValue : (1UL << (8 * SizeOf(size))) - 1;
			// readback is set before this check, so the caller sees the target's value even on
			// ERROR_MEMWRITE_READBACK.
			if (rb != (Unbox(value) & mask)) return ReplyResult.ERROR_MEMWRITE_READBACK;
			return r;
		}

		public void VarRead_Request(byte a, uint n, MemoryAccessSize[] sizes, ushort[] ids)
		{
			// Items are 3 bytes: the size code and a 16-bit variable ID.
			Reserve(1 + 3 * (int)n);
			Tx[0] = (byte)n;
			for (int i = 0; i < n; i++)
			{
				Tx[1 + 3 * i] = (byte)sizes[i];
				Put16(Tx, 2 + 3 * i, ids[i]);
			}
			Send(a, Func.VAR_READ, 1 + 3 * (int)n);
		}

		public ReplyResult VarRead_WaitReply(byte a, uint n, MemoryAccessSize[] sizes, object[] values)
		{
			return ValuesReply(Func.VAR_READ, a, n, sizes, values);
		}

		#endregion

		#region --- tracing and logger ---

		private void TracingSetup(byte func, int pretrig_len, byte a, byte trig_cond, byte trig_ch, bool trig_fp, bool trig_signed,
			MemoryAccessSize[] sizes, uint pretrig, byte decim, uint[] addrs, object trig_value)
		{
			// The layout is trigger condition, channel, flag byte (bit 0 floating point, bit 1
			// signed), pretrigger of pretrig_len bytes, decimation, TRACE_CHANNELS size codes,
			// TRACE_CHANNELS 32-bit addresses, then an 8-byte trigger value. p + 8 is the final
			// length.
			int p = 0;
			Tx[p++] = trig_cond;
			Tx[p++] = trig_ch;
			Tx[p++] = (byte)((trig_fp ? 1 : 0) | (trig_signed ? 2 : 0));
			if (pretrig_len == 2) Put16(Tx, p, pretrig); else Put32(Tx, p, pretrig);
			p += pretrig_len;
			Tx[p++] = decim;
			// Channels beyond the given arrays are filled with size u8 and address 0xFFFFFFFF.
			for (int i = 0; i < TRACE_CHANNELS; i++) Tx[p++] = (byte)(i < sizes.Length ? sizes[i] : MemoryAccessSize.u8);
			for (int i = 0; i < TRACE_CHANNELS; i++, p += 4) Put32(Tx, p, i < addrs.Length ? addrs[i] : 0xFFFFFFFF);
			// A null trigger value is sent as zero; otherwise its bits from Unbox go out
			// big-endian in 8 bytes.
			PutValue(Tx, p, MemoryAccessSize.u64, trig_value == null ? 0 : Unbox(trig_value));
			Send(a, func, p + 8);
		}

		public void TracingSetup_Request(byte a, byte trig_cond, byte trig_ch, bool trig_fp, bool trig_signed, MemoryAccessSize[] sizes,
			ushort pretrig, byte decim, uint[] addrs, object trig_value)
		{
			// 16-bit pretrigger form; TracingSetup32 sends it as 32 bits.
			TracingSetup(Func.TRACING_SETUP, 2, a, trig_cond, trig_ch, trig_fp, trig_signed, sizes, pretrig, decim, addrs, trig_value);
		}

		public ReplyResult TracingSetup_WaitReply(byte a) { return Receive(a, Func.TRACING_SETUP, 1); }

		public void TracingSetup32_Request(byte a, byte trig_cond, byte trig_ch, bool trig_fp, bool trig_signed, MemoryAccessSize[] sizes,
			uint pretrig, byte decim, uint[] addrs, object trig_value)
		{
			TracingSetup(Func.TRACING_SETUP32, 4, a, trig_cond, trig_ch, trig_fp, trig_signed, sizes, pretrig, decim, addrs, trig_value);
		}

		public ReplyResult TracingSetup32_WaitReply(byte a) { return Receive(a, Func.TRACING_SETUP32, 1); }

		public void TracingCtrl_Request(byte a, byte ctr) { Tx[0] = ctr; Send(a, Func.TRACING_CTRL, 1); }

		public ReplyResult TracingCtrl_WaitReply(byte a, out byte st)
		{
			ReplyResult r = Receive(a, Func.TRACING_CTRL, 2);
			// st is read whatever r is.
			st = Rx[1];
			return r;
		}

		public void TracingDownload_Request(byte a, ushort start, ushort n, bool clear)
		{
			Put16(Tx, 0, start);
			Put16(Tx, 2, n);
			Tx[4] = (byte)(clear ? 1 : 0);
			Send(a, Func.TRACING_DOWNLOAD, 5);
		}

		public ReplyResult TracingDownload_WaitReply(byte a, ushort nbytes, byte[] raw, uint ofs)
		{
			ReplyResult r = Receive(a, Func.TRACING_DOWNLOAD, 1 + nbytes);
			// raw must have room for nbytes from ofs; nothing is copied on failure.
			if (r == ReplyResult.OK) Array.Copy(Rx, 1, raw, ofs, nbytes);
			return r;
		}

		public void TracingDownload32_Request(byte a, uint start, uint n, bool clear)
		{
			// Same as the 16-bit download with 32-bit start and count, so the clear flag moves to
			// byte 8.
			Put32(Tx, 0, start);
			Put32(Tx, 4, n);
			Tx[8] = (byte)(clear ? 1 : 0);
			Send(a, Func.TRACING_DOWNLOAD32, 9);
		}

		public ReplyResult TracingDownload32_WaitReply(byte a, ushort nbytes, byte[] raw, uint ofs)
		{
			ReplyResult r = Receive(a, Func.TRACING_DOWNLOAD32, 1 + nbytes);
			if (r == ReplyResult.OK) Array.Copy(Rx, 1, raw, ofs, nbytes);
			return r;
		}

		public void LoggerSetup_Request(byte a, byte task, byte decim, MemoryAccessSize[] sizes, uint[] addrs)
		{
			// Unlike MemoryRead, all sizes come first and the addresses after them. With n = 2,
			// sizes sit at 3 and 4 and addresses at 5 and 9, giving a 13-byte frame; addrs must
			// hold as many entries as sizes.
			int n = sizes.Length;
			Reserve(3 + 5 * n);
			Tx[0] = task;
			Tx[1] = decim;
			Tx[2] = (byte)n;
			for (int i = 0; i < n; i++)
			{
				Tx[3 + i] = (byte)sizes[i];
				Put32(Tx, 3 + n + 4 * i, addrs[i]);
			}
			Send(a, Func.LOGGER_SETUP, 3 + 5 * n);
		}

		public ReplyResult LoggerSetup_WaitReply(byte a, out byte sample_size, out uint n_samples)
		{
			ReplyResult r = Receive(a, Func.LOGGER_SETUP, 6);
			// The sample size comes from byte 1 and the sample count from bytes 2 to 5, whatever r
			// is.
			sample_size = Rx[1];
			n_samples = Get32(Rx, 2);
			return r;
		}

		public void LoggerCtrl_Request(byte a, byte ctr) { Tx[0] = ctr; Send(a, Func.LOGGER_CTRL, 1); }

		public ReplyResult LoggerCtrl_WaitReply(byte a, out byte st)
		{
			ReplyResult r = Receive(a, Func.LOGGER_CTRL, 2);
			st = Rx[1];
			return r;
		}

		public void LoggerDownload_Request(byte a, uint ack_sample, uint n_samples_req)
		{
			Put32(Tx, 0, ack_sample);
			Put32(Tx, 4, n_samples_req);
			Send(a, Func.LOGGER_DOWNLOAD, 8);
		}

		public ReplyResult LoggerDownload_WaitReply(byte a, byte[] raw, uint n_bytes_req, out ushort n_bytes_recv, out uint total)
		{
			// The reply holds status, a count of data bytes (2), a running total (4) and data from
			// 7; its expected length is set by n_bytes_req.
			ReplyResult r = Receive(a, Func.LOGGER_DOWNLOAD, 7 + (int)n_bytes_req);
			n_bytes_recv = 0;
			total = 0;
			if (r != ReplyResult.OK) return r;
			// The count is clamped to n_bytes_req so the copy stays inside the data the reply was
			// sized for; a reported 300 with 256 requested copies 256.
			n_bytes_recv = (ushort)Math.Min(Get16(Rx, 1), n_bytes_req);
			total = Get32(Rx, 3);
			Array.Copy(Rx, 7, raw, 0, n_bytes_recv);
			return r;
		}

		#endregion

		#region --- bootloader ---

		/// <summary>
		/// The code goes out as one byte; switching the local channel is the separate
		/// ChangeBaudrate call.
		/// </summary>
		public void BTL_ChangeBauds_Req(byte a, BAUDRATE_CODE c) { Tx[0] = (byte)c; Send(a, Func.BTL_CHANGE_BAUDS, 1); }

		public ReplyResult BTL_ChangeBauds_WaitReply(byte a) { return Receive(a, Func.BTL_CHANGE_BAUDS, 1); }

		public void BTL_StartDownload_Req(byte a, ushort buffer_16bit_len, uint total_16bit_len)
		{
			Put16(Tx, 0, buffer_16bit_len);
			Put32(Tx, 2, total_16bit_len);
			Send(a, Func.BTL_START_DOWNLOAD, 6);
		}

		public ReplyResult BTL_StartDownload_WaitReply(byte a, uint erase_timeout_ms)
		{
			// erase_timeout_ms is passed to the channel as extra wait for this reply.
			return Receive(a, Func.BTL_START_DOWNLOAD, 1, (int)erase_timeout_ms);
		}

		public void BTL_SendData_Req(byte a, uint flash_addr, byte[] data, uint offs, ushort len)
		{
			// The flash address takes 4 bytes when BtlCmdExt is set, else 2 (Put16 keeps its low
			// 16 bits). Then come the length and the data from data[offs], so 2-byte addresses and
			// len 64 give a 68-byte frame.
			int alen = BtlCmdExt ? 4 : 2;
			Reserve(alen + 2 + len);
			if (BtlCmdExt) Put32(Tx, 0, flash_addr); else Put16(Tx, 0, flash_addr);
			Put16(Tx, alen, len);
			Array.Copy(data, offs, Tx, alen + 2, len);
			Send(a, Func.BTL_SEND_DATA, alen + 2 + len);
		}

		public ReplyResult BTL_SendData_WaitReply(byte a, out ushort n)
		{
			ReplyResult r = Receive(a, Func.BTL_SEND_DATA, 3);
			// n is read whatever r is.
			n = Get16(Rx, 1);
			return r;
		}

		public void BTL_ComputeCrc_Req(byte a) { Send(a, Func.BTL_COMPUTE_CRC, 0); }

		public ReplyResult BTL_ComputeCrc_WaitReply(byte a, ushort crc_time, out uint crc)
		{
			// crc_time is extra wait for the reply, and the CRC is read from byte 1 whatever r is.
			ReplyResult r = Receive(a, Func.BTL_COMPUTE_CRC, 5, crc_time);
			crc = Get32(Rx, 1);
			return r;
		}

		public void BTL_EndCmd_Req(byte a, byte fin_type) { Tx[0] = fin_type; Send(a, Func.BTL_END_CMD, 1); }

		public ReplyResult BTL_EndCmd_WaitReply(byte a, ushort end_time) { return Receive(a, Func.BTL_END_CMD, 1, end_time); }

		#endregion

		#region --- HIL packets ---

		/// <summary> HIL data bytes read per datagram </summary>
		private const int HIL_CHUNK = 128;

		/// <summary> Sends a HIL request; its header becomes the confirmation's header </summary>
		public ReplyResult Hil_Command_ReqCnf(Hil_Packet req, int timeout_ms = 100)
		{
			// The length is the 40-byte header plus the larger of ulLen and DataByteSize. Tx is
			// cleared over that length so bytes the packet does not map are sent as zero.
			int len = (int)Hil_Packet.HeaderByteSize + (int)Math.Max(req.tHeader.ulLen, (uint)req.DataByteSize);
			Reserve(len);
			Array.Clear(Tx, 0, len);
			// Both MapTo and mapTo write into the same bytes, so a packet that overrides either
			// one gets its data written.
			req.MapTo(Tx, 0);
			req.mapTo(Tx, 0);
			// HIL datagrams always use address 0.
			Send(0, Func.HIL_REQ_CNF, len);
			// The reply is status plus a 40-byte confirmation header, read into req. A non-zero
			// ulSta gives ERROR_TARGET_UNKNOWN even though the datagram itself succeeded.
			ReplyResult r = Receive(0, Func.HIL_REQ_CNF, 1 + (int)Hil_Packet.HeaderByteSize, timeout_ms);
			if (r != ReplyResult.OK) return r;
			req.UnmapHeader(Rx, 1);
			return req.tHeader.ulSta == 0 ? ReplyResult.OK : ReplyResult.ERROR_TARGET_UNKNOWN;
		}

		/// <summary> Reads the data of the confirmation whose header cnf holds </summary>
		public ReplyResult Hil_Command_GetData(Hil_Packet cnf)
		{
			int total = (int)cnf.tHeader.ulLen;
			// The buffer has at least DataByteSize bytes so UnmapData can read its fixed layout;
			// bytes past ulLen stay zero.
			byte[] data = new byte[Math.Max(total, cnf.DataByteSize)];
			// Data comes in chunks of up to 128 bytes, each request holding the packet ID (4),
			// offset (2) and count (1). ulLen 300 takes three datagrams at offsets 0, 128 and 256
			// with 128, 128 and 44 bytes. ulLen 0 sends nothing.
			for (int ofs = 0; ofs < total; ofs += HIL_CHUNK)
			{
				int n = Math.Min(HIL_CHUNK, total - ofs);
				Put32(Tx, 0, cnf.tHeader.ulId);
				Put16(Tx, 4, (uint)ofs);
				Tx[6] = (byte)n;
				Send(0, Func.HIL_GET_DATA, 7);
				ReplyResult r = Receive(0, Func.HIL_GET_DATA, 1 + n);
				// A failed chunk returns at once, and cnf's data is left unmapped.
				if (r != ReplyResult.OK) return r;
				Array.Copy(Rx, 1, data, ofs, n);
			}
			cnf.UnmapData(data, 0);
			cnf.unmapData(data, 0);
			return ReplyResult.OK;
		}

		#endregion
	}
}
