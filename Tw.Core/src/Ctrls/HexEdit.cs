using System.Windows.Forms;

namespace RaldaRix.Core.Ctrls
{
	public class HexEdit
	{
	}

	#region -- Datenanbieter ------------------------------------------------------

	/// <summary>
	/// Interne Datenklasse zum zugriff auf den HexEditor
	/// </summary>
	public abstract class HexEditSource
	{
		/// <summary>
		/// These members read, overwrite, insert and remove bytes at a 64-bit position in the
		/// source.
		/// </summary>
		protected abstract int ReadSrc(byte[] bBuffer, long iPosition, int iOffset, int iLength);
		protected abstract void WriteSrc(byte[] bBuffer, long iPosition, int iOffset, int iLength);

		protected abstract void InsertSrc(byte[] bBuffer, long iPosition, int iOffset, int iLength);
		protected abstract void RemoveSrc(long iPosition, int iLength);

		protected abstract long LengthSrc { get; } // Abfragen der Länge
		protected abstract bool CanChanged { get; } // Überschreibungsmodus ablauben
		protected abstract bool CanInserted { get; } // Einfüge ablauben
	} // class HexEditSource

	#endregion
}
