/*
 * Contract a CAN link meets, as CoaMedium does over a serial radio, for sending frames and polling
 * for received ones.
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
