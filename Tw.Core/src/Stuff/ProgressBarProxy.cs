using System;

namespace RaldaRix.Core.Stuff
{
	#region -- interface IProgressBar -------------------------------------------------

	/// <summary>Ein Fortschrittsbalken; Dispose entfernt ihn.</summary>
	public interface IProgressBar : IDisposable
	{
		int Position { get; set; }
		string StatusText { get; set; }
	} // interface IProgressBar

	#endregion

	#region -- interface IProgressProvider --------------------------------------------

	/// <summary>Erzeugt Fortschrittsbalken; iMin = iMax = -1 für einen Balken ohne Bereich.</summary>
	public interface IProgressProvider
	{
		IProgressBar Create(string sName, int iMin, int iMax);
	} // interface IProgressProvider

	#endregion

	#region -- class ProgressBarProxy -------------------------------------------------

	/// <summary>
	/// Fortschritt für eine Aufgabe: gibt alles an den Balken weiter; ohne Balken (kein
	/// IProgressProvider) laufen die Aufrufe ins Leere, der Aufrufer muss nicht prüfen.
	/// </summary>
	public sealed class ProgressBarProxy : IDisposable
	{
		private IProgressBar bar;
		private int iPosition;
		private string sStatusText;

		public ProgressBarProxy(IProgressBar bar)
		{
			this.bar = bar;
			if (bar != null)
				iPosition = bar.Position;
		} // ctor

		/// <summary>Erzeugt den Balken über den IProgressProvider des Dienstanbieters.</summary>
		public ProgressBarProxy(IServiceProvider sp, string sText, int iMin, int iMax)
			: this(CreateBar(sp, sText, iMin, iMax))
		{
			sStatusText = sText;
		} // ctor

		private static IProgressBar CreateBar(IServiceProvider sp, string sText, int iMin, int iMax)
		{
			IProgressProvider provider = sp.GetService<IProgressProvider>();
			return provider == null ? null : provider.Create(sText, iMin, iMax);
		} // func CreateBar

		public void Dispose()
		{
			Procs.FreeAndNil(ref bar);
		} // proc Dispose

		/// <summary>Rückt den Balken um iStep weiter.</summary>
		public void Step(int iStep)
		{
			Position = iPosition + iStep;
		} // proc Step

		public int Position
		{
			get { return iPosition; }
			set
			{
				iPosition = value;
				if (bar != null)
					bar.Position = value;
			}
		} // prop Position

		public string StatusText
		{
			get { return sStatusText; }
			set
			{
				sStatusText = value;
				if (bar != null)
					bar.StatusText = value;
			}
		} // prop StatusText
	} // class ProgressBarProxy

	#endregion
}
