using System;
using System.ComponentModel;

namespace RaldaRix.Core.Ctrls
{
	#region -- enum TwTextBoxInputType ------------------------------------------------

	/// <summary>Which keys a TwTextBox accepts.</summary>
	public enum TwTextBoxInputType
	{
		/// <summary>Freier Text.</summary>
		Text = 0,
		/// <summary>Ganze Zahl ohne Vorzeichen.</summary>
		Integer = 1,
		/// <summary>Alte Schreibweise von Integer (NetworkingPanel in Admin), derselbe Wert.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		INTEGER = Integer,
		/// <summary>Gleitkommazahl ohne Vorzeichen.</summary>
		Float = 2,
		/// <summary>Nur Ziffern (z.B. Postleitzahlen), ohne Längenbegrenzung.</summary>
		Digits = 3,
		/// <summary>Ganze Zahl, auch negativ.</summary>
		IntegerNeg = 4,
		/// <summary>Gleitkommazahl, auch negativ.</summary>
		FloatNeg = 5
	} // enum TwTextBoxInputType

	#endregion

	#region -- enum TwTextBoxBalloonTipIcon -------------------------------------------

	/// <summary>Icon of the edit balloon tip, the values are the native TTI_* values.</summary>
	public enum TwTextBoxBalloonTipIcon
	{
		None = 0,
		Info = 1,
		Warning = 2,
		Error = 3
	} // enum TwTextBoxBalloonTipIcon

	#endregion

	#region -- enum TwToolStripType ---------------------------------------------------

	/// <summary>
	/// Renderer of a TwToolStrip/TwContextMenuStrip; TwToolStripRenderer.GetDefault creates the
	/// class named by the field's TwRenderer attribute. None has no renderer, so setting it keeps
	/// the current one.
	/// </summary>
	public enum TwToolStripType
	{
		None = 0,
		[TwRenderer(typeof(TwToolStripRenderer))]
		Normal,
		[TwRenderer(typeof(TwToolStripRenderer))]
		ContextMenu,
		[TwRenderer(typeof(TwToolStripRenderForm))]
		Form,
		[TwRenderer(typeof(TwToolStripRenderControl))]
		Control,
		[TwRenderer(typeof(TwToolStripRenderTransparent))]
		Transparent,
		[TwRenderer(typeof(TwToolStripRenderOnBrowser))]
		OnBrowser
	} // enum TwToolStripType

	#endregion

	#region -- enum TwGridShowSelectionType -------------------------------------------

	/// <summary>When TwGrid paints its selection bar over the selected rows.</summary>
	public enum TwGridShowSelectionType
	{
		/// <summary>Kein Auswahlbalken, nur die Farben des Zellstils.</summary>
		Never = 0,
		/// <summary>Der Auswahlbalken bleibt immer sichtbar, auch ohne Fokus.</summary>
		Allways = 1,
		/// <summary>Andere Schreibweise von Allways (RestorePanel in Admin), derselbe Wert.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		Always = Allways
	} // enum TwGridShowSelectionType

	#endregion

	#region -- enum TwPanelBorderStyle ------------------------------------------------

	/// <summary>
	/// None, FixedSingle and Fixed3D are the values of System.Windows.Forms.BorderStyle (TwPanel
	/// casts them); from Fixed3DXP on the panel paints the border itself.
	/// </summary>
	public enum TwPanelBorderStyle
	{
		None = 0,
		FixedSingle = 1,
		Fixed3D = 2,
		Fixed3DXP = 3,
		Soft = 4,
		BrowserLike = 5
	} // enum TwPanelBorderStyle

	#endregion

	#region -- enum TwProgressBarState ------------------------------------------------

	/// <summary>Vista progress bar state, the values are the native PBST_* values.</summary>
	public enum TwProgressBarState
	{
		Normal = 1,
		Error = 2,
		Paused = 3
	} // enum TwProgressBarState

	#endregion
} // namespace RaldaRix.Core.Ctrls
