using System;
using System.Text.RegularExpressions;
using RaldaRix.Admin.Client.Interfaces;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Client.Commands
{
	#region -- class CommandBase --------------------------------------------------

	/// <summary>Ein Befehl der Kommandozeile, den das StartCenter ausführt, sobald der Dienst bereit ist.</summary>
	internal abstract class CommandBase : ICommand
	{
		private readonly string sArgument;

		protected CommandBase(string sName, params string[] args)
		{
			sArgument = "--" + sName;
			foreach (string sArg in args)
				if (sArg != null)
					sArgument += " " + (sArg.IndexOf(' ') >= 0 ? "\"" + sArg + "\"" : sArg);
		} // ctor

		public abstract void Execute(ClientWindow owner);

		public virtual string ToArgument()
		{
			return sArgument;
		} // func ToArgument
	} // class CommandBase

	#endregion

	#region -- class RunCommand -----------------------------------------------------

	/// <summary>--run &lt;instance&gt; &lt;shortcut&gt; [args]: startet einen Eintrag der Instanz.</summary>
	internal sealed class RunCommand : CommandBase
	{
		private readonly string sInstance;
		private readonly string sShortCut;
		private readonly string sParams;

		public RunCommand(string sInstance, string sShortCut, string sParams)
			: base("run", sInstance, sShortCut)
		{
			this.sInstance = sInstance;
			this.sShortCut = sShortCut;
			this.sParams = sParams;
		} // ctor

		public override void Execute(ClientWindow owner)
		{
			owner.RunShortCut(sInstance, sShortCut, sParams);
		} // proc Execute

		public override string ToArgument()
		{
			// '--' der Programmargumente wieder mit '~' maskieren
			return String.IsNullOrEmpty(sParams) ? base.ToArgument() : base.ToArgument() + " " + Regex.Replace(sParams, "(^|[ \"])--", "$1~-");
		} // func ToArgument
	} // class RunCommand

	#endregion

	#region -- class AddInstanceCommand ---------------------------------------------

	/// <summary>--add &lt;ds&gt; [Password &lt;verschlüsseltes Kennwort&gt;]: verbindet eine Instanz und wählt sie.</summary>
	internal sealed class AddInstanceCommand : CommandBase
	{
		private readonly string sDataSource;
		private readonly string sMode;
		private readonly string sPassword;

		public AddInstanceCommand(string sDataSource, string sMode, string sPassword)
			: base("add", sDataSource, sMode, sPassword)
		{
			this.sDataSource = sDataSource;
			this.sMode = sMode;
			this.sPassword = sPassword;
		} // ctor

		public override void Execute(ClientWindow owner)
		{
			string sInstance;
			try
			{
				if (String.Compare(sMode, "Password", true) == 0 && sPassword != null)
					sInstance = owner.AddInstance(new ConnectData(ConnectType.Password, sDataSource, Strs.DecryptString(sPassword)));
				else
					sInstance = owner.AddInstance(sDataSource);
			}
			catch (Exception e)
			{
				owner.StdExceptionHandler(e, Properties.Resources.rseInstanceAddFailure);
				return;
			}
			InstanceInfo info = sInstance == null ? null : owner.FindInstanceByName(sInstance);
			if (info != null)
				owner.SelectInstance(info, true);
		} // proc Execute
	} // class AddInstanceCommand

	#endregion

	#region -- class UpdateInstanceCommand ------------------------------------------

	/// <summary>--update &lt;instance&gt;: aktualisiert die Instanz und zeigt sie.</summary>
	internal sealed class UpdateInstanceCommand : CommandBase
	{
		private readonly string sInstance;

		public UpdateInstanceCommand(string sInstance)
			: base("update", sInstance)
		{
			this.sInstance = sInstance;
		} // ctor

		public override void Execute(ClientWindow owner)
		{
			InstanceInfo info = owner.FindInstanceByName(sInstance);
			if (info != null)
				owner.SelectInstance(info, true);
		} // proc Execute
	} // class UpdateInstanceCommand

	#endregion

	#region -- class DelInstanceCommand ---------------------------------------------

	/// <summary>--del &lt;instance&gt;: trennt die Instanz.</summary>
	internal sealed class DelInstanceCommand : CommandBase
	{
		private readonly string sInstance;

		public DelInstanceCommand(string sInstance)
			: base("del", sInstance)
		{
			this.sInstance = sInstance;
		} // ctor

		public override void Execute(ClientWindow owner)
		{
			owner.DelInstance(sInstance);
		} // proc Execute
	} // class DelInstanceCommand

	#endregion

	#region -- class MinCommand -----------------------------------------------------

	internal sealed class MinCommand : CommandBase
	{
		public MinCommand()
			: base("min")
		{
		} // ctor

		public override void Execute(ClientWindow owner)
		{
			owner.MinimizeApp();
		} // proc Execute
	} // class MinCommand

	#endregion

	#region -- class ShowCommand ----------------------------------------------------

	/// <summary>--show &lt;instance&gt;: zeigt das Fenster mit der Instanz.</summary>
	internal sealed class ShowCommand : CommandBase
	{
		private readonly string sInstance;

		public ShowCommand(string sInstance)
			: base("show", sInstance)
		{
			this.sInstance = sInstance;
		} // ctor

		public override void Execute(ClientWindow owner)
		{
			owner.ShowApp();
			InstanceInfo info = owner.FindInstanceByName(sInstance);
			if (info != null)
				owner.SelectInstance(info, false);
		} // proc Execute
	} // class ShowCommand

	#endregion

	#region -- class CloseCommand ---------------------------------------------------

	internal sealed class CloseCommand : CommandBase
	{
		public CloseCommand()
			: base("close")
		{
		} // ctor

		public override void Execute(ClientWindow owner)
		{
			owner.Close();
		} // proc Execute
	} // class CloseCommand

	#endregion

	#region -- class UninstCommand --------------------------------------------------

	/// <summary>--uninstall: trennt alle Instanzen (mit ihren Deinstallationsskripten) und beendet.</summary>
	internal sealed class UninstCommand : CommandBase
	{
		public UninstCommand()
			: base("uninstall")
		{
		} // ctor

		public override void Execute(ClientWindow owner)
		{
			InstanceInfo[] instances = owner.GetInstances();
			if (instances != null)
				foreach (InstanceInfo info in instances)
					owner.DelInstance(info.Name);
			// erst die Meldungen des Dienstes zum Trennen abarbeiten (RefreshInstances), dann schließen
			System.Windows.Forms.Application.DoEvents();
			owner.Close();
		} // proc Execute
	} // class UninstCommand

	#endregion
}
