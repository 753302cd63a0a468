/*
 * Contract for a viewer that pauses and resumes ComV3 traffic, refreshes from a ComV3, and exposes
 * its toolbar, tree node, image, name and status display.
 */
using System.Drawing;
using System.Windows.Forms;
using Norlania.Com;

interface IViewer
{		
	void SuspendCom();
	void ResumeCom(ComV3 mcom);		
	void UpdateViewer(ComV3 mcom);

	ToolStrip ViewerToolBar
	{
		get;
	}

	Bitmap ViewerNodeImage
	{
		get;
		set;
	}

	TreeNode ViewerNode
	{
		get;
		set;
	}

	string ViewerNodeName
	{
		get;
		set;
	}

	StatusViewer StatusViewer
	{
		get;
	}
}
