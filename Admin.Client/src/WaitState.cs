using System;
using System.Windows.Forms;
using RaldaRix.Admin.Client.Stuff;

namespace RaldaRix.Admin.Client
{
	#region -- class WaitState --------------------------------------------------------

	/// <summary>
	/// Zeigt das StartCenter für die Dauer des Blocks beschäftigt (Zustand Busy, Sanduhr); danach
	/// gilt wieder der Zustand davor, falls sich der Zustand inzwischen nicht anders geändert hat.
	/// </summary>
	internal sealed class WaitState : IDisposable
	{
		private readonly ClientWindow owner;
		private readonly ClientState oldState;
		private readonly Cursor oldCursor;

		public WaitState(ClientWindow owner)
		{
			this.owner = owner;
			oldState = owner.InternState;
			oldCursor = owner.Cursor;
			owner.Cursor = Cursors.WaitCursor;
			if (oldState == ClientState.Idle)
				owner.SetNewState(ClientState.Busy);
		} // ctor

		public void Dispose()
		{
			owner.Cursor = oldCursor;
			if (oldState == ClientState.Idle && owner.InternState == ClientState.Busy)
				owner.SetNewState(oldState);
		} // proc Dispose
	} // class WaitState

	#endregion
}
