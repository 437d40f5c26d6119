// Stand-in for the editor control of ScintillaNET 2.x (namespace ScintillaNet), which no registry serves, with
// the members that PUDataBase (PUDataBase) calls. The text is edited in a Windows Forms RichTextBox instead of
// the native SciLexer.dll: the margins (left of the text) show the line numbers; ConfigurationManager.Language is kept, but the
// replacement colours no syntax. The helper objects derive from PUDataBase's TopLevelHelper as in the wrapper.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNet
{
	#region -- class Scintilla --------------------------------------------------------

	public class Scintilla : Control
	{
		private readonly RichTextBox box = new RichTextBox();
		private readonly Panel marginPanel = new Panel { Dock = DockStyle.Left, Width = 0 };
		private readonly MarginCollection margins;
		private readonly Selection selection;
		private readonly UndoRedo undoRedo;
		private readonly Clipboard clipboard;
		private readonly ConfigurationManager configurationManager;

		public Scintilla()
		{
			box.Dock = DockStyle.Fill;
			box.BorderStyle = BorderStyle.None;
			box.WordWrap = false;
			box.DetectUrls = false;
			box.HideSelection = false;
			box.VScroll += (sender, e) => marginPanel.Invalidate();
			box.TextChanged += (sender, e) => { marginPanel.Invalidate(); OnTextChanged(e); };
			marginPanel.Paint += PaintLineNumbers;
			Controls.Add(marginPanel);
			Controls.Add(box);
			box.BringToFront();

			margins = new MarginCollection(this);
			selection = new Selection(this);
			undoRedo = new UndoRedo(this);
			clipboard = new Clipboard(this);
			configurationManager = new ConfigurationManager(this);
		} // ctor

		/// <summary>Paints the line numbers into the margins left of the text.</summary>
		private void PaintLineNumbers(object sender, PaintEventArgs e)
		{
			int iLine = box.GetLineFromCharIndex(box.GetCharIndexFromPosition(Point.Empty));
			int iLines = box.Lines.Length;
			using (StringFormat fmt = new StringFormat { Alignment = StringAlignment.Far })
			{
				for (; iLine < iLines; iLine++)
				{
					int y = box.GetPositionFromCharIndex(box.GetFirstCharIndexFromLine(iLine)).Y;
					if (y > box.Height)
						break;
					e.Graphics.DrawString((iLine + 1).ToString(), box.Font, SystemBrushes.GrayText, new RectangleF(0, y, marginPanel.Width - 4, box.Font.Height + 2), fmt);
				}
			}
		} // proc PaintLineNumbers

		public new bool Focus() { return box.Focus(); }
		public new void Select() { box.Select(); }

		public override string Text { get { return box.Text; } set { box.Text = value; } }
		public bool AcceptsTab { get { return box.AcceptsTab; } set { box.AcceptsTab = value; } }

		public MarginCollection Margins { get { return margins; } }
		public Selection Selection { get { return selection; } }
		public UndoRedo UndoRedo { get { return undoRedo; } }
		public Clipboard Clipboard { get { return clipboard; } }
		public ConfigurationManager ConfigurationManager { get { return configurationManager; } }

		internal RichTextBox TextBox { get { return box; } }
		internal Panel MarginPanel { get { return marginPanel; } }
	} // class Scintilla

	#endregion

	#region -- class ScintillaHelperBase ----------------------------------------------

	public abstract class ScintillaHelperBase
	{
		private readonly Scintilla scintilla;

		protected internal ScintillaHelperBase(Scintilla scintilla)
		{
			this.scintilla = scintilla;
		} // ctor

		/// <summary>Same helper type on the same control.</summary>
		protected internal bool IsSameHelperFamily(object obj)
		{
			ScintillaHelperBase other = obj as ScintillaHelperBase;
			return other != null && other.GetType() == GetType() && other.scintilla == scintilla;
		} // func IsSameHelperFamily

		protected internal Scintilla Scintilla { get { return scintilla; } }
		internal RichTextBox Box { get { return scintilla.TextBox; } }
	} // class ScintillaHelperBase

	#endregion

	#region -- class Margin -----------------------------------------------------------

	public class Margin : ScintillaHelperBase
	{
		private readonly MarginCollection owner;
		private int iWidth;

		internal Margin(MarginCollection owner)
			: base(owner.Scintilla)
		{
			this.owner = owner;
		} // ctor

		/// <summary>Width in pixels; the margins stand left of the text.</summary>
		public int Width
		{
			get { return iWidth; }
			set
			{
				iWidth = value;
				owner.Scintilla.MarginPanel.Width = owner.TotalWidth;
			}
		} // prop Width
	} // class Margin

	#endregion

	#region -- class MarginCollection -------------------------------------------------

	public class MarginCollection : TopLevelHelper
	{
		private readonly List<Margin> margins = new List<Margin>();

		internal MarginCollection(Scintilla scintilla)
			: base(scintilla)
		{
			for (int i = 0; i < 5; i++)
				margins.Add(new Margin(this));
		} // ctor

		internal int TotalWidth
		{
			get
			{
				int iWidth = 0;
				foreach (Margin m in margins)
					iWidth += m.Width;
				return iWidth;
			}
		} // prop TotalWidth

		public Margin this[int index] { get { return margins[index]; } }
	} // class MarginCollection

	#endregion

	#region -- class Selection --------------------------------------------------------

	public class Selection : TopLevelHelper
	{
		internal Selection(Scintilla scintilla)
			: base(scintilla)
		{
		} // ctor

		/// <summary>Selected text; setting it replaces the selection (inserts at the caret).</summary>
		public string Text { get { return Box.SelectedText; } set { Box.SelectedText = value; } }

		public void SelectAll()
		{
			Box.SelectAll();
		} // proc SelectAll
	} // class Selection

	#endregion

	#region -- class UndoRedo ---------------------------------------------------------

	public class UndoRedo : TopLevelHelper
	{
		internal UndoRedo(Scintilla scintilla)
			: base(scintilla)
		{
		} // ctor

		public bool CanUndo { get { return Box.CanUndo; } }
		public bool CanRedo { get { return Box.CanRedo; } }
		public void Undo() { Box.Undo(); }
		public void Redo() { Box.Redo(); }
	} // class UndoRedo

	#endregion

	#region -- class Clipboard --------------------------------------------------------

	public class Clipboard : TopLevelHelper
	{
		internal Clipboard(Scintilla scintilla)
			: base(scintilla)
		{
		} // ctor

		public void Copy() { Box.Copy(); }
		public void Cut() { Box.Cut(); }
		public void Paste() { Box.Paste(DataFormats.GetFormat(DataFormats.UnicodeText)); }
	} // class Clipboard

	#endregion

	#region -- class ConfigurationManager ---------------------------------------------

	public class ConfigurationManager : TopLevelHelper
	{
		internal ConfigurationManager(Scintilla scintilla)
			: base(scintilla)
		{
		} // ctor

		/// <summary>Name of the lexer configuration (e.g. "mssql"); this replacement colours no syntax.</summary>
		public string Language { get; set; }
	} // class ConfigurationManager

	#endregion
}
