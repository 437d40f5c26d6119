/*
 * Holds SQL Server database-level extended properties as an editable list. Load fills it from
 * every non-system database on the connection. Callers read or create entries through the
 * (database, name) indexer and set Value or Delete. Save then writes each entry back by adding,
 * updating or dropping the property. DataBases, filled by Load, decides which databases Save
 * visits, so Load must run before Save.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RaldaRix.Core.Data;

namespace RaldaRix.Admin.Tasks
{
	#region -- class ExtendedProperty ---------------------------------------------------

	public class ExtendedProperty
	{
		public ExtendedProperty(string dataBase, string name, string value)
		{
			DataBase = dataBase;
			Name = name;
			Value = value;
			Delete = false;
		} // ctor

		public string DataBase { get; set; }

		public string Name { get; set; }

		public string Value { get; set; }

		/// <summary>
		/// Marks the entry for removal by Save; if the property does not exist in the database,
		/// nothing is done for it.
		/// </summary>
		public bool Delete { get; set; }

		/// <summary>Only "true" in any letter case reads as true; written as "true" or "false" (the settings dialog's mail switches).</summary>
		public bool ValueAsBool
		{
			get
			{
				bool result;
				return Boolean.TryParse(Value, out result) && result;
			}
			set { Value = value ? "true" : "false"; }
		} // prop ValueAsBool
	} // class ExtendedProperty

	#endregion

	#region -- class ExtendedPropertiesCollection ---------------------------------------

	public class ExtendedPropertiesCollection : List<ExtendedProperty>
	{
		public ExtendedPropertiesCollection(DBCon connection)
		{
			Connection = connection;
			DataBases = new List<string>();
		} // ctor

		DBCon Connection { get; set; }

		/// <summary>
		/// Filled by Load; Save only writes entries whose DataBase matches one of these names,
		/// ignoring case.
		/// </summary>
		public List<string> DataBases { get; set; }

		public ExtendedProperty this[string database, string name]
		{
			get
			{
				// Matching here is ordinal and case-sensitive, unlike Save's database match.
				// Unless exactly one entry matches, a new entry with an empty Value is appended
				// and returned, so reading an unknown name creates it.
				var matches = this.Where(e => e.DataBase.Equals(database) && e.Name.Equals(name));
				if (matches.Count() == 1)
					return matches.ElementAt(0);

				var ep = new ExtendedProperty(database, name, String.Empty);
				Add(ep);

				return ep;
			}
		}

		private static string EscapeName(string name)
		{
			// Doubles closing brackets so the name fits inside [...]: "a]b" becomes "a]]b"; null
			// passes through unchanged.
			return name == null ? name : name.Replace("]", "]]");
		} // func EscapeName

		public bool Load()
		{
			// Both lists are cleared first, so with no connection Load returns false and leaves
			// them empty.
			Clear();
			DataBases.Clear();

			if (Connection == null)
				return false;

			try
			{
				// Lists user databases only; the four system databases are excluded by name.
				using (DbCommand command = Connection.CreateCommand("use master; select name from sysdatabases where name not in ('master', 'tempdb', 'model', 'msdb')"))
				{
					using (DbDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							var db = reader.GetString(0);
							DataBases.Add(db);
						}
					}
				}

				foreach (var db in DataBases)
				{
					// Class 0 selects properties on the database itself; values are cast to
					// varchar(1024) so they read back as strings.
					using (DbCommand command = Connection.CreateCommand(String.Format("use [{0}]; select name, cast(value as varchar(1024)) from sys.extended_properties where [class] = 0;", EscapeName(db))))
					{
						using (DbDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								var ep = new ExtendedProperty(db, reader.GetString(0), reader.GetString(1));
								Add(ep);
							}
						}
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				// Any failure is rethrown wrapped with a load-error message; the lists may then
				// hold partial results.
				throw new Exception("Es ist ein Fehler beim Laden der Einstellungen aufgetreten.", ex);
			}
		} // func Load

		public bool Save()
		{
			// Without a connection there is nothing to write, so Save reports success.
			if (Connection == null)
				return true;

			try
			{
				foreach (var database in DataBases)
				{
					var eps = this.Where(p => p.DataBase.Equals(database, StringComparison.CurrentCultureIgnoreCase));

					foreach (var ep in eps)
					{
						var exists = false;
						// Checks for each entry whether the property already exists, which decides
						// between add and update.
						using (DbCommand exists_command = Connection.CreateCommand(String.Format("use [{0}]; select * from sys.extended_properties where [class] = 0 and [Name] = @name;", EscapeName(database))))
						{
							exists_command.AddParameter("name", ep.Name);

							using (DbDataReader reader = exists_command.ExecuteReader())
							{
								if (reader.Read())
									exists = true;
							}
						}

						if (ep.Delete)
						{
							if (exists)
							{
								using (DbCommand command = Connection.CreateCommand(String.Format("use [{0}]; exec sp_dropextendedproperty @name;", EscapeName(database))))
								{
									command.AddParameter("db", database);
									command.AddParameter("name", ep.Name);

									command.ExecuteNonQuery();
								}
							}
						}
						else
						{
							if (exists)
							{
								using (DbCommand command = Connection.CreateCommand(String.Format("use [{0}]; exec sp_updateextendedproperty @name, @value;", EscapeName(database))))
								{
									command.AddParameter("db", database);
									command.AddParameter("name", ep.Name);
									command.AddParameter("value", ep.Value);

									command.ExecuteNonQuery();
								}
							}
							else
							{
								using (DbCommand command = Connection.CreateCommand(String.Format("use [{0}]; exec sp_addextendedproperty @name, @value;", EscapeName(database))))
								{
									command.AddParameter("db", database);
									command.AddParameter("name", ep.Name);
									command.AddParameter("value", ep.Value);

									command.ExecuteNonQuery();
								}
							}
						}
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				throw new Exception("Es ist ein Fehler beim Speichern der Einstellungen aufgetreten.", ex);
			}
		} // proc Save
	} // class ExtendedPropertiesCollection

	#endregion
}
