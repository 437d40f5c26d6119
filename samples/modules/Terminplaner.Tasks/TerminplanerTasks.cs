// Tasks of the sample product module Terminplaner, loaded by the admin program from the package
// (UpdateTask: the [UpdateExtender]) and from the instance (modaction: the class that
// Module.dbo.ModulBefehl names).
using System;
using System.Data.Common;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Tasks;
using RaldaRix.Admin.UI;

namespace Terminplaner.Tasks
{
	#region -- class TerminplanerUpdate -----------------------------------------------

	/// <summary>Vermerkt im Log der Aktualisierung, wie viele offene Termine sie übernimmt.</summary>
	[UpdateExtender("E491CA78-9C3F-4CA0-9416-AE71CB4137B1")]
	public class TerminplanerUpdate : IUpdateExtender
	{
		private readonly UpdateTask task;
		private int iOpen;

		public TerminplanerUpdate(UpdateTask task)
		{
			this.task = task;
		} // ctor

		public void Init() { }

		public void Execute()
		{
			iOpen = Convert.ToInt32(task.Inst.Connection.ExecuteScalarCommand("select count(*) from Terminplaner.dbo.Termin where Erledigt = 0"));
			task.Log.WriteLine("Terminplaner: {0} offene Termine werden übernommen.", iOpen);
		} // proc Execute

		public void Finish()
		{
			task.Log.WriteLine("Terminplaner {0}: {1} offene Termine.", task.PkgLocal.Version, task.Inst.Connection.ExecuteScalarCommand("select count(*) from Terminplaner.dbo.Termin where Erledigt = 0"));
		} // proc Finish

		public WizardPanel FirstPanel { get { return null; } }
	} // class TerminplanerUpdate

	#endregion

	#region -- class TermineBereinigenTask --------------------------------------------

	/// <summary>Löscht die erledigten Termine, die älter sind als die Tage des ersten Parameters (ohne: 30).</summary>
	public class TermineBereinigenTask : Task, ITaskInit
	{
		private readonly string sDataSource;
		private readonly int iDays;
		private ServerInstance oInst;

		public TermineBereinigenTask(string sDataSource, Guid guidModulID, string[] sParams)
		{
			this.sDataSource = sDataSource;
			this.iDays = sParams != null && sParams.Length > 0 ? Int32.Parse(sParams[0]) : 30;
		} // ctor

		public void Init()
		{
			oInst = Wizard.GetInstance(ServiceProvider, sDataSource, ServerReadState.Connection, true);
		} // proc Init

		public override void Execute()
		{
			using (DbCommand cmd = oInst.Connection.CreateCommand("delete from Terminplaner.dbo.Termin where Erledigt = 1 and Datum < @dtBefore"))
			{
				oInst.Connection.AddParameter(cmd, "@dtBefore", DateTime.Now.AddDays(-iDays));
				Log.WriteLine("{0} erledigte Termine gelöscht.", cmd.ExecuteNonQuery());
			}
		} // proc Execute

		public override string Name { get { return "Erledigte Termine löschen"; } }
	} // class TermineBereinigenTask

	#endregion
}
