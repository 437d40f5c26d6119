/*
 * Shows, as a wizard page, the modules an update task will create, update or remove. OnInit fills
 * lstActions from the task's root and binds it through bs to the grid, so Task must already be set
 * when OnInit runs. Moving the current row pushes the item's package and icon into modinfo. The
 * grid's two image columns are drawn by hand from the bound ModulItem rather than from cell
 * values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using System.Xml.Linq;

using RaldaRix.Core;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Module
{
	public partial class UpdateInfoPanel : WizardPanel
	{
		/// <summary>
		/// Filled in OnInit and bound to bs; CellPainting reads each row's item back through
		/// DataBoundItem.
		/// </summary>
		private List<ModulItem> lstActions = new List<ModulItem>();

		public UpdateInfoPanel()
		{
			InitializeComponent();
			modinfo.Selected = null;
		} // ctor

		protected override void OnInit()
		{
 			base.OnInit();

			modinfo.Task = Task;
			// Fills the list before it is handed to bs, so the grid starts out with every
			// collected action.
			Task.Root.CollectUpdateActions(lstActions);

			// Initialize alle Variablen
			grd.AutoGenerateColumns = false;
			bs.DataSource = lstActions;
			grd.DataSource = null; grd.DataSource = bs; // Mono binds the columns only when the grid gets its source
		} // proc OnInit

		public override WizardPanel Next { get { return Task.GetNextWizard(GetType()); } }

		private void bs_CurrentChanged(object sender, EventArgs e)
		{
			// Current is null when Position is -1; the cast still succeeds, but item is only used
			// inside the check.
			ModulItem item = (ModulItem)bs.Current;

			if (bs.Position != -1)
			{
				// Selected changes only for items that have a package, while the icon is set for
				// every current row.
				if (item.HasPackage)
					modinfo.Selected = item.Package;
				modinfo.SelectedIcon = item.Icon;
			}
			else
				modinfo.Selected = null;
		} // event bs_CurrentChanged

		#region -- Paint ------------------------------------------------------------------

		/// <summary>
		/// Paints columns 0 and 3 (colSource and colSourceImage, in the designer's column order)
		/// itself and sets Handled so the grid skips its default drawing. The header row (-1) and
		/// all other columns keep the default painting.
		/// </summary>
		private void grd_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			// übrige Grafiken
			if (((e.ColumnIndex == 0) || (e.ColumnIndex == 3)) && e.RowIndex >= 0)
			{
				Point startPoint;
				Rectangle cellBound;

				// get center of element
				cellBound = e.CellBounds;
				// Top-left corner of a 16×16 image centred in the cell: a 22×22 cell at (0,0)
				// gives (11−8, 11−8) = (3,3).
				startPoint = new Point(cellBound.Left + e.CellBounds.Width / 2 - 8, e.CellBounds.Top + e.CellBounds.Height / 2 - 8);

				// malen Hintergrund
				e.PaintBackground(e.ClipBounds, (e.State & DataGridViewElementStates.Selected) != 0);

				var item = (ModulItem)grd.Rows[e.RowIndex].DataBoundItem;
				if (e.ColumnIndex == 0)
				{
					if (item.Icon != null)
					{
						e.Graphics.DrawIcon(item.Icon, new Rectangle(startPoint.X, startPoint.Y, 16, 16));
					}

					// An 8×8 badge over the icon's lower-right corner marks the action; any other
					// action value draws no badge.
					var rectOverlay = new Rectangle(startPoint.X + 9, startPoint.Y + 9, 8, 8);
					switch (item.Action)
					{
						case ModulAction.Create:
							e.Graphics.DrawImage(Properties.Resources.imgAddOverlay, rectOverlay); break;
						case ModulAction.Update:
							e.Graphics.DrawImage(Properties.Resources.imgUpdateOverlay, rectOverlay); break;
						case ModulAction.Remove:
							e.Graphics.DrawImage(Properties.Resources.imgRemoveOverlay, rectOverlay); break;
					}
				}
				else
				{
					if (item.HasPackage)
					{
						// Owners of type "web" get the download image; all others get the drive
						// image, with the owner's target name in the tooltip.
						if (item.Package.Owner.TypeName == "web")
						{
							e.Graphics.DrawImage(Properties.Resources.imgDownload, new Rectangle(startPoint.X, startPoint.Y, 16, 16));
							grd[e.ColumnIndex, e.RowIndex].ToolTipText = Properties.Resources.QuelleIstDasInternet;
						}
						else
						{
							e.Graphics.DrawImage(Properties.Resources.imgDiskDrive, new Rectangle(startPoint.X, startPoint.Y, 16, 16));
							grd[e.ColumnIndex, e.RowIndex].ToolTipText = Properties.Resources.Quelle + item.Package.Owner.TargetName;
						}
					}
				}

				e.Handled = true;
			}
			else
				e.Handled = false;
		} // event grd_CellPainting

		#endregion

		/// <summary>
		/// Hides the base Task behind a cast, so any access throws InvalidCastException unless the
		/// panel's task is a ModulUpdateChangeTask.
		/// </summary>
		public new ModulUpdateChangeTask Task { get { return (ModulUpdateChangeTask)base.Task; } }
	} // class UpdateInfoPanel
}
