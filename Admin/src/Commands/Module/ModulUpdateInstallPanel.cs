/*
 * Lets the user pick which modules to install, keep or remove in a checkbox tree, and starts the
 * update run. ModulUpdateInstallPanel builds the tree from the ModulUpdateChangeTask's module
 * items and turns each user check into a SetAction call on the item. It then redraws every check
 * mark from the items' resulting actions. Next stays disabled until the root reports some module
 * action, and node text is owner-drawn with a license and package status after the name.
 * UpdateCommand, registered as "update", chains package collection, backup and the change task,
 * adding a client task at the end when one is created.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZENVEVO.Controls;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Ctrls;

namespace RaldaRix.Admin.Commands.Module
{
	public class ModulUpdateInstallPanel : WizardPanel
	{
		/// <summary>
		/// Set while check marks are rewritten from the items, so a nested refresh returns
		/// immediately.
		/// </summary>
		bool lInCheckState = false;

		private IContainer components = null;
		private UpdateModulInfoControl modinfo;
		private TwTreeView tvw;

		public ModulUpdateInstallPanel()
		{
			InitializeComponent();
		} // ctor

		/// <summary>
		/// Recursively mirrors the item tree. A hidden item is shown only when it is installed, and
		/// its children are skipped together with it.
		/// </summary>
		private void AddModuls(TreeNodeCollection oNodes, ModulItem miParent)
		{
			foreach (ModulItem miCur in miParent)
			{
				// hidden modul is not installed and no task rely from modul
				if (!miCur.IsHidden || miCur.IsInstalled)
				{
					TreeNode tnMod = new TreeNode(miCur.Name);
					tnMod.Tag = miCur;
					oNodes.Add(tnMod);

					AddModuls(tnMod.Nodes, miCur);
					tnMod.Expand();
				} // if hidden
			} // foreach miCur
		} // proc AddModuls

		protected override void OnInit()
		{
			base.OnInit();
			modinfo.Task = Task;

			// The tree is sorted after filling. With no visible module the info box is cleared;
			// otherwise the first node is selected, and AfterSelect fills the info box.
			AddModuls(tvw.Nodes, Task.Root);
			tvw.Sort();
			if (tvw.Nodes.Count == 0)
				modinfo.Selected = null;
			else
				tvw.SelectedNode = tvw.Nodes[0];

			RefreshCheckState();
		} // proc OnInit

		private void RefreshCheckState()
		{
			if (lInCheckState)
				return;
			try
			{
				lInCheckState = true;
				tvw.BeginUpdate();
				RefreshCheckState(tvw.Nodes);
			}
			finally
			{
				lInCheckState = false;
				tvw.EndUpdate();
			}
		} // proc RefreshCheckState

		private void RefreshCheckState(TreeNodeCollection oNodes)
		{
			foreach (TreeNode tn in oNodes)
			{
				var item = (ModulItem)tn.Tag;
				// A check means the module is present afterwards: either installed and kept (or
				// kept-updated), or not installed and due to be installed. An installed module
				// with any other action, or an uninstalled one not marked Install, is unchecked.
				tn.Checked = (item.IsInstalled && (item.Action == ModulAction.Keep || item.Action == ModulAction.KeepUpdate)) ||
											(!item.IsInstalled && item.Action == ModulAction.Install);
				RefreshCheckState(tn.Nodes);
			} // foreach tn
		} // proc RefreshCheckState

		public override bool IsBtnEnabled(WizardButton iBtn)
		{
			if (iBtn == WizardButton.Next)
				return Task.Root.HasModulAction;
			else
				return base.IsBtnEnabled(iBtn);
		} // func IsBtnEnabled

		public override bool Accept()
		{
			Task.UpdateChildTasks(true);
			return true;
		} // func Accept

		public override WizardPanel Next { get { return Task.GetNextWizard(GetType()); } }

		private void tvw_AfterSelect(object sender, TreeViewEventArgs e)
		{
			ModulItem miCur = (ModulItem)e.Node.Tag;
			if (miCur.HasPackage)
				modinfo.Selected = miCur.Package;
			else
				modinfo.Selected = null;

			modinfo.SelectedIcon = miCur.Icon;
		} // proc tvw_AfterSelect

		private void tvw_AfterCheck(object sender, TreeViewEventArgs e)
		{
			// Check changes made in code, including those from RefreshCheckState, arrive with
			// Action Unknown and are ignored, so only user clicks change item actions.
			if (e.Action == TreeViewAction.Unknown)
				return;
			
			ModulItem miCur = (ModulItem)e.Node.Tag;
			// When SetAction returns false, a message about missing package data is shown. The
			// following refresh then sets every box back to what its item's action says.
			if (!miCur.SetAction(e.Node.Checked))
				PUMessageBox.ShowMessage(this, Properties.Resources.NoPackageData);
			RefreshCheckState();
			base.RefreshBtnState();
		} // proc tvw_AfterCheck

		/// <summary>
		/// Builds the status shown after the name. Example: a Licensed module without a package
		/// gives '(' + license text + ', ' + no-package text + ')', while a StandardVersion module
		/// with a package gives an empty string and nothing is drawn. Unknown license values throw.
		/// </summary>
		private string GetStateText(ModulItem miCur)
		{
			var sLicense = String.Empty;
			switch (miCur.License)
			{
				case LicenseState.Licensed:
					sLicense = Properties.Resources.Lizenziert;
					break;
				case LicenseState.LockedNeedsUpdate:
					sLicense = Properties.Resources.KeineLizenz;
					break;
				case LicenseState.PreBetaVersion:
					sLicense = Properties.Resources.KeineLizenz;
					break;
				case LicenseState.BetaVersion:
					sLicense = Properties.Resources.AktuelleVersionIstFuerDiesesUpdateUngeeignet;
					break;
				case LicenseState.StandardVersion:
					sLicense = "";
					break;
				default:
					throw new ArgumentOutOfRangeException("iLicense");
			} // switch License

			if (!miCur.HasPackage)
			{
				if (!String.IsNullOrEmpty(sLicense))
					sLicense += ", ";
				sLicense += Properties.Resources.KeinPaket;
			}
			
			return String.IsNullOrEmpty(sLicense) ? sLicense : "(" + sLicense + ")";
		} // func GetStateText

		private void tvw_DrawNode(object sender, DrawTreeNodeEventArgs e)
		{
			Graphics g = e.Graphics;
			ModulItem miCur = e.Node.Tag as ModulItem;

			// try the draw
			using (StringFormat fmt = new StringFormat(StringFormat.GenericDefault))
			{
				// The row is cleared from the node's left edge to the client width, so the area
				// behind the status text is repainted too.
				Rectangle rc = e.Node.Bounds;
				rc.Width = tvw.ClientSize.Width - rc.Left;
				g.FillRectangle(SystemBrushes.Window, rc);

				Rectangle rcTemp = rc;
				// The name is measured with 200 pixels held back. Only that measured width gets
				// the selection highlight, and the status text starts 2 pixels past it.
				SizeF sz = g.MeasureString(e.Node.Text, tvw.Font, rcTemp.Width - 200, fmt);
				rcTemp.X += 2;
				rcTemp.Width = (int)sz.Width;
				rcTemp.Height -= 1;

				if ((e.State & TreeNodeStates.Selected) != 0)
					g.FillRectangle(SystemBrushes.Highlight, rcTemp);

				rcTemp.Width = rc.Width - 2;
				g.DrawString(e.Node.Text, tvw.Font, (e.State & TreeNodeStates.Selected) == 0 ? SystemBrushes.WindowText : SystemBrushes.HighlightText, rcTemp, fmt);

				var sState = GetStateText(miCur);
				if (!String.IsNullOrEmpty(sState))
				{
					rcTemp.X += (int)sz.Width + 2;
					rcTemp.Width = tvw.ClientSize.Width - rcTemp.X;
					g.DrawString(sState, tvw.Font, SystemBrushes.WindowText, rcTemp, fmt);
				}
			} // using fmt

			e.DrawDefault = false;
		} // proc tvw_DrawNode

		public ModulUpdateChangeTask Task { get { return (ModulUpdateChangeTask)base.Task; } }

		private void tvw_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
			// Checked here means the user is about to uncheck the node. For the system module
			// package the change is cancelled, so it cannot be deselected.
			if (e.Node.Checked) // now unchecked
			{
				// check if it is the system modul
				var miNode = e.Node.Tag as ModulItem;
				if (miNode != null && miNode.IsSystemModulePackage)
					e.Cancel = true;
			}
		} // proc tvw_BeforeCheck

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		} // proc Dispose

		private void InitializeComponent()
		{
			this.tvw = new TwTreeView();
			this.modinfo = new UpdateModulInfoControl();
			this.SuspendLayout();
			// 
			// tvw
			// 
			this.tvw.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tvw.CheckBoxes = true;
			this.tvw.DrawMode = TreeViewDrawMode.OwnerDrawText;
			this.tvw.FullRowSelect = true;
			this.tvw.HideSelection = false;
			this.tvw.Location = new Point(12, 12);
			this.tvw.Name = "tvw";
			this.tvw.Size = new Size(469, 159);
			this.tvw.TabIndex = 0;
			this.tvw.AfterCheck += new TreeViewEventHandler(this.tvw_AfterCheck);
			this.tvw.DrawNode += new DrawTreeNodeEventHandler(this.tvw_DrawNode);
			this.tvw.AfterSelect += new TreeViewEventHandler(this.tvw_AfterSelect);
			this.tvw.BeforeCheck += new TreeViewCancelEventHandler(this.tvw_BeforeCheck);
			// 
			// modinfo
			// 
			this.modinfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.modinfo.Location = new Point(12, 177);
			this.modinfo.Name = "modinfo";
			this.modinfo.Selected = null;
			this.modinfo.SelectedAlternative = null;
			this.modinfo.SelectedIcon = null;
			this.modinfo.Size = new Size(469, 72);
			this.modinfo.TabIndex = 1;
			// 
			// ModulUIPanel
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tvw);
			this.Controls.Add(this.modinfo);
			this.Name = "ModulUIPanel";
			this.SubTitle = "Wählen Sie Produkte, die installiert oder deinstalliert werden sollen.";
			this.Title = "Produktauswahl";
			this.ResumeLayout(false);
		} // proc InitializeComponent

	} // class ModulUpdateInstallPanel

  [Description("Aktualisiert alle installierten Anwendungen.")]
  [CommandAttribute("update")]
  public class UpdateCommand : CommandForInstance
  {
    public UpdateCommand()
    {
    } // ctor

    public UpdateCommand(string sDataSource)
      : base(sDataSource)
    {
    } // ctor

    public override void Run()
    {
      // start client
      var clientTask = Commands.AdminClientTask.CreateClientTask(AdminClientCommand.Update, DataSource);
      // Both branches run the same three tasks in the same order; the only difference is the
      // client task added at the end.
      if (clientTask == null)
      {
				Wizard.Run(
					new CollectPackagesTask(DataSource, true),
          new Backup.SecureBackupTask(DataSource), 
          new ModulUpdateChangeTask(DataSource, true)
        );
			}
      else
      {
				Wizard.Run(
					new CollectPackagesTask(DataSource, true),
          new Backup.SecureBackupTask(DataSource),
          new ModulUpdateChangeTask(DataSource, true),
          clientTask
        );
      }
    } // proc Run
  } // class UpdateCommand
}
