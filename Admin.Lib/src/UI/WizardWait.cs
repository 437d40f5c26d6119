/*
 * A wizard wait panel that shows an owner-drawn checklist of tasks above a progress bar panel, and
 * also serves as the archive notifier. SetTaskList fills the list and makes it visible. BeginTask
 * and FinishTask then mark a task as in progress or done and repaint only its icon column; when
 * called off the UI thread, they requeue themselves with BeginInvoke. GetService hands out barCtrl
 * as the progress provider and the panel itself as the IArchiveNotifier. Through it, archive code
 * gets progress bars that range from 0 to 1000.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.UI
{
	[ToolboxItem(false)]
	internal class WizardWait : WizardPanel, RaldaRix.Packages.IArchiveNotifier
	{
		#region -- enum TodoState -------------------------------------------------------

		/// <summary>
		/// None draws no icon, Progress draws the arrow and Done draws the done image.
		/// </summary>
		private enum TodoState { None, Progress, Done };

		#endregion
		#region -- class TodoItem -------------------------------------------------------
	
		/// <summary>
		/// A list entry pairing a task with its state; lstTodo_DrawItem paints it through Draw.
		/// </summary>
		private class TodoItem
		{
			private TodoState iState;
			private Task oTask;

			public TodoItem(Task oTask)
			{
				this.iState = TodoState.None;
				this.oTask = oTask;
			} // ctor
			
			public void Draw(Graphics g, Rectangle rc, Font fnt)
			{
				g.FillRectangle(SystemBrushes.Control, rc);
				if (iState != TodoState.None)
				{
					// The 16-pixel icon is centred vertically, and the same offset is used as the
					// left margin. With the item height of 17, imgY is 17 / 2 - 8 = 0.
					Int32 imgY = (Int32)(rc.Height / 2) - 8;
					Rectangle rcImg = new Rectangle(rc.Left + imgY, rc.Top + imgY, 16, 16);
					g.DrawImage(State == TodoState.Progress ? RaldaRix.Admin.Properties.Resources.arrow_right_blue : RaldaRix.Admin.Properties.Resources.imgDone, rcImg);
				}

				using (StringFormat fmt = new StringFormat(StringFormat.GenericDefault))
				{
					fmt.Alignment = StringAlignment.Near;
					fmt.LineAlignment = StringAlignment.Center;
					fmt.FormatFlags = StringFormatFlags.NoWrap;
					fmt.Trimming = StringTrimming.EllipsisCharacter;
					Rectangle rcText = rc;
					// The text starts after a square as wide as the row is high, plus 2 pixels,
					// which leaves room for the icon.
					rcText.X += rcText.Height + 2;
					g.DrawString(Task.Name, fnt, SystemBrushes.WindowText, rcText, fmt);
				} // using fmt
			} // proc Draw

			public TodoState State { get { return iState; } set { iState = value; } }
			public Task Task { get { return oTask; } }
		} // class TodoItem

		#endregion
		#region -- class ArchiveProgressBar ------------------------------------ 17.08.2010 --

		/// <summary>
		/// Adapts an IProgressBar to the archive ProgressBar base, and hands the total length on as
		/// an Int32 cast.
		/// </summary>
		private class ArchiveProgressBar : RaldaRix.Packages.Archive.ProgressBar
		{
			public ArchiveProgressBar(IProgressBar bar, string sName, string sActionText, Int64 iTotalLength)
				: base(sName, sActionText, (Int32)iTotalLength)
			{
				Bar = bar;
			} // ctor
			
			protected override void Dispose(bool lDisposing)
			{
				Bar.Dispose();
				Bar = null;
			} // proc Dispose

			/// <summary>
			/// A position is forwarded only when it is divisible by 10 and differs from the bar's
			/// current position, which limits repaints. For example, 37 is skipped, while 40 is set
			/// once.
			/// </summary>
			protected override void SetPosition(int iPosition)
			{
				if (iPosition % 10 != 0)
					return;
				if (Bar.Position == iPosition)
					return;

				Bar.Position = iPosition;
			} // prov SetPosition

			protected override void SetStatusText(string sText)
			{
				Bar.StatusText = sText;
			} // prov SetStatusText

			private IProgressBar Bar { get; set; }
		} // class ArchiveProgressBar

		#endregion
	
		/// <summary>
		/// Lets BeginTask and FinishTask requeue themselves with BeginInvoke.
		/// </summary>
		private delegate void TaskFuncDelegate(Task oTask);

		private System.ComponentModel.IContainer components;
		private ListBox lstTodo;
		private ProgressBarPanel barCtrl;

		#region -- Ctor/Dtor ----------------------------------------------------------

		public WizardWait()
		{
			InitializeComponent();
		} // ctor

		public void SetTaskList(IEnumerable<Task> oTasks)
		{
			foreach (Task c in oTasks)
				lstTodo.Items.Add(new TodoItem(c));
			lstTodo.Visible = true;
		} // proc SetTaskList

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		} // proc Dispose

		#endregion

		#region -- InitializeComponent ------------------------------------------------

		private void InitializeComponent()
		{
			lstTodo = new ListBox();
			barCtrl = new ProgressBarPanel();
			SuspendLayout();
			// 
			// lstTodo
			// 
			lstTodo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lstTodo.BackColor = SystemColors.Control;
			lstTodo.BorderStyle = BorderStyle.None;
			lstTodo.DrawMode = DrawMode.OwnerDrawFixed;
			lstTodo.FormattingEnabled = true;
			lstTodo.ItemHeight = 17;
			lstTodo.Location = new Point(12, 12);
			lstTodo.Name = "lstTodo";
			lstTodo.Size = new Size(466, 136);
			lstTodo.TabIndex = 2;
			lstTodo.TabStop = false;
			lstTodo.Visible = false;
			lstTodo.DrawItem += new DrawItemEventHandler(lstTodo_DrawItem);
			// 
			// barCtrl
			// 
			barCtrl.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			barCtrl.Location = new Point(12, 156);
			barCtrl.Name = "barCtrl";
			barCtrl.Size = new Size(466, 90);
			barCtrl.TabIndex = 3;
			barCtrl.TabStop = false;
			// 
			// WizardWait
			// 
			AutoScaleDimensions = new SizeF(6f, 13f);
			Controls.Add(barCtrl);
			Controls.Add(lstTodo);
			Name = "WizardWait";
			SubTitle = "";
			Title = "";
			ResumeLayout(false);
		} // proc InitializeComponent

		#endregion

		#region -- Task-Event ---------------------------------------------------------

		#region -- FindTask -----------------------------------------------------------

		/// <summary>
		/// Linear search by reference that returns -1 when the task is not listed.
		/// </summary>
		private Int32 Findtask(Task oTask)
		{
			for (Int32 i = 0; i < lstTodo.Items.Count; i++)
			{
				if (((TodoItem)lstTodo.Items[i]).Task == oTask)
					return i;
			} // for i
			return -1;
		} // func FindTask

		#endregion
		#region -- InvalidItemIcon ----------------------------------------------------

		/// <summary>
		/// Invalidates only the leftmost 17 pixels of the row, where the state icon sits, so the
		/// task name is not redrawn.
		/// </summary>
		private void InvalidItemIcon(Int32 iIdx)
		{
			Rectangle rc = lstTodo.GetItemRectangle(iIdx);
			rc.Width = 17;
			lstTodo.Invalidate(rc);
		} // proc InvalidItemIcon

		#endregion
		#region -- Begin/Finish Task --------------------------------------------------

		/// <summary>
		/// Selecting the row highlights the running task and scrolls it into view. Tasks that are
		/// not in the list are ignored.
		/// </summary>
		public void BeginTask(Task oTask)
		{
			if (InvokeRequired)
				BeginInvoke(new TaskFuncDelegate(BeginTask), oTask);
			else if (lstTodo.Visible)
			{ // Update Listbox
				Int32 iIdx = Findtask(oTask);

				if (iIdx != -1)
				{
					((TodoItem)lstTodo.Items[iIdx]).State = TodoState.Progress;
					InvalidItemIcon(iIdx);

					lstTodo.SelectedIndex = iIdx;
				} // if iIdx
			} // if lstTodo.Visible
		} // proc BeginTask

		/// <summary>
		/// Unlike BeginTask, this leaves the selection unchanged.
		/// </summary>
		public void FinishTask(Task oTask)
		{
			if (InvokeRequired)
				BeginInvoke(new TaskFuncDelegate(FinishTask), oTask);
			else if (lstTodo.Visible)
			{ // Update Listbox
				Int32 iIdx = Findtask(oTask);

				if (iIdx != -1)
				{
					((TodoItem)lstTodo.Items[iIdx]).State = TodoState.Done;
					InvalidItemIcon(iIdx);
				} // if iIdx
			} // if lstTodo.Visible
		} // proc FinishTask

		/// <summary>
		/// Indexes outside the items, such as -1, only get their background drawn.
		/// </summary>
		private void lstTodo_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index >= 0 && e.Index < lstTodo.Items.Count)
				((TodoItem)lstTodo.Items[e.Index]).Draw(e.Graphics, e.Bounds, lstTodo.Font);
			else
				e.DrawBackground();
		} // event lstTodo_DrawItem

		#endregion

		#endregion

		#region -- ProgressBar --------------------------------------------------------

		/// <summary>
		/// Resolves the provider through this panel's GetService, which returns barCtrl, and
		/// returns null when no provider is found.
		/// </summary>
		public IProgressBar CreateProgressBar(string sName, Int32 iMin, Int32 iMax)
		{
			IProgressProvider prbProvider = GetService(typeof(IProgressProvider)) as IProgressProvider;
			return prbProvider == null ? null : prbProvider.Create(sName, iMin, iMax);
		} // proc CreateProgressBar

		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(IProgressProvider))
				return barCtrl;
			else if (serviceType == typeof(Packages.IArchiveNotifier))
				return this;
			
			return base.GetService(serviceType);
		} // func GetService

		#region -- IArchiveNofifier members -------------------------------- 11.07.2011 --

		/// <summary>
		/// Throws when no bar could be created.
		/// </summary>
		public RaldaRix.Packages.Archive.ProgressBar CreateProgressBar(string sName, string sActionText, long iTotalLength)
		{
			IProgressBar bar = CreateProgressBar(sName, 0, 1000);
			if (bar == null)
				throw new Exception(@"Init Fehler. Progressbar nicht gesetzt.");

			return new ArchiveProgressBar(bar, sName, sActionText, iTotalLength);
		} // func CreateProgressBar
		
		/// <summary>
		/// Writes the text as the status of the first bar in barCtrl.oBars, so at least one bar
		/// must exist before this is called.
		/// </summary>
		public void LogInformation(string sText)
		{
			barCtrl.oBars[0].StatusText = sText;
		} // proc LogInformation

		public void LogWarning(string sText)
		{
		} // proc LogWarning

		#endregion

		#endregion
	} // class WizardWait
}
