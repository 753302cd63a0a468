using System;
using System.Collections.Generic;
using System.IO;
using static Norlania.Com.HilPackets;

namespace Norlania.Com
{
	/// <summary>
	/// Fieldbus module (HIL) commands run through a gate: one HIL exchange per ExecPacket.
	/// A read returns null (a command false) when the module does not answer or refuses.
	/// </summary>
	public static class RcxCom
	{
		/// <summary> Data bytes sent per download block </summary>
		public const uint DOWNLOAD_BLOCK = 1024;

		/// <summary> Progress of the operations started without a progress holder of their own </summary>
		public static readonly HilProgressState DefaultProgress = new HilProgressState();

		public class FileInfo
		{
			public string Name;
			public uint Size;
		}

		private delegate ReplyResult HilRead<T>(ComV3 com, out T v);

		private static ReplyResult Exec(IHilComGate gate, Func<ComV3, ReplyResult> op)
		{
			return gate.ExecPacket<ReplyResult>(op, delegate () { return ReplyResult.ERROR_CHANNEL; });
		}

		private static T Read<T>(IHilComGate gate, string name, HilRead<T> read) where T : class
		{
			T v = null;
			ReplyResult rr = Exec(gate, delegate (ComV3 com) { T r; ReplyResult x = read(com, out r); v = r; return x; });
			if (rr == ReplyResult.OK) return v;
			LOG.Error(string.Format("{0}: {1}", name, rr));
			return null;
		}

		private static bool Run(IHilComGate gate, string name, Func<ComV3, ReplyResult> op)
		{
			ReplyResult rr = Exec(gate, op);
			if (rr != ReplyResult.OK) LOG.Error(string.Format("{0}: {1}", name, rr));
			return rr == ReplyResult.OK;
		}

		public static HwIdent ReadHwIdent(IHilComGate gate) { return Read<HwIdent>(gate, "ReadHwIdent", HilPackets.ReadHwIdent); }

		public static ChannelInfo ReadChInfo(IHilComGate gate, uint ch)
		{
			return Read<ChannelInfo>(gate, "ReadChInfo", delegate (ComV3 com, out ChannelInfo ci) { return ReadChInfoBlock(com, ch, out ci); });
		}

		public static FwInfo GetFwInfo(IHilComGate gate) { return Read<FwInfo>(gate, "FwIdentify", FwIdentify); }

		public static SystemInfo ReadSysInfo(IHilComGate gate) { return Read<SystemInfo>(gate, "ReadSysInfo", ReadSysInfoBlock); }

		public static SystemStatus ReadSysStatus(IHilComGate gate) { return Read<SystemStatus>(gate, "ReadSysStatus", ReadSysStatusBlock); }

		public static bool SysErrLogReadCount(IHilComGate gate, out uint n)
		{
			uint cnt = 0;
			bool ok = Run(gate, "SysErrLogReadCount", delegate (ComV3 com) { return HilPackets.SysErrLogReadCount(com, out cnt); });
			n = cnt;
			return ok;
		}

		/// <summary> The files of the module's root directory, null when the listing fails </summary>
		public static List<FileInfo> DirList(IHilComGate gate)
		{
			List<FileInfo> res = new List<FileInfo>();
			bool last = false;
			while (!last)
			{
				string name = "";
				uint size = 0;
				bool first = res.Count == 0;
				if (!Run(gate, "DirList", delegate (ComV3 com) { return HilPackets.DirList(com, "/", first, out last, out name, out size); }))
					return null;
				if (!last) res.Add(new FileInfo { Name = name, Size = size });
			}
			return res;
		}

		/// <summary> Deletes the files listed; true when all are gone </summary>
		public static bool DeleteFirmware(IHilComGate gate, List<FileInfo> files)
		{
			foreach (FileInfo f in files)
			{
				if (!Run(gate, "DeleteFile(" + f.Name + ")", delegate (ComV3 com) { return DeleteFile(com, f.Name); }))
					return false;
			}
			return true;
		}

		public static bool FwResetReq(IHilComGate gate, uint rst_time, uint rst_mode)
		{
			return Run(gate, "FwResetReq", delegate (ComV3 com) { return HilPackets.FwResetReq(com, rst_time, rst_mode); });
		}

		/// <summary> System start of the module (it then runs the stored firmware) </summary>
		public static bool Reboot(IHilComGate gate) { return FwResetReq(gate, 0, (uint)FW_RESET_MODE.HIL_RESET_MODE_COLDSTART); }

		/// <summary> Boot start of the module (it stays in its loader) </summary>
		public static bool BootStart(IHilComGate gate) { return FwResetReq(gate, 0, (uint)FW_RESET_MODE.HIL_RESET_MODE_BOOTSTART); }

		/// <summary> Stops the communication between the module and its host </summary>
		public static bool DisableNetxHostCom(IHilComGate gate)
		{
			return Run(gate, "StartStopComm", delegate (ComV3 com) { return StartStopComm(com, false); });
		}

		/// <summary> Downloads the stream to the module as file nx_filename, block by block </summary>
		public static bool DownloadFirmware(IHilComGate gate, Stream stream, string nx_filename, HilProgressState progress)
		{
			byte[] data = new byte[stream.Length - stream.Position];
			int got = 0, n;
			while (got < data.Length && (n = stream.Read(data, got, data.Length - got)) > 0) got += n;
			progress.Set(0, "Download");
			if (!Run(gate, "DownloadFile", delegate (ComV3 com) { return DownloadFile(com, DOWNLOAD_BLOCK, nx_filename, (uint)got); }))
				return false;
			uint nblk = Math.Max(1, ((uint)got + DOWNLOAD_BLOCK - 1) / DOWNLOAD_BLOCK);
			for (uint b = 0; b < nblk; b++)
			{
				byte[] blk = new byte[Math.Min(DOWNLOAD_BLOCK, (uint)got - b * DOWNLOAD_BLOCK)];
				Array.Copy(data, b * DOWNLOAD_BLOCK, blk, 0, blk.Length);
				RCX_PACKET seq = nblk == 1 ? RCX_PACKET.SEQ_NONE : b == 0 ? RCX_PACKET.SEQ_FIRST : b == nblk - 1 ? RCX_PACKET.SEQ_LAST : RCX_PACKET.SEQ_MIDDLE;
				uint crc = MsgBaseChannel.CalculateCrc32(blk, (uint)blk.Length);
				if (!Run(gate, "DownloadFileData(" + b + ")", delegate (ComV3 com) { return DownloadFileData(com, seq, b, crc, blk); }))
					return false;
				progress.Set((int)((b + 1) * 100 / nblk), "Download");
			}
			return true;
		}
	}
}
