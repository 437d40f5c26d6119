/*
 * Wizard task that analyses a data source's module installation and drives the pages for removing,
 * updating and licensing modules. Init fetches the server instance and builds a ModulItem tree. In
 * update-only mode it stops with an exception when nothing is pending, and otherwise builds the
 * child tasks at once. GetNextWizard picks the next page from the type of the page just left and
 * from the tree's remove, update and license needs. GetService hands out the instance connection
 * and a license manager that is fetched lazily.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZENVEVO.Controls;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;
using RaldaRix.Admin;
using RaldaRix.Admin.Exceptions;
using RaldaRix.Admin.Overview;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands.Module
{
	#region -- class ModulUpdateChangeTask --------------------------------------------

	public class ModulUpdateChangeTask : Task, ITaskInit, IDisposable
	{
		string sDataSource;
		bool lUpdateOnly;

		ServerInstance oInst;

		/// <summary>
		/// Set through the out parameter of GetLicenseManager; Dispose frees lm only when this task
		/// owns it and otherwise just drops the reference.
		/// </summary>
		bool lLMOwner = false;
		LicenseManager lm = null;

		ModulItem miRoot = null;

		bool lInGetLicenseManager = false;   // Verhindert das Rekursion ReceASync

		public ModulUpdateChangeTask(string sDataSource, bool lUpdateOnly)
		{
			this.sDataSource=sDataSource;
			this.lUpdateOnly=lUpdateOnly;
		} // ctor

		public void Dispose()
		{
			if ( lLMOwner )
				Procs.FreeAndNil(ref lm);
			else
				lm = null;
		} // proc Dispose

		public void Init()
		{
			// oInst and miRoot stay null until Init runs, so Root, GetNextWizard and the DBCon
			// service depend on Init having been called first.
			oInst = Wizard.GetInstance(ServiceProvider, sDataSource, ServerReadState.ModulInstalled, true);
			miRoot = ModulItem.CreateTree(this, oInst, true);

			if ( lUpdateOnly )
			{
				if ( !miRoot.HasModulAction )
					throw new WizardNoUpdatesAvailableException(sDataSource, miRoot);

				UpdateChildTasks(false);
			}
		} // proc Init

		public void UpdateChildTasks(bool lInitTasks)
		{
			// Existing child tasks are cleared first so repeated calls rebuild the list instead of
			// adding to it; AddTasks fills the summary shown by the task.
			Wizard.ClearChilds(this);
			List<string> summary;
			using (new ZENVEVO.Controls.WaitCursor())
			{
				summary = new List<string>();

				Root.AddTasks(this,sDataSource,lm,summary,lInitTasks);

				Summary = summary.ToArray();
			} // using WaitCursor
		} // proc UpdateChildTasks

		public override WizardPanel FirstPanel
		{
			get
			{
				if ( !lUpdateOnly )
					return new ModulUpdateInstallPanel();
				else
					return new UpdateInfoPanel();
			} // func get FirstPanel
		} // prop GetFirstPanel

		public override void Execute()
		{
		} // func Execute

		public WizardPanel GetNextWizard(Type typeFrom)
		{
			// Trace from ModulUpdateInstallPanel: with removals the result is 0 (RemoveInfoPanel);
			// without removals the result is 1 if updates exist, else 2. Leaving RemoveInfoPanel
			// gives 1 or 2 the same way, and leaving UpdateInfoPanel always gives 2.
			int panel = -1;

			if ( typeFrom == typeof(ModulUpdateInstallPanel) )
			{
				if ( miRoot.HasRemoveAction(true) )
					panel = 0;
				else
					panel = 1;
			}

			if ( panel == 1 || typeFrom == typeof(RemoveInfoPanel) )
			{
				if ( miRoot.HasUpdateAction(true) )
					panel = 1;
				else
					panel = 2;
			}

			if ( typeFrom == typeof(UpdateInfoPanel) )
				panel = 2;

			switch ( panel )
			{
      case 0:
				return new RemoveInfoPanel();
			case 1:
				return new UpdateInfoPanel();
			// Also reached with panel -1 when the previous page is of any other type, such as a
			// license page.
			default:
				// Welche Pakete werden benötigt
				List<Package> need = new List<Package>();
				miRoot.NeedLicense(need);

				// Müssen Pakete installiert werden
				if ( need.Count > 0 )
				{
					// When packages need licenses, the following pages come from the license
					// manager; null ends the wizard.
					return lm.GetNextWizard(typeFrom, need.ToArray());
				}
				else
					return null;
			} // switch panel
		} // func GetNextWizard

		public override object GetService(Type serviceType)
		{
			if ( serviceType == typeof(DBCon) )
				return oInst.Connection;
			else if ( !lInGetLicenseManager && serviceType == typeof(LicenseManager) )
			{
				// The license manager is created on first request and then cached in lm.
				if ( lm == null )
				{
					try
					{
						// While the lookup runs, a nested request for LicenseManager falls through
						// to base.GetService instead of re-entering this branch.
						lInGetLicenseManager = true;
						lm = LicenseManager.GetLicenseManager(this, out lLMOwner);
					}
					finally
					{
						lInGetLicenseManager = false;
					}
				} // if lm == null
				return lm;
			}
			else
				return base.GetService(serviceType);
		}

		public override string Name { get { return String.Format("Installation {0} analysieren", DataSource);  } }

		public ModulItem Root { get { return miRoot; } }

		public string DataSource { get { return sDataSource; } }
		public bool UpdateOnly { get { return lUpdateOnly; } }
	} // class ModulUpdateChangeTask

	#endregion
} // namespace RaldaRix.Admin.Commands.Module
