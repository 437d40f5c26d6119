/*
 * Connects a DBCon to PPS2000 data and sends Windows messages to a running PPS2000 window.
 * CheckIsRunning finds the running instance through a named file mapping that holds a PPSConInfo
 * block, and caches its window handle and published connection string in static fields that
 * IsRunning, OpenMask, SendBrowserRefresh and Lock then use. ConnectPPS first tries that published
 * connection string; if there is none, or it fails with a DbException, the LoginForm dialog is
 * shown on the parent's UI thread. Data source settings are read from the ODBC.INI registry keys
 * and copied into the connection's key/value pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RaldaRix.Core.Data;
using System.Runtime.InteropServices;
using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Stuff;
using System.Resources;

namespace RaldaRix.Core.PPS2000
{
	public static class PPSMain
	{
		#region -- Variables --------------------------------------------------------------

		/// <summary>
		/// Cached by CheckIsRunning. While this handle is still a live window, the mapping is not
		/// read again, so sConStr keeps the value read at that time.
		/// </summary>
		private static IntPtr hwndPPS = IntPtr.Zero;
		private static string sConStr = null;
		/// <summary>
		/// Set through StandardProvider; null or empty means the application data setting is used
		/// instead.
		/// </summary>
		private static string sStdProvider = null;
		private const int lcfCalc = 5;
		private const int lcfHochregal = 9;
		private const int lcfFertPlan = 5;

		#endregion

		#region -- DireectMessaging -------------------------------------------------------

		private const int WM_COPYDATA = 0x004A;
		private const int WM_PPS2000BROWSERREFRESH = 0x8005;
		private const int WM_LOCKPPS2000 = 0x07E9;
		private const int WM_PPS_OPENMASK = 0x812C;

		private const int ppsmInfoCenterWA = 0xC558;

		/// <summary>
		/// The layout must match the shared block written by the running program: a 32-bit size, a
		/// 32-bit window handle and a fixed 512-character string. CheckIsRunning rejects the block
		/// when dwSize differs from the marshalled size of this struct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct PPSConInfo
		{
			public UInt32 dwSize;
			public Int32 hwndPPS;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=512)]
			public string sConStr;
		}

		/// <summary>
		/// Name of the file mapping in which the running instance publishes its PPSConInfo.
		/// </summary>
		private const string csPPSConInfo = "PPS-87194377-03AE-4327-AB7A-0B66A42957FC";
	
		#endregion

		#region -- LoginDia ---------------------------------------------------------------

		private delegate UInt32 LoginDiaDelegate(IntPtr hwndParent, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sDSN, UInt32 dwBufLen, UInt32 dwCalledFrom);

		/// <summary>
		/// If parent is not an ISynchronizeInvoke, or the call is already on its thread, the dialog
		/// is shown directly. Otherwise Invoke blocks until the dialog closes and returns its
		/// result.
		/// </summary>
		private static bool LoginDiaSync(IWin32Window parent, DBCon con)
		{
			ISynchronizeInvoke si = parent as ISynchronizeInvoke;
			if (si == null || !si.InvokeRequired)
				return LoginDia(parent, con);
			else
				return (bool)si.Invoke(new Func<IWin32Window, DBCon, bool>(LoginDia), new object[] { parent, con });
		}

		/// <summary>
		/// The provider is set before the dialog, so the connection already carries
		/// StandardProvider when LoginForm adds the data source, user and password. The result is
		/// true only when the dialog closes with OK.
		/// </summary>
		private static bool LoginDia(IWin32Window parent, DBCon con)
		{
			ConnectPersistInfoData.FromAppData(AppEnv.Data.Instance, @"PPS2000\ConnectionSettings");
			con.Provider = StandardProvider;

			using (LoginForm lf = new LoginForm(con))
			{
				if (lf.ShowDialog(parent) == DialogResult.OK)
					return true;
				else
					return false;
			}
		}

		#endregion

		#region -- GetSourceList, OpenDataSource ------------------------------------------

		/// <summary>
		/// On 64-bit Windows the Wow6432Node view is tried first and wins if the section exists
		/// there. The result is null when neither view has the section, and the caller must dispose
		/// the key.
		/// </summary>
		private static Microsoft.Win32.RegistryKey OpenODBCini(string sSection)
		{
			if (Procs.Is64BitWindows)
			{
				Microsoft.Win32.RegistryKey rkTest = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\ODBC\ODBC.INI\" + sSection);
				if (rkTest != null)
					return rkTest;
			}
			return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\ODBC\ODBC.INI\" + sSection);
		}

		/// <summary>
		/// Returns null when the data source has no section of its own. The third value is the last
		/// two characters of the name, e.g. "pps2000m01" gives "01"; the only caller passes names
		/// that start with "pps2000m".
		/// </summary>
		private static KeyValueItem GetODBCDataSourceName(string sDSN)
		{
			using (Microsoft.Win32.RegistryKey rk = OpenODBCini(sDSN))
			{
				if (rk == null)
					return null;
				else
				{
					string sDSC = (string)rk.GetValue("Description");
					if (sDSC == null || sDSC == "")
						sDSC = "Kein Name";
					return new KeyValueItem(sDSN, sDSC, sDSN.Substring(sDSN.Length - 2));
				}
			}
		}

		/// <summary>Gibt eine Liste von ODBC Datenquellen von PPS2000m zurück.</summary>
		internal static KeyValueItem[] GetODBCDataSourceNames()
		{
			// The "ODBC Data Sources" key holds one value name per data source. Names are kept by
			// a case-insensitive prefix, sorted by name, and dropped when they have no section. A
			// missing key gives an empty array.
			using (Microsoft.Win32.RegistryKey rk = OpenODBCini("ODBC Data Sources"))
			{
				if (rk != null)
				{
					return
						(from n in rk.GetValueNames() where n.StartsWith("pps2000m", StringComparison.OrdinalIgnoreCase) orderby n
						 select GetODBCDataSourceName(n))
						 .Where(r => r != null)
						 .ToArray();
				}
				else
					return new KeyValueItem[0];
			}
		}

		// Kopiert die Daten aus DSN in die Verbindungseigenschaften
		internal static bool CopyODBCDataSourceToConnection(string sDataSourceName, DBCon con)
		{
			using (Microsoft.Win32.RegistryKey rk = OpenODBCini(sDataSourceName))
			{
				if (rk == null)
					return false;

				string[] sa = rk.GetValueNames();

				for (int a = 0; a < sa.Length; a++)
				{
					// Driver-level values are never copied. The match here is exact and
					// case-sensitive.
					if (sa[a] == "AutoStop" ||
						sa[a] == "Debug" ||
						sa[a] == "Description" ||
						sa[a] == "Driver" ||
						sa[a] == "DisableMultiRowFetch")
						continue;

					// Any value that cannot be read or stored is skipped, and the loop goes on
					// with the next one.
					try
					{						
						// User and password values from the data source are copied only when the
						// connection does not already have that key, so credentials already on the
						// connection take precedence.
						if (String.Compare(sa[a], "PWD", true) == 0 ||
							String.Compare(sa[a], "UID", true) == 0 ||
							String.Compare(sa[a], "Password", true) == 0 ||
							String.Compare(sa[a], "UserId", true) == 0)
						{
							if (!con.ConnectionStringObject.ContainsKey(sa[a]))
								con.ConnectionStringObject[sa[a]] = rk.GetValue(sa[a]).ToString();
						}
						else
							con.ConnectionStringObject[sa[a]] = rk.GetValue(sa[a]).ToString();
					}
					catch (Exception) { }
				} // for
				// After its settings have been copied in as individual keys, DataSourceName is
				// removed. The method returns true even if some values were skipped.
				con.ConnectionStringObject.Remove("DataSourceName");
				return true;
			}
		} // func CopyODBCDataSourceToConnection

		#endregion

		#region -- Connection Methode - Externe System Verbindungen -----------------------

		#region -- CheckIsRunning ---------------------------------------------------------

		private static bool CheckIsRunning()
		{
			// Fast path: the cached handle still names a window, so the shared memory is not
			// opened again.
			if (hwndPPS != IntPtr.Zero && UnsafeNativeMethods.IsWindow(hwndPPS))
				return true;

			// If no mapping exists, the result is false and the cached fields are left as they
			// were.
			IntPtr fm = UnsafeNativeMethods.OpenFileMapping((uint)NativeMethods.FileMapAccess.FileMapRead, false, csPPSConInfo);
			if (fm == IntPtr.Zero)
				return false;
			try
			{
				IntPtr pConInfo = UnsafeNativeMethods.MapViewOfFile(fm, NativeMethods.FileMapAccess.FileMapRead, 0, 0, (uint)Marshal.SizeOf(typeof(PPSConInfo)));
				try
				{
					PPSConInfo ci = (PPSConInfo)Marshal.PtrToStructure(pConInfo, typeof(PPSConInfo));
					// A size mismatch means the block does not have this layout. The exception is
					// thrown inside the finally blocks, so the view and the handle are still
					// released.
					if (ci.dwSize != Marshal.SizeOf(typeof(PPSConInfo)))
						throw new ArgumentException("ConInfo-Struktur ist ungültig.");

					hwndPPS = new IntPtr(ci.hwndPPS);
					// A null string from the block is stored as empty, which ConnectPPS(parent)
					// treats as "no published connection string".
					sConStr = !String.IsNullOrEmpty(ci.sConStr) ? ci.sConStr : String.Empty;
					return true;
				}
				finally
				{
					UnsafeNativeMethods.UnmapViewOfFile(pConInfo);
				}
			}
			finally
			{
				UnsafeNativeMethods.CloseHandle(fm);
			}
		}

		#endregion

		#region -- OpenMask ---------------------------------------------------------------

		/// <summary>
		/// The payload is the 4-byte mask id in machine byte order, followed by sData in the
		/// default ANSI code page with no terminator; e.g. sData "12345" gives 9 bytes. SendMessage
		/// returns only after the target has handled the message, so the buffers can be freed in
		/// finally.
		/// </summary>
		private static void OpenMask(IntPtr hwndParent, int iMaskID, string sData)
		{
			// Reading IsRunning also refreshes hwndPPS before it is used as the target.
			if (!IsRunning)
				throw new ArgumentException("PPS läuft nicht.");

			IntPtr lpszTmp = IntPtr.Zero;
			IntPtr ptrCDS = IntPtr.Zero;
			try
			{
				byte[] buf = Encoding.Default.GetBytes(sData);
				byte[] bData = new byte[4 + buf.Length];

				lpszTmp = Marshal.AllocHGlobal(bData.Length);

				Array.Copy(BitConverter.GetBytes(iMaskID), bData, 4);
				Array.Copy(buf, 0, bData, 4, buf.Length);
				Marshal.Copy(bData, 0, lpszTmp, bData.Length);

				NativeMethods.COPYDATASTRUCT cds = new NativeMethods.COPYDATASTRUCT();
				cds.cbData = Marshal.SizeOf(typeof(Int32)) + sData.Length;
				cds.dwData = (IntPtr)WM_PPS_OPENMASK;
				cds.lpData = lpszTmp;

				ptrCDS = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
				Marshal.StructureToPtr(cds, ptrCDS, false);

				UnsafeNativeMethods.SendMessage(hwndPPS, WM_COPYDATA, hwndParent, ptrCDS);
			}
			finally
			{
				if (lpszTmp != IntPtr.Zero)
					Marshal.FreeHGlobal(lpszTmp);
				if (ptrCDS != IntPtr.Zero)
					Marshal.FreeHGlobal(ptrCDS);
			}
		}

		#endregion

		#region -- Connect... -------------------------------------------------------------

		#region -- ConnectPPS -------------------------------------------------------------

		/// <summary>
		/// A string that starts with "Prov" is used unchanged. Any other string is treated as
		/// ODBC-style: driver-related attributes are stripped and StandardProvider is put in front.
		/// </summary>
		public static void ConnectPPS(this DBCon con, string sConStr)
		{
			int iPwd;

			// make connection string
			if (sConStr.StartsWith("Prov", StringComparison.OrdinalIgnoreCase))
				con.ConnectionString = sConStr;
			else
			{
				// add password information to Connection
				iPwd = sConStr.IndexOf("");
				if ((iPwd >= 3 && String.Compare(sConStr.Substring(iPwd - 3, 3), "pwd", true) == 0) || 
					(iPwd >= 8 && String.Compare(sConStr.Substring(iPwd - 8, 8), "password", true) == 0))
					sConStr = "PPS2000=true;" + sConStr.Remove(iPwd + 1, 8);

				// Remove connection Attributes
				sConStr = RemoveConnectionAttribute(sConStr, "Driver");
				sConStr = RemoveConnectionAttribute(sConStr, "DRV");
				sConStr = RemoveConnectionAttribute(sConStr, "Debug");
				sConStr = RemoveConnectionAttribute(sConStr, "AutoStop");

				// set connection Attributes
				con.ConnectionString = "Provider=" + StandardProvider + ";" + sConStr;
			}

			// read odbc params
			object oDataSourceName;
			// The result of the copy is ignored, so Connect is still attempted when the named data
			// source has no registry section.
			if (con.ConnectionStringObject.TryGetValue("DataSourceName", out oDataSourceName))
				CopyODBCDataSourceToConnection((string)oDataSourceName, con);

			// connect
			con.Connect();
		}

		/// <summary>
		/// Removes the first "attribute=" match up to and including the next ';', or to the end of
		/// the string when no ';' follows; e.g. "DSN=x;Driver=y;UID=z" with "Driver" gives
		/// "DSN=x;UID=z".
		/// </summary>
		private static string RemoveConnectionAttribute(string sConStr, string sAttribute)
		{
			int idx = sConStr.IndexOf(sAttribute + "=", StringComparison.OrdinalIgnoreCase);
			if (idx >= 0)
			{
				int iIndexOfDelimiter = sConStr.IndexOf(';', idx);
				if (iIndexOfDelimiter == -1)
					iIndexOfDelimiter = sConStr.Length - 1;
				sConStr = sConStr.Remove(idx, iIndexOfDelimiter - idx + 1);
			}
			return sConStr;
		}

		#endregion

		#region -- ConnectPPS -------------------------------------------------------------

		/// <summary>Öffnet die Verbindung zu PPS2000, wenn notwendig, wird ein Loginfenster geöffnet.</summary>
		/// <returns>true, wenn die Verbindung erfolgreich geöffnet wird.</returns>
		public static bool ConnectPPS(this DBCon con, IWin32Window parent)
		{
			// Only a DbException falls back to the login dialog; any other exception from
			// connecting propagates to the caller.
			if (IsRunning && !String.IsNullOrEmpty(sConStr))
			{
				try
				{
					ConnectPPS(con, sConStr);
					return true;
				}
				catch (DbException)
				{
					return LoginDiaSync(parent, con);
				}
			}
			else
				// login if possible
				return LoginDiaSync(parent, con); 
		}
		
		#endregion

		#endregion

		#endregion

		#region -- DayPlanner ----------------------------------------------------------

		/// <summary>Öffnet den Infocenter-Auftrag.</summary>
		public static void OpenInfoCenterWA(IWin32Window oParent, string sWaNr)
		{
			// The parent's handle is passed as the sending window in wParam of WM_COPYDATA.
			OpenMask(oParent.Handle, ppsmInfoCenterWA, sWaNr);
		} // proc OpenInfoCenterWA

		#endregion

		#region -- Share RefreshMessage -----------------------------------------------------

		/// <summary>
		/// Does nothing when no running instance is found.
		/// </summary>
		public static void SendBrowserRefresh()
		{
			if (IsRunning)
				UnsafeNativeMethods.SendMessage(hwndPPS, WM_PPS2000BROWSERREFRESH, IntPtr.Zero, IntPtr.Zero);
		} // proc SendBrowserRefresh

		#endregion

		#region -- Lock PPS -----------------------------------------------------------------

		/// <summary>Sperrt PPS2000.</summary>
		/// <returns>Sperre für PPS2000</returns>
		public static IDisposable Lock()
		{
			// wParam 1 locks and LockPPS later sends 0 to unlock. When PPS2000 is not running, the
			// returned object holds a zero handle, and IsWindow fails for it, so Dispose sends
			// nothing.
			IntPtr hwnd;
			if (IsRunning)
			{
				UnsafeNativeMethods.SendMessage(hwndPPS, WM_LOCKPPS2000, new IntPtr(1), IntPtr.Zero);
				hwnd = hwndPPS;
			}
			else
				hwnd = IntPtr.Zero;
			return new LockPPS(hwnd);
		} // func Lock

		/// <summary>
		/// Each read repeats the check, so every access can reopen the shared memory when the
		/// cached window is gone.
		/// </summary>
		static public bool IsRunning
		{
			get { return CheckIsRunning(); }
		}

		private class LockPPS : IDisposable
		{
			private IntPtr hwnd;

			public LockPPS(IntPtr hwnd)
			{
				this.hwnd = hwnd;
			} // ctor

			~LockPPS()
			{
				Dispose();
			} // dtor
				
			public void Dispose()
			{
				if (UnsafeNativeMethods.IsWindow(hwnd))
					UnsafeNativeMethods.SendMessage(hwnd, WM_LOCKPPS2000, IntPtr.Zero, IntPtr.Zero);
			} // proc Dispose
		} // class LockPPS

		#endregion

		#region -- Properties -----------------------------------------------------------

		public static string StandardProvider
		{
			// A value set through the setter wins over the application data setting; null or empty
			// reads "PPS2000\StdProvider" instead.
			get { return String.IsNullOrEmpty(sStdProvider) ? AppEnv.Data.Values.GetString("PPS2000\\StdProvider") : sStdProvider; }
			set { sStdProvider = value; }
		}

		#endregion
	} // class PPSMain
} // namespace RaldaRix.Core.PPS2000
