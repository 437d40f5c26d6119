/*
 * Starts the PUDataBase Windows Forms application: prepares a native DLL and error display, then
 * runs the main form until it closes.
 */
using ZENVEVO.Controls;
using PU.Utils.Shell;
using LanvoTro.PUDataBase;
using System;
using System.Linq;
using System.Windows.Forms;

namespace LanvoTro.PUDataBase
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // extract SciLexer from resource and save into the assembly directory
                ResourceExtractor.ExtractResourcesToFile();

                PUExceptionBox.Caption = "PUDataBase";
                PUExceptionBox.MessageLevelDefault = PUExceptionBox.MessageLevel.Exception | PUExceptionBox.MessageLevel.WriteLog;
                CommandLineParser.Init(args);
                Application.EnableVisualStyles();
                // Must run before the first window exists, which is why the form is constructed
                // only afterwards.
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new PUDataBaseForm());
            }
            catch (Exception ex)
            {
                PUExceptionBox.Show(ex);
            }
        }
    }
}
