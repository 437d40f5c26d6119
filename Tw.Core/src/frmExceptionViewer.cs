/*
 * Shows an exception in a dialog that opens collapsed to the short panel, which holds the message
 * and the buttons. Before showing it, a caller fills it through one of the SetData overloads,
 * which store the exception in eShow. The details button later expands the form and writes eShow's
 * text into the read-only text box. The close handler turns a plain Cancel close into the cancel
 * button's result.
 */
namespace RaldaRix.Core {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	///////////////////////////////////////////////////////////////////////////////
	internal class frmExceptionViewer : Form {
		//===========================================================================
		#region -- Variablen -----------------------------------------------------------

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox txtDetail;
		private System.Windows.Forms.Panel panShort;
		private System.Windows.Forms.Button cmdDetails;
		private System.Windows.Forms.Button cmdQuit;
		private System.Windows.Forms.Button cmdIgnore;
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.PictureBox pictureBox1;

		#endregion

		#region -- Ctor/Dtor -----------------------------------------------------------

		public frmExceptionViewer() {
			// Windows Form Designer support
			InitializeComponent();
			// Cuts the client height to the short panel, so the detail box below it stays out of
			// view until details are asked for.
			this.SetClientSizeCore(ClientSize.Width, panShort.Height);
		} // ctor

		#endregion

		#region -- Ereignisse ----------------------------------------------------------

		public void SetData(Exception e, bool lShowInTaskbar) {

			this.ShowInTaskbar = lShowInTaskbar;

			// Is this a TwException?
			if (e is TwException) {
				// CanIgnore decides whether the error counts as non-fatal, which decides whether
				// Ignore is offered.
				if (((TwException)e).CanIgnore) {
					// TwExceptions tell us if they can be ignored, so show the ignore button if its a non fatal exception
					this.cmdIgnore.Visible = true;
					// Enter and Esc both choose Ignore, so the dialog returns DialogResult.Ignore.
					this.AcceptButton = cmdIgnore;
					this.CancelButton = cmdIgnore;
                }
				else {
					// No ignore button is displayed in case of a fatal error
					this.cmdIgnore.Visible = false;
					// Enter and Esc both choose Quit, whose DialogResult is Abort.
					this.AcceptButton = cmdQuit;
					this.CancelButton = cmdQuit;
				}
			}

			// Kept so cmdDetails_Click can render the full exception later.
			this.eShow = e;

			this.lblMessage.Text = e.Message;
		} // proc SetData

		/// <summary>
		/// Shows a caller-supplied text instead of the exception message, with only the quit button
		/// and a taskbar entry.
		/// </summary>
		public void SetData(string sText, Exception e) {
			this.ShowInTaskbar = true;
			// No ignore button is displayed
			this.AcceptButton = cmdQuit;
			this.CancelButton = cmdQuit;
			this.cmdIgnore.Visible = false;
			// Only the caption changes; the button still returns Abort.
			cmdQuit.Text = "Ok";

			this.eShow = e;
			this.lblMessage.Text = sText;
		} // proc SetData

		private void frmExceptionViewer_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e) {
			// Closing from the title bar gives Cancel; when a cancel button is set, its result
			// (Abort or Ignore) replaces it.
			if (DialogResult == System.Windows.Forms.DialogResult.Cancel &&
				CancelButton != null) {
				this.DialogResult = CancelButton.DialogResult;
			}
		} // event frmExceptionViewer_FormClosed

		private System.Exception eShow;

		private void cmdDetails_Click(object sender, System.EventArgs e) {
			this.cmdDetails.Visible = false;

			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			// Layout is suspended so the new size and the shown detail box are laid out in one
			// pass.
			this.SuspendLayout();
			// Adds 300 pixels below the panel as room for the detail box.
			this.SetClientSizeCore(ClientSize.Width, panShort.Height + 300);

			this.ShowIcon = false;
			this.MaximizeBox = true;

			this.txtDetail.Visible = true;
			this.txtDetail.Text = ExceptionStuff.GetMessageString(eShow);
			// Clears any selection and puts the caret at the start.
			this.txtDetail.Select(0, 0);

			this.ResumeLayout();
		} // event cmdDetails_Click

