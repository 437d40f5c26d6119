using System;
using Neo.Lib.Stuff;

namespace RaldaRix.Core.Data
{
	#region -- interface IObjectSerialize ---------------------------------------------

	/// <summary>Objekt, das als ganzes in den AppData-Werten abgelegt werden kann. Es braucht
	/// einen öffentlichen parameterlosen Konstruktor, damit es beim Laden angelegt werden kann.</summary>
	public interface IObjectSerialize
	{
		/// <summary>Tiefe Kopie des Objekts.</summary>
		IObjectSerialize Clone();
		/// <summary>Setzt das Objekt auf den leeren Zustand zurück.</summary>
		void Reset();
		/// <summary>Schreibt den Inhalt in den Knoten.</summary>
		void Write(NeoXmlNode xml);
		/// <summary>Liest den Inhalt aus dem Knoten.</summary>
		void Read(NeoXmlNode xml);
	} // interface IObjectSerialize

	#endregion
}
