using System;
using System.Drawing;

namespace RaldaRix.Core.Stuff
{
	#region -- class TwColors ---------------------------------------------------------

	/// <summary>
	/// Farben der Tw-Steuerelemente, aus den Systemfarben abgeleitet (folgen also dem
	/// Farbschema), und die Farbrechnung dazu.
	/// </summary>
	public static class TwColors
	{
		#region -- Farbrechnung -------------------------------------------------------

		private static int Mix(int c1, int c2, int iPart1, int iTotal)
		{
			return (c1 * iPart1 + c2 * (iTotal - iPart1) + iTotal / 2) / iTotal;
		} // func Mix

		/// <summary>Mischt c1 mit Deckkraft iAlpha (0..255) über c2.</summary>
		public static Color GetAlphaBlendedColor(Color c1, Color c2, int iAlpha)
		{
			iAlpha = Math.Max(0, Math.Min(255, iAlpha));
			return Color.FromArgb(Mix(c1.R, c2.R, iAlpha, 255), Mix(c1.G, c2.G, iAlpha, 255), Mix(c1.B, c2.B, iAlpha, 255));
		} // func GetAlphaBlendedColor

		/// <summary>Hellt in Stufen auf: jede Stufe (1..7) ein Siebtel des Abstands zu Weiß, 7 ist Weiß.</summary>
		public static Color LighterColor(Color c, int iLevel)
		{
			iLevel = Math.Max(0, Math.Min(7, iLevel));
			return Color.FromArgb(c.A, Mix(255, c.R, iLevel, 7), Mix(255, c.G, iLevel, 7), Mix(255, c.B, iLevel, 7));
		} // func LighterColor

		/// <summary>Dunkelt um iPercent Prozent ab (100 ist Schwarz).</summary>
		public static Color DarkenColor(Color c, int iPercent)
		{
			iPercent = Math.Max(0, Math.Min(100, iPercent));
			return Color.FromArgb(c.A, Mix(0, c.R, iPercent, 100), Mix(0, c.G, iPercent, 100), Mix(0, c.B, iPercent, 100));
		} // func DarkenColor

		#endregion

		#region -- Farben -------------------------------------------------------------

		/// <summary>Linien der Browser-Überschriften.</summary>
		public static Color BrowserCaption { get { return SystemColors.ControlDark; } }

		/// <summary>Hintergrund eines gewählten Menüeintrags/Schalters: helle Markierungsfarbe.</summary>
		public static Color MenuItemSelected { get { return GetAlphaBlendedColor(SystemColors.Highlight, SystemColors.Window, 64); } }
		public static Color MenuItemSelectedBorder { get { return SystemColors.Highlight; } }
		/// <summary>Gedrückt: kräftiger als gewählt.</summary>
		public static Color MenuItemPressed { get { return GetAlphaBlendedColor(SystemColors.Highlight, SystemColors.Window, 128); } }
		public static Color MenuBorder { get { return SystemColors.ControlDark; } }

		public static Color ImageMarginGradientBegin { get { return LighterColor(SystemColors.Control, 3); } }
		public static Color ImageMarginGradientEnd { get { return SystemColors.Control; } }

		/// <summary>Verlauf der ToolStrips auf Formularen.</summary>
		public static Color TSFormGradientBegin { get { return LighterColor(SystemColors.Control, 2); } }
		public static Color TSFormGradientEnd { get { return DarkenColor(SystemColors.Control, 4); } }

		#endregion
	} // class TwColors

	#endregion
}
