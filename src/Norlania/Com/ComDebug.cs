namespace Norlania.Com
{
	/// <summary> Holder of the channel debug helpers (named by `using static`) </summary>
	public static class ComDebug
	{
	}
}

namespace Norlania.Com.FrameTransport
{
}

namespace Norlania.Serv
{
}
