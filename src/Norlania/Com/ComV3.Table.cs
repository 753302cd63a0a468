namespace Norlania.Com
{
	public partial class ComV3
	{
		/// <summary>
		/// Function codes and payload layouts of the datagrams: the one table that ComV3 and the
		/// target answer. Frame: [addr][func][payload][CRC16] (see the channels). Multi-byte fields
		/// are big-endian. Every reply payload starts with R, the target's result (a ReplyResult
		/// below 256, 0 = OK); the reply has its full length whatever R is.
		/// Sizes: 1 = byte, 2 = u16, 4 = u32; xN = repeated N times.
		/// </summary>
		public static class Func
		{
			/// <summary> [reg:2][n:1] -> R [reg:2][n:1][value:2 xn] </summary>
			public const byte READ_HOLDING = 0x03;
			/// <summary> [reg:2][value:2] -> R [reg:2][value:2] </summary>
			public const byte PRESET_SINGLE_REG = 0x06;
			/// <summary> [reg:2][n:1][value:2 xn] -> R [reg:2][n:1] (WriteReg: n = 1) </summary>
			public const byte WRITE_REGS = 0x10;

			/// <summary> [] -> R [AplRel:2][AplRepo:4][AplCrc:4][flags:1] </summary>
			public const byte TARGET_CONF = 0x40;
			/// <summary> [] -> R [ProductID:2][BtlRel:2][BtlRepo:4][AplRel:2][AplRepo:4][AplCrc:4][flags:1][AplId:16 ASCII, NUL padded] </summary>
			public const byte TARGET_CONF2 = 0x41;
			/// <summary> [nbyte:1][fmt:1] -> R [UL:1][alarm:2][machine:2][tracing:1][data:nbyte] </summary>
			public const byte TARGET_STATUS = 0x42;
			/// <summary> [ofs:2][nbyte:1][fmt:1] -> R [ofs:2][fmt:1][UL:1][alarm:2][machine:2][tracing:1][data:nbyte] </summary>
			public const byte TARGET_STATUS2 = 0x43;
			/// <summary> [nbyte:1][data:nbyte] -> R [nbyte:1] </summary>
			public const byte TARGET_STATUS_PRESET = 0x44;
			/// <summary> [type:1][ofs:2][nbyte:1][data:nbyte] -> R [nbyte:1] </summary>
			public const byte TARGET_STATUS_PRESET2 = 0x45;
			/// <summary> [UL:1][seed:2][password:16 ASCII, NUL padded] -> R </summary>
			public const byte SET_USER_LEVEL = 0x46;
			/// <summary> [cmd:1][len:1][data:len] -> R [cmd:1][data:len] </summary>
			public const byte TARGET_CMD = 0x47;
			/// <summary> [UL:1][type:1] -> R [type:1][nonce:16][salt:16] </summary>
			public const byte GET_UL_CHALLENGE = 0x48;
			/// <summary> [token:32] -> R [UL:1] </summary>
			public const byte SET_UL_TOKEN = 0x49;
			/// <summary> [start:1][n:1] -> R [start:1][n:1][(period:2 lastlen:2 maxlen:2) xn] </summary>
			public const byte TARGET_RT_INFO = 0x4A;
			/// <summary> [start:1][n:1] -> R [start:1][n:1][(period:4 lastlen:4 maxlen:4 stackusage:4 stacksize:4) xn] </summary>
			public const byte TARGET_RT_INFO2 = 0x4B;

			/// <summary> [kind:1][first:2][n:1][table:1] -> R [first:2][n:1][table:1][record xn]; record: the
			/// fields selected by kind (PAR_INFO_*) in that order: value, min, max, default of 2 bytes, then access:1 attribs:2 </summary>
			public const byte PARAM16_READ_DATA = 0x50;
			/// <summary> as PARAM16_READ_DATA with values of 4 bytes </summary>
			public const byte PARAM32_READ_DATA = 0x51;
			/// <summary> [par:2][value:2][save_all:1][table:1] -> R [par:2][readback:2] </summary>
			public const byte PARAM16_WRITE_VALUE = 0x52;
			/// <summary> [par:2][value:4][save_all:1][table:1] -> R [par:2][readback:4] </summary>
			public const byte PARAM32_WRITE_VALUE = 0x53;
			/// <summary> [list:1][cmd:1][is16:1] -> R [list:1][cmd:1][data:2] </summary>
			public const byte LIST_CMD = 0x54;
			/// <summary> [list:1][record:2][nbyte:2] -> R [list:1][record:2][data:nbyte] </summary>
			public const byte LIST16_READ_DATA = 0x55;
			/// <summary> [list:1][record:1][nbyte:2] -> R [list:1][record:1][data:nbyte] </summary>
			public const byte LIST8_READ_DATA = 0x56;

			/// <summary> [cmd:1] -> R [cmd:1][data1:1][data2:1]; after QUERY_STATUS data1 is the erase state
			/// (0 idle, 1 in progress, 2 done, 3 error) and data2 its percent </summary>
			public const byte NV_CMD = 0x58;
			/// <summary> [addr:4][nbyte:2] -> R [data:nbyte] </summary>
			public const byte NV_DUMP = 0x59;
			/// <summary> [addr:4][nbyte:2][data:nbyte] -> R </summary>
			public const byte NV_RESTORE = 0x5A;

			/// <summary> [n:1][(size:1 addr:4) xn] -> R [values, each of its size] </summary>
			public const byte MEMORY_READ = 0x60;
			/// <summary> [size:1][addr:4][value:size] -> R [readback:size] </summary>
			public const byte MEMORY_WRITE = 0x61;
			/// <summary> [n:1][(size:1 id:2) xn] -> R [values, each of its size] </summary>
			public const byte VAR_READ = 0x62;

			/// <summary> [cond:1][ch:1][flags:1 (1=float 2=signed)][pretrig:2][decim:1][size:1 x8][addr:4 x8][trigger:8] -> R </summary>
			public const byte TRACING_SETUP = 0x64;
			/// <summary> as TRACING_SETUP with pretrig:4 </summary>
			public const byte TRACING_SETUP32 = 0x65;
			/// <summary> [ctrl:1 (1=start 2=stop, 0=query)] -> R [status:1] </summary>
			public const byte TRACING_CTRL = 0x66;
			/// <summary> [start:2][n:2][clear:1] -> R [data: n samples] </summary>
			public const byte TRACING_DOWNLOAD = 0x67;
			/// <summary> [start:4][n:4][clear:1] -> R [data: n samples] </summary>
			public const byte TRACING_DOWNLOAD32 = 0x68;
			/// <summary> [task:1][decim:1][n:1][size:1 xn][addr:4 xn] -> R [sample_size:1][n_samples:4] </summary>
			public const byte LOGGER_SETUP = 0x6A;
			/// <summary> [ctrl:1] -> R [status:1] </summary>
			public const byte LOGGER_CTRL = 0x6B;
			/// <summary> [ack_sample:4][n_samples:4] -> R [nbyte_sent:2][total_samples:4][data: nbyte asked] </summary>
			public const byte LOGGER_DOWNLOAD = 0x6C;

			/// <summary> [BAUDRATE_CODE:1] -> R </summary>
			public const byte BTL_CHANGE_BAUDS = 0x70;
			/// <summary> [buffer_16bit_len:2][total_16bit_len:4] -> R </summary>
			public const byte BTL_START_DOWNLOAD = 0x71;
			/// <summary> [flash_addr:4 (2 without btl_cmd_ext)][len:2][data:len] -> R [n:2] </summary>
			public const byte BTL_SEND_DATA = 0x72;
			/// <summary> [] -> R [crc:4] </summary>
			public const byte BTL_COMPUTE_CRC = 0x73;
			/// <summary> [fin_type:1] -> R </summary>
			public const byte BTL_END_CMD = 0x74;

			/// <summary> HIL packets go to address 0 (the fieldbus module).
			/// [header:40 (10 x u32 little-endian)][data:ulLen] -> R [confirmation header:40] </summary>
			public const byte HIL_REQ_CNF = 0x78;
			/// <summary> [ulId:4][ofs:2][n:1] -> R [data:n] </summary>
			public const byte HIL_GET_DATA = 0x79;
		}

		/// <summary> Fields of a parameter record (kind of Param_ReadData) </summary>
		public const byte PAR_INFO_VALUE = 0x01, PAR_INFO_MIN = 0x02, PAR_INFO_MAX = 0x04, PAR_INFO_DEFAULT = 0x08, PAR_INFO_ACCESS = 0x10;

		/// <summary> Flags of TargetConf / TargetConf2 </summary>
		public const byte CONF_BTL_RUNNING = 0x01, CONF_FLASH_BLANK = 0x02, CONF_APL_VALID = 0x04, CONF_BTL_REPO_MOD = 0x08,
			CONF_APL_REPO_MOD = 0x10, CONF_JTAG_SW = 0x20, CONF_JTAG_EN = 0x40;

		/// <summary> Lengths of the fixed replies (R included) </summary>
		public const int TARGET_CONF_LEN = 12, TARGET_CONF2_LEN = 36, UL_NONCE_LEN = 16, UL_SALT_LEN = 16, UL_TOKEN_LEN = 32, UL_PWD_LEN = 16,
			TRACE_CHANNELS = 8;
	}
}
