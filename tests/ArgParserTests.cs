/*
 * Checks the static ArgParser. Options are registered with Add(name, minimum, maximum, short
 * letter, alias), and Parse turns a command line into an ordered list of named entries, each with
 * its parameters. The tests share the "AppEnv" collection because the parser keeps its state
 * statically.
 */
using System;
using System.Linq;
using RaldaRix.Core.Stuff;
using Xunit;

namespace Tests
{
	[Collection("AppEnv")]
	public class ArgParserTests
	{
		[Fact]
		public void ParsesTheAdminCommandLine()
		{
			// With a maximum of -1, as with Int32.MaxValue, the tests show more than one parameter
			// taken.
			ArgParser.Add("command", 1, Int32.MaxValue, 'c', "cmd");
			ArgParser.Add("expert", 0, 0, 'e');
			ArgParser.Add("quiet", 0, 0, 'q');
			ArgParser.Add("search", 1, -1);
			ArgParser.Add("nobackup", 0, 0);

			// Each repeated option gives its own entry. "-c" and "--cmd" both map to "command",
			// and "--NoBackup" matches "nobackup" regardless of case.
			ArgParser.Parse(new[] { "--command", "backup", "db1", "-e", "-c", "check", "--cmd", "overview", "--search", "/a", "/b", "--NoBackup" });

			var cmds = ArgParser.GetValues("command");
			Assert.Equal(new[] { "backup", "check", "overview" }, cmds.Select(c => c.Params[0]));
			Assert.Equal(new[] { "db1" }, cmds[0].Params.GetRange(1, cmds[0].Params.Count - 1));
			Assert.Equal("command", cmds[2].Name);
			Assert.True(ArgParser.ExistsValue("expert"));
			Assert.False(ArgParser.ExistsValue("quiet"));
			Assert.True(ArgParser.ExistsValue("nobackup"));
			Assert.Equal(new[] { "/a", "/b" }, ArgParser.GetValues("search").Single().Params);

			// ein neuer Aufruf ersetzt die Werte; "-qe" wie PrepareRestart sie schreibt
			ArgParser.Parse(new[] { "-qe" });
			// A new Parse replaces earlier values instead of adding to them, and the combined
			// flags "-qe" set both options.
			Assert.Empty(ArgParser.GetValues("command"));
			Assert.True(ArgParser.ExistsValue("quiet") && ArgParser.ExistsValue("expert"));
		}

		[Fact]
		public void ParsesTheClientCommandLineInOrder()
		{
			ArgParser.Add("run", 1, -1, 'r');
			ArgParser.Add("add", 1, 3);
			ArgParser.Add("show", 1, 1);
			ArgParser.Add("min", 0, 0);

			// wie vom zweiten Start per WM_COPYDATA: Programm zuerst, leeres Element zuletzt
			ArgParser.Parse(new[] { @"C:\Prog\Admin.Client.exe", "-r", "inst", "tool.exe", "~-x", "--add", "srv", "Anzeige", "--show", "inst2", "rest", "--min", "", "--unbekannt", "1", "2" });

			var args = ArgParser.Args;
			// Entries with an empty name hold the program path, "rest" (left after --show took its
			// one parameter), and the empty element. The unknown option is kept with its
			// parameters, and "~-x" counts as a parameter, not as an option.
			Assert.Equal(new[] { "", "run", "add", "show", "", "min", "", "unbekannt" }, args.Select(a => a.Name));
			Assert.Equal(new[] { "inst", "tool.exe", "~-x" }, args[1].Params);
			Assert.Equal(new[] { "srv", "Anzeige" }, args[2].Params);
			Assert.Equal(new[] { "inst2" }, args[3].Params);
			Assert.Equal(new[] { "rest" }, args[4].Params);
			Assert.Empty(args[5].Params);
			Assert.Equal(new[] { "1", "2" }, args[7].Params);
		}

		[Fact]
		public void TooFewArgumentsAreAnError()
		{
			ArgParser.Add("command", 1, Int32.MaxValue, 'c', "cmd");
			ArgParser.Add("add", 1, 3);
			ArgParser.Parse(new[] { "--add", "srv" });

			// An option followed directly by another option lacks its minimum of one parameter,
			// and the message names that option. Add rejects a minimum above the maximum.
			var e = Assert.Throws<ArgumentException>(() => ArgParser.Parse(new[] { "--command", "--add", "x" }));
			Assert.Contains("--command", e.Message);
			Assert.Throws<ArgumentException>(() => ArgParser.Parse(new[] { "-c", "overview", "--add" }));
			Assert.Throws<ArgumentException>(() => ArgParser.Add("falsch", 2, 1));

			// die Werte des letzten gelungenen Aufrufs bleiben
			Assert.Equal("srv", ArgParser.GetValues("add").Single().Params[0]);
		}
	}
}
