/*
 * A plain CheckBox subclass that adds only its toolbox bitmap.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RaldaRix.Core.Ctrls
{
	[ToolboxBitmap(typeof(TwCheckBox), "Imgs.CheckBox.bmp")]
	public class TwCheckBox : CheckBox
	{
	} // class TwCheckBox
} // namespace RaldaRix.Core.Ctrls
