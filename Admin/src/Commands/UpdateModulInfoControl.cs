/*
 * Shows one package: product and company, version and release, a read-only description, and an
 * owner-drawn list of its additional content items, each with an icon chosen by file extension. An
 * optional product icon is painted into the 32x32 square at the top left. Assigning Selected
 * clears the alternative package and the icon, then RefreshData refills every control.
 * Double-clicking the list does one of two things. If the package has update notes, it extracts
 * the "zusa" items into a temporary folder, builds notes against the installed module version and
 * shows them. Otherwise it opens the selected item's bytes.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using RaldaRix.Packages;
using RaldaRix.Core.Ctrls;

namespace RaldaRix.Admin.Commands
{
	public partial class UpdateModulInfoControl : UserControl
	{
		public UpdateModulInfoControl()
		{
			this.Task = null;
			this.SelectedAlternative = null;
			this.CurrentPackage = null;
			this.CurrentPackageAlt = null;
			this.SelectedIcon = null;

			InitializeComponent();

			this.ProductIconRectangle = new Rectangle( 0, 0, 32, 32 );
		} // ctor

		public RaldaRix.Admin.Commands.Module.ModulUpdateChangeTask Task { get; set; }

		/// <summary>
		/// Setting a package also clears SelectedIcon. An icon assigned afterwards is only drawn at
		/// the next repaint, because its own setter does not invalidate.
		/// </summary>
		public Package Selected
		{
			get
			{
				return this.CurrentPackage;
			}
			set
			{
				// setze die aktuellen Packages
				this.CurrentPackage = value;
				this.CurrentPackageAlt = null;
				this.SelectedIcon = null;

				// Aktualisiere die Anzeige
				RefreshData();
			}
		} // prop Selected

		public Package SelectedAlternative { get; set; }
		public Icon SelectedIcon { get; set; }
		private Package CurrentPackage { get; set; }
		private Package CurrentPackageAlt { get; set; }
		private Rectangle ProductIconRectangle { get; set; }

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint( e );

			// The icon is drawn after the base paint, so it sits on top of the control background.
			if( this.SelectedIcon != null )
				e.Graphics.DrawIcon( this.SelectedIcon, ProductIconRectangle );

		} // proc OnPaint

		private void RefreshData()
		{
			// A null package blanks all four controls, so Selected = null empties the view.
			if( this.CurrentPackage == null )
			{
				this.companyLabel.Text = "";
				this.versionLabel.Text = "";
				this.descriptionBox.Text = "";
				this.zusatzList.Items.Clear();
			}
			else
			{
				this.companyLabel.Text = CurrentPackage.Product + " " + CurrentPackage.Company;
				this.versionLabel.Text = String.Format( "Version {0} ({1})", CurrentPackage.Version, CurrentPackage.Release );

				// A missing Description becomes empty. Bare "\n" is widened to Environment.NewLine
				// so the multiline box breaks lines.
				this.descriptionBox.Text = CurrentPackage.GetProperty( "Description", "" ).Replace( "\n", Environment.NewLine );

				// Paketowener Informationen einlesen
				this.zusatzList.Items.Clear();
				// With update notes the list holds a single resource string instead of package
				// items. DrawItem and DoubleClick both handle that case.
				if( Admin.Helper.UpdateNotes.HasPackageUpdateNotes( CurrentPackage ) )
				{
					this.zusatzList.Items.Add( Properties.Resources.HinweiseZumUpdate );
				}
				else
				{
					// Only items flagged as content whose type is "zusa", compared
					// case-insensitively, are listed.
					foreach( PackageItem pi in CurrentPackage.Items.Where( i => i.Content && i.Type.Equals( "zusa", StringComparison.CurrentCultureIgnoreCase ) ) )
						this.zusatzList.Items.Add( pi );
				}
			}
            // The icon square is invalidated for both branches, so OnPaint redraws the icon or,
            // after a clear, removes it.
            this.Invalidate( ProductIconRectangle );
		} // proc RefreshData

		private void lstPkgZusa_DrawItem( object sender, DrawItemEventArgs e )
		{
			// An index of -1 is reported for an empty list, and there is nothing to draw.
			if( e.Index == -1 )
				return;

			// Initialisierung
			Graphics gr = e.Graphics;
			bool lHot = (e.State & DrawItemState.Selected) != 0;
			string sFileName = "";

			// A PackageItem shows its FileName; the update-notes string is treated as a file name
			// itself.
			if( this.zusatzList.Items[e.Index] is PackageItem )
			{
				PackageItem pd = this.zusatzList.Items[e.Index] as PackageItem;
				sFileName = pd.FileName;
			}
			else if( this.zusatzList.Items[e.Index] is string )
			{
				sFileName = this.zusatzList.Items[e.Index] as string;
			}

			e.DrawBackground();

			// Datei-Namen ermitteln
			String sFileNameOnly = Path.GetFileNameWithoutExtension( sFileName );
			String sExtension = Path.GetExtension( sFileName );

			// Icon berechnen
			int iSpace = ((e.Bounds.Height) / 2) - 8;
			Rectangle rcIcon = new Rectangle( iSpace + e.Bounds.Left, iSpace + e.Bounds.Top, 16, 16 );

            gr.DrawIcon( Core.Stuff.ProcsG.IconFromExtension( sExtension ), rcIcon );
			// Textbereich bereitstellen
			Rectangle rcText = e.Bounds;

			// Text schreiben
			using( StringFormat stfSub = new StringFormat( StringFormatFlags.NoWrap ) )
			{
				stfSub.Alignment = StringAlignment.Near;
				stfSub.LineAlignment = StringAlignment.Center;
				// The text starts after the icon with the same margin on both sides: 1*2 + 16 = 18
				// px.
				rcText.X += iSpace * 2 + 16;

                gr.DrawString( sFileNameOnly, this.zusatzList.Font, lHot ? SystemBrushes.HighlightText : SystemBrushes.WindowText, rcText, stfSub );
			}
		} // event lstPkgZusa_DrawItem.

		private void lstPkgZusa_DoubleClick( object sender, EventArgs e )
		{
			// The wait cursor is shown until the using block ends, including on the early return
			// below.
			using (var wc = new ZENVEVO.Controls.WaitCursor())
			{
				if( Admin.Helper.UpdateNotes.HasPackageUpdateNotes( CurrentPackage ) )
				{
					Admin.Helper.UpdateNotes.PrepareTempPaths();
					string sourcePath = Admin.Helper.UpdateNotes.GetTempSourcePath();
					string destPath = Admin.Helper.UpdateNotes.GetTempDestinationPath();

					foreach( PackageItem pdi in CurrentPackage.Items.Where( i => i.Content && i.Type.Equals( "zusa", StringComparison.CurrentCultureIgnoreCase ) ) )
					{
						ArchiveItem ade = pdi.Data;
						// The full path is resolved first so that names with ".." segments are
						// judged by where they really end up. Entries landing outside sourcePath
						// are skipped.
						string dest = Path.GetFullPath( Path.Combine( sourcePath, pdi.FileName ) );
						if( !IsInsideFolder( sourcePath, dest ) )
							continue;
						// This creates any subfolders contained in the item's file name before
						// writing.
						Directory.CreateDirectory( Path.GetDirectoryName( dest ) );
						File.WriteAllBytes( dest, ade.ReadToArray() );
					}

                    if( Task != null )
                    {
                        // The installed module version comes from the database connection the task
                        // provides. Without that service, no notes are shown.
                        RaldaRix.Core.Data.DBCon con = (RaldaRix.Core.Data.DBCon)Task.GetService( typeof( RaldaRix.Core.Data.DBCon ) );
                        if( con != null )
                        {
                            string productVersion = Admin.CoreDB.ModulVersion( con, CurrentPackage.ProductID );
                            string file = Admin.Helper.UpdateNotes.Create( sourcePath, destPath, productVersion, CurrentPackage.Version.ToString(), Admin.Helper.UpdateNotes.UpdateNotesType.Zenralia );
                            Admin.Helper.UpdateNotes.ShowNotes( this, file );
                        }
                    }
                    else
                    {
                        string file = Admin.Helper.UpdateNotes.Create( sourcePath, destPath, "0.0.0.0", CurrentPackage.Version.ToString(), Admin.Helper.UpdateNotes.UpdateNotesType.Zenralia );
                        Admin.Helper.UpdateNotes.ShowNotes( this, file );
                    }
                }
				else
				{
					// The selection may be empty or the notes string, and in both cases nothing
					// opens.
					PackageItem pd = this.zusatzList.SelectedItem as PackageItem;
					if( pd == null )
						return;
					ArchiveItem ade = pd.Data;
					if( this.CurrentPackageAlt != null )
					{
						PackageItem pda = this.CurrentPackageAlt.Items.Find( pd.ID );
						if( pda != null && Core.Stuff.Procs.CompareBytes( pda.Data.CheckSum, pda.Data.CheckSum ) )
							ade = pda.Data;
					}
					// Only the bare file name is passed for display, without any folders from the
					// package path.
					if (ade != null)
                        Core.Stuff.ProcsG.ShowFile( Path.GetFileName( pd.FileName ), ade.ReadToArray() );
				}
			}
		} // event lstPkgZusa_DoubleClick

		/// <summary>
		/// A trailing separator is added so that "C:\x\src" does not count "C:\x\src2\a" as inside.
		/// Case is ignored, ordinally.
		/// </summary>
		private static bool IsInsideFolder( string basePath, string path )
		{
			string baseFull = Path.GetFullPath( basePath );
			if( !baseFull.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
				baseFull += Path.DirectorySeparatorChar;
			return Path.GetFullPath( path ).StartsWith( baseFull, StringComparison.OrdinalIgnoreCase );
		} // func IsInsideFolder
	}
}
