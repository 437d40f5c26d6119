/*
 * Tests LogFile in a fresh temporary folder for each test object, which Dispose deletes. One test
 * checks the stamped lines in the file, the colour and text of each WriteText event and Clear,
 * using a subclass that colours lines starting with Run Script. The other checks that a
 * size-limited log keeps only recent whole lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaldaRix.Core.Stuff;
using Xunit;

namespace Tests
{
	public class CoreLogFileTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "clog" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}

		/// <summary>Like the admin's log: lines starting "Run Script" get their own colour.</summary>
		private sealed class ScriptLogFile : LogFile
		{
			public ScriptLogFile(string sFileName) : base(sFileName) { }

			protected override void OnTextWrite(string sText)
			{
				// The check is made once, so PopColor runs only after a matching PushColor.
				bool lPop = sText.StartsWith("Run Script");
				if (lPop)
					PushColor(LogColor.Up);
				base.OnTextWrite(sText);
				if (lPop)
					PopColor();
			}
		}

		[Fact]
		public void WritesStampedLinesAndReportsTextWithItsColour()
		{
			string sFile = Path.Combine(dir, "admin.log");
			var log = new ScriptLogFile(sFile) { LineStyle = LogLineStyle.Date | LogLineStyle.Time };
			var events = new List<Tuple<int, string>>();
			int iCleared = 0;
			log.WriteText += (s, e) => events.Add(Tuple.Create((int)e.Color, e.Text));
			log.ClearText += (s, e) => iCleared++;

			// A WriteLine without arguments keeps {0} as it stands, and its embedded newline gives
			// two stamped lines in the file.
			log.Write("Connect to ").PushColor(LogColor.Red).WriteLine("Server {0}", 1).PopColor()
				.WriteLine("zwei{0}" + Environment.NewLine + "drei")
				.WriteLine("Run Script {0}", "a.sql");
			((ILogger)log).LogMsg(LogMsgType.Warning, "Port {0}", 80);

			const string csStamp = @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d ";
			string[] lines = File.ReadAllLines(sFile);
			// Five lines: the Connect line, zwei and drei, the Run Script line and the warning.
			Assert.Equal(5, lines.Length);
			Assert.Matches(csStamp + "Connect to Server 1$", lines[0]);
			Assert.Matches(csStamp + @"zwei\{0}$", lines[1]);
			Assert.Matches(csStamp + "drei$", lines[2]);
			Assert.Matches(csStamp + "Warning: Port 80$", lines[4]);

			// Colour indexes of the viewer's table: 0 text, 1 red, 2 Up, 5 warning.
			Assert.Equal(new[] { 0, 1, 0, 2, 5, 5 }, events.Select(e => e.Item1).ToArray());
			// Only text that starts a line carries the stamp; Server 1 follows mid-line without
			// one.
			Assert.Matches(csStamp + "Connect to $", events[0].Item2);
			Assert.Equal("Server 1" + Environment.NewLine, events[1].Item2);
			Assert.Equal(lines[3] + Environment.NewLine, events[3].Item2);

			log.Clear();
			Assert.Equal(1, iCleared);
			// Clear empties the file and raises ClearText once; the next line is stamped again.
			Assert.Empty(File.ReadAllLines(sFile));
			log.WriteLine("neu");
			Assert.Matches(csStamp + "neu$", File.ReadAllLines(sFile).Single());
		}

		[Fact]
		public void ShrinksToTheLastWholeLinesOnceTheLargerSizeIsPassed()
		{
			string sFile = Path.Combine(dir, "sub", "size.log");
			// Each line holds 50 characters plus the newline, so 100 lines pass 3000 bytes and the
			// log is cut back; the check below allows one line less than 1000 bytes.
			var log = new LogFile(sFile, 1000, 3000);
			for (int i = 0; i < 100; i++)
			{
				log.WriteLine("Zeile {0:000} {1}", i, new string('x', 40));
				Assert.True(new FileInfo(sFile).Length <= 3000);
			}

			string[] lines = File.ReadAllLines(sFile);
			Assert.Equal("Zeile 099 " + new string('x', 40), lines.Last());
			Assert.All(lines, l => Assert.Matches("^Zeile \\d{3} x{40}$", l));
			Assert.DoesNotContain(lines, l => l.StartsWith("Zeile 000"));
			Assert.True(new FileInfo(sFile).Length >= 1000 - 60);

			// Without sizes nothing is cut, and all 100 lines stay.
			var unlimited = new LogFile(Path.Combine(dir, "free.log"));
			for (int i = 0; i < 100; i++)
				unlimited.WriteLine(new string('y', 49));
			Assert.Equal(100, File.ReadAllLines(Path.Combine(dir, "free.log")).Length);
		}
	}
}
