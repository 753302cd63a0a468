/*
 * Contract for a viewer told of connection and visibility changes, exposing its toolbar, tree
 * node, image and display name.
 */
using System.Drawing;
using System.Windows.Forms;

interface IViewer2
{
	void ComChanged(bool connected);
	void VisibilityChanged(bool visible);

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
}
