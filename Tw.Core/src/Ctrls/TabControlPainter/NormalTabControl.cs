/*
 * Three painters that differ only in the TabAppearance they set on the TwTabControl when attached.
 * Each one carries a TwTabControlPainterAttribute, and that name (Normal, Buttons, FlatButtons) is
 * its key in TwTabControl.PainterTypes and the value DrawStyle accepts.
 */
namespace RaldaRix.Core.Ctrls.TabControlPainter
{
	using System.Windows.Forms;

	using RaldaRix.Core.Ctrls;

	////////////////////////////////////////////////////////////////////////////
	/// <summary>Einfachste Darstellung für das TwTabControl</summary>
	[TwTabControlPainter("Normal")]
	public class NormalTabControl : TwTabControlPainterBase
	{
		protected override void Attach(TwTabControl oCtrl)
		{
			// base.Attach runs first. The appearance is then written through the TabControl cast,
			// because TwTabControl hides Appearance behind a read-only property.
			base.Attach(oCtrl);
			((TabControl)oCtrl).Appearance = TabAppearance.Normal;
		} // sub Attach
	} // class NormalTabControl

	////////////////////////////////////////////////////////////////////////////
	/// <summary>Aussehen wie TabControl2</summary>
	[TwTabControlPainter("Buttons")]
	public class ButtonsTabControl : TwTabControlPainterBase
	{
		protected override void Attach(TwTabControl oCtrl)
		{
			base.Attach(oCtrl);
			((TabControl)oCtrl).Appearance = TabAppearance.Buttons;
		} // sub Attach
	} // class ButtonsTabControl

	////////////////////////////////////////////////////////////////////////////
	/// <summary>Aussehen wie ExtNotebook</summary>
	[TwTabControlPainter("FlatButtons")]
	public class FlatButtonsTabControl : TwTabControlPainterBase
	{
		protected override void Attach(TwTabControl oCtrl)
		{
			base.Attach(oCtrl);
			((TabControl)oCtrl).Appearance = TabAppearance.FlatButtons;
		} // sub Attach
	} // class FlatButtonsTabControl
} // namespace RaldaRix.Core.Ctrls.TabControlPainter
