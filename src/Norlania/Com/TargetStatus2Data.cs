namespace Norlania.Com
{
	using System;

	/// <summary> Status of a target as read by TargetStatus / TargetStatus2 </summary>
	public class TargetStatus2Data
	{
		/// <summary> State of the tracing in the target (status byte of the reply) </summary>
		public enum TracingStatusType
		{
			OFF = 1,
			ARMED = 2,
			WAIT_FOR_TRIGGER = 3,
			TRIGGERED = 4,
			DONE = 5
		}

		/// <summary> Status data bytes (grows to the highest offset+nbyte read) </summary>
		public byte[] Data = new byte[0];

		/// <summary> Expected length of the data (from the settings) </summary>
		public ushort DataLen;

		/// <summary> StatusDataFormat of the last reply (0 = StatusData) </summary>
		public int DataType;

		public byte UserLevel;

		public ushort AlarmCode;

		public ushort MachineStatus;

		public TracingStatusType TracingStatus = TracingStatusType.OFF;

		public TargetStatus2Data Clone()
		{
			TargetStatus2Data c = (TargetStatus2Data)MemberwiseClone();
			c.Data = (byte[])Data.Clone();
			return c;
		}

		/// <summary> Status data format that reads the real time clock in the given format </summary>
		public static StatusDataFormat RtcFmtToStatusDataFmt(StatusDataRtcFormat f)
		{
			switch (f)
			{
				case StatusDataRtcFormat.Ns_32bit: return StatusDataFormat.Ns_32bit;
				case StatusDataRtcFormat.Bin_16byte: return StatusDataFormat.Bin_16byte;
				case StatusDataRtcFormat.Bcd_16byte: return StatusDataFormat.Bcd_16byte;
				default: throw new ArgumentException("No real time clock format: " + f);
			}
		}
	}
}
