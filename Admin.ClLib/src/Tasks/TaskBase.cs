using System;
using System.IO;

namespace RaldaRix.Admin.Client.Tasks
{
	#region -- class ClientTaskAttribute ----------------------------------------------

	/// <summary>Name des Befehls, unter dem ein TaskBase in install.cmd/.uns steht.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ClientTaskAttribute : Attribute
	{
		public ClientTaskAttribute(string sCommand)
		{
			Command = sCommand;
		} // ctor

		public string Command { get; private set; }
	} // class ClientTaskAttribute

	#endregion

	#region -- class TaskBase ---------------------------------------------------------

	/// <summary>
	/// Ein Befehl eines Skripts. Prepare liefert die Fortschrittspunkte, Execute führt aus,
	/// Commit bestätigt nach allen Schritten, Rollback macht nach einem Fehler rückgängig.
	/// </summary>
	public abstract class TaskBase
	{
		private readonly IServiceProvider sp;

		protected TaskBase(IServiceProvider sp)
		{
			this.sp = sp;
		} // ctor

		public abstract int Prepare();
		public abstract void Execute();

		public virtual void Commit()
		{
			// nothing kept back until the commit
		} // proc Commit

		public virtual void Rollback()
		{
			// nothing to undo
		} // proc Rollback

		/// <summary>
		/// Öffnet eine Datei; %remote% steht für das Setup-Verzeichnis des Moduls. Was lokal
		/// nicht liegt, kommt aus dem Dateispeicher des Servers.
		/// </summary>
		protected Stream FileOpenRead(string sFileName)
		{
			if (Install != null)
				sFileName = sFileName.Replace("%remote%", Install.RemoteBase);
			sFileName = Environment.ExpandEnvironmentVariables(sFileName);
			if (File.Exists(sFileName))
				return new FileStream(sFileName, FileMode.Open, FileAccess.Read);
			return CoreDB.FileLoad(Domain.Connection, sFileName);
		} // func FileOpenRead

		/// <summary>Nächster Befehl im Skript.</summary>
		public TaskBase Next { get; set; }
		/// <summary>Nur während eines Installationsskripts gesetzt.</summary>
		public IInstallStep Install { get { return (IInstallStep)sp.GetService(typeof(IInstallStep)); } }
		private IUpdateDomain Domain { get { return (IUpdateDomain)sp.GetService(typeof(IUpdateDomain)); } }
	} // class TaskBase

	#endregion
}
