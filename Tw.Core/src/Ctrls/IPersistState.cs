using System;
using Neo.Lib.Stuff;

namespace RaldaRix.Core.Ctrls
{
	#region -- interface IPersistState ------------------------------------------------

	/// <summary>Steuerelement, das seinen Zustand (z.B. Splitterabstand) in einem Xml-Knoten
	/// sichern und wiederherstellen kann.</summary>
	public interface IPersistState
	{
		/// <summary>Schreibt den Zustand in den Knoten.</summary>
		void Write(NeoXmlNode xml);
		/// <summary>Liest den Zustand aus dem Knoten.</summary>
		void Read(NeoXmlNode xml);

		/// <summary>Name des Knotens, unter dem der Zustand abgelegt wird.</summary>
		string NodeName { get; }

		/// <summary>Der Zustand hat sich geändert und sollte gesichert werden.</summary>
		event EventHandler StateChanged;
	} // interface IPersistState

	#endregion
}
