#define Console
using System;
using Ixxat.Vci4.Bal.Can;

namespace CanOpenViewer
{
	/// <summary>
	/// Second copy, out of the build: the CoA medium built is
	/// src/CanOpenViewer/CoaMedium.cs.
	/// </summary>
	class CoaMedium : IMedium
	{
		public CoaMedium(byte channel, UInt16 netaddr, string comport, UInt32 baud, SerialSettings set)
		{
		}
		public void Start()
		{
		}
		public void Stop()
		{
		}
		public void WriteMessage(ICanMessage msg)
		{
		}
		public bool ReadMessage(out ICanMessage msg)
		{
			// An out parameter must be assigned before returning, even when no message is
			// returned.
			msg = null;
			return false;
		}
		public double GetBitTime()
		{
			// Reports a tick of one millisecond.
			return 0.001;
		}
		public int ReadFillCount()
		{
			return 0;
		}
		public ICanMessage CreateMsg()
		{
			return null;
		}
		public UInt32 GetTime()
		{
			return 0;
		}
	}
}
