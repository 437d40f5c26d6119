using System.ComponentModel;
using System.Windows.Forms;

namespace RaldaRix.Admin.Overview.Configuration
{
	partial class ConfigurationDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			DisposeIntern(disposing);

			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		} // proc Dispose
	} // class ConfigurationDialog
} // namespace RaldaRix.Admin.Overview.Configuration
