/*
 * Builds a borderless information dialog listing the program's product and version, every loaded
 * assembly with its details, archive totals, and the operating system and runtime versions. The
 * constructor fills everything once: each loaded assembly is wrapped in an AssemblyInformation,
 * sorted by name and bound through bsAsms, so the three detail labels follow the list selection.
 * ShowInfo shows the dialog modally over an overlay built from the owner form, and the back link
 * closes it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Overview
{
	public partial class InfoWindow : Form
	{
		private class AssemblyInformation : IComparable<AssemblyInformation>
		{
			private string sName;
			private string sProduct;
			private string sVersion;
			private string sCopyright;

			public AssemblyInformation( Assembly oAsm )
			{
				AssemblyProductAttribute oProduct = (AssemblyProductAttribute)AssemblyProductAttribute.GetCustomAttribute( oAsm, typeof( AssemblyProductAttribute ) );
				AssemblyCopyrightAttribute oCopyright = (AssemblyCopyrightAttribute)AssemblyCopyrightAttribute.GetCustomAttribute( oAsm, typeof( AssemblyCopyrightAttribute ) );
				AssemblyFileVersionAttribute oFileVersion = (AssemblyFileVersionAttribute)AssemblyFileVersionAttribute.GetCustomAttribute( oAsm, typeof( AssemblyFileVersionAttribute ) );

				sName = oAsm.GetName().Name;
				if ( oProduct == null )
					sProduct = oAsm.GetName().Name;
				else
					sProduct = oProduct.Product;
				sVersion = "Version: " + oAsm.GetName().Version;
				if ( oFileVersion != null )
					sVersion += " [" + oFileVersion.Version + "]";
				sCopyright = oCopyright == null ? "" : oCopyright.Copyright;

			} // ctor

			/// <summary>
			/// Case-insensitive comparison of short names; Array.Sort in the constructor relies on
			/// it.
			/// </summary>
			public int CompareTo( AssemblyInformation other )
			{
				return String.Compare( sName, other.sName, true );
			} // func CompareTo

			public string Name { get { return sName; } }
			public string Product { get { return sProduct; } }
			public string Version { get { return sVersion; } }
			public string Copyright { get { return sCopyright; } }
		} // class AssemblyInformation

		private AssemblyInformation[] asms;

		public InfoWindow()
		{
			InitializeComponent();

			#region -- init window --
			BackColor = System.Drawing.Color.White;

			AssemblyProductAttribute attrproduct = (AssemblyProductAttribute)AssemblyProductAttribute.GetCustomAttribute( GetType().Assembly, typeof( AssemblyProductAttribute ) );
			AssemblyInformationalVersionAttribute attrversion = (AssemblyInformationalVersionAttribute)AssemblyInformationalVersionAttribute.GetCustomAttribute( GetType().Assembly, typeof( AssemblyInformationalVersionAttribute ) );

			// Requires this assembly to declare both attributes; otherwise these lines throw
			// NullReferenceException.
			lblProduct.Text = attrproduct.Product;
			lblVersion.Text = String.Format( "Version {0}", attrversion.InformationalVersion );
			#endregion

			#region -- init assemblies --
			Assembly[] aasms = AppDomain.CurrentDomain.GetAssemblies();
			asms = new AssemblyInformation[aasms.Length];
			for ( int i = 0; i < asms.Length; i++ )
				asms[i] = new AssemblyInformation( aasms[i] );
			// Sorting happens before binding, so list positions and the current item of bsAsms
			// follow the sorted order.
			Array.Sort( asms );
			bsAsms.DataSource = asms;
			lstAsms.DisplayMember = "Name";
			#endregion

			#region -- archiv --
			lblArchiveSize.Text = Procs.FormatFileSize( Global.Archive.FileSizeTotal ) + " (ungepackt: " + Procs.FormatFileSize( Global.Archive.FileSizeTotalUnpacked ) + ")";

			if ( Global.Archive.Files.Count == 0 )
				lblArchiveStat.Text = "Leer";
			else
				lblArchiveStat.Text = ChooseWord( Global.Archive.Files.Count, "Datei", "Dateien" ) + " in " + ChooseWord( Global.Archive.Packages.Count, "Paket", "Paketen" );
			#endregion

			#region -- Computer --
			lblOS.Text = Environment.OSVersion.VersionString;

			// The assembly holding IQueryable supplies the framework's major and minor version,
			// and Environment.Version supplies the runtime version.
			Version verNet = typeof( System.Linq.IQueryable ).Assembly.GetName().Version;
			lblNet.Text = String.Format( ".Net Framework {0}.{1} ({2})", verNet.Major, verNet.Minor, Environment.Version );
			#endregion
		} // ctor

		private String ChooseWord( int iNum, string sSingular, string sPlural )
		{
			// Only exactly 1 uses the singular; 0 and larger counts use N0 grouping from the
			// current culture, e.g. 1234 becomes "1,234 Dateien" under en-US.
			if ( iNum == 1 )
				return "1 " + sSingular;
			else
				return iNum.ToString( "N0" ) + " " + sPlural;
		} // func ChooseWord()

		protected override void OnPaintBackground( PaintEventArgs e )
		{
			base.OnPaintBackground( e );

			// lblProduct.Top serves as both x and y, lblVersion.Top as width and height: with the
			// designer values 13 and 32, a 32x32 icon at (13,13), left of the labels at x 51.
			e.Graphics.DrawIcon( Properties.Resources.icoApp, new System.Drawing.Rectangle( lblProduct.Top, lblProduct.Top, lblVersion.Top, lblVersion.Top ) );
			// The form has no border style, so a one-pixel frame is drawn; subtracting 1 keeps the
			// right and bottom edges inside the client area.
			e.Graphics.DrawRectangle( System.Drawing.Pens.Black, new System.Drawing.Rectangle( 0, 0, ClientSize.Width - 1, ClientSize.Height - 1 ) );
		} // proc OnPaintBackground

		private void Link_Clicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			if ( sender == lnkBack )
				Close();
		} // event Link_Clicked

		public static void ShowInfo( Form frmOwner )
		{
			// The overlay owns the dialog and is disposed only after the dialog closes.
			using ( Form frm = OverviewWindow.CreateOverlay( frmOwner ) )
			{
				using ( InfoWindow win = new InfoWindow() )
				{
					win.ShowDialog( frm );
				}
			}
		} // proc ShowInfo

	} // class InfoWindow
} // namespace RaldaRix.Admin.Overview
