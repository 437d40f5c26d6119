/*
 * A read-only, non-wrapping text panel listing the tasks of a wizard. CreateSummary walks every
 * task and writes its name, followed by its Summary lines as indented bullets. Tasks whose Summary
 * is null are skipped.
 */
using System.Windows.Forms;
using System.Text;

namespace RaldaRix.Admin.UI
{
	internal class WizardSummary : WizardPanel
	{
		private System.ComponentModel.IContainer components;
		private RaldaRix.Core.Ctrls.TwTextBox txt;

		public WizardSummary(string sText)
		{
			InitializeComponent();

			txt.Text = sText;
			// Puts the caret at the start with nothing selected.
			txt.Select(0, 0); // deselektieren
		}

		protected override void OnInit()
		{
			base.OnInit();
		} // proc OnInit

		public static WizardPanel CreateSummary(Wizard wiz)
		{
			StringBuilder sb = new StringBuilder();

			foreach (Task c in wiz)
			{
				string[] sSummary = c.Summary;
				// An empty but non-null Summary still adds the task name and a blank line, so it
				// makes the panel appear. For example, a task "Backup" with lines "a" and "b" adds
				// "Backup", "  - a", "  - b" and an empty line.
				if (sSummary != null)
				{
					sb.AppendLine(c.Name);
					foreach(string sLine in sSummary)
						sb.Append("  - ").AppendLine(sLine);
					sb.AppendLine();
				} // if sSummary
			} // foreach task

			// Null is returned when no task gave a summary, so callers must cope with a missing
			// panel.
			if (sb.Length > 0)
				return new WizardSummary(sb.ToString());
			else
				return null;
		} // func CreateSummary

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		} // proc Dispose

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			txt = new RaldaRix.Core.Ctrls.TwTextBox();
			SuspendLayout();
			// 
			// txt
			// 
			txt.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			txt.Location = new System.Drawing.Point(12, 12);
			txt.Multiline = true;
			txt.Name = "txt";
			txt.ReadOnly = true;
			txt.ScrollBars = ScrollBars.Both;
			txt.Size = new System.Drawing.Size(469, 237);
			txt.TabIndex = 0;
			txt.WordWrap = false;
			// 
			// WizardSummary
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			Controls.Add(txt);
			Name = "WizardSummary";
			Padding = new Padding(12);
			SubTitle = "Eine Zusammenfassung der nachfolgend durchzuführenden Aufgaben.";
			Title = "Zusammenfassung";
			ResumeLayout(false);
			PerformLayout();
		} // proc InitializeComponent
	} // clas
}
