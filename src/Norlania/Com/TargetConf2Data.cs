/*
 * Holds the bootloader and application release fields reported by a target and formats them as one
 * bracketed line. A release prints as Rel.Repo with an M suffix when its Mod flag is set; for
 * example, BtlRel 2, BtlRepo 315 and BtlRepoMod true print 2.315M.
 */
namespace Norlania.Com
{
	using System.Text;

	/// <summary> extended version of getGetTargetConf compatible with BTL v2 </summary>
	public class TargetConf2Data
	{
		public ushort ProductID;
		public ushort BtlRel;
		public uint BtlRepo;
		public bool BtlRepoMod;

		public ushort AplRel;
		public uint AplRepo;
		public uint AplCrc;
		public bool AplRepoMod;
		public bool AplValid;
		public string Apl_ID;

		public bool FlashBlank;
		public bool JtagSwSupported;
		/// <summary>
		/// Starts true and appears in ToString only when JtagSwSupported is set.
		/// </summary>
		public bool JtagEnabled = true;

		public bool BtlRunning;

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("TargetConf2Data=[{0} running, BtlRel={1}.{2}{3}",
				BtlRunning ? "BTL" : "APP", BtlRel, BtlRepo, BtlRepoMod ? "M" : "");
			if (JtagSwSupported)
			{
				sb.AppendFormat(", JtagEn={0}", JtagEnabled);
			}

			// Application fields print only when flash is not blank; otherwise FlashEmpty replaces
			// them.
			if (!FlashBlank)
			{
				sb.AppendFormat(", ApplRel={0}.{1}{2}, ApplCrc={3:X8}", AplRel, AplRepo, AplRepoMod ? "M" : "", AplCrc);
				if (!string.IsNullOrEmpty(Apl_ID))
				{
					sb.AppendFormat(", ApplStr={0}", Apl_ID);
				}
			}
			else
			{
				sb.AppendFormat(", FlashEmpty");
			}
			sb.AppendFormat("]");

			return sb.ToString();
		}
	}
}
