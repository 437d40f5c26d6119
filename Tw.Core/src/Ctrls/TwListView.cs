/*
 * ListView subclass that only adds its own toolbox image.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RaldaRix.Core.Ctrls
{
	[ToolboxBitmap(typeof(TwListBox), "Imgs.ListView.bmp")]
	public class TwListView : ListView
	{
	} // class TwListView
}
