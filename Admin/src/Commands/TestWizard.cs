/*
 * TestWizard is a panel whose three checkboxes decide whether the Back, Next and Cancel buttons
 * are enabled. Any click on them re-queries IsBtnEnabled through RefreshBtnState. TestProgress is
 * a task that waits during Init and inserts three child TestProgress tasks one recursion level
 * deeper. During Execute it steps a progress bar ten times. Its Commit and Rollback do nothing.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using RaldaRix.Admin.UI;

namespace RaldaRix.Admin.Commands
{
	public partial class TestWizard : WizardPanel
	{
		public TestWizard()
		{
			InitializeComponent();
		}

		protected override void OnInit()
		{
			base.OnInit();

			// The subtitle is the owning task's Name, which for TestProgress is the name passed to
			// its constructor.
			this.SubTitle = this.Task.Name;
		}

		protected override void OnRefreshBtnState()
		{
			base.OnRefreshBtnState();
		}

		/// <summary>
		/// Back, Next and Cancel follow their checkboxes; any other button falls back to the base
		/// rule.
		/// </summary>
		public override bool IsBtnEnabled(WizardButton iBtn)
		{
			switch (iBtn)
			{
				case WizardButton.Back:
					return chkPrev.Checked;
				case WizardButton.Next:
					return chkNext.Checked;
				case WizardButton.Cancel:
					return chkCancel.Checked;
				default:
					return base.IsBtnEnabled(iBtn);
			}
		}

		/// <summary>
		/// All three checkboxes are wired to this handler, so toggling any of them updates the
		/// wizard buttons at once.
		/// </summary>
		private void Command_Click(object sender, EventArgs e)
		{
			this.RefreshBtnState();
		}
	}

	public class TestProgress : Task, ITaskInit, ITaskTransaktion
	{
		int iRekursive;
		string sTaskName;

		public TestProgress(String sTaskName, int iRekursive)
		{
			this.sTaskName = sTaskName;
			this.iRekursive = iRekursive;
		}

		public void Init()
		{
			this.CanCancel = true;

			using( this.CreateProgressBar( "Initialsiere " + sTaskName + "..." ) )
			{
				Thread.Sleep( 600 );

				// Levels 0 and 1 each insert three children and level 2 inserts none, which bounds
				// the recursion.
				if( iRekursive < 2 )
				{
					for( int i = 0; i < 3; i++ )
					{
						Wizard.InsertTask( this, new TestProgress( String.Format( "Prozess (R={0}, i={1}) ...", this.iRekursive, i ), this.iRekursive + 1 ) );
					}
				}
			}
		}

		public override WizardPanel FirstPanel
		{
			get { return new TestWizard(); }
		}

		public override void Execute()
		{
			// The range 0..9 is covered by ten steps of 1, each after 100 ms, giving the 1000 ms
			// named in Summary.
			using( RaldaRix.Core.Stuff.ProgressBarProxy pbp = this.CreateProgressBar( "Executing " + sTaskName + "...", 0, 9 ) )
			{
				for( int i = 0; i < 10; i++ )
				{
					Thread.Sleep( 100 );

					pbp.Step( 1 );
				}
			}
		}

		public override string[] Summary
		{
			get { return new string[] { "Tue nix für 1000ms" }; }
		}

		public override string Name
		{
			get { return this.sTaskName; }
		}

		#region ITaskTransaktion Members

		public void Commit()
		{
		}

		public void Rollback()
		{
		}

		#endregion
	}
}
