using System;
using System.Drawing;
using System.Resources;

namespace RaldaRix.Core
{
	#region -- class StdRes -------------------------------------------------------------

	/// <summary>Standard images for menus and dialogs. Each call hands out a new image, as the
	/// resource designer does, so a caller may dispose its copy.</summary>
	public static class StdRes
	{
		/// <summary>Reads StdRes.resx (manifest name RaldaRix.Core.StdRes.resources).</summary>
		private static readonly ResourceManager resources = new ResourceManager(typeof(StdRes));

		private static Image GetImage(string sName)
		{
			return (Image)resources.GetObject(sName);
		} // func GetImage

		/// <summary>Draws a system icon into a 32x32 bitmap, whatever size the system icon has.</summary>
		private static Image GetSystemIcon32(Icon icon)
		{
			Bitmap bmp = new Bitmap(32, 32);
			using (Graphics g = Graphics.FromImage(bmp))
				g.DrawIcon(icon, new Rectangle(0, 0, 32, 32));
			return bmp;
		} // func GetSystemIcon32

		public static Image imgEditCopy16 { get { return GetImage("imgEditCopy16"); } }
		public static Image imgEditCut16 { get { return GetImage("imgEditCut16"); } }
		public static Image imgEditDelete16 { get { return GetImage("imgEditDelete16"); } }
		public static Image imgEditPaste16 { get { return GetImage("imgEditPaste16"); } }
		public static Image imgEditUndo16 { get { return GetImage("imgEditUndo16"); } }
		public static Image imgFilterDelete16 { get { return GetImage("imgFilterDelete16"); } }

		public static Image imgError32s { get { return GetSystemIcon32(SystemIcons.Error); } }
		public static Image imgWarning32s { get { return GetSystemIcon32(SystemIcons.Warning); } }
	} // class StdRes

	#endregion
}
