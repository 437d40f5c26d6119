/*
 * Runs the "cronjob" command, which switches one cron job on or off for an installation.
 * CronJobCommand turns the optional time of day into a point in time today, or into null when it
 * is omitted, and hands it to a new CronJobTask that runs in the wizard. The task's Init opens the
 * instance and reads the job's name, description and current barrier through the CronDefGet
 * procedure. CronJobPanel shows these values and can overwrite Time. Execute then stores the ID
 * and Time through CronUpdate. Init must run before Execute, because Execute uses the connection
 * that Init opens.
 */
using System;
using System.ComponentModel;
using System.Text;

using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;
using RaldaRix.Core.Data;

namespace RaldaRix.Admin.Commands.Cron
{
	#region -- class CronJobTask ------------------------------------------------------

	/// <summary>Zu startende Task zur Konfiguration des Jobs.</summary>
	public partial class CronJobTask : Task, ITaskInit
	{
		/// <summary>
		/// These three values come from the constructor; dtTime is the requested new barrier, and
		/// null means the job is deactivated.
		/// </summary>
		private string sDataSource;
		private Guid guidID;
		private DateTime? dtTime;

		/// <summary>
		/// These are filled only by Init, from the job's database row.
		/// </summary>
		private string sName = null;
		private string sDescription = null;
		private DateTime? dtCurrentTime = null;
		private ServerInstance oInst = null;

		public CronJobTask( string sDataSource, Guid guidID, DateTime? dtTime )
		{
			this.sDataSource = sDataSource;
			this.guidID = guidID;
			this.dtTime = dtTime;
		} // ctor

		public void Init()
		{
			// The instance opened here is kept in oInst, and Execute reuses its connection.
			oInst = Wizard.GetInstance( ServiceProvider, sDataSource, ServerReadState.Core, true );

			using (System.Data.Common.DbCommand dbCom = oInst.Connection.CreateProcedure( "Module.dbo.CronDefGet" ))
			{
				oInst.Connection.AddParameter( dbCom, "@guidID", System.Data.DbType.Guid, 0, System.Data.ParameterDirection.Input, guidID );

				using (System.Data.Common.DbDataReader r = dbCom.ExecuteReader( System.Data.CommandBehavior.SingleRow ))
				{
					if (r.Read())
					{
						sName = r.GetString( "Name" );
						sDescription = r.GetString( "Description" );


						// The Barrier column may be DBNull, which becomes a null CurrentTime and
						// means no barrier is set at the moment.
						int iCur = r.FindColumn( "Barrier", true );
						dtCurrentTime = r.IsDBNull( iCur ) ? (DateTime?)null : r.GetDateTime( iCur );
					}
					else
						throw new WizardException( "Cron-Job-ID '{0}' ist nicht registriert.", guidID );
				}
			}
		} // proc Init

		public override WizardPanel FirstPanel { get { return new CronJobPanel(); } }

		public override void Execute()
		{
			using (System.Data.Common.DbCommand dbCom = oInst.Connection.CreateProcedure( "Module.dbo.CronUpdate" ))
			{
				oInst.Connection.AddParameter( dbCom, "@guidID", System.Data.DbType.Guid, 0, System.Data.ParameterDirection.Input, guidID );
				// A null Time is sent as DBNull, which clears the barrier in the database.
				oInst.Connection.AddParameter( dbCom, "@dtBarrier", System.Data.DbType.DateTime, 0, System.Data.ParameterDirection.Input, dtTime.HasValue ? (object)dtTime.Value : System.DBNull.Value );
				dbCom.ExecuteNonQuery();
			}
		} // proc Execute

		public override string Name
		{
			// The text is built from dtTime each time it is read, so a change made by the panel's
			// Accept shows up in the label.
			get { return String.Format( dtTime == null ? "Deaktiviere '{0}'..." : "Aktiviere '{0}'...", sName); }
		} // prop Name

		public string CronName { get { return sName; } }
		public string CronDescription { get { return sDescription; } }
		public DateTime? CurrentTime { get { return dtCurrentTime; } }
		/// <summary>
		/// The setter lets the panel replace the time that the command supplied.
		/// </summary>
		public DateTime? Time { get { return dtTime; } set { dtTime = value; } }
	} // class CronJobTask

	#endregion

	#region -- class CronJobCommand ---------------------------------------------------

	[
	Command( "cronjob" ),
	Description( "Aktiviert oder deaktiviert einen Cron-Job in einer Installation." )
	]
	public class CronJobCommand : CommandForInstance
	{
		private Guid guidID;
		private TimeSpan? tsTime = null;

		/// <summary>
		/// This constructor leaves guidID as Guid.Empty until JobID is assigned.
		/// </summary>
		public CronJobCommand()
		{
		} // ctor

		public CronJobCommand( string sDataSource, Guid guidID )
			: base( sDataSource )
		{
			this.guidID = guidID;
		} // ctor

		public override void Run()
		{
			// For example, a Time of 02:30 gives today's date at 02:30, and an omitted Time gives
			// null, which deactivates the job.
			Wizard.Run(
				new CronJobTask( DataSource, guidID, tsTime.HasValue ? (DateTime?)(DateTime.Today + tsTime.Value) : (DateTime?)null )
			);
		} // proc Run

		/// <summary>
		/// The job ID is a required parameter, while Time below is left optional.
		/// </summary>
		[
		CommandParameter( 1001, Optional=false ),
		Description( "ID des Cron-Jobs." ),
		]
		public Guid JobID { get { return guidID; } set { guidID = value; } }

		[
		CommandParameter( 1002 ),
		Description( "Zu welcher Zeit soll er ausgeführt werden." ),
		]
		public TimeSpan? Time { get { return tsTime; } set { tsTime = value; } }
	} // class CronJobCommand

	#endregion
}
