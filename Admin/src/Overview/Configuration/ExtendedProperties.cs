/*
 * Reads and writes the database-level extended properties of every non-system database reachable
 * through one connection. Load first fills DataBases from sysdatabases, then adds one
 * ExtendedProperty for each class-0 property of each listed database. Callers read or create
 * entries through the two-key indexer, change Value or set Delete, and then call Save, which adds,
 * updates or drops each entry in its own database. Failures in either step are shown in an
 * exception box and returned as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RaldaRix.Core.Data;
using ZENVEVO.Controls;

namespace RaldaRix.Admin.Overview.Configuration
{
    /// <summary>
    /// One named property of one database. Delete marks it for removal on the next Save instead of
    /// removing it from the collection.
    /// </summary>
    public class ExtendedProperty
    {
        public ExtendedProperty(string dataBase, string name, string value)
        {
            DataBase = dataBase;
            Name = name;
            Value = value;
            Delete = false;
        }

        public string DataBase
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public bool Delete
        {
            get;
            set;
        }

        /// <summary>
        /// Reads Value as a boolean. Null, empty or text that bool.TryParse rejects all give false,
        /// so "True" gives true but "1" gives false. The setter always stores lowercase "true" or
        /// "false".
        /// </summary>
        public bool ValueAsBool
        {
            get
            {
                if (String.IsNullOrEmpty(Value))
                    return false;
                else
                {
                    bool result = false;
                    bool.TryParse(Value, out result);
                    return result;
                }
            }
            set
            {
                Value = value ? "true" : "false";
            }
        }
    }

    public class ExtendedPropertiesCollection : List<ExtendedProperty>
    {
        public ExtendedPropertiesCollection(DBCon connection)
        {
            Connection = connection;
            DataBases = new List<string>();
        }

        private DBCon Connection
        {
            get;
            set;
        }

        /// <summary>
        /// Names of the databases found by the last Load. Save visits only these databases, so
        /// entries for any other database are never written.
        /// </summary>
        public List<string> DataBases
        {
            get;
            set;
        }

        /// <summary>
        /// Looks up an entry by exact, case-sensitive match on both keys. When none matches, it
        /// adds a new entry with an empty value. Reading a missing property therefore makes Save
        /// write it as an empty string, as long as its database is in DataBases.
        /// </summary>
        public ExtendedProperty this[string database, string name]
        {
            get
            {
                var result = this.FirstOrDefault(p => p.DataBase.Equals(database) && p.Name.Equals(name));
                if (result == null)
                {
                    result = new ExtendedProperty(database, name, "");
                    Add(result);
                }

                return result;
            }
        }

        /// <summary>
        /// Doubles each closing bracket so a name stays inside the [ ] delimiters of the use
        /// statements. For example, a]b becomes a]]b, and use [a]]b] selects the database a]b.
        /// </summary>
        private static string QuoteName(string name)
        {
            return name.Replace("]", "]]");
        }

        public bool Load()
        {
            // Both lists are emptied first. A null connection therefore leaves the collection
            // empty, and a failed load leaves only what was read before the error.
            Clear();
            DataBases.Clear();

            if (Connection == null)
                return false;

            try
            {
                // System databases are excluded by name, so their properties are never loaded or
                // saved.
                using (var cmd = Connection.CreateCommand("use master; select name from sysdatabases where name not in ('master', 'tempdb', 'model', 'msdb')"))
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        DataBases.Add(dr.GetString(0));
                    }
                }

                // Class 0 limits the rows to properties on the database itself. Values are cast to
                // varchar(1024), so longer values come back cut to that length.
                foreach (var db in DataBases)
                    using (var cmd = Connection.CreateCommand(String.Format("use [{0}]; select name, cast(value as varchar(1024)) from sys.extended_properties where [class] = 0;", QuoteName(db))))
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Add(new ExtendedProperty(db, dr.GetString(0), dr.GetString(1)));
                        }
                    }

                return true;
            }
            catch (Exception e)
            {
                PUExceptionBox.Show(new Exception("Es ist ein Fehler beim Laden der Einstellungen aufgetreten.", e));
                return false;
            }
        }

        public bool Save()
        {
            // With no connection there is nothing to write, so this returns success, unlike Load.
            if (Connection == null)
                return true;
            try
            {
                foreach (var database in DataBases)
                {
                    // Database names match here ignoring case, while the indexer matches them
                    // exactly.
                    foreach (var property in this.Where(p => p.DataBase.Equals(database, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        var exists = false;
                        // Existence is checked for each property because the stored procedures
                        // differ: updating needs an existing property, and adding needs a missing
                        // one.
                        using (var cmd = Connection.CreateCommand(String.Format("use [{0}]; select * from sys.extended_properties where [class] = 0 and [Name] = @name;", QuoteName(database))))
                        {
                            cmd.AddParameter("name", property.Name);
                            using (var dr = cmd.ExecuteReader())
                            {
                                if (dr.Read())
                                    exists = true;
                            }
                        }

                        // A deleted entry that does not exist in the database is skipped. Either
                        // way, the entry stays in the collection.
                        if (property.Delete)
                        {
                            if (exists)
                            {
                                using (var cmd = Connection.CreateCommand(String.Format("use [{0}]; exec sp_dropextendedproperty @name;", QuoteName(database))))
                                {
                                    cmd.AddParameter("db", database);
                                    cmd.AddParameter("name", property.Name);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        else
                        {
                            if (exists)
                            {
                                using (var cmd = Connection.CreateCommand(String.Format("use [{0}]; exec sp_updateextendedproperty @name, @value;", QuoteName(database))))
                                {
                                    cmd.AddParameter("db", database);
                                    cmd.AddParameter("name", property.Name);
                                    cmd.AddParameter("value", property.Value);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                using (var cmd = Connection.CreateCommand(String.Format("use [{0}]; exec sp_addextendedproperty @name, @value;", QuoteName(database))))
                                {
                                    cmd.AddParameter("db", database);
                                    cmd.AddParameter("name", property.Name);
                                    cmd.AddParameter("value", property.Value);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // The first failure ends both loops, so the properties after it are not written,
                // and false is returned.
                PUExceptionBox.Show(new Exception("Es ist ein Fehler beim Speichern der Einstellungen aufgetreten.", e));
                return false;
            }
        }
    }
}
