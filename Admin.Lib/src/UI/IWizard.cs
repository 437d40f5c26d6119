using System;
using System.Windows.Forms;
using RaldaRix.Admin.Instance;

namespace RaldaRix.Admin.UI
{
	public interface ITaskInit
	{
		void Init();
	} // interface ITaskInit

	/// <summary>
	/// Lets a task commit or undo its work after the wizard runs.
	/// </summary>
	public interface ITaskTransaktion
	{
		void Commit();
		void Rollback();
	} // interface ITaskTransaktion

	public interface IWizard
	{
		void InsertTask(Task oParent, Task oNewTask);
		void ClearChilds(Task oTask);
		void RemoveTask(Task oRemoveTask);
		/// <summary>
		/// lEnsure is passed on to the instance lookup along with the read flags.
		/// </summary>
		ServerInstance GetInstance(IServiceProvider sp, string sDataSource, ServerReadState iFlags, bool lEnsure);
		T FindTask<T>() where T : Task;

		WizardMode Mode { get; }
	} // interface IWizard

	public interface IWizardShowDialog
	{
		DialogResult ShowDialog(IWin32Window oOwner);
	} // interface IWizardShowDialog

	public interface IWizardUI : IWin32Window
	{
		DialogResult ShowDialog(IWizardShowDialog oDialog);

		bool CanCancel { get; set; }
	} // interface IWizardUI

	public interface IWizardWait
	{
		bool CanCancel { get; set; }
	} // interface IWizardWait

	public enum WizardButton
	{
		Cancel = 1,
		Prev = 2,
		Next = 3,
		Finish = 4,
		Back = Prev
	} // enum WizardButton

	/// <summary>
	/// All is zero, meaning no restriction; Quiet combines NoPanels and NoFinish.
	/// </summary>
	[Flags]
	public enum WizardMode
	{
		All = 0,
		NoPanels = 1,
		NoFinish = 2,
		Quiet = NoPanels | NoFinish,
		/// <summary>Fehler werden nicht angezeigt, nur ins Log geschrieben.</summary>
		NoError = 4,
		/// <summary>Aufgaben, die selbst Eingaben erfragen, nehmen ihre Vorgaben.</summary>
		Automatic = 8,
		Default = All,
		Simple = NoFinish,
		HideFinish = NoFinish,
		WithFinish = All,
		Modal = NoPanels | NoFinish,
		Error = Quiet,
		QuietMode = Quiet | Automatic,
		Silent = Quiet | NoError | Automatic
	} // enum WizardMode
} // namespace RaldaRix.Admin.UI
