/*
 * Runs the Unmix extractor as a separate mono process and checks its exit code, its line protocol
 * on stdout and the files it writes. Each test first builds a source with WriteSource from the
 * same manifest and entry list, in one of three containers chosen by the file name: a zip for
 * .mbakz, a gzip-wrapped binary stream for .gz, and a plain binary stream otherwise. Run quotes
 * the arguments, closes stdin before reading all output and asserts the exit code. Every entry's
 * content is "Inhalt " plus its id, so sizes in the expected output follow from the id lengths.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests
{
	/// <summary>Runs bin/Unmix.exe as a child process on sources the tests write (.mix format of README.md).</summary>
	public class UnmixTests : IDisposable
	{
		/// <summary>
		/// The path is resolved two folders above the test assembly's base directory, so the tests
		/// depend on that output layout.
		/// </summary>
		private static readonly string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin", "Unmix.exe"));
		/// <summary>
		/// The seconds value is even, which the two-second resolution of zip entry times can store
		/// exactly, so the .mbakz case can compare it unchanged.
		/// </summary>
		private static readonly DateTime stamp = new DateTime(2023, 5, 6, 7, 8, 10, DateTimeKind.Utc);
		/// <summary>
		/// The extracted manifest is expected to get its Created property as its write time, and
		/// the product attributes come back in the Y&gt; protocol line.
		/// </summary>
		private const string manifest = "<backupinfo><property name=\"Created\">2024-03-01T10:00:00Z</property><product id=\"6f0e2c1a-3b4d-4e5f-8a9b-0c1d2e3f4a5b\" name=\"Kern\" version=\"1.2.3.4\" scriptversion=\"7\"/></backupinfo>";
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own folder; Dispose
		/// deletes it with all its contents.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "unmix" + Guid.NewGuid().ToString("N"));

		public UnmixTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Names may contain '/', e.g. "out/sub/b.txt", and are simply combined under the test
		/// folder.
		/// </summary>
		private string P(string name) { return Path.Combine(dir, name); }

		private string WriteSource(string name, params string[] ids)
		{
			// The branch is chosen by the ending of the name, so "t.mbak.gz" takes the gzip path
			// and anything not ending in .mbakz or .gz is written uncompressed.
			using (Stream f = File.Create(P(name)))
				if (name.EndsWith(".mbakz"))
					using (var zip = new ZipArchive(f, ZipArchiveMode.Create))
					{
						// The manifest becomes its own entry, written before any item entry.
						using (var w = new StreamWriter(zip.CreateEntry(".backupinfo.xml").Open()))
							w.Write(manifest);
						foreach (var id in ids)
						{
							var e = zip.CreateEntry(id);
							// Set before the entry is opened, while its header can still be
							// changed in Create mode.
							e.LastWriteTime = stamp;
							using (var w = new StreamWriter(e.Open()))
								w.Write("Inhalt " + id);
						}
					}
				else
					using (Stream s = name.EndsWith(".gz") ? new GZipStream(f, CompressionMode.Compress) : f)
					using (var w = new BinaryWriter(s, Encoding.UTF8))
					{
						// The layout is 4 raw magic bytes, the manifest as a length-prefixed UTF-8
						// string, an Int32 count, then for each entry its length-prefixed name,
						// the stamp as Int64 ticks, an Int64 byte count and the raw bytes.
						w.Write(Encoding.ASCII.GetBytes("MIX1"));
						w.Write(manifest);
						w.Write(ids.Length);
						foreach (var id in ids)
						{
							// For "a.txt" this gives "Inhalt a.txt", 12 bytes, which is the "12 B"
							// the list tests expect.
							var b = Encoding.UTF8.GetBytes("Inhalt " + id);
							w.Write(id);
							w.Write(stamp.Ticks);
							w.Write((long)b.Length);
							w.Write(b);
						}
					}
			return P(name);
		}

		/// <summary>Output redirected: Unmix answers in its machine protocol (ComputerContext).</summary>
		private static string Run(string stdin, int exitCode, params string[] args)
		{
			// Each argument is wrapped in double quotes so that paths with spaces stay one
			// argument.
			var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + String.Join(" ", args.Select(a => "\"" + a + "\"")))
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, StandardOutputEncoding = Encoding.UTF8 };
			// Lets Mono resolve paths case-insensitively and with backslashes.
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var p = Process.Start(psi))
			{
				p.StandardInput.Write(stdin ?? "");
				// Closing stdin gives the child end of input, so a source read from stdin is
				// complete and the child does not wait for more.
				p.StandardInput.Close();
				// Reading all output before WaitForExit keeps a full pipe from blocking the child
				// while the test waits for it.
				var output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				// The output is the failure message, so a wrong exit code shows the child's
				// protocol lines.
				Assert.True(exitCode == p.ExitCode, output);
				return output;
			}
		}

		[Theory]
		[InlineData("t.mix")]
		[InlineData("t.mbak.gz")]
		[InlineData("t.mbakz")]
		public void ExtractWritesManifestAndItemsWithTheirStamps(string name)
		{
			var output = Run(null, 0, WriteSource(name, "a.txt", "sub/b.txt"), P("out"));

			// Lines starting with "%>" and empty lines are dropped; each item then gives an S>
			// line with its path followed by F>T, in the order written.
			Assert.Equal(new[] { "P>Sicherung wird entpackt...", "S>a.txt", "F>T", "S>sub/b.txt", "F>T" }, output.Split('\n').Select(l => l.TrimEnd()).Where(l => !l.StartsWith("%>") && l != ""));
			Assert.Contains("name=\"Kern\"", File.ReadAllText(P("out/.backupinfo.xml")));
			// The manifest's write time is taken from its Created property, not from the entry
			// stamp.
			Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc), File.GetLastWriteTimeUtc(P("out/.backupinfo.xml")));
			Assert.Equal("Inhalt sub/b.txt", File.ReadAllText(P("out/sub/b.txt")));
			Assert.Equal(stamp, File.GetLastWriteTimeUtc(P("out/a.txt")));
		}

		[Fact]
		public void ListForAPersonShowsFilesPropertiesAndProducts()
		{
			var src = WriteSource("t.mix", "a.txt");
			// script runs the command inside a pseudo-terminal of 100 columns and discards its log
			// to /dev/null, so Unmix sees a terminal and writes its readable layout instead of
			// protocol lines.
			var psi = new ProcessStartInfo("script", "-qc \"stty cols 100 rows 40; mono '" + exe + "' '" + src + "' -list\" /dev/null")
			{ UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
			string output;
			using (var p = Process.Start(psi))
			{
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}

			Assert.Contains("Inhalt:", output);
			Assert.Matches(@"  a\.txt +12 B ", output);
			Assert.Contains("Eigenschaften:", output);
			Assert.Matches(@"Dateien +: 1", output);
			// The regex allows ANSI colour sequences between the heading and the product row.
			Assert.Matches(@"Produkte:\s+(\x1b\[[0-9;]*m)*  Kern +1\.2\.3\.4 +7 6f0e2c1a-3b4d-4e5f-8a9b-0c1d2e3f4a5b", output);
		}

		[Fact]
		public void ListForAProgramWritesProtocolLines()
		{
			var output = Run(null, 0, WriteSource("t.mix", "b.txt", "A.txt"), "-list");

			// The items were written as b.txt, A.txt but are listed A.txt first, i.e. sorted by
			// name; the size is 12 + 12 = 24 bytes, dates use the current culture's "G" format and
			// the Y> fields are separated by the \x1 control character.
			Assert.Equal("L>\"A.txt\";12 B;" + stamp.ToString("G") + "\nL>\"b.txt\";12 B;" + stamp.ToString("G") + "\nX>Dateien=2\nX>Größe ungepackt=24 B (24)\n"
				+ "X>Created=2024-03-01T10:00:00Z\nY>6f0e2c1a-3b4d-4e5f-8a9b-0c1d2e3f4a5b\x1Kern\x1" + "0\x1\x1" + "1.2.3.4\x1" + "7\n", output);
		}

		[Fact]
		public void FolderPipeAndDescriptionFileAreSources()
		{
			Run(null, 0, WriteSource("t.mix", "a.txt", "sub/b.txt"), P("folder"));
			// Description lines: "I=" gives a file path and, after '|', its name in the backup,
			// "V=" does the same with ';', and "F=" names the manifest; the later asserts show
			// that the line naming a missing file and the last line produce no item.
			var lines = "I=" + P("folder/a.txt") + "|docs\\a.txt\nV=" + P("folder/sub/b.txt") + ";b.txt\nI=" + P("fehlt") + "|x\nF=" + P("folder/.backupinfo.xml") + "\nI=" + P("folder/a.txt") + "|danach\n";
			File.WriteAllText(P("desc.txt"), lines);

			// A folder counts as a source, here the one extracted just before.
			Assert.Contains("L>\"sub/b.txt\";", Run(null, 0, P("folder"), "-list"));
			// Code page 65001 is UTF-8, the encoding in which the description lines are read from
			// stdin.
			var pipe = Run(lines, 0, "stdin:65001", "-list");
			// Only the part before the first ';' is compared, so dates and sizes do not matter
			// here.
			Assert.Equal(new[] { "L>\"b.txt\"", "L>\"docs\\a.txt\"", "X>Dateien=2" }, pipe.Split('\n').Take(3).Select(l => l.Split(';')[0]));
			Assert.Contains("Y>6f0e2c1a", pipe);
			Run(null, 0, "descriptionfile:" + P("desc.txt"), P("out"));
			Assert.Equal("Inhalt a.txt", File.ReadAllText(P("out/docs/a.txt")));
			// The name "docs\a.txt" is extracted as docs/a.txt, and the "V=" entry lands at the
			// top as b.txt.
			Assert.Equal(new[] { ".backupinfo.xml", "b.txt", "docs/a.txt" }, Directory.GetFiles(P("out"), "*", SearchOption.AllDirectories).Select(f => f.Substring(P("out").Length + 1)).OrderBy(f => f));
		}

		[Fact]
		public void FilterPropOnlyAndNoCheck()
		{
			var src = WriteSource("t.mix", "a.txt", "sub/b.txt", "c.txt");
			// Names after the target filter the items case-insensitively: "SUB/B.TXT" selects
			// sub/b.txt, and a.txt is left out.
			Run(null, 0, src, P("out"), "SUB/B.TXT", "c.txt");
			Assert.Equal(new[] { ".backupinfo.xml", "c.txt", "sub" }, Directory.GetFileSystemEntries(P("out")).Select(Path.GetFileName).OrderBy(f => f));

			// With -proponly the output starts with the properties, so it has no L> lines and no
			// file count.
			Assert.StartsWith("X>Created=2024-03-01T10:00:00Z\nY>6f0e2c1a", Run(null, 0, src, "-list", "-proponly"));

			// a file that cannot be opened (a dangling link) ends the extraction, unless NoCheck makes it not vital
			Process.Start("ln", "-s " + P("weg") + " " + P("out/kaputt.txt")).WaitForExit();
			// Exit code 5 is expected when a file of the source folder cannot be read.
			Assert.Contains("E>Eine Datei von '" + P("out") + "' kann nicht gelesen werden:", Run(null, 5, P("out"), P("out2")));
			// With -NoCheck the broken file is reported as F>F, the run ends with 0 and the other
			// files are still extracted.
			Assert.Contains("S>kaputt.txt\nF>F\n", Run(null, 0, P("out"), P("out3"), "-NoCheck"));
			Assert.True(File.Exists(P("out3/sub/b.txt")));
		}

		[Theory]
		[InlineData("fehlt.mix", 2, "E>Die Quelle '{0}' wurde nicht gefunden.")]
		[InlineData("kein.mbakz", 3, "E>Die Quelle '{0}' ist ungültig.")]
		[InlineData("bad.mix", 4, "E>Die Quelle '{0}' enthält einen ungültigen Eintrag (absoluter Pfad oder '..'): sub\\..\\..\\x")]
		public void ErrorsEndWithExitCodeAndMessage(string name, int exitCode, string message)
		{
			// For bad.mix the valid entry comes first; since no file may be in out afterwards, the
			// invalid path must be found before anything is written.
			if (name == "bad.mix")
				WriteSource(name, "ok.txt", "sub\\..\\..\\x");
			else if (name == "kein.mbakz")
				File.WriteAllText(P(name), "kein zip");

			Assert.StartsWith(String.Format(message, P(name)), Run(null, exitCode, P(name), P("out")));
			// Only the top level of out is checked, where ok.txt would have appeared.
			Assert.False(Directory.Exists(P("out")) && Directory.GetFiles(P("out")).Length > 0);
		}
	}
}
