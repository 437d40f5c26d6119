/*
 * Shows a chosen list of earlier commands and lets the user pick one. The constructor fills the
 * list box from the history in its enumeration order and prepares one shared StringFormat for
 * drawing. Each selection change stores the first selected item in Command and enables OK only
 * while something is selected. A double-click on a selected item closes the dialog with OK. The
 * shared StringFormat is disposed when the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanvoTro.PUDataBase
{
	/// <summary>
	/// <para>Bietet einen Dialog zur auswahl eines Befehls aus einer Liste von
	/// zuletzt ausgeführten Befehlen.</para>
	/// </summary>
	public partial class CommandHistoryDialog : Form
	{
		public CommandHistoryDialog(CommandHistoryData history)
		{
			History=history;
			// The list box only exists after InitializeComponent, so the history can only be added
			// after this call.
			InitializeComponent();
			Icon=Properties.Resources.pu_database;

			foreach(string str in History)
				commandListBox.Items.Add(str);

			Format=new StringFormat(StringFormat.GenericDefault);
			Format.Alignment=StringAlignment.Near;
			Format.LineAlignment=StringAlignment.Near;
			// Clearing every flag leaves NoWrap unset, so long commands wrap inside the 70-pixel
			// item height and are cut with an ellipsis.
			Format.FormatFlags=0;
			Format.Trimming=StringTrimming.EllipsisCharacter;
			SetElements();
		} // ctor

		private void SetElements()
		{
			okButton.Enabled=commandListBox.SelectedItems.Count>0;
		} // proc SetElements

		private CommandHistoryData History { get; set; }

		public string Command { get; set; }
		private StringFormat Format { get; set; }

		private void commandListBox_DoubleClick(object sender,EventArgs e)
		{
			if (commandListBox.SelectedItems.Count>0)
			{
				DialogResult=DialogResult.OK;
				Close();
			}
		} // event commandListBox_DoubleClick

		private void commandListBox_SelectedIndexChanged(object sender,EventArgs e)
		{
			if (commandListBox.SelectedItems.Count>0)
				Command=commandListBox.SelectedItems[0].ToString();
			else
				Command=String.Empty;
			SetElements();
		} // event commandListBox_SelectedIndexChanged

		private void commandListBox_DrawItem(object sender,DrawItemEventArgs e)
		{
			Graphics g=e.Graphics;
			e.DrawBackground();
			// DrawItem can arrive with Index -1, for example for an empty list, so only the
			// background is drawn then.
			if (e.Index>=0 && e.Index<commandListBox.Items.Count)
			{
				string sText=commandListBox.Items[e.Index] as string;
				Rectangle oBounds=e.Bounds;
				// Shrinking the rectangle by one pixel keeps the text off the bottom row, where
				// the separator line is drawn below.
				oBounds.Height-=1;
				g.DrawString(sText,commandListBox.Font,
					(e.State & DrawItemState.Selected)!=0 ? SystemBrushes.HighlightText : SystemBrushes.WindowText,
					oBounds,
					Format
				);
				g.DrawLine(Pens.LightGray,oBounds.Left,oBounds.Bottom,oBounds.Right,oBounds.Bottom);

				if ((e.State & DrawItemState.Focus)!=0)
					e.DrawFocusRectangle();
			}
		} // event commandListBox_DrawItem

		private void CommandHistoryDialog_FormClosed(object sender,FormClosedEventArgs e)
		{
			Format.Dispose();
		} // event CommandHistoryDialog_FormClosed
	} // class CommandHistoryDialog
}