		#endregion

		#region -- Dispose -------------------------------------------------------------

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		} // proc Dispose

		#endregion

		#region -- InitializeComponent -------------------------------------------------

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmExceptionViewer));
			this.txtDetail = new System.Windows.Forms.TextBox();
			this.panShort = new System.Windows.Forms.Panel();
			this.cmdDetails = new System.Windows.Forms.Button();
			this.cmdQuit = new System.Windows.Forms.Button();
			this.cmdIgnore = new System.Windows.Forms.Button();
			this.lblMessage = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panShort.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// txtDetail
			// 
			this.txtDetail.AccessibleDescription = null;
			this.txtDetail.AccessibleName = null;
			resources.ApplyResources(this.txtDetail, "txtDetail");
			this.txtDetail.BackgroundImage = null;
			this.txtDetail.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.txtDetail.Name = "txtDetail";
			this.txtDetail.ReadOnly = true;
			// 
			// panShort
			// 
			this.panShort.AccessibleDescription = null;
			this.panShort.AccessibleName = null;
			resources.ApplyResources(this.panShort, "panShort");
			this.panShort.BackgroundImage = null;
			this.panShort.Controls.Add(this.cmdDetails);
			this.panShort.Controls.Add(this.cmdQuit);
			this.panShort.Controls.Add(this.cmdIgnore);
			this.panShort.Controls.Add(this.lblMessage);
			this.panShort.Controls.Add(this.pictureBox1);
			this.panShort.Font = null;
			this.panShort.Name = "panShort";
			// 
			// cmdDetails
			// 
			this.cmdDetails.AccessibleDescription = null;
			this.cmdDetails.AccessibleName = null;
			resources.ApplyResources(this.cmdDetails, "cmdDetails");
			this.cmdDetails.BackgroundImage = null;
			this.cmdDetails.Font = null;
			this.cmdDetails.Name = "cmdDetails";
			this.cmdDetails.UseVisualStyleBackColor = true;
			this.cmdDetails.Click += new System.EventHandler(this.cmdDetails_Click);
			// 
			// cmdQuit
			// 
			this.cmdQuit.AccessibleDescription = null;
			this.cmdQuit.AccessibleName = null;
			resources.ApplyResources(this.cmdQuit, "cmdQuit");
			this.cmdQuit.BackgroundImage = null;
			this.cmdQuit.DialogResult = System.Windows.Forms.DialogResult.Abort;
			this.cmdQuit.Font = null;
			this.cmdQuit.Name = "cmdQuit";
			this.cmdQuit.UseVisualStyleBackColor = true;
			// 
			// cmdIgnore
			// 
			this.cmdIgnore.AccessibleDescription = null;
			this.cmdIgnore.AccessibleName = null;
			resources.ApplyResources(this.cmdIgnore, "cmdIgnore");
			this.cmdIgnore.BackgroundImage = null;
			this.cmdIgnore.DialogResult = System.Windows.Forms.DialogResult.Ignore;
			this.cmdIgnore.Font = null;
			this.cmdIgnore.Name = "cmdIgnore";
			this.cmdIgnore.UseVisualStyleBackColor = true;
			// 
			// lblMessage
			// 
			this.lblMessage.AccessibleDescription = null;
			this.lblMessage.AccessibleName = null;
			resources.ApplyResources(this.lblMessage, "lblMessage");
			this.lblMessage.AutoEllipsis = true;
			this.lblMessage.Font = null;
			this.lblMessage.Name = "lblMessage";
			// 
			// pictureBox1
			// 
			this.pictureBox1.AccessibleDescription = null;
			this.pictureBox1.AccessibleName = null;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.BackgroundImage = null;
			this.pictureBox1.Font = null;
			this.pictureBox1.ImageLocation = null;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// frmExceptionViewer
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.Controls.Add(this.txtDetail);
			this.Controls.Add(this.panShort);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmExceptionViewer";
			this.ShowInTaskbar = false;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmExceptionViewer_FormClosed);
			this.panShort.ResumeLayout(false);
			this.panShort.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		} // proc InitializeComponent

        #endregion
    }
}
