/// <summary>
/// Dialog contract that connects to or disconnects from a ComV3 link and exposes a StatusViewer2.
/// </summary>
public interface IBaseDialog
{
	void Disconnect();

	void Connect(Norlania.Com.ComV3 mcom);

	StatusViewer2 StatusViewer
	{
		get;
	}
}
