using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace RaldaRix.Core.Stuff
{
	#region -- class Procs ------------------------------------------------------------

	/// <summary>Allgemeine Hilfsfunktionen (Objekte, Streams, Bytes, System).</summary>
	public static class Procs
	{
		#region -- FreeAndNil ---------------------------------------------------------

		/// <summary>Gibt das Objekt frei (falls IDisposable) und setzt die Variable auf null.</summary>
		public static void FreeAndNil<T>(ref T o)
			where T : class
		{
			// The variable is cleared before Dispose, so a throwing Dispose does not leave a
			// half-disposed object behind in it.
			T oTmp = o;
			o = null;
			IDisposable d = oTmp as IDisposable;
			if (d != null)
				d.Dispose();
		} // proc FreeAndNil

		#endregion

		#region -- Streams/Bytes ------------------------------------------------------

		/// <summary>Kopiert den Rest des Quell-Streams.</summary>
		public static void CopyStream(Stream src, Stream dst, int iBufferSize)
		{
			byte[] bBuffer = new byte[iBufferSize];
			int iRead;
			while ((iRead = src.Read(bBuffer, 0, bBuffer.Length)) > 0)
				dst.Write(bBuffer, 0, iRead);
		} // proc CopyStream

		/// <summary>Kopiert genau iLength Bytes; endet die Quelle früher, gibt es eine EndOfStreamException.</summary>
		public static void CopyStream(Stream src, Stream dst, long iLength, int iBufferSize)
		{
			byte[] bBuffer = new byte[iBufferSize];
			while (iLength > 0)
			{
				int iRead = src.Read(bBuffer, 0, (int)Math.Min(bBuffer.Length, iLength));
				if (iRead <= 0)
					throw new EndOfStreamException(String.Format("Stream endet {0} Bytes zu früh.", iLength));
				dst.Write(bBuffer, 0, iRead);
				iLength -= iRead;
			}
		} // proc CopyStream

		public static string BytesToHex(byte[] bData)
		{
			return BytesToHex(bData, 0, bData.Length);
		} // func BytesToHex

		/// <summary>Hex-Darstellung (Großbuchstaben, ohne Trenner), z.B. 0A1B.</summary>
		public static string BytesToHex(byte[] bData, int iOffset, int iLength)
		{
			StringBuilder sb = new StringBuilder(iLength * 2);
			for (int i = iOffset; i < iOffset + iLength; i++)
				sb.Append(bData[i].ToString("X2"));
			return sb.ToString();
		} // func BytesToHex

		/// <summary>Vergleicht zwei Byte-Arrays inhaltlich (zwei null gelten als gleich).</summary>
		public static bool CompareBytes(byte[] b1, byte[] b2)
		{
			if (b1 == null || b2 == null)
				return b1 == b2;
			if (b1.Length != b2.Length)
				return false;
			for (int i = 0; i < b1.Length; i++)
			{
				if (b1[i] != b2[i])
					return false;
			}
			return true;
		} // func CompareBytes

		private static readonly string[] asSizeUnits = new string[] { "Bytes", "KB", "MB", "GB", "TB" };

		/// <summary>Dateigröße lesbar, z.B. "512 Bytes", "1,5 MB" (Basis 1024).</summary>
		public static string FormatFileSize(long iSize)
		{
			double dSize = iSize;
			int iUnit = 0;
			while (Math.Abs(dSize) >= 1024 && iUnit < asSizeUnits.Length - 1)
			{
				dSize /= 1024;
				iUnit++;
			}
			return (iUnit == 0 ? iSize.ToString("N0") : dSize.ToString(dSize < 10 ? "N1" : "N0")) + " " + asSizeUnits[iUnit];
		} // func FormatFileSize

		#endregion

		#region -- Services/Assemblies/Net --------------------------------------------

		/// <summary>Fragt einen Dienst typisiert ab.</summary>
		/// <param name="sp">Dienstanbieter (darf null sein).</param>
		/// <param name="lThrowException"><c>true</c>: fehlt der Dienst, wird eine Exception ausgelöst.</param>
		public static T GetService<T>(this IServiceProvider sp, bool lThrowException = false)
			where T : class
		{
			T ret = sp == null ? null : sp.GetService(typeof(T)) as T;
			if (ret == null && lThrowException)
				throw new InvalidOperationException(String.Format("Dienst '{0}' wurde nicht gefunden.", typeof(T).FullName));
			return ret;
		} // func GetService

		/// <summary>Sucht unter den geladenen Assemblies nach Namen ("x" oder Dateiname "x.dll").</summary>
		public static Assembly FindLoadedAssembly(string sName)
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (String.Compare(asm.GetName().Name, sName, StringComparison.OrdinalIgnoreCase) == 0)
					return asm;
				if (!asm.IsDynamic && !String.IsNullOrEmpty(asm.Location)
					&& String.Compare(Path.GetFileName(asm.Location), sName, StringComparison.OrdinalIgnoreCase) == 0)
					return asm;
			}
			return null;
		} // func FindLoadedAssembly

		/// <summary>Erster freier TCP-Port ab iStartPort (geprüft durch Binden).</summary>
		public static ushort GetFreeTcpPort(int iStartPort)
		{
			for (int iPort = iStartPort; iPort <= UInt16.MaxValue; iPort++)
			{
				TcpListener l = new TcpListener(IPAddress.Any, iPort);
				try
				{
					l.Start();
					return (ushort)iPort;
				}
				catch (SocketException)
				{
				}
				finally
				{
					l.Stop();
				}
			}
			throw new InvalidOperationException(String.Format("Kein freier TCP-Port ab {0} gefunden.", iStartPort));
		} // func GetFreeTcpPort

		#endregion

		#region -- System -------------------------------------------------------------

		private static bool IsWindowsNT(int iMajor, int iMinor)
		{
			OperatingSystem os = Environment.OSVersion;
			return os.Platform == PlatformID.Win32NT && os.Version >= new Version(iMajor, iMinor);
		} // func IsWindowsNT

		public static bool Is64BitWindows { get { return Environment.Is64BitOperatingSystem; } }
		/// <summary>Windows Vista (NT 6.0) oder neuer; für die Vista-Optik der Steuerelemente.</summary>
		public static bool IsVistaorHigher { get { return IsWindowsNT(6, 0); } }
		public static bool IsWinVista { get { return IsVistaorHigher; } }
		public static bool IsWinXPorHigher { get { return IsWindowsNT(5, 1); } }

		/// <summary>Läuft der Prozess mit Administratorrechten?</summary>
		public static bool IsAdministrator()
		{
			using (WindowsIdentity id = WindowsIdentity.GetCurrent())
				return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
		} // func IsAdministrator

		public static char NumberDecimalSep { get { return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]; } }
		public static char NumberGroupSep { get { return CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator[0]; } }

		/// <summary>
		/// Setzt die Oberflächensprache des aktuellen Threads (und aller neuen Threads) auf Deutsch,
		/// die Sprache der Programmtexte. Eine deutsche Benutzerkultur (de-AT, de-CH, ...) bleibt.
		/// </summary>
		public static void SetLanguage()
		{
			CultureInfo ci = CultureInfo.CurrentCulture;
			if (ci.TwoLetterISOLanguageName != "de")
				ci = CultureInfo.GetCultureInfo("de-DE");

			Thread.CurrentThread.CurrentUICulture = ci;
			CultureInfo.DefaultThreadCurrentUICulture = ci;
		} // proc SetLanguage

		#endregion
	} // class Procs

	#endregion
}
