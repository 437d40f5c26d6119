/*
 * Wraps stored procedures and SQL queries on the Core and Module databases behind static helpers
 * over a DBCon connection, most of them callable as extension methods. A file is uploaded in three
 * phases: FileStoreBegin opens it, FileStore receives it in chunks of up to 4096 bytes, and
 * FileStoreEnd either completes it or cancels it. Downloads go the other way through
 * FileLoadStream, a forward-only stream that pulls one block per result row of FileLoad. The
 * remaining helpers read configuration values, module versions, paths, licences and backup status,
 * and each one creates and disposes its own command.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using RaldaRix.Admin.Properties;
using System.Runtime.InteropServices;

namespace RaldaRix.Admin
{
	public static class CoreDB
	{
		/// <summary>
		/// Copies exactly iLength bytes from src into the stored file sDestFileName and moves oBar
		/// through the range iProgressStart to iProgressStart + iProgressLength. FileStoreBegin
		/// runs outside the try block, so if it fails, no cancelling FileStoreEnd call follows.
		/// </summary>
		public static void FileUpload(Stream src, DBCon oCon, string sDestFileName, long iLength, ProgressBarProxy oBar, int iProgressStart, int iProgressLength)
		{
			using (DbCommand cmd = oCon.CreateProcedure("Core.dbo.FileStoreBegin"))
			{
				oCon.AddParameter(cmd, "@sFileName", DbType.String, 4000, ParameterDirection.Input, sDestFileName);

				cmd.ExecuteNonQuery();
			}

			using (DbCommand cmd = oCon.CreateProcedure("Core.dbo.FileStore"))
			{
				try
				{
					long iPosition = 0;  // Temporärer Positionszeiger

					int iRead;
					// One buffer is reused for every chunk. The same array is bound once as
					// @bData, and @iLength carries the number of valid bytes it holds for the
					// current call.
					byte[] bBuf = new byte[4096];
					oCon.AddParameter(cmd, "@sFileName", DbType.String, 4000, ParameterDirection.Input, sDestFileName);
					oCon.AddParameter(cmd, "@bData", DbType.Binary, bBuf.Length, ParameterDirection.Input, bBuf);
					DbParameter param = oCon.AddParameter(cmd, "@iLength", DbType.Int32, 0, ParameterDirection.Input, null);

					// If the source stream ends early, Read returns 0 and the upload is cancelled
					// through the error path. A length of 0 sends no chunk and goes straight to
					// FileStoreEnd.
					while (iPosition < iLength)
					{
						// Reads at most the bytes still owed. With iLength 10000 the chunks are
						// 4096, 4096 and 1808 bytes, so the last call to FileStore sends @iLength
						// 1808.
						param.Value = iRead = src.Read(bBuf, 0, (int)Math.Min(bBuf.Length, iLength - iPosition));
						if (iRead == 0)
							throw new EndOfStreamException();
						iPosition += iRead;
						if (oBar != null && iProgressLength > 0)
							oBar.Position = iProgressStart + (int)(iPosition * iProgressLength / iLength);
						cmd.ExecuteNonQuery();
					}
					// Any failure in this call is also caught below, and the file is then ended a
					// second time with the cancel flag set.
					FileStoreEnd(oCon, sDestFileName, false);
				}
				catch (Exception e)
				{
					// Errors raised while cancelling are only logged, so the caller always
					// receives the original error e wrapped in the TwException.
					try
					{
						FileStoreEnd(oCon, sDestFileName, true);
					}
					catch (Exception e2) 
					{
						Global.Log.PushColor(LogColor.Red).WriteLine(ExceptionStuff.GetMessageString(e2)).PopColor();
					}
					throw new TwException(false, e, "Dateiupload ist fehlgeschlagen.");
				}
			}
		} // proc FileUpload

		/// <summary>
		/// Closes the upload started by FileStoreBegin. A lCancel of true tells the procedure to
		/// cancel the file instead of completing it.
		/// </summary>
		private static void FileStoreEnd(DBCon oCon, string sDestFileName, bool lCancel)
		{
			using (DbCommand cmd = oCon.CreateProcedure("Core.dbo.FileStoreEnd"))
			{
				oCon.AddParameter(cmd, "@sFileName", DbType.String, 4000, ParameterDirection.Input, sDestFileName);
				oCon.AddParameter(cmd, "@lCancel", DbType.Boolean, 0, ParameterDirection.Input, lCancel);

				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// A read-only, forward-only stream over the rows of Core.dbo.FileLoad. In each row, column
		/// 0 holds the block length and column 1 holds the block bytes. The command and reader stay
		/// open until the stream is disposed, so callers must dispose it.
		/// </summary>
		private class FileLoadStream : Stream
		{
			public FileLoadStream(DBCon oCon, string sFileName)
			{
				// Length comes from a separate FileLength call made before the reader opens, not
				// from adding up the blocks.
				this.iTotalLength = CoreDB.FileLength(oCon, sFileName);
				this.cmd = oCon.CreateProcedure("Core.dbo.FileLoad");

				oCon.AddParameter(cmd, "@sFileName", DbType.String, 4000, ParameterDirection.Input, sFileName);

				this.r = cmd.ExecuteReader();
			} // ctor

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					// The reader is released before the command that produced it.
					Procs.FreeAndNil(ref r);
					Procs.FreeAndNil(ref cmd);
				}
				base.Dispose(disposing);
			}

			#region -- Zugriffe -------------------------------------------------------------

			public override void Flush()
			{
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotImplementedException();
			}

			public override void SetLength(long value)
			{
				throw new NotImplementedException();
			}

			/// <summary>
			/// Moves to the next row and loads its block into bBuf. The buffer only grows and is
			/// never shrunk, so bytes past iLength may be stale. The method returns false once the
			/// rows run out.
			/// </summary>
			bool ReadNextBlock()
			{
				if (r.Read())
				{
					iPosition = 0;
					iLength = r.GetInt32(0);
					if (bBuf == null || bBuf.Length < iLength)
						bBuf = new byte[iLength];
					r.GetBytes(1, 0, bBuf, 0, iLength);
					return true;
				}
				else
					return false;
			}

			/// <summary>
			/// Fills up to count bytes and crosses block boundaries as needed. It returns fewer
			/// bytes only when the rows are exhausted, and 0 at the end. Both iLength and iPosition
			/// start at 0, so the first call loads the first block.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count)
			{
				int iResult = 0;

				while (iResult < count)
				{
					// Datenblock komplett gelesen -> die nächsten Daten lesen
					if (iPosition >= iLength && !ReadNextBlock())
						break;

					// Die Daten kopieren
					int iCount = Math.Min(count - iResult, iLength - iPosition);
					// If a caller asks for 1000 bytes of a 4096-byte block, 1000 bytes are copied
					// and the remaining 3096 are served by the next call.
					Array.Copy(bBuf, iPosition, buffer, offset + iResult, iCount);

					iPosition += iCount;
					iTotalPosition += iCount;

					iResult += iCount;
				}
				return iResult;
			} // fnc Read

			public override void Write(byte[] buffer, int offset, int count)
			{
				throw new NotImplementedException();
			}

			public override bool CanRead
			{
				get { return true; }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override long Length
			{
				get { return this.iTotalLength; }
			}

			public override long Position
			{
				get { return this.iTotalPosition; }
				set { throw new NotImplementedException(); }
			}

			#endregion
			// -- Field ------------------------------------------------------------

			DbCommand cmd;
			/// <summary>
			/// The reader is positioned on the current block's row, and ReadNextBlock advances it.
			/// </summary>
			DbDataReader r;

			/// <summary>
			/// The total file size reported by Length. iTotalPosition counts the bytes handed out
			/// so far and serves as Position.
			/// </summary>
			long iTotalLength;
			long iTotalPosition = 0;

			/// <summary>
			/// The valid byte count of the current block, and the read offset within it.
			/// </summary>
			int iLength;
			int iPosition;
			byte[] bBuf;

		}  // class FileLoadStream

		/// <summary>
		/// Returns the procedure's return value. Any exception, including a missing procedure or a
		/// null return, yields false instead of propagating.
		/// </summary>
		public static bool ModulInstalled(DBCon oCon, Guid guidModulID)
		{
			try
			{
				using (DbCommand cmd = oCon.CreateProcedure("Module.dbo.ModulInstalled"))
				{
					oCon.AddParameter(cmd, "@guidID", DbType.Guid, 0, ParameterDirection.Input, guidModulID);
					DbParameter param = oCon.AddParameter(cmd, "@RETURN_VALUE", DbType.Boolean, 0, ParameterDirection.ReturnValue, null);

					cmd.ExecuteNonQuery();

					return (bool)param.Value;
				}
			}
			catch (Exception)
			{
				return false;
			}
		} // func ModulInstalled

		/// <summary>
		/// Convert.ToBoolean turns any count other than 0 into true. Connection or query errors
		/// yield false.
		/// </summary>
		public static bool ExistsDatabase(DBCon oCon, string databaseName)
		{
			try
			{
			    using (DbCommand cmd = oCon.CreateCommand("select count(*) from sys.databases where name = @Name;"))
			    {
			        oCon.AddParameter(cmd, "@Name", DbType.String, 0, ParameterDirection.Input, databaseName);

			        return Convert.ToBoolean(cmd.ExecuteScalar());
			    }
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// These are compared by GetSystemModuleName and ModulExtraPath.
		/// </summary>
		public static readonly Guid guidCore = new Guid("C5795E08-364A-4291-A8F7-BC04A0EEB6A7");
		public static readonly Guid guidModule = new Guid("5E9D3E1C-ABDA-4A3A-A878-395C4BF8BFA4");
		public static readonly Guid guidDistributeClients = new Guid("3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35");
		public static readonly Guid guidIvoris = new Guid("616EDA4E-D3FA-4971-92DE-6F3EA707963C");

		/// <summary>
		/// Takes the row with the highest Id for the module. The result is null when no row exists
		/// or Nummer is not a string.
		/// </summary>
		public static string ModulVersion(DBCon oCon, Guid guidModulID)
		{
			using (DbCommand cmd = oCon.CreateCommand("select top 1 Nummer from Module.dbo.Version where ModulID = @guidModulID order by Id desc"))
			{
				oCon.AddParameter(cmd, "@guidModulID", guidModulID);
				return cmd.ExecuteScalar() as string;
			}
		} // func ModulVersion

		/// <summary>
		/// Also takes the row with the highest Id. The cast needs a row whose ScriptVersion is a
		/// non-null int.
		/// </summary>
		public static int ModulScriptVersion(DBCon oCon, Guid guidModulID)
		{
			using (DbCommand cmd = oCon.CreateCommand("select top 1 ScriptVersion from Module.dbo.Version where ModulID = @guidModulID order by Id desc"))
			{
				oCon.AddParameter(cmd, "@guidModulID", guidModulID);
				return (int)cmd.ExecuteScalar();
			}
		} // func ModulScriptVersion

		public static string ModulExtraPath(this DBCon oCon, Guid guidModulID, string sSection)
		{
			return ModulExtraPath(oCon, guidModulID, sSection, null);
		}

		/// <summary>
		/// For guidDistributeClients with a non-empty DataPath, the path is built locally and
		/// sSection is ignored. A DataPath of D:\Data with sName x gives
		/// D:\Data\3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35\x. All other cases ask
		/// Module.dbo.ModulExtraPath.
		/// </summary>
		public static string ModulExtraPath(this DBCon oCon, Guid guidModulID, string sSection, string sName)
		{
			if (guidModulID.Equals(CoreDB.guidDistributeClients))
			{
				string _dataPath = GetConfigStr(oCon, "DataPath");
				if (!String.IsNullOrEmpty(_dataPath))
				{
					_dataPath = Path.Combine(_dataPath, "3DE74ADF-3B11-4A77-A0E0-1C2132DD7E35");
					if (!String.IsNullOrEmpty(sName))
						_dataPath = Path.Combine(_dataPath, sName);
					return _dataPath;
				}
			}

			using (DbCommand cmd = oCon.CreateProcedure("Module.dbo.ModulExtraPath"))
			{
				oCon.AddParameter(cmd, "@guidModulID", DbType.Guid, 0, ParameterDirection.Input, guidModulID);
				oCon.AddParameter(cmd, "@sSection", DbType.String, 20, ParameterDirection.Input, sSection);
				// @sName is only sent when sName is non-empty, so the procedure's own default
				// applies otherwise.
				if (!String.IsNullOrEmpty(sName))
					oCon.AddParameter(cmd, "@sName", DbType.String, 256, ParameterDirection.Input, sName);

				var param = oCon.AddParameter(cmd, "@sFullPath", DbType.String, 1024, ParameterDirection.Output, null);

				cmd.ExecuteNonQuery();

				return (string)param.Value;
			}
		}

		// Prüft, ob ein Verbindung herstellbar ist oder nicht
		public static bool CanConnect(this DBCon oCon)
		{
			// Unlike ModulInstalled, this does not catch exceptions, so a connection failure
			// propagates to the caller.
			using (DbCommand cmd = oCon.CreateProcedure("Core.dbo.CanConnect"))
			{
				DbParameter param = oCon.AddParameter(cmd, "@RETURN_VALUE", DbType.Boolean, 0, ParameterDirection.ReturnValue, null);

				cmd.ExecuteNonQuery();
				return (bool)param.Value;
			}
		}

		/// <summary>
		/// Returns a display name for the three system modules and falls back to the GUID text for
		/// any other module.
		/// </summary>
		public static string GetSystemModuleName(Guid guid)
		{
			if (guid.Equals(CoreDB.guidDistributeClients))
				return Resources.DistributeClients;
			else if (guid.Equals(guidModule))
				return "Produktverwaltung";
			else if (guid.Equals(guidCore))
				return "Kernkomponenten";
			else
				return guid.ToString();
		} // func GetSystemModuleName

		/// <summary>
		/// Reads the value of the return-value parameter as a string. A database null becomes an
		/// empty string through DBNull.ToString.
		/// </summary>
		public static string GetConfigStr(this DBCon oCon, string sPropertyName)
		{
			using (DbCommand cmd = oCon.CreateProcedure("Core.dbo.GetConfigStr"))
			{
				oCon.AddParameter(cmd, "@sID", sPropertyName);

				DbParameter param = oCon.AddParameter(cmd, DbType.String, ParameterDirection.ReturnValue, null);

				cmd.ExecuteNonQuery();

				return param.Value.ToString(); 
			}
		}

		public static void SetConfig(this DBCon con, string popertyName, string value)
		{
			using (DbCommand cmd = con.CreateProcedure("Core.dbo.ConfigSet"))
			{
				con.AddParameter(cmd, "@sID", DbType.String, 1024, ParameterDirection.Input, popertyName);
				con.AddParameter(cmd, "@sValue", DbType.String, 1024, ParameterDirection.Input, value);

				cmd.ExecuteNonQuery(); 
			}
		}

		/// <summary>
		/// Reports the procedure's return value, which is cast to bool.
		/// </summary>
		public static bool FileExists(this DBCon oCon, string sFileName)
		{
			using (DbCommand cmd = oCon.CreateProcedure("Core.dbo.FileExists"))
			{
				oCon.AddParameter(cmd, "@sFileName", DbType.String, 4000, ParameterDirection.Input, sFileName);
				DbParameter param = oCon.AddParameter(cmd, "@RETURN_VALUE", DbType.Boolean, 0, ParameterDirection.ReturnValue, null);

				cmd.ExecuteNonQuery();

				return (bool)param.Value;
			}
		}

		/// <summary>
		/// The procedure's return value is cast to long. FileLoadStream uses it for Length.
		/// </summary>
		public static long FileLength(this DBCon oCon, string sFileName)
		{
			using (DbCommand cmd = oCon.CreateProcedure("Core.dbo.FileLength"))
			{
				oCon.AddParameter(cmd, "@sFileName", DbType.String, 4000, ParameterDirection.Input, sFileName);
				DbParameter param = oCon.AddParameter(cmd, "@RETURN_VALUE", DbType.Int64, 0, ParameterDirection.ReturnValue, null);

				cmd.ExecuteNonQuery();

				return (long)param.Value;
			}
		}

		/// <summary>Ende der letzten fehlerfreien vollständigen Sicherung (Core.dbo.Backups), null ohne eine.</summary>
		public static DateTime? GetLastBackupSuccess(this DBCon oCon)
		{
			// Selects the newest successful full backup by Start time and returns its Finish time.
			using (DbCommand cmd = oCon.CreateCommand("select top 1 Finish from Core.dbo.Backups where Type = 'B' and Finish is not null and Error is null order by Start desc"))
			using (DbDataReader dbr = cmd.ExecuteReader(CommandBehavior.SingleRow))
				return dbr.Read() ? dbr.GetDateTime(0) : (DateTime?)null;
		} // func GetLastBackupSuccess

		/// <summary>
		/// The caller owns the returned stream and must dispose it to close the reader and command.
		/// </summary>
		public static Stream FileLoad(this DBCon oCon, string sFileName)
		{
			return new FileLoadStream(oCon, sFileName);
		} // func FileLoad

		public static DataTable DirectoryList(this DBCon oCon, string sPath)
		{
			return DirectoryList(oCon, sPath, false);
		}

		/// <summary>
		/// The DataTable is fully loaded before the reader is closed. Its columns are whatever the
		/// procedure returns.
		/// </summary>
		public static DataTable DirectoryList(this DBCon oCon, string sPath, bool recursive)
		{
			using (DbCommand cmd = oCon.CreateProcedure("Core.dbo.DirectoryList"))
			{
				DataTable dt = new DataTable();

				oCon.AddParameter(cmd, "@sDirectoryPath", DbType.String, 4000, ParameterDirection.Input, sPath);
				oCon.AddParameter(cmd, "@lRecursive", DbType.Boolean, 0, ParameterDirection.Input, recursive);

				using (DbDataReader r = cmd.ExecuteReader())
				{
					dt.Load(r);
				}

				return dt;
			}
		} // func DirectoryList

		/// <summary>
		/// Only the first matching row is read. When no row matches, the method returns null and
		/// LizenzNehmer stays the empty string.
		/// </summary>
		public static byte[] LicenseInformation(RaldaRix.Core.Data.DBCon oCon, Guid guidModulID, out string LizenzNehmer)
		{
			byte[] lizenz = null;
			LizenzNehmer = String.Empty;
			using (DbCommand cmd = oCon.CreateCommand("select LizenzNehmer, Lizenz from Module.dbo.Lizenz where ModulID = @guidModulID"))
			{
				oCon.AddParameter(cmd, "@guidModulID", guidModulID);

				using (DbDataReader r = cmd.ExecuteReader())
				{
					if (r.Read())
					{
						LizenzNehmer = r.GetString(0);
						lizenz = (byte[])r.GetValue(1);
					}
				}
			}
			return lizenz;
		}

		/// <summary>
		/// Tries an update first and falls back to an insert when no row was changed. The update
		/// leaves the Typ of an existing row as it is. iTyp is only written when a new row is
		/// inserted.
		/// </summary>
		public static bool SetLicenseInformation(RaldaRix.Core.Data.DBCon oCon, Guid guidModulID, string lizenzNehmer, byte[] lizenzInfo, int iTyp)
		{
			using (DbCommand cmd = oCon.CreateCommand("update Module.dbo.Lizenz set LizenzNehmer = @lizenzNehmer, Lizenz = @lizenzInfo where ModulID = @guidModulID"))
			{
				oCon.AddParameter(cmd, "@guidModulID", guidModulID);
				oCon.AddParameter(cmd, "@lizenzNehmer", lizenzNehmer);
				oCon.AddParameter(cmd, "@lizenzInfo", lizenzInfo);
				cmd.AddParameter("@typ", iTyp);

				int iResult = cmd.ExecuteNonQuery();
				
				// Datensatz existiert nicht, dann müssen wir ihn anlegen
				if (iResult <= 0)
				{
				    // Reuses the same command, so all four parameters, including @typ, carry over
				    // to the insert.
				    cmd.CommandText = "insert into Module.dbo.Lizenz (ModulID, LizenzNehmer, Lizenz, Typ) values (@guidModulID, @lizenzNehmer, @lizenzInfo, @typ)";
                     return cmd.ExecuteNonQuery() > 0;
				}

                // Reached when the update changed at least one row.
                return true;
			}
		}

		public static bool BackupByCustomer(RaldaRix.Core.Data.DBCon oCon)
		{
			// A value of true in any letter case enables backup by customer. Any other value gives
			// false.
			string val = GetConfigStr(oCon, "BackupByCustomer");
            if (val == null)
                return false;

            return val.Equals("true", StringComparison.CurrentCultureIgnoreCase);
        }
	} // class CoreDB
}
