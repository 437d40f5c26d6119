// Stand-in for eventvwr.exe, the Windows event viewer that the admin program's "Eventview" starts from the PATH: a
// window with the entries of the event logs that Mono's EventLog keeps (where MONO_EVENTLOG_TYPE says, e.g.
// local:<folder>), newest first, or the line that there are none.
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

static class Program
{
	[STAThread]
	static void Main()
	{
		var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
		foreach (string column in new[] { "Protokoll", "Datum und Uhrzeit", "Ebene", "Quelle", "Meldung" })
			list.Columns.Add(column, column == "Meldung" ? 400 : 120);
		var entries = EventLog.GetEventLogs().SelectMany(log => log.Entries.Cast<EventLogEntry>().Select(e => new { log.Log, e })).OrderByDescending(c => c.e.TimeGenerated).ToList();
		foreach (var c in entries)
			list.Items.Add(new ListViewItem(new[] { c.Log, c.e.TimeGenerated.ToString("g"), c.e.EntryType.ToString(), c.e.Source, c.e.Message }));
		if (entries.Count == 0)
			list.Items.Add(new ListViewItem(new[] { "", "", "", "", "Keine Ereignisse vorhanden." }));
		Application.Run(new Form { Text = "Ereignisanzeige", Width = 900, Height = 500, Controls = { list } });
	} // proc Main
} // class Program
