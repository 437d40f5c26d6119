/*
 * Tests DBCon against SQLite database files in a temp folder that belongs to each test instance,
 * with the thread culture set to de-DE. The first test connects, creates and fills a table through
 * parameterised commands, then reads it back as a scalar, through a reader with column lookup and
 * CSV export, and into a TwDataTable. The second test covers how the connection string sets
 * Provider, the PPS2000 flag and the builder, and what a failed connect leaves behind. It ends
 * with ConnectPPS while the static PPSMain.StandardProvider is set.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Threading;
using RaldaRix.Core.Data;
using RaldaRix.Core.PPS2000;
using Xunit;

namespace Tests
{
	public class DBConTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "dbcon" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Field initialisers run before the constructor body, so this holds the culture from
		/// before de-DE is set, and Dispose restores it.
		/// </summary>
		private readonly CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;

		public DBConTests()
		{
			Directory.CreateDirectory(dir);
			// Under de-DE the decimal separator is a comma, so the prices 1.5 and 2.25 must appear
			// as "1,5" and "2,25" in the CSV checks below.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = oldCulture;
			Directory.Delete(dir, true);
		}

		[Fact]
		public void RunsParameterisedCommandsScalarAndReaderOverProviderConnectionString()
		{
			string file = Path.Combine(dir, "test.db");
			using (var con = new DBCon("Provider=Mono.Data.Sqlite;Data Source=" + file, true))
			{
				Assert.True(con.IsConnected);
				Assert.Equal(file, con.ConnectionStringObject["Data Source"]);
				Assert.Equal("Mono.Data.Sqlite", new DBCon(con.ConnectionString, false).Provider);

				con.ExecuteNonQueryCommand("create table t (id integer, name text, price real)");
				using (DbCommand cmd = con.CreateCommand("insert into t (id, name, price) values (@id, @name, @price)"))
				{
					con.AddParameter(cmd, "@id", 1);
					DbParameter name = con.AddParameter(cmd, "@name", DbType.String, 40, ParameterDirection.Input, "Müller; \"A\"");
					cmd.AddParameter("@price", 1.5);
					cmd.ExecuteNonQuery();
					// The same command runs again for the second row: id 2, a DBNull name and
					// price 2.25.
					cmd.Parameters["@id"].Value = 2;
					name.Value = DBNull.Value;
					cmd.Parameters["@price"].Value = 2.25;
					cmd.ExecuteNonQuery();
				}
				// SQLite returns count(*) as a 64-bit integer, hence 2L and not 2.
				Assert.Equal(2L, con.ExecuteScalarCommand("select count(*) from t"));

				using (DbCommand cmd = con.CreateCommand("select id, name, price from t order by id"))
				using (DbDataReader r = cmd.ExecuteReader())
				{
					// The second argument decides what happens to a missing column: false gives
					// -1, true throws. "NAME" still finds column "name" at index 1.
					Assert.Equal(1, r.FindColumn("NAME", true));
					Assert.Equal(-1, DBConExtra.FindColumn(r, "fehlt", false));
					Assert.Throws<IndexOutOfRangeException>(() => r.FindColumn("fehlt", true));

					var sw = new StringWriter();
					Assert.Equal(2, DBConExtra.ExportToCsv(r, sw, true, null, ';'));
					// The header comes first. The name contains the ';' separator and quotes, so
					// it is wrapped in quotes with its inner quotes doubled. The DBNull name of
					// row 2 becomes an empty field. Platform newlines are mapped to \n before the
					// comparison.
					Assert.Equal("id;name;price\n1;\"Müller; \"\"A\"\"\";1,5\n2;;2,25\n", sw.ToString().Replace(sw.NewLine, "\n"));
				}

				string csv = Path.Combine(dir, "out.csv");
				using (DbCommand cmd = con.CreateCommand("select name from t where id = @id"))
				{
					con.AddParameter(cmd, "@id", DbType.Int32, 0, ParameterDirection.Input, 1);
					using (DbDataReader r = cmd.ExecuteReader())
						Assert.Equal(1, r.ExportToCsv(csv));
				}
				Assert.Equal(new[] { "name", "\"Müller; \"\"A\"\"\"" }, File.ReadAllLines(csv));

				var table = new TwDataTable("Data");
				using (DbCommand cmd = con.CreateCommand("select id, price from t order by id"))
				using (DbDataReader r = cmd.ExecuteReader())
					table.Load(r);
				// With false no header line is written, which leaves just the two data rows.
				table.WriteCsv(csv, false);
				Assert.Equal(new[] { "1;1,5", "2;2,25" }, File.ReadAllLines(csv));

				// SQLite has no stored procedures: the provider's refusal comes through.
				Assert.Throws<NotSupportedException>(() => con.CreateProcedure("p"));

				con.Connection.Close();
				Assert.False(con.IsConnected);
			}
		}

		[Fact]
		public void ConnectionStringCarriesProviderAndFlagAndFailedConnectReportsTheError()
		{
			var con = new DBCon();
			Assert.Null(con.Provider);
			con.ConnectionString = "Data Source=srv\\inst;Initial Catalog=Core";
			Assert.Equal("System.Data.SqlClient", con.Provider);
			Assert.Equal("Core", con.ConnectionStringObject["Initial Catalog"]);

			// PPS2000 is taken out of the builder, yet ConnectionString still begins with Provider
			// and PPS2000.
			con.ConnectionString = "Provider=Mono.Data.Sqlite;PPS2000=true;Data Source=x.db";
			Assert.True(con.PPS2000);
			Assert.False(con.ConnectionStringObject.ContainsKey("PPS2000"));
			Assert.StartsWith("Provider=Mono.Data.Sqlite;PPS2000=true;", con.ConnectionString);
			con.Provider = "mono.data.sqlite"; // same provider keeps the builder
			Assert.Equal("x.db", con.ConnectionStringObject["Data Source"]);
			con.Provider = "System.Data.SqlClient"; // another one starts empty
			Assert.Equal("", con.ConnectionStringObject.ConnectionString);

			string missing = Path.Combine(dir, "fehlt", "x.db");
			// The folder "fehlt" does not exist and FailIfMissing is set, so the open fails. The
			// state checks after it show that no connection is kept and that commands are refused.
			Assert.ThrowsAny<DbException>(() => con.Connect("Provider=Mono.Data.Sqlite;Data Source=" + missing + ";FailIfMissing=True"));
			Assert.False(con.IsConnected);
			Assert.Null(con.Connection);
			Assert.Throws<InvalidOperationException>(() => con.CreateCommand("select 1"));

			// PPS2000's connection string loses its driver attribute, also as the last one without ';'.
			PPSMain.StandardProvider = "Mono.Data.Sqlite";
			try
			{
				con.ConnectPPS("Data Source=" + Path.Combine(dir, "pps.db") + ";Driver={SQL Server}");
				Assert.True(con.IsConnected);
				Assert.False(con.ConnectionStringObject.ContainsKey("Driver"));
				con.Connection.Close();
			}
			finally
			{
				PPSMain.StandardProvider = null;
			}
		}
	}
}
