using System;
using System.IO.Ports;
using Ixxat.Vci4.Bal.Can;

namespace CanOpenViewer
{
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
			// Always reports no message, and msg is null whenever false is returned.
			msg = null;
			return false;
		}

		public double GetBitTime()
		{
			// Fixed bit time of 1/1000, whatever baud was passed to the constructor.
			return 1.0 / 1000.0;
		}

		public int ReadFillCount()
		{
			return 0;
		}

		public ICanMessage CreateMsg()
		{
			return null;
		}

		public uint GetTime()
		{
			return 0;
		}
	}

}
