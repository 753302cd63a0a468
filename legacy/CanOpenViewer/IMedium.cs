/*
 * Abstracts a CAN transport that callers start, stop, send and receive ICanMessage frames through,
 * and query for queue depth and time resolution.
 */
using Ixxat.Vci4.Bal.Can;

namespace CanOpenViewer
{
	interface IMedium
	{
		void Start();
		void Stop();
		ICanMessage CreateMsg();
		void WriteMessage(ICanMessage msg);
		bool ReadMessage(out ICanMessage msg);
		int ReadFillCount();
		double GetBitTime();
	}
}
