/*
 * PropertyGrid subclass that only adds its own toolbox image.
 */
using System.Windows.Forms;
using System.Drawing;

namespace RaldaRix.Core.Ctrls
{
	[ToolboxBitmap(typeof(TwPropertyGrid), "Imgs.PropertyGrid.bmp")]
	public class TwPropertyGrid : PropertyGrid
	{
	}
}
