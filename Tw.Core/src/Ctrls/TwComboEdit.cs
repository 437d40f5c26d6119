using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RaldaRix.Core.Ctrls
{
	#region -- class TwComboEdit ------------------------------------------------------

	/// <summary>
	/// Text box with a small command button at its right edge (e.g. "..." to choose a file or a
	/// folder). The button raises CommandClick with the box itself as sender, so a handler reads
	/// and sets Text (and Tag) through <c>sender as TextBox</c>.
	/// </summary>
	public class TwComboEdit : TextBox
	{
		#region -- enum Images --------------------------------------------------------

		/// <summary>Standard image of the button.</summary>
		public enum Images
		{
			/// <summary>No special image, the button shows the plain dots.</summary>
			None = -1,
			/// <summary>Three dots.</summary>
			Dots = 1,
			/// <summary>A folder, for choosing a directory.</summary>
			FolderBrowse = 2
		} // enum Images

		#endregion

		private const int EM_SETMARGINS = 0x00D3;
		private const int EC_RIGHTMARGIN = 0x0002;

		private readonly Button cmdCommand;
		private Images iImagesStd = Images.Dots;
		private Bitmap bmpButton = null;

		/// <summary>Raised when the button is clicked; sender is the TwComboEdit.</summary>
		public event EventHandler CommandClick;

		#region -- Ctor/Dtor ----------------------------------------------------------

		public TwComboEdit()
		{
			cmdCommand = new Button();
			cmdCommand.Dock = DockStyle.Right;
			cmdCommand.TabStop = false;
			cmdCommand.Cursor = Cursors.Default;
			cmdCommand.UseVisualStyleBackColor = true;
			cmdCommand.Padding = Padding.Empty;
			cmdCommand.Click += (sender, e) => OnCommandClick(EventArgs.Empty);
			Controls.Add(cmdCommand);

			UpdateButton();
		} // ctor

		protected override void Dispose(bool disposing)
		{
			if (disposing && bmpButton != null)
			{
				bmpButton.Dispose();
				bmpButton = null;
			}
			base.Dispose(disposing);
		} // proc Dispose

		#endregion

		#region -- Button -------------------------------------------------------------

		protected virtual void OnCommandClick(EventArgs e)
		{
			if (CommandClick != null)
				CommandClick(this, e);
		} // proc OnCommandClick

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			UpdateTextMargin();
		} // proc OnHandleCreated

		protected override void OnClientSizeChanged(EventArgs e)
		{
			base.OnClientSizeChanged(e);
			int iWidth = Math.Max(ClientSize.Height + 2, 16);
			if (cmdCommand.Width != iWidth)
			{
				cmdCommand.Width = iWidth;
				UpdateTextMargin();
			}
		} // proc OnClientSizeChanged

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			cmdCommand.Enabled = Enabled;
		} // proc OnEnabledChanged

		/// <summary>Keeps the text of the native edit control out from under the button.</summary>
		private void UpdateTextMargin()
		{
			// Only the native Windows edit control knows EM_SETMARGINS; Mono's TextBox is drawn
			// by managed code.
			if (IsHandleCreated && Environment.OSVersion.Platform == PlatformID.Win32NT)
				UnsafeNativeMethods.SendMessage(new HandleRef(this, Handle), EM_SETMARGINS, new IntPtr(EC_RIGHTMARGIN), new IntPtr(cmdCommand.Width << 16));
		} // proc UpdateTextMargin

		private void UpdateButton()
		{
			if (bmpButton != null)
			{
				cmdCommand.Image = null;
				bmpButton.Dispose();
				bmpButton = null;
			}

			// Without a standard image the button still needs a face, so None shows the dots too.
			bmpButton = iImagesStd == Images.FolderBrowse ? CreateFolderImage() : CreateDotsImage();
			cmdCommand.Image = bmpButton;
			cmdCommand.ImageAlign = ContentAlignment.MiddleCenter;
		} // proc UpdateButton

		private static Bitmap CreateDotsImage()
		{
			Bitmap bmp = new Bitmap(11, 3);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.Transparent);
				for (int i = 0; i < 3; i++)
					g.FillRectangle(SystemBrushes.ControlText, i * 4, 1, 2, 2);
			}
			return bmp;
		} // func CreateDotsImage

		private static Bitmap CreateFolderImage()
		{
			Bitmap bmp = new Bitmap(12, 10);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.Transparent);
				Color clrFolder = Color.FromArgb(232, 184, 64);
				using (SolidBrush brush = new SolidBrush(clrFolder))
				{
					g.FillRectangle(brush, 0, 0, 5, 2); // Reiter
					g.FillRectangle(brush, 0, 1, 12, 9);
				}
				using (Pen pen = new Pen(Color.FromArgb(150, 110, 20)))
				{
					g.DrawRectangle(pen, 0, 1, 11, 8);
					g.DrawLine(pen, 0, 3, 11, 3);
				}
			}
			return bmp;
		} // func CreateFolderImage

		#endregion

		#region -- Properties ---------------------------------------------------------

		[Description("Standardbild der Schaltfläche."),
		Browsable(true), Category("Appearance"), DefaultValue(Images.Dots)]
		public Images ImagesStd
		{
			get { return iImagesStd; }
			set
			{
				if (iImagesStd != value)
				{
					iImagesStd = value;
					UpdateButton();
				}
			}
		} // prop ImagesStd

		#endregion
	} // class TwComboEdit

	#endregion
} // namespace RaldaRix.Core.Ctrls
