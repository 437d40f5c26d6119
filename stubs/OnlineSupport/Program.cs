// Stand-in for OnlineSupport.exe, the outside remote-support program that OnlineSupportHelper (PU.Controls) starts from
// beside the admin program or the client, else from the PATH. It opens no remote session: it says (window and
// standard output) that it was started, by which program and with which arguments, and ends when it is closed.
using System;
using System.Diagnostics;
using System.Windows.Forms;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		string text = String.Format("Online-Support (Ersatz) gestartet\nProzess {0}, Verzeichnis {1}\nArgumente: {2}",
			Process.GetCurrentProcess().Id, Environment.CurrentDirectory, args.Length == 0 ? "(keine)" : String.Join(" ", args));
		Console.WriteLine(text);
		MessageBox.Show(text, "Online-Support");
	} // proc Main
} // class Program
