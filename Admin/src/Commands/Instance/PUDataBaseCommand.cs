/*
 * Starts PUDataBase.exe from the application's startup folder for this instance's data source with
 * the fixed user name sa; any failure to start is shown in an exception box instead of
 * propagating.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;

using ZENVEVO.Controls;

namespace RaldaRix.Admin.Commands.Instance
{	
	[Description("Direktzugriff auf Datenbank"),Command("pudatabase")]
	public class PUDataBaseCommand:CommandForInstance
	{
		public PUDataBaseCommand(): base(){}
		public PUDataBaseCommand(string dataSource): base(dataSource){}

        public override void Run()
        {
            try
            {
                // Disposing the Process releases only the handle; it neither waits for nor ends
                // the started program.
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "PUDataBase.exe");
                    // Embedded double quotes are escaped with a backslash so the quoted instance
                    // stays one argument; a null data source becomes an empty string.
                    p.StartInfo.Arguments = String.Format("/instance:\"{0}\" /username:\"sa\"", (DataSource ?? String.Empty).Replace("\"", "\\\""));
                    p.Start();
                } // using
            }
            catch (Exception e)
            {
                PUExceptionBox.Show("Fehler beim Starten des Direktzugriffes auf die Datenbank", e);
            }
        } // proc Run
	} // class PUDataBaseCommand
}
