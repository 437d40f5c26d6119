/*
 * Tests for NeoXmlNode that build a tree in memory, write it to a file or a string, read it back,
 * and check that names, repeated children, attributes and typed node values survive the round
 * trip. Each test class instance gets its own temporary folder, which the constructor creates and
 * Dispose deletes with all its contents, so runs do not share files.
 */
using System;
using System.IO;
using System.Linq;
using Neo.Lib.Stuff;
using Xunit;

namespace Tests
{
	public class NeoXmlNodeTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "neoxml" + Guid.NewGuid().ToString("N"));

		public NeoXmlNodeTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		[Fact]
		public void BuildsSavesLoadsAndFindsWithTypedValues()
		{
			var id = Guid.NewGuid();
			var x = NeoXmlNode.FromNew("instance");
			x.SetNodeValueAsString("displayname", "Haupt");
			x.Add("connection", false);
			// With false, the second Add of "connection" gives a node with the same name as the
			// first, and after the round trip Find returns a single connection. The two Add calls
			// with true below give two module nodes.
			x.Add("connection", false).SetNodeValueAsString("path", @"C:\db");
			var m = x.Add("module", true);
			m.SetAttributeAsType("id", id);
			m.SetAttributeAsString("version", "1.2.3.4");
			// This id is not a GUID, so GetAttributeAsType falls back to the default it is given,
			// Guid.Empty, as the assert on mods[1] shows.
			x.Add("module", true).SetAttributeAsString("id", "kein guid");
			x.SetNodeValueAsType("SplitterDistance", 42.5f);

			string file = Path.Combine(dir, "config.xml");
			x.SaveToFile(file);
			var y = NeoXmlNode.FromFile(file);

			Assert.Equal("instance", y.Name);
			Assert.Single(y.Find("connection"));
			Assert.Equal(@"C:\db", y.Find("connection")[0].GetNodeValueAsString("path", null));
			Assert.Equal("Haupt", y.GetNodeValueAsString("displayname", ""));
			// A missing child node yields the supplied default, not null and not an exception.
			Assert.Equal("fehlt", y.GetNodeValueAsString("nichtda", "fehlt"));
			Assert.Equal(42.5f, y.GetNodeValueAsType("SplitterDistance", 0f));
			var mods = y.Find("module");
			Assert.Equal(2, mods.Length);
			Assert.Equal(id, mods[0].GetAttributeAsType("id", Guid.Empty));
			Assert.Equal(Guid.Empty, mods[1].GetAttributeAsType("id", Guid.Empty));
			Assert.Equal("1.2.3.4", mods[0].GetAttributeAsType<string>("version", "0.0.0.0"));
			// With only a name, GetAttributeAsString returns null for an attribute that is absent.
			Assert.Null(mods[0].GetAttributeAsString("name"));

			// Delete detaches this node from its parent. Remove below drops both "shortcut"
			// children in one call, as the two asserts that follow show.
			mods[1].Delete();
			mods[0].Add("shortcut", true);
			mods[0].Add("shortcut", true);
			mods[0].Remove("shortcut");
			Assert.Single(y.Find("module"));
			Assert.Empty(y.Find("module")[0].Find("shortcut"));

			// FromFile returns null for a path that does not exist instead of throwing.
			Assert.Null(NeoXmlNode.FromFile(Path.Combine(dir, "fehlt.xml")));
		}

		[Fact]
		public void StringRoundTripKeepsTextAndAttributes()
		{
			var x = NeoXmlNode.FromNew("connectiondata");
			// The value holds characters that are special in XML; the assert after FromString
			// shows they come back unchanged.
			x.Add("lastconnection", false).AsString = "Data Source=a;<b>&";
			var p = x.Add("provider", true);
			p.SetAttributeAsString("name", "System.Data.SqlClient");
			p.Add("datasource", true).AsString = "x";

			var y = NeoXmlNode.FromString(x.SaveToString());
			Assert.Equal("Data Source=a;<b>&", y.GetNodeValueAsString("lastconnection", null));
			Assert.Equal("System.Data.SqlClient", y.Find("provider").Single().GetAttributeAsString("name", null));
			Assert.Equal("x", y.Find("provider")[0].Find("datasource")[0].AsString);

			// FromStream reads an in-memory UTF-8 document in the same way as FromString.
			using (var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<shortcuts><a/></shortcuts>")))
				Assert.Equal("shortcuts", NeoXmlNode.FromStream(ms).Name);
		}
	}
}
