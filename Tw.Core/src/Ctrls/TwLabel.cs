/*
 * Label subclass that only adds its own toolbox image.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RaldaRix.Core.Ctrls
{
	[ToolboxBitmap(typeof(TwLabel), "Imgs.Label.bmp")]
	public class TwLabel : Label
	{
	} // class TwLabel
}
