/*
 * Saves changed application data when the creating thread goes idle, either at once or, with an
 * interval above 50 ms, through a one-shot Windows Forms timer whose tick saves. A counter that
 * DisableTimer raises, and that the disposal of its returned object lowers, holds off both paths.
 * When the last release brings the counter back to zero, it saves at once if data has changed.
 */
using System;
using System.Data.Common;
using System.Windows.Forms;
using System.Threading;

namespace RaldaRix.Core.Data
{
	public class AppDataAutoSaveFiles : AppDataFiles
	{
		private EventHandler evIdle;
		private int iTimerDisabled = 0;
		private int iThreadId = -1;
		private System.Windows.Forms.Timer timer = null;
		
		public AppDataAutoSaveFiles(int iInterval)
			: base()
		{
			iThreadId = Thread.CurrentThread.ManagedThreadId;
			Application.Idle += evIdle = new EventHandler(Application_Idle);
			if (iInterval > 50)
			{
				timer = new System.Windows.Forms.Timer();
				timer.Enabled = false;
				timer.Interval = iInterval;
				timer.Tick += new EventHandler(timer_Tick);
			}
		} // ctor

		private class DisableTickSave : IDisposable
		{
			private AppDataAutoSaveFiles owner;

			public DisableTickSave(AppDataAutoSaveFiles owner)
			{
				this.owner = owner;
				owner.InternalDisableTimer();
			} // ctor

			public void Dispose()
			{
				owner.InternalEnableTimer();
			} // proc Dispose
		} // class DisableTickSave

		protected override void Dispose(bool lDisposing)
		{
			base.Dispose(lDisposing);
			if (lDisposing)
			{
				// Application.Idle is static, so a handler left attached would keep this instance
				// referenced and still saving after disposal.
				Application.Idle -= evIdle;
				if (timer != null)
				{
					timer.Dispose();
					timer = null;
				}
			}
		} // proc Dispose

		private void Application_Idle(object sender, EventArgs e)
		{
			if (Thread.CurrentThread.ManagedThreadId != iThreadId)
				return;
			
			if (iTimerDisabled <= 0)
			{
				if (timer == null && IsChanged())
					Save();
				else
				{
					if (timer != null && !timer.Enabled && IsChanged())
						timer.Enabled = true;
				}
			}
		} // proc Application_Idle

		private void timer_Tick(object sender, EventArgs e)
		{
			if (iTimerDisabled <= 0 && IsChanged())
				Save();
			// The timer is switched off after every tick, which makes it one-shot; the next idle
			// with pending changes arms it again.
			timer.Enabled = false;
		} // proc timer_Tick

		private void InternalDisableTimer()
		{
			iTimerDisabled++;
		} // proc InternalDisableTimer

		private void InternalEnableTimer()
		{
			iTimerDisabled--;
			if (iTimerDisabled == 0 && IsChanged())
				Save();
		} // proc InternalEnableTimer

		public IDisposable DisableTimer()
		{
			return new DisableTickSave(this);
		} // func DisableTimer
	} // class AppDataAutoSaveFiles
} // namespace RaldaRix.Core.Data
