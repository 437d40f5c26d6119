using System;
using System.Collections;
using System.Collections.Generic;

namespace LanvoTro.PUDataBase
{
	#region -- class CommandHistoryData -----------------------------------------------

	/// <summary>Die ausgeführten Befehle, der letzte am Ende; ein wiederholter Befehl rückt ans Ende.</summary>
	public class CommandHistoryData : IEnumerable<string>
	{
		private readonly List<string> commands = new List<string>();

		public void AddCommand(string sCommand)
		{
			commands.Remove(sCommand);
			commands.Add(sCommand);
		} // proc AddCommand

		public int IndexOf(string sCommand)
		{
			return commands.IndexOf(sCommand);
		} // func IndexOf

		public IEnumerator<string> GetEnumerator() { return commands.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return commands.GetEnumerator(); }

		public string this[int index] { get { return commands[index]; } }
		public int Count { get { return commands.Count; } }
	} // class CommandHistoryData

	#endregion
}
