/*
 * Base preview window with a close button, a status bar and a tool strip into which a
 * PrintToolbarController inserts print buttons. Subclasses supply the preview surface by
 * overriding CreatePreviewControl. OnLoad docks that control over the remaining client area and
 * hands it to the toolbar controller. Closing through the toolbar ends the dialog with OK unless
 * DoCloseReport is overridden.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Properties;

namespace RaldaRix.Core.Print
{
	public class PrintPreviewForm : TwForm
	{
		private Control ctrlPreview;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStripButton tlbtnClose;
		private System.Windows.Forms.StatusStrip stbPreview;
		private TwToolStrip tlbPreview;

		public PrintPreviewForm()
		{
			InitializeComponent();
		} // ctor

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Wir schaffen Zeit zum rendern
			Application.DoEvents();
			// DoEvents before and after lets the form paint while the preview control is built. If
			// the override returns null, nothing is docked and the toolbar controller gets no
			// preview control.
			ctrlPreview = CreatePreviewControl();
			Application.DoEvents();

			// set the preview control to a control type which is derived from the
			// windows forms control class and implements the IPreviewControl interface.
			if (ctrlPreview != null)
			{
				ctrlPreview.Dock = DockStyle.Fill;
				ctrlPreview.Parent = this;
				// Bringing it to the front of the z-order makes Fill docking take only the space
				// left by the tool strip and the status bar.
				ctrlPreview.BringToFront();

				// connect preview
				this.printButtons.PreviewControl = ctrlPreview;
			}
		} // proc OnLoad

		protected virtual Control CreatePreviewControl()
		{
			return null;
		} // proc CreatePreviewControl.

		/// <summary>
		/// Shared click handler for tool strip items; only the close button does anything here.
		/// </summary>
		private void CommandExec(object sender, EventArgs e)
		{
			if (tlbtnClose == sender)
				DoCloseReport();
		} // proc CommandExec

		protected virtual void DoCloseReport()
		{
			DialogResult = DialogResult.OK;
		} // proc DoCloseReport

		#region BASIC_PROPERTIES

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TwToolStrip ToolStrip { get { return this.tlbPreview; } }
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ToolStripButton CloseButton { get { return this.tlbtnClose; } }
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public StatusStrip StatusBar { get { return this.stbPreview; } }
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Control PreviewControl { get { return this.ctrlPreview; } }
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PrintToolbarController PrintToolbar { get { return this.printButtons; } }

		#endregion

		#region Print related designer events

		/// <summary>
		/// Attached to tlbPreview in InitializeComponent with insert position 2, the index just
		/// after the close button and its separator.
		/// </summary>
		private PrintToolbarController printButtons;

		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		} // proc Dispose

		#endregion

		#region -- Designer generated code --------------------------------------------

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintPreviewForm));
			this.stbPreview = new System.Windows.Forms.StatusStrip();
			this.tlbPreview = new TwToolStrip();
			this.tlbtnClose = new System.Windows.Forms.ToolStripButton();
			this.printButtons = new RaldaRix.Core.Print.PrintToolbarController();
			System.Windows.Forms.ToolStripSeparator toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tlbPreview.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
			// 
			// stbPreview
			// 
			this.stbPreview.Location = new System.Drawing.Point(0, 708);
			this.stbPreview.Name = "stbPreview";
			this.stbPreview.Size = new System.Drawing.Size(1016, 22);
			this.stbPreview.TabIndex = 4;
			this.stbPreview.Text = "statusStrip1";
			// 
			// tlbPreview
			// 
			this.tlbPreview.AutoSize = false;
			this.tlbPreview.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tlbPreview.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tlbtnClose,
			toolStripSeparator1});
			this.tlbPreview.Location = new System.Drawing.Point(0, 0);
			this.tlbPreview.Name = "tlbPreview";
			this.tlbPreview.Padding = new System.Windows.Forms.Padding(8, 3, 1, 2);
			this.tlbPreview.RendererTyp = RaldaRix.Core.Ctrls.TwToolStripType.Control;
			this.tlbPreview.Size = new System.Drawing.Size(1016, 32);
			this.tlbPreview.TabIndex = 1;
			this.tlbPreview.Text = "mwToolStrip1";
			// 
			// tlbtnClose
			// 
			this.tlbtnClose.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tlbtnClose.DoubleClickEnabled = true;
			this.tlbtnClose.Image = global::RaldaRix.Core.Properties.Resources.imgReportClose;
			this.tlbtnClose.Name = "tlbtnClose";
			this.tlbtnClose.Size = new System.Drawing.Size(78, 24);
			this.tlbtnClose.Text = "&Schließen";
			this.tlbtnClose.Click += new System.EventHandler(this.CommandExec);
			// 
			// printButtons
			// 
			this.printButtons.ToolStrip = this.tlbPreview;
			this.printButtons.ToolbarInsertPos = 2;
			// 
			// PrintPreviewForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1016, 730);
			this.Controls.Add(this.stbPreview);
			this.Controls.Add(this.tlbPreview);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(800, 600);
			this.Name = "frmPrintPreview";
			this.ShowInTaskbar = false;
			this.tlbPreview.ResumeLayout(false);
			this.tlbPreview.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		} // proc InitializeComponent
		#endregion
	} // class PrintPreviewForm
}
