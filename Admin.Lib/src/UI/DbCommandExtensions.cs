using System;
using System.Data.Common;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.UI
{
	#region -- class OperationMode ------------------------------------------------------

	/// <summary>Betriebsarten des Assistenten, wie Aufgaben sie an Wizard.Mode prüfen.</summary>
	public static class OperationMode
	{
		/// <summary>Ohne Seiten und ohne Abschluss, Aufgaben nehmen ihre Vorgaben.</summary>
		public const WizardMode Quiet = WizardMode.Quiet;
	} // class OperationMode

	#endregion

	#region -- class DbCommandExtensions ------------------------------------------------

	public static class DbCommandExtensions
	{
		#region -- class InfoLogger -----------------------------------------------------

		private sealed class InfoLogger
		{
			private readonly ILogger log;

			public InfoLogger(ILogger log) { this.log = log; }

			public void InfoMessage(object sender, EventArgs e)
			{
				PropertyInfo pi = e.GetType().GetProperty("Message");
				if (pi != null)
					log.LogMsg(LogMsgType.Information, Convert.ToString(pi.GetValue(e))); // der Text selbst: DatabaseRepairTask sammelt ihn ungeformt
			} // proc InfoMessage
		} // class InfoLogger

		#endregion

		/// <summary>
		/// Führt einen lange laufenden Befehl aus: die Meldungen des Servers gehen an die Aufgabe
		/// (ILogger) oder ihr Log, mit sStatusText zeigt ein Balken die Zeit gegen die erwartete
		/// Dauer (Sekunden, ohne einen Balken ohne Bereich).
		/// </summary>
		public static void ExecuteNonQueryExtended(this DbCommand cmd, Task task, string sStatusText = null, int? iExpectedDuration = null)
		{
			EventInfo evInfo = cmd.Connection.GetType().GetEvent("InfoMessage");
			Delegate dlgInfo = evInfo == null ? null : Delegate.CreateDelegate(evInfo.EventHandlerType, new InfoLogger(task as ILogger ?? task.Log), typeof(InfoLogger).GetMethod("InfoMessage"));
			if (dlgInfo != null)
				evInfo.AddEventHandler(cmd.Connection, dlgInfo);
			try
			{
				if (sStatusText == null)
					cmd.ExecuteNonQuery();
				else
				{
					int iMax = iExpectedDuration.HasValue && iExpectedDuration.Value > 0 ? iExpectedDuration.Value : -1;
					using (ProgressBarProxy bar = task.CreateProgressBar(sStatusText, iMax == -1 ? -1 : 0, iMax))
					{
						Stopwatch sw = Stopwatch.StartNew();
						using (new Timer(s => { if (iMax > 0) bar.Position = Math.Min(iMax, (int)sw.Elapsed.TotalSeconds); }, null, 1000, 1000))
							cmd.ExecuteNonQuery();
					}
				}
			}
			finally
			{
				if (dlgInfo != null)
					evInfo.RemoveEventHandler(cmd.Connection, dlgInfo);
			}
		} // proc ExecuteNonQueryExtended
	} // class DbCommandExtensions

	#endregion
}
