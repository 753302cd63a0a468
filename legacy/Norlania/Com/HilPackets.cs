/*
 * Encodes and decodes the request and confirmation packet pairs used to query and manage a device
 * over ComV3: firmware identity, directory listing, file deletion, file download, the system info
 * block and channel info blocks. Each static helper builds a request and sends it with
 * Hil_Command_ReqCnf. Every helper except DownloadFileData then builds the matching confirmation,
 * copies the request header into it and calls Hil_Command_GetData. Request classes write their
 * payload in mapTo starting 40 bytes past ofs, after base.mapTo runs. Confirmation classes read
 * theirs in unmapData starting at ofs itself. The first non-OK ReplyResult is returned unchanged
 * to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Norlania.Com
{
	public class HilPackets
	{
		#region Fw Info

		/// <summary>
		/// Firmware identity handed to callers. Until FwIdentify fills it, it holds an empty name,
		/// version 0.0 and DateTime's default value.
		/// </summary>
		public class FwInfo
		{
			public string Name = "";
			public Version Ver = new Version();
			public DateTime RelTime = new DateTime();

			/// <summary>
			/// One-line summary of name, version and date, with the date formatted as yyyy/MMM/dd
			/// in the current culture.
			/// </summary>
			public override string ToString()
			{
				return String.Format("{0}, {1}, {2}", 
					this.Name, this.Ver, this.RelTime.ToString("yyyy/MMM/dd"));
			}
		}

		//
		// [Retrieve Fw Information]
		//
		public static ReplyResult FwIdentify(ComV3 com, out FwInfo info)
		{
			// Assigned before any exchange so the caller always gets a non-null object, which
			// holds the defaults when a step fails.
			info = new FwInfo();

			// Channel 0 is the channel id this helper always requests.
			Hil_Packet_FwIdentifyReq req = new Hil_Packet_FwIdentifyReq(0);
			ReplyResult rpl = com.Hil_Command_ReqCnf(req);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}

			Hil_Packet_FwIdentifyCnf cnf = new Hil_Packet_FwIdentifyCnf();
			// Seeds the confirmation with the request's header before calling Hil_Command_GetData.
			// Every helper here that reads a confirmation does the same.
			cnf.tHeader = req.tHeader;
			rpl = com.Hil_Command_GetData(cnf);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}

			// Return data
			info.Ver = cnf.FwVersion;
			info.Name = cnf.FwName;
			info.RelTime = cnf.FwDate;
			return ReplyResult.OK;
		}

		//
		// FwIdentify request packet
		//
		class Hil_Packet_FwIdentifyReq : ComV3.Hil_Packet
		{
			/// <summary>
			/// The channel to identify, written as the only payload field.
			/// </summary>
			public uint ulChannelId;

			public Hil_Packet_FwIdentifyReq(uint ch_id)
			{
				// ulLen is the payload size: 4 bytes for the channel id.
				this.tHeader.ulLen = 4;
				this.tHeader.ulCmd = 0x1EB6;
				this.ulChannelId = ch_id;
			}

			public override int DataByteSize
			{
				get { return 4; }
			}

			public override void mapTo(byte[] data, uint ofs)
			{
				base.mapTo(data, ofs);
				// Payload fields start at ofs + 40, after the bytes base.mapTo writes.
				Binutils.SetU32(data, ofs + 40, ulChannelId);
			}
		}

		//
		// FwIdentify confirmation packet
		//
		class Hil_Packet_FwIdentifyCnf : ComV3.Hil_Packet
		{
			public Version FwVersion = new Version();
			public string FwName = "";
			public DateTime FwDate = new DateTime();


			public override int DataByteSize
			{
				// 76 bytes: four 16-bit version parts at 0–7, a name length byte at 8 followed by
				// the name area, and the date at 72–75.
				get { return 76; }
			}

			//
			// Unpack data
			//
			public override void unmapData(byte[] data, uint ofs)
			{
				// Ex through Ew become major, minor, build and revision, read from consecutive
				// 16-bit values at 0, 2, 4 and 6.
				int Ex, Ey, Ez, Ew;
				Ex = Binutils.GetU16(data, ofs);
				Ey = Binutils.GetU16(data, ofs + 2);
				Ez = Binutils.GetU16(data, ofs + 4);
				Ew = Binutils.GetU16(data, ofs + 6);
				this.FwVersion = new Version(Ex, Ey, Ez, Ew);

				// Byte 8 gives the name length and the name starts at byte 9, so a length of 5
				// decodes bytes 9 through 13. No NUL search is done.
				byte len = data[ofs + 8];
				this.FwName = Encoding.ASCII.GetString(data, (int)ofs + 9, len);

				// Date fields: a 16-bit year at 72, the month at 74 and the day at 75.
				int yt = Binutils.GetU16(data, ofs + 64 + 8);

				int m = data[ofs + 64 + 8 + 2];
				int d = data[ofs + 64 + 8 + 3];

				// An unset or invalid date, such as month 0 or day 32, makes the DateTime
				// constructor throw. The catch stores the default DateTime so the rest of the
				// decode still stands.
				try {
						this.FwDate = new DateTime(yt, m, d);
				}
				catch (Exception) {
					this.FwDate = new DateTime();
				}

			}

		}

		#endregion Fw Info

		#region Fw List

		//
		// [List Firmware directory]
		//

		public static ReplyResult DirList(ComV3 com, string dirname, bool findfirst,
					out bool last, out string name, out uint size)
		{
			// Outputs are preset so any early return reports the end of the listing with no entry.
			last = true;
			name = "";
			size = 0;

			//
			// Request firmware list
			//
			Hil_Packet_ListDirReq req = new Hil_Packet_ListDirReq(dirname, findfirst);
			ReplyResult rpl = com.Hil_Command_ReqCnf(req);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}

			//
			// Get following firmware
			//
			Hil_Packet_ListDirCnf cnf = new Hil_Packet_ListDirCnf();
			cnf.tHeader = req.tHeader;
			rpl = com.Hil_Command_GetData(cnf);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}

			// Process package
			RCX_PACKET pkt = (RCX_PACKET)(req.tHeader.ulExt & 0xC0);
			if (pkt == RCX_PACKET.SEQ_LAST) {
				last = true;
			}
			else {
				last = false;
				name = cnf.tData.FileName;
				size = cnf.tData.FileSize;
			}

			return ReplyResult.OK;

		}


		//
		// HIL_PACKET: CMD_HIL_LIST_DIR, Request
		//
		public class Hil_Packet_ListDirReq : ComV3.Hil_Packet
		{
			/// <summary>
			/// Always 0, as set by the constructor.
			/// </summary>
			public uint ulChannelNo;
			public byte[] DirName = new byte[0];

			public Hil_Packet_ListDirReq(string dirname, bool findfirst)
			{
				// 6 fixed bytes (a 32-bit channel and a 16-bit name length) plus the name and its
				// NUL. For example, "FW" gives 9.
				this.tHeader.ulLen = (uint)(0x06 + dirname.Length + 1);
				this.tHeader.ulCmd = 0x1E70;
				// The sequence bits in ulExt: 0 when starting a listing, 0xC0 when continuing one.
				this.tHeader.ulExt = (uint)(findfirst? 0: 0xc0);
				this.ulChannelNo = 0;

				// Encoding.ASCII writes one byte per character and replaces non-ASCII characters
				// with '?', so the byte count equals dirname.Length.
				this.DirName = Encoding.ASCII.GetBytes(dirname);
			}

			public override int DataByteSize
			{
				get { return 6 + this.DirName.Length; }
			}

			public override void mapTo(byte[] data, uint ofs)
			{
				base.mapTo(data, ofs);
				Binutils.SetU32(data, ofs + 40, ulChannelNo);
				// The length field counts the NUL terminator: "FW" writes 3, copies the name to
				// ofs + 46 and 47, and puts the zero at ofs + 48.
				Binutils.SetU16(data, ofs + 40 + 4, (ushort)(DirName.Length + 1));
				System.Array.Copy(DirName, 0, data, ofs + 40 + 6, DirName.Length);
				data[ofs + 40 + 6 + DirName.Length] = 0;
			}
		}

		//
		// HIL_PACKETDATA: CMD_HIL_LIST_DIR_CNF, Confirmation
		//
		public class Hil_PacketData_ListDirCnfData
		{
			public string FileName = "";
			public uint FileSize;
			public byte FileType;

			/// <summary>
			/// Starts with an empty line. FileType 1 is shown as "Dir" and any other value as
			/// "File".
			/// </summary>
			public override string ToString()
			{
				StringBuilder rep = new StringBuilder();
				rep.AppendLine();
				rep.AppendLine(String.Format("File Name: {0} Type: {1}",
								this.FileName, this.FileType == 1 ? "Dir" : "File"));
				return rep.ToString();
			}

		}

		//
		// HIL_PACKET: CMD_HIL_LIST_DIR_CNF, Confirmation
		//
		public class Hil_Packet_ListDirCnf : ComV3.Hil_Packet
		{
			public Hil_PacketData_ListDirCnfData tData = new Hil_PacketData_ListDirCnfData();

			/// <summary>
			/// A 16-byte name, a 32-bit size at 16 and a type byte at 20. Bytes 21–23 are not read.
			/// </summary>
			private const uint _DataByteSize = 24;

			public override int DataByteSize { get { return (int)_DataByteSize; } }

			public override void unmapData(byte[] data, uint ofs)
			{
				// The name field is a fixed 16 bytes. The text is cut at the first NUL, and a name
				// that fills all 16 bytes is kept whole.
				string name = Encoding.ASCII.GetString(data, (int)ofs, 16);
				int idx = name.IndexOf('\0');
				this.tData.FileName = idx < 0 ? name : name.Substring(0, idx);
				this.tData.FileSize = Binutils.GetU32(data, ofs + 16);
				this.tData.FileType = data[ofs + 20];
			}

		}

		#endregion Fw List

		#region DeleteFile

		//
		// [Delete File]
		//
		public static ReplyResult DeleteFile(ComV3 com, string filename)
		{
			//
			// Request file deletion
			//
			Hil_Packet_DeleteFileReq req = new Hil_Packet_DeleteFileReq(0, filename);
			ReplyResult rpl = com.Hil_Command_ReqCnf(req, 1000);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}

			//
			// Get confirmation
			//
			Hil_Packet_DeleteFileCnf cnf = new Hil_Packet_DeleteFileCnf();
			cnf.tHeader = req.tHeader;
			rpl = com.Hil_Command_GetData(cnf);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}

			// Reached only when both the request and the confirmation exchanges return OK. The
			// confirmation carries no payload to check.
			return ReplyResult.OK;

		}


		//
		// HIL_PACKET: CMD_HIL_DELETE_FILE, Request
		//
		public class Hil_Packet_DeleteFileReq : ComV3.Hil_Packet
		{
			public uint ulChannelNo;

			public Hil_Packet_DeleteFileReq(uint channel, string filename)
			{
				// 6 fixed bytes (a 32-bit channel and a 16-bit name length) plus the filename and
				// its NUL.
				this.tHeader.ulLen = (uint)(0x06 + filename.Length + 1);
				this.tHeader.ulCmd = 0x1E6A;
				this.ulChannelNo = channel;

				this.FileName = Encoding.ASCII.GetBytes(filename);
			}

			public override int DataByteSize {
				get { return 6 + this.FileName.Length; }
			}

			public override void mapTo(byte[] data, uint ofs)
			{
				base.mapTo(data, ofs);
				Binutils.SetU32(data, ofs + 40, ulChannelNo);
				// Same layout as the list request: channel at +40, name length including the NUL
				// at +44, name at +46, then a zero byte.
				Binutils.SetU16(data, ofs + 40 + 4, (ushort)(FileName.Length + 1));
				System.Array.Copy(FileName, 0, data, ofs + 40 + 6, FileName.Length);
				data[ofs+40+6+FileName.Length] = 0;
			}
			public byte[] FileName = new byte[0];
		}

		//
		// HIL_packet: CMD_HIL_DELETE_FILE_CNF, Confirmation
		//
		public class Hil_Packet_DeleteFileCnf : ComV3.Hil_Packet
		{
			/// <summary>
			/// The confirmation has no payload, so unmapData has nothing to decode.
			/// </summary>
			public override int DataByteSize {
				get { return 0; }
			}

			public override void unmapData(byte[] data, uint ofs)
			{ }

		}
		#endregion DeleteFile

		#region DownloadFile

		//
		// [Download File]
		//
		public static ReplyResult DownloadFile(ComV3 com, uint max_block, string file_name, uint file_length)
		{
			// Channel 0 is always used for the download request.
			Hil_Packet_DownloadFileReq req = new Hil_Packet_DownloadFileReq(0, max_block, file_name, file_length);
			ReplyResult rpl = com.Hil_Command_ReqCnf(req, 1000);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}

			Hil_Packet_DownloadFileCnf cnf = new Hil_Packet_DownloadFileCnf();
			cnf.tHeader = req.tHeader;
			// Returns the confirmation step's result directly.
			return com.Hil_Command_GetData(cnf);
		}

		//
		// [Download File Data block]
		//
		public static ReplyResult DownloadFileData(ComV3 com, RCX_PACKET pkt_type, uint block_no, uint chk_sum, byte[] data_blk)
		{
			// Sends one data block and returns after the request exchange, without reading a
			// confirmation packet.
			Hil_Packet_DownloadFileDataReq req = new Hil_Packet_DownloadFileDataReq(pkt_type, block_no, chk_sum, data_blk);
			ReplyResult rpl = com.Hil_Command_ReqCnf(req, 1000);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}

			return ReplyResult.OK;
		}

		//
		// HIL_PACKET: CMD_HIL_DOWNLOAD_FILE, Request
		//
		public class Hil_Packet_DownloadFileReq : ComV3.Hil_Packet
		{
			public uint ulXferType;
			public uint ulMaxBlockSize;
			public uint ulFileLength;
			public uint ulChannelNo;

			public Hil_Packet_DownloadFileReq(uint channel, uint max_block, string file_name, uint file_len)
			{
				// 0x12 = 18 fixed bytes (four 32-bit fields and one 16-bit length) plus the
				// filename and its NUL.
				this.tHeader.ulLen = (uint)(0x12 + file_name.Length + 1);
				this.tHeader.ulCmd = 0x1E62;
				// The transfer type is always 1.
				this.ulXferType = 1;
				this.ulMaxBlockSize = max_block;
				this.ulFileLength = file_len;
				this.ulChannelNo = channel;

				this.abFileName = Encoding.ASCII.GetBytes(file_name);
			}

			public override int DataByteSize {
				get { return 18 + this.abFileName.Length; }
			}

			public byte[] abFileName = new byte[0];

			public override void mapTo(byte[] data, uint ofs)
			{
				base.mapTo(data, ofs);
				// From ofs + 40: transfer type, max block size, file length and channel as 32-bit
				// values, then the name length including the NUL at +56, the name at +58 and a
				// trailing zero byte.
				Binutils.SetU32(data, ofs + 40, ulXferType);
				Binutils.SetU32(data, ofs + 40+4, ulMaxBlockSize);
				Binutils.SetU32(data, ofs + 40 + 8, ulFileLength);
				Binutils.SetU32(data, ofs + 40 + 12, ulChannelNo);
				Binutils.SetU16(data, ofs + 40 + 16, (ushort)(abFileName.Length + 1));
				System.Array.Copy(abFileName, 0, data, ofs + 40 + 18, abFileName.Length);
				data[ofs + 40 + 18 + abFileName.Length] = 0;
			}
		}

		//
		// HIL_PACKET: CMD_HIL_DOWNLOAD_FILE_CNF, Confirmation
		//
		public class Hil_Packet_DownloadFileCnf : ComV3.Hil_Packet
		{
			public uint ulMaxBlockSize;

			public override int DataByteSize {
				get { return 4; }
			}

			public override void unmapData(byte[] data, uint ofs)
			{
				// The block size reported by the device is a 32-bit value at offset 0.
				ulMaxBlockSize = Binutils.GetU32(data, ofs);
			}

		}

		//
		// HIL_PACKET: CMD_HIL_DOWNLOAD_FILE_DATA, Request
		//
		public class Hil_Packet_DownloadFileDataReq : ComV3.Hil_Packet
		{
			public uint ulBlockNo;
			public uint ulChksum;

			public Hil_Packet_DownloadFileDataReq(RCX_PACKET pkt_type, uint block_no, uint chk_sum, byte[] data_blk)
			{
				// 8 fixed bytes (block number and checksum) plus the raw block. No terminator is
				// added, since the block is binary.
				this.tHeader.ulLen = (uint)(0x08 + data_blk.Length);
				this.tHeader.ulCmd = 0x1E64;
				// pkt_type goes into ulExt, the header field whose 0xC0 bits DirList reads as the
				// sequence position.
				this.tHeader.ulExt = (uint)pkt_type;
				this.ulBlockNo = block_no;
				this.ulChksum = chk_sum;
				this.abData = data_blk;
			}

			public override int DataByteSize {
				get { return 8 + this.abData.Length; }
			}

			public override void mapTo(byte[] data, uint ofs)
			{
				base.mapTo(data, ofs);

				Binutils.SetU32(data, ofs + 40, ulBlockNo);
				Binutils.SetU32(data, ofs + 40 + 4, ulChksum);
				// The block bytes are copied from ofs + 48, directly after the checksum.
				System.Array.Copy(abData, 0, data, ofs + 40 + 8, abData.Length);
			}

			public byte[] abData = new byte[0];
		}

		//
		// HIL_PACKET: CMD_HIL_DOWNLOAD_FILE_DATA_CNF, Confirmation
		//
		public class Hil_Packet_DownloadFileDataCnf : ComV3.Hil_Packet
		{
			public uint ulExpectedCrc32;

			public override int DataByteSize { get { return 4; } }

			public override void unmapData(Byte[] data, uint ofs)
			{
				// The 32-bit value at offset 0 of the payload.
				this.ulExpectedCrc32 = Binutils.GetU32(data, ofs);
			}

		}

		#endregion DownloadFile

		#region SysInfo

		//
		// System Info block
		//
		public class SystemInfo
		{
			/// <summary>
			/// Four raw bytes that ToString prints as characters between quotes.
			/// </summary>
			public byte[] abCookie = new byte[4];
			public uint ulDpmTotalSize;
			public uint ulDeviceNumber;
			public uint ulSerialNumber;
			public ushort[] ausHwOptions = new ushort[4];
			public ushort usManufacturer;
			public ushort usProductionDate;
			public uint ulLicenseFlags1;
			public uint ulLicenseFlags2;
			public ushort usNetxLicenseID;
			public ushort usNetxLicenseFlags;
			public ushort usDeviceClass;
			public byte bHwRevision;
			public byte bHwCompatibility;
			public byte bDevIdNumber;

			public override string ToString()
			{
				StringBuilder rep = new StringBuilder();

				rep.AppendFormat("'{0}{1}{2}{3}'",
						(char)this.abCookie[0], (char)this.abCookie[1],
						(char)this.abCookie[2], (char)this.abCookie[3]);

				// The DPM size is divided by 1024.0, so 65536 prints as 64 and 1536 as 1.5.
				rep.AppendFormat(", DpmSize={0}kb, DevNum={1}, SerNum={2}",
						this.ulDpmTotalSize / 1024.0,
						this.ulDeviceNumber,
						this.ulSerialNumber);
				
				
				string 
				tmp = String.Format("yr{0}/wk{1}", (byte)(this.usProductionDate>>8), (byte)(this.usProductionDate & 0xFF));

				// X2 and X4 set minimum widths only; larger values print with all their hex
				// digits.
				rep.AppendFormat(", HwOpt=[{0:X2},{1:X2},{2:X2},{3:X2}], Mnf={4:X4}, Prod={5}",
								ausHwOptions[0], ausHwOptions[1], ausHwOptions[2], ausHwOptions[3],
								usManufacturer, tmp);

				rep.AppendFormat(", LF1={0:X4}, LF2={1:X4}, LID={2:X4}, NLF={3:X4}",
								ulLicenseFlags1, ulLicenseFlags2, usNetxLicenseID, usNetxLicenseFlags);

				rep.AppendFormat(", DevClass={0:X4}, HwRev={1:X2}, HwComp={2:X2}, DevId={3:X2}",
								usDeviceClass, bHwRevision, bHwCompatibility, bDevIdNumber);

				return rep.ToString();
			}
		}


		public static ReplyResult ReadSysInfoBlock(ComV3 com, out SystemInfo si)
		{
			// Preset so a failed exchange hands back an empty block instead of null.
			si = new SystemInfo();

			//
			// Request system info block
			Hil_Packet_ReadSysInfoReq req = new Hil_Packet_ReadSysInfoReq();
			ReplyResult rpl = com.Hil_Command_ReqCnf(req);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}


			//
			// Get confirmation

			Hil_Packet_ReadSysInfoCnf cnf = new Hil_Packet_ReadSysInfoCnf();
			//
			// In order to do the confirmation, we have to copy the header from 
			// the request
			//
			cnf.tHeader = req.tHeader;
			rpl = com.Hil_Command_GetData(cnf);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}

			// On success the caller receives the object that unmapData filled in the confirmation.
			si = cnf.Info;

			return ReplyResult.OK;
		}

		//
		// HIL_PACKET: CMD_HIL_READ_SYS_INFO_BLOCK, Request
		//
		class Hil_Packet_ReadSysInfoReq : ComV3.Hil_Packet
		{
			public Hil_Packet_ReadSysInfoReq()
			{
				// No payload, so the length is 0 and mapTo writes only what base.mapTo writes.
				this.tHeader.ulLen = 0x00000000;
				this.tHeader.ulCmd = 0x1E32;
			}

			public override int DataByteSize
			{
				get { return 0; }
			}

			public override void mapTo(byte[] data, uint ofs)
			{
				base.mapTo(data, ofs);
			}
		}

		//
		// HIL_PACKET: CMD_HIL_READ_SYS_INFO_BLOCK_CNF, Confirmation
		//
		class Hil_Packet_ReadSysInfoCnf : ComV3.Hil_Packet
		{
			public SystemInfo Info= new SystemInfo();

			public override int DataByteSize
			{
				// 48 bytes. The decoded fields end at byte 44, and bytes 45–47 are not read.
				get { return 48; }
			}

			public override void unmapData(byte[] data, uint ofs)
			{
				//
				// Copy cookie
				//
				for (int i = 0; i < 4; i++) this.Info.abCookie[i] = data[ofs + i];
				//
				// DPM size
				//
				this.Info.ulDpmTotalSize = Binutils.GetU32(data, ofs + 4);
				//
				// Device number
				//
				this.Info.ulDeviceNumber = Binutils.GetU32(data, ofs +  8);
				//
				// Serial number
				//
				this.Info.ulSerialNumber = Binutils.GetU32(data, ofs + 12);
				//
				// Hw opts
				//
				for (int i = 0; i < 4; i++)
				{
					// The four hardware options are 16-bit values at offsets 16, 18, 20 and 22.
					uint _ofs = (uint)(ofs + 16 + (i * 2));
					ushort v = Binutils.GetU16(data, _ofs);
					this.Info.ausHwOptions[i] = v;
				}
				//
				// Manufacturer
				//
				this.Info.usManufacturer = Binutils.GetU16(data, ofs + 24);
				//
				// Production
				//
				this.Info.usProductionDate = Binutils.GetU16(data, ofs + 26);
				//
				// License
				//
				this.Info.ulLicenseFlags1 = Binutils.GetU32(data, ofs + 28);
				this.Info.ulLicenseFlags2 = Binutils.GetU32(data, ofs + 32);
				this.Info.usNetxLicenseID = Binutils.GetU16(data, ofs + 36);
				this.Info.usNetxLicenseFlags = Binutils.GetU16(data, ofs + 38);
				//
				// Class and version
				//
				this.Info.usDeviceClass = Binutils.GetU16(data, ofs + 40);
				// Three single-byte fields at 42, 43 and 44 follow the 16-bit device class.
				this.Info.bHwRevision = data[ofs + 42];
				this.Info.bHwCompatibility = data[ofs + 43];
				this.Info.bDevIdNumber = data[ofs + 44];
			}
		}

		#endregion SysInfo

		#region Channel info

		//
		// Channel info
		//
		public class ChannelInfo
		{
			public byte bChannelType;
			public byte bChannelId;
			public byte bSizePositionOfHandshake;
			public byte bNumberOfBlocks;
			public uint ulSizeOfChannel;
			public ushort usCommunicationClass;
			public ushort usProtocolClass;
			public ushort usConformanceClass;

			public string ChType
			{
				get
				{
					// Codes 0–6 have fixed names. Other values below 127 print as reserved, and
					// 127 and above as user-defined. For example, 0x10 gives "10-RESERV" and 0x80
					// gives "80-USRDEF".
					switch (this.bChannelType)
					{
						case 0x00: return "00-UNDEFN";
						case 0x01: return "01-NOTAVL";
						case 0x02: return "02-RESERV";
						case 0x03: return "03-SYSTEM";
						case 0x04: return "04-HNDSHK";
						case 0x05: return "05-COMUNC";
						case 0x06: return "06-APPLIC";
						default: {
								if (this.bChannelType < 127) 
									return String.Format("{0:X2}-RESERV", this.bChannelType);
								else
									return String.Format("{0:X2}-USRDEF", this.bChannelType);
							}
					}
				}
			}

			public string ComClass
			{
				get
				{
					switch (this.usCommunicationClass)
					{
						case 0x0000: return "0-UNDEFN";
						case 0x0001: return "1-UNCLAS";
						case 0x0002: return "2-MASTER";
						case 0x0003: return "3-SLAVE";
						case 0x0004: return "4-SCANNR";
						case 0x0005: return "5-ADAPTR";
						case 0x0006: return "6-MESSGN";
						case 0x0007: return "7-CLIENT";
						case 0x0008: return "8-SERVER";
						case 0x0009: return "9-IOCNTR";
						case 0x000A: return "A-IODEVC";
						case 0x000B: return "B-IOSUPV";
						case 0x000C: return "C-GATEWY";
						case 0x000D: return "D-MONITR";
						case 0x000E: return "E-PRODUC";
						case 0x000F: return "E-CONSUM";
						case 0x0010: return "10-SWITC";
						case 0x0011: return "11-HUB";
						case 0x0012: return "12-CMBFW";
						case 0x0013: return "13-MANND";
						case 0x0014: return "14-CTRND";
						case 0x0015: return "15-PLC";
						case 0x0016: return "16-HMI";
						case 0x0017: return "17-ITEM";
						// Codes above 0x17 print in hex with a reserved tag. For example, 0x18
						// gives "18-RESER".
						default: return String.Format("{0:X2}-RESER", this.usCommunicationClass);
					}
				}
			}

			public string ProtClass
			{
				get
				{
					switch (this.usProtocolClass)
					{
						case 0x0000: return "00-UNDEFN";
						case 0x0001: return "01-3964R";
						case 0x0002: return "02-ASINTF";
						case 0x0003: return "03-ASCII";
						case 0x0004: return "04-CANOPN";
						case 0x0005: return "05-CCLINK";
						case 0x0006: return "06-CMPNET";
						case 0x0007: return "07-CNTNET";
						case 0x0008: return "08-DEVNET";
						case 0x0009: return "09-ETHCAT";
						case 0x000A: return "0A-ETH/IP";
						case 0x000B: return "0B-FNDFBS";
						case 0x000C: return "0C-FLNET";
						case 0x000D: return "0D-INTBUS";
						case 0x000E: return "0E-IOLINK";
						case 0x000F: return "0F-LON";
						case 0x0010: return "10-MDBPLS";
						case 0x0011: return "11-MDBRTU";
						case 0x0012: return "12-MDBTCP";
						case 0x0013: return "13-PBUSDP";
						case 0x0014: return "14-PBUSMP";
						case 0x0015: return "15-PNETIO";
						case 0x0016: return "16-RK512";
						case 0x0017: return "17-SERCS2";
						case 0x0018: return "18-SERCS3";
						case 0x0019: return "19-TCPIP";
						case 0x001A: return "1A-PWRLNK";
						case 0x001B: return "1B-HART";
						case 0x001C: return "1C-CMBFW";
						case 0x001D: return "1D-PRGGW";
						case 0x001E: return "1E-PRGSER";
						case 0x001F: return "1F-CODSYS";
						case 0x0020: return "20-PROCON";
						case 0x0021: return "21-IBHS7";
						case 0x0022: return "22-ISAGRF";
						case 0x0023: return "23-QVIS";
						case 0x0024: return "24-ETHERN";
						case 0x0025: return "25-RF1006";
						case 0x0026: return "26-DF1";
						case 0x0027: return "27-VARAN";
						case 0x0028: return "28-3SPLC";
						// Codes above 0x28 print in hex with a reserved tag. For example, 0x29
						// gives "29-RESRVD".
						default: return String.Format("{0:X2}-RESRVD", this.usProtocolClass);
					}

				}
			}

			public override string ToString()
			{
				StringBuilder rep = new StringBuilder();
				rep.AppendFormat("ChType={0}", this.ChType);
				// Type 0 prints only ChType. Any other type adds the id, handshake, block count,
				// size in whole kilobytes (5000 gives 4) and the class names.
				if (this.bChannelType!=0) {
					rep.AppendFormat(", ChId={0}, SizeHnd={1:X2}, NBlk={2}, ChSize={3}kb, ComCl={4}, ProtoCl={5}, ConfCl={6}",
						this.bChannelId, this.bSizePositionOfHandshake, this.bNumberOfBlocks, this.ulSizeOfChannel/1024,
						this.ComClass, this.ProtClass, this.usConformanceClass);
				}
				return rep.ToString();
			}
		}


		public static ReplyResult ReadChInfoBlock(ComV3 com, uint ch_id, out ChannelInfo ci)
		{
			// Preset so a failed exchange hands back an empty ChannelInfo instead of null.
			ci = new ChannelInfo();

			//
			// Request channel info block
			Hil_Packet_ReadChInfoReq req = new Hil_Packet_ReadChInfoReq(ch_id);
			ReplyResult rpl = com.Hil_Command_ReqCnf(req);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}

			//
			// Get confirmation
			Hil_Packet_ReadChInfoCnf cnf = new Hil_Packet_ReadChInfoCnf();
			cnf.tHeader = req.tHeader;
			rpl = com.Hil_Command_GetData(cnf);
			if (rpl != ReplyResult.OK) {
				return rpl;
			}

			ci = cnf.Info;

			return ReplyResult.OK;
		}

		//
		// Channel info block
		//
		class Hil_Packet_ReadChInfoReq : ComV3.Hil_Packet
		{
			public uint ulChannelId;

			public Hil_Packet_ReadChInfoReq(uint ch_id)
			{
				// ulLen is the payload size: 4 bytes for the channel id.
				this.tHeader.ulLen = 4;
				this.tHeader.ulCmd = 0x1E34;
				this.ulChannelId = ch_id;
			}

			public override int DataByteSize
			{
				get { return 4; }
			}

			public override void mapTo(byte[] data, uint ofs)
			{
				base.mapTo(data, ofs);
				// The channel id is the only payload field, at ofs + 40.
				Binutils.SetU32(data, ofs+40, ulChannelId);
			}
		}

		class Hil_Packet_ReadChInfoCnf : ComV3.Hil_Packet
		{
			public ChannelInfo Info = new ChannelInfo();

			public override int DataByteSize {
				// 16 bytes. Fields end at offset 13, and bytes 14–15 are not read.
				get { return 16; }
			}

			/*
			UINT8	CH_TYPE;
			UINT8	CH_ID;
			UINT8	SIZE_POS_OF_HS;
			UINT8	NR_OF_BLKS;
			UINT32	SIZE_OF_CH;
			UINT16	COMM_CLASS;
			UINT16	PROT_CLASS;
			UINT16	CONF_CLASS; 
			*/
			public override void unmapData(byte[] data, uint ofs)
			{
				// Follows the layout listed above: single-byte fields at 0–3, the channel size at
				// 4 and three 16-bit classes at 8, 10 and 12.
				this.Info.bChannelType = data[ofs];
				this.Info.bChannelId = data[ofs + 1];
				this.Info.bSizePositionOfHandshake = data[ofs + 2];
				this.Info.bNumberOfBlocks = data[ofs + 3];
				this.Info.ulSizeOfChannel = Binutils.GetU32(data, ofs+4);
				this.Info.usCommunicationClass = Binutils.GetU16(data, ofs+8);
				this.Info.usProtocolClass = Binutils.GetU16(data, ofs + 10);
				this.Info.usConformanceClass = Binutils.GetU16(data, ofs + 12);
			}


		}

		#endregion Channel info
	}
}
