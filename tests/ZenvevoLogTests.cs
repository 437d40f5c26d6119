/*
 * Tests a log file writer: the layout of plain, typed, formatted and exception entries, and
 * rotation by size. Each test writes into its own temporary folder, which the test never creates,
 * so the writer has to create it; Dispose deletes it only if it exists.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZENVEVO.Log;

namespace Tests
{
	public class ZenvevoLogTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "zlog" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}

		[Fact]
		public void WritesTypedFormattedAndExceptionEntries()
		{
			var log = new LogFile(Path.Combine(dir, "app.log"));
			log.Write("hallo" + Environment.NewLine + "zweite");
			log.Write(LogEntryType.Warning, "wert {0}", 42);
			log.Write(LogEntryType.Error, "{0}-{1}", "a", "b");
			log.Write(new InvalidOperationException("kaputt"));

			var lines = File.ReadAllLines(Path.Combine(dir, "app.log"));
			// Every line starts with a timestamp with comma-separated milliseconds; a plain entry
			// has no type word.
			Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3}: hallo$", lines[0]);
			// A line break inside a message continues on a new line with its own timestamp,
			// indented two spaces further than the first line.
			Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3}:   zweite$", lines[1]);
			Assert.EndsWith(": Warning: wert 42", lines[2]);
			Assert.EndsWith(": Error: a-b", lines[3]);
			// An exception is logged as an Error entry showing its type and message.
			Assert.Contains("Error: System.InvalidOperationException: kaputt", lines[4]);
		}

		[Fact]
		public void RotatesOnlyPastMaxFileSizeInThousandsOfBytes()
		{
			var log = new LogFile(Path.Combine(dir, "app.log"));
			// The size is in thousands of bytes, so 1 means a limit of 1000 bytes.
			log.Settings.MaxFileSize = 1;
			log.Write(new string('x', 900));
			// 900 characters plus the timestamp stay below 1000 bytes, so nothing is rotated yet.
			Assert.False(File.Exists(Path.Combine(dir, "app_1.log")));
			log.Write(new string('y', 1200));
			Assert.True(File.Exists(Path.Combine(dir, "app_1.log")));
			// After the 1200 characters the file is past the limit and becomes app_1.log, with no
			// app.log left until the next write.
			Assert.False(File.Exists(Path.Combine(dir, "app.log")));
			log.Write(new string('z', 2100));
			Assert.True(File.Exists(Path.Combine(dir, "app_2.log")));

			log.Settings.RotationMode = LogFileRotationMode.None;
			log.Write(new string('n', 2100));
			log.Write("x");
			// With rotation off, both entries go into app.log, 2100 characters over the limit, and
			// no third rotated file appears.
			Assert.Equal(2, File.ReadAllLines(Path.Combine(dir, "app.log")).Length);
			Assert.Equal(2, Directory.GetFiles(dir, "app_*").Length);
		}
	}
}
