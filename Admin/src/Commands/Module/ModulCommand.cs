/*
 * Installs, removes or updates program modules of an instance through the wizard. Without an
 * Action it runs package collection, a secure backup and a ModulUpdateChangeTask; with an Action,
 * accepted only when Global.IsIntern, it queues the same two leading tasks plus one task per
 * module GUID. WizardMode chooses quiet mode first, otherwise hides the finish page unless
 * lShowFinish is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Tasks;
using RaldaRix.Admin.UI;

using ZENVEVO.Controls;

namespace RaldaRix.Admin.Commands.Module
{
	[Command("module"), Description("Installiert und Entfernt Programm-Module")]
	public class ModulCommand : CommandForInstance
	{
		private ModulAction? iAction = null;
		private Guid[] aModuls = null;
		private bool lShowFinish = false;

		public ModulCommand() : base() {}

		public ModulCommand(string sDataSource, bool lShowFinish)
			: base(sDataSource)
		{
			this.lShowFinish = lShowFinish;
		}

		private WizardMode WizardMode
		{
			get
			{
				// Quiet mode wins over lShowFinish.
				if (Global.IsQuietMode)
					return WizardMode.QuietMode;

				return lShowFinish ? WizardMode.Default : WizardMode.HideFinish;
			} // get
		} // prop WizardMode

		public override void Run()
		{
			if (iAction.HasValue)
			{
				if (Global.IsIntern)
				{
					// The first two tasks are always added; a count above 2 means at least one
					// module task followed, so an empty Moduls list runs no wizard at all.
					List<Task> tasks = new List<Task>();
					tasks.Add(new CollectPackagesTask(this.DataSource, false));
					tasks.Add(new Commands.Backup.SecureBackupTask(this.DataSource));

					foreach (Guid guid in aModuls)
					{
						if (iAction == ModulAction.Install)
							tasks.Add(new InstallTask(this.DataSource, guid, null));
						else if (iAction == ModulAction.Deinstall)
							tasks.Add(new RemoveTask(this.DataSource, guid));
						else if (iAction == ModulAction.Update)
							tasks.Add(new UpdateTask(this.DataSource, guid));
					} // for

					if (tasks.Count > 2)
						Wizard.Run(WizardMode, tasks.ToArray());
				}
				else
				{
					// An Action outside intern mode is refused with an exception carrying the
					// ErrorNoInternCommitted resource text.
					throw new Exception(Properties.Resources.ErrorNoInternCommitted);
				} // if		
			}
			else
				Wizard.Run(WizardMode, new CollectPackagesTask(this.DataSource, false), new Commands.Backup.SecureBackupTask(this.DataSource), new ModulUpdateChangeTask(this.DataSource, false));
		} // proc Run

		/// <summary>
		/// A null Action makes Run take the default update path instead of the per-module tasks.
		/// </summary>
		[CommandParameter(2000), Description("Sollen die angebenen Module Installiert \"Install\" oder entfernt \"Remove\" werden.")]
		public ModulAction? Action
		{
			get { return iAction; }
			set { iAction = value; }
		} // prop Action

		[CommandParameter(2001), Description("ProductID's der Module auf die der Befehl angewendet wird.")]
		public Guid[] Moduls
		{
			get { return aModuls; } 
			set { aModuls = value; }
		} // prop Moduls
	} // class ModulCommand
} // namespace
