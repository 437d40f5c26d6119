/*
 * Shows the modules that the pending change will remove and requires explicit confirmation before
 * going on. On init, the root module item collects its remove actions into a list bound to a
 * read-only grid of icon, name and description. Next is enabled only while the warning box is
 * checked. Accept asks again with a yes/no message whose default button is No.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZENVEVO.Controls;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Properties;
using RaldaRix.Admin.UI;
using RaldaRix.Core;
using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Data;

namespace RaldaRix.Admin.Commands.Module
{
	public class RemoveInfoPanel : WizardPanel
	{
		private IContainer components = null;
		private DataGridView grd;
		private TwBindingSource bs;
		private PictureBox imgWarning;
		private TwCheckBox chkWarning;
		private DataGridViewImageColumn colSource;
		private DataGridViewTextBoxColumn colName;
		private DataGridViewTextBoxColumn colDescription;
		private TwBevel bev;

		// for displaying of remove actions
		List<ModulItem> lstActions = new List<ModulItem>();

		public RemoveInfoPanel()
		{
			InitializeComponent();

			imgWarning.Image = StdRes.imgWarning32s;
		} // ctor

		protected override void OnInit()
		{
 			base.OnInit();

			Task.Root.CollectRemoveActions(lstActions);
			
			grd.AutoGenerateColumns = false;
			bs.DataSource = lstActions;
			grd.DataSource = null; grd.DataSource = bs; // Mono binds the columns only when the grid gets its source
		} // proc OnInit		

		public override bool IsBtnEnabled(WizardButton iBtn)
		{
			if (iBtn == WizardButton.Next)
				return chkWarning.Checked;
			else
				return base.IsBtnEnabled(iBtn);
		} // func IsBtnEnabled

		public override bool Accept()
		{
			// reconfirm
			return PUMessageBox.Show(this, Resources.AskForDeleteProduct, Resources.Frage, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
		} // func Accept

		public override WizardPanel Next { get { return Task.GetNextWizard(GetType()); } }

		private void grd_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			// Only body cells of the icon column are drawn here: first the background, then the
			// 16x16 icon, centred by offsetting 8 pixels from the cell centre. All other cells use
			// default painting.
			if (e.ColumnIndex == 0 && e.RowIndex >= 0)
			{
				Point pt = new Point(e.CellBounds.Left + e.CellBounds.Width / 2 - 8, e.CellBounds.Top + e.CellBounds.Height / 2 - 8);
				e.PaintBackground(e.ClipBounds, (e.State & DataGridViewElementStates.Selected) != 0);
				var miCur = (ModulItem)grd.Rows[e.RowIndex].DataBoundItem;
				if (e.ColumnIndex == 0)
				{
					if (miCur.Icon != null)
						e.Graphics.DrawIcon(miCur.Icon, new Rectangle(pt.X, pt.Y, 16, 16));
				} // if icon
				e.Handled = true;
			}
			else
				e.Handled = false;
		} // proc grd_CellPainting

		private void grd_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
		{
			if (e.RowIndex > 0 && e.ColumnIndex == 2)
				grd[e.ColumnIndex, e.RowIndex].ToolTipText = (string)e.Value;
		} // proc grd_CellParsing

		public ModulUpdateChangeTask Task { get { return (ModulUpdateChangeTask)base.Task; } }

		private void chkWarning_CheckedChanged(object sender, EventArgs e)
		{
			// Re-evaluates IsBtnEnabled so that Next follows the confirmation box.
			RefreshBtnState();
		} // proc chkWarning_CheckedChanged

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		} // proc Dispose

		private void InitializeComponent()
		{
			this.bev = new TwBevel();
			this.grd = new DataGridView();
			this.colSource = new DataGridViewImageColumn();
			this.colName = new DataGridViewTextBoxColumn();
			this.colDescription = new DataGridViewTextBoxColumn();
			this.bs = new TwBindingSource();
			this.imgWarning = new PictureBox();
			this.chkWarning = new TwCheckBox();
			((ISupportInitialize)(this.grd)).BeginInit();
			((ISupportInitialize)(this.bs)).BeginInit();
			((ISupportInitialize)(this.imgWarning)).BeginInit();
			this.SuspendLayout();
			// 
			// bev
			// 
			this.bev.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.bev.BackColor = Color.Transparent;
			this.bev.BorderSide = Border3DSide.Middle;
			this.bev.BorderStyle = Border3DStyle.Etched;
			this.bev.Location = new Point(12, 174);
			this.bev.Name = "bev";
			this.bev.Size = new Size(439, 13);
			this.bev.TabIndex = 8;
			this.bev.TabStop = false;
			this.bev.Text = "Warnung";
			// 
			// grd
			// 
			this.grd.AllowUserToAddRows = false;
			this.grd.AllowUserToDeleteRows = false;
			this.grd.AllowUserToResizeColumns = false;
			this.grd.AllowUserToResizeRows = false;
			this.grd.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.grd.AutoGenerateColumns = false;
			this.grd.BackgroundColor = SystemColors.Window;
			this.grd.CellBorderStyle = DataGridViewCellBorderStyle.None;
			this.grd.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.grd.Columns.AddRange(new DataGridViewColumn[] { this.colSource, this.colName, this.colDescription });
			this.grd.DataSource = this.bs;
			this.grd.Location = new Point(12, 12);
			this.grd.Margin = new Padding(3, 3, 3, 9);
			this.grd.MultiSelect = false;
			this.grd.Name = "grd";
			this.grd.ReadOnly = true;
			this.grd.RowHeadersVisible = false;
			this.grd.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.grd.ShowCellErrors = false;
			this.grd.ShowEditingIcon = false;
			this.grd.ShowRowErrors = false;
			this.grd.Size = new Size(439, 150);
			this.grd.TabIndex = 0;
			this.grd.CellParsing += new DataGridViewCellParsingEventHandler(this.grd_CellParsing);
			this.grd.CellPainting += new DataGridViewCellPaintingEventHandler(this.grd_CellPainting);
			// 
			// colSource
			// 
			this.colSource.DataPropertyName = "Icon";
			this.colSource.HeaderText = "";
			this.colSource.Name = "colSource";
			this.colSource.ReadOnly = true;
			this.colSource.Resizable = DataGridViewTriState.False;
			this.colSource.Width = 22;
			// 
			// colName
			// 
			this.colName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.colName.DataPropertyName = "Name";
			this.colName.HeaderText = "Name";
			this.colName.Name = "colName";
			this.colName.ReadOnly = true;
			this.colName.SortMode = DataGridViewColumnSortMode.NotSortable;
			// 
			// colDescription
			// 
			this.colDescription.DataPropertyName = "Description";
			this.colDescription.HeaderText = "Beschreibung";
			this.colDescription.Name = "colDescription";
			this.colDescription.ReadOnly = true;
			this.colDescription.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.colDescription.Width = 222;
			// 
			// bs: no Sort, the List<ModulItem> cannot sort (Mono's BindingSource throws for it)
			// 
			// 
			// imgWarning
			// 
			this.imgWarning.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.imgWarning.Location = new Point(12, 195);
			this.imgWarning.Name = "imgWarning";
			this.imgWarning.Size = new Size(32, 32);
			this.imgWarning.TabIndex = 9;
			this.imgWarning.TabStop = false;
			// 
			// chkWarning
			// 
			this.chkWarning.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.chkWarning.Location = new Point(56, 195);
			this.chkWarning.Name = "chkWarning";
			this.chkWarning.Size = new Size(383, 32);
			this.chkWarning.TabIndex = 7;
			this.chkWarning.Text = "Ich bin mir bewußt, dass die hier aufgelisteten Module inklusive Daten gelöscht werden. Achtung: Es können wichtige Daten verloren gehen!";
			this.chkWarning.UseVisualStyleBackColor = false;
			this.chkWarning.CheckedChanged += new EventHandler(this.chkWarning_CheckedChanged);
			// 
			// RemoveInfoPanel
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.imgWarning);
			this.Controls.Add(this.bev);
			this.Controls.Add(this.chkWarning);
			this.Controls.Add(this.grd);
			this.Name = "RemoveInfoPanel";
			this.Size = new Size(463, 240);
			this.SubTitle = "Die aufgelisteten Produkte werden entfernt.";
			this.Title = "Deinstallation";
			((ISupportInitialize)(this.grd)).EndInit();
			((ISupportInitialize)(this.bs)).EndInit();
			((ISupportInitialize)(this.imgWarning)).EndInit();
			this.ResumeLayout(false);
		} // proc InitializeComponent

	} // class RemoveInfoPanel
}
