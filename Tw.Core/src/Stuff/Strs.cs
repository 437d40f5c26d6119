using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RaldaRix.Core.Stuff
{
	#region -- class Strs -------------------------------------------------------------

	/// <summary>Zeichenketten-Hilfsfunktionen.</summary>
	public static class Strs
	{
		#region -- Vergleich ----------------------------------------------------------

		/// <summary>Vergleicht Namen ohne Beachtung der Groß-/Kleinschreibung (für Dictionary-Schlüssel).</summary>
		public static IEqualityComparer<string> IgnoreCaseEqualityComparer { get { return StringComparer.OrdinalIgnoreCase; } }

		#endregion

		#region -- Encrypt/Decrypt ----------------------------------------------------

		// Verschlüsselt werden Kennwörter, die in Einstellungen, der Datenbank oder auf der
		// Kommandozeile liegen. Sie müssen von allen Programmen (Admin, Client, Dienst) und auf
		// jedem Rechner lesbar sein, daher ein fester, abgeleiteter Schlüssel (kein Schutz gegen
		// jemanden, der das Programm besitzt, nur gegen das Mitlesen im Klartext).
		// Format: Hex( IV[16] | AES-CBC-Daten | HMAC-SHA256[8] ), nur [0-9A-F], passt also auch
		// in Kommandozeilen und XML.
		private const int ciIVLength = 16;
		private const int ciMacLength = 8;
		private static readonly Lazy<byte[]> bKeys = new Lazy<byte[]>(() =>
		{
			using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes("RaldaRix.Core.Stuff.Strs", Encoding.ASCII.GetBytes("TwCoreSettingsPwd"), 1000))
				return kdf.GetBytes(64); // 32 Byte AES-Schlüssel, 32 Byte HMAC-Schlüssel
		});

		private static byte[] ComputeMac(byte[] bData, int iLength)
		{
			using (HMACSHA256 hmac = new HMACSHA256(bKeys.Value.Skip(32).ToArray()))
				return hmac.ComputeHash(bData, 0, iLength).Take(ciMacLength).ToArray();
		} // func ComputeMac

		private static Aes CreateAes(byte[] bIV)
		{
			Aes aes = Aes.Create();
			aes.Key = bKeys.Value.Take(32).ToArray();
			aes.IV = bIV;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			return aes;
		} // func CreateAes

		/// <summary>Verschlüsselt einen Text (z.B. Kennwort) für die Ablage; leer bleibt leer.</summary>
		public static string EncryptString(string sText)
		{
			if (String.IsNullOrEmpty(sText))
				return String.Empty;

			byte[] bIV = new byte[ciIVLength];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(bIV);

			using (MemoryStream mem = new MemoryStream())
			{
				mem.Write(bIV, 0, bIV.Length);
				using (Aes aes = CreateAes(bIV))
				using (ICryptoTransform enc = aes.CreateEncryptor())
				{
					byte[] bPlain = Encoding.UTF8.GetBytes(sText);
					byte[] bCrypted = enc.TransformFinalBlock(bPlain, 0, bPlain.Length);
					mem.Write(bCrypted, 0, bCrypted.Length);
				}
				byte[] bMac = ComputeMac(mem.GetBuffer(), (int)mem.Length);
				mem.Write(bMac, 0, bMac.Length);
				return Procs.BytesToHex(mem.ToArray());
			}
		} // func EncryptString

		/// <summary>Entschlüsselt einen mit EncryptString abgelegten Text; leer (oder null) bleibt,
		/// wie es ist.</summary>
		public static string DecryptString(string sText)
		{
			if (String.IsNullOrEmpty(sText))
				return sText;

			byte[] bData = HexToBytes(sText);
			int iMacOffset = bData.Length - ciMacLength;
			if (!ComputeMac(bData, iMacOffset).SequenceEqual(bData.Skip(iMacOffset)))
				throw new CryptographicException("Der Text ist nicht mit EncryptString verschlüsselt.");

			using (Aes aes = CreateAes(bData.Take(ciIVLength).ToArray()))
			using (ICryptoTransform dec = aes.CreateDecryptor())
			{
				byte[] bPlain = dec.TransformFinalBlock(bData, ciIVLength, iMacOffset - ciIVLength);
				return Encoding.UTF8.GetString(bPlain);
			}
		} // func DecryptString

		private static byte[] HexToBytes(string sHex)
		{
			byte[] bRes = new byte[sHex.Length / 2];
			for (int i = 0; i < bRes.Length; i++)
				bRes[i] = Convert.ToByte(sHex.Substring(i * 2, 2), 16);
			return bRes;
		} // func HexToBytes

		#endregion

		#region -- Property-Listen ----------------------------------------------------

		/// <summary>
		/// Zerlegt eine Eigenschaftsliste der Form <c>Name=Wert;Name2=Wert2</c>. Ein Wert in
		/// Anführungszeichen darf ';' enthalten, "" steht darin für ein Anführungszeichen.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, string>> SplitPropertyList(string sList)
		{
			if (String.IsNullOrEmpty(sList))
				yield break;

			int iPos = 0;
			while (iPos < sList.Length)
			{
				// Name bis '=' oder ';'
				int iStart = iPos;
				while (iPos < sList.Length && sList[iPos] != '=' && sList[iPos] != ';')
					iPos++;
				string sName = sList.Substring(iStart, iPos - iStart).Trim();

				string sValue = String.Empty;
				if (iPos < sList.Length && sList[iPos] == '=')
				{
					iPos++;
					while (iPos < sList.Length && sList[iPos] == ' ')
						iPos++;

					if (iPos < sList.Length && sList[iPos] == '"')
					{
						StringBuilder sb = new StringBuilder();
						iPos++;
						while (iPos < sList.Length)
						{
							if (sList[iPos] == '"')
							{
								if (iPos + 1 < sList.Length && sList[iPos + 1] == '"')
									iPos++;
								else
									break;
							}
							sb.Append(sList[iPos++]);
						}
						sValue = sb.ToString();
						// Rest bis zum Trenner überspringen
						while (iPos < sList.Length && sList[iPos] != ';')
							iPos++;
					}
					else
					{
						iStart = iPos;
						while (iPos < sList.Length && sList[iPos] != ';')
							iPos++;
						sValue = sList.Substring(iStart, iPos - iStart).Trim();
					}
				}
				iPos++; // ';'

				if (sName.Length > 0)
					yield return new KeyValuePair<string, string>(sName, sValue);
			}
		} // func SplitPropertyList

		/// <summary>Gegenstück zu SplitPropertyList.</summary>
		public static string JoinPropertyList(IEnumerable<KeyValuePair<string, string>> properties)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> cur in properties)
			{
				if (sb.Length > 0)
					sb.Append(';');
				sb.Append(cur.Key).Append('=');

				string sValue = cur.Value ?? String.Empty;
				if (sValue.IndexOfAny(new char[] { ';', '"' }) >= 0 || sValue.Trim().Length != sValue.Length)
					sb.Append('"').Append(sValue.Replace("\"", "\"\"")).Append('"');
				else
					sb.Append(sValue);
			}
			return sb.ToString();
		} // func JoinPropertyList

		/// <summary>Eigenschaften als Dictionary (Namen ohne Groß-/Kleinschreibung, spätere gewinnen).</summary>
		public static Dictionary<string, string> ToDictionary(IEnumerable<KeyValuePair<string, string>> properties)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>(IgnoreCaseEqualityComparer);
			foreach (KeyValuePair<string, string> cur in properties)
				dict[cur.Key] = cur.Value;
			return dict;
		} // func ToDictionary

		#endregion

		#region -- Diverses -----------------------------------------------------------

		/// <summary>Erste Zeile eines (mehrzeiligen) Textes.</summary>
		public static string GetFirstLine(string sText)
		{
			if (String.IsNullOrEmpty(sText))
				return sText;
			int iPos = sText.IndexOfAny(new char[] { '\r', '\n' });
			return iPos >= 0 ? sText.Substring(0, iPos) : sText;
		} // func GetFirstLine

		/// <summary>Nur Buchstaben und Ziffern, in Großbuchstaben (z.B. "ab12-cd34" wird "AB12CD34").</summary>
		public static string GetCleanCode(string sCode)
		{
			if (sCode == null)
				return String.Empty;
			return new string(sCode.Where(Char.IsLetterOrDigit).Select(Char.ToUpperInvariant).ToArray());
		} // func GetCleanCode

		/// <summary>
		/// Trennt eine Kommandozeile in Programm und Argumente. Ohne Anführungszeichen wird wie
		/// bei Windows der kürzeste Teil bis zu einem Leerzeichen genommen, der als Datei (auch
		/// mit .exe) existiert, sonst der Teil bis zum ersten Leerzeichen.
		/// </summary>
		public static void SplitCommandLine(string sCommandLine, ref string sFileName, ref string sArguments)
		{
			string sCmd = (sCommandLine ?? String.Empty).Trim();
			int iEnd;
			if (sCmd.StartsWith("\""))
			{
				iEnd = sCmd.IndexOf('"', 1);
				if (iEnd < 0)
					iEnd = sCmd.Length;
				sFileName = sCmd.Substring(1, iEnd - 1);
				sArguments = iEnd < sCmd.Length ? sCmd.Substring(iEnd + 1).Trim() : String.Empty;
				return;
			}

			iEnd = sCmd.IndexOf(' ');
			for (int i = iEnd; i >= 0; i = sCmd.IndexOf(' ', i + 1))
			{
				string sPart = sCmd.Substring(0, i);
				if (File.Exists(sPart) || File.Exists(sPart + ".exe"))
				{
					iEnd = i;
					break;
				}
			}

			if (iEnd < 0)
			{
				sFileName = sCmd;
				sArguments = String.Empty;
			}
			else
			{
				sFileName = sCmd.Substring(0, iEnd);
				sArguments = sCmd.Substring(iEnd + 1).Trim();
			}
		} // proc SplitCommandLine

		/// <summary>Liefert sName oder, falls schon vergeben, sName1, sName2, ...</summary>
		public static string GetUniqueName(this string sName, Func<string, bool> isUsed)
		{
			if (!isUsed(sName))
				return sName;

			int i = 1;
			while (isUsed(sName + i.ToString()))
				i++;
			return sName + i.ToString();
		} // func GetUniqueName

		#endregion
	} // class Strs

	#endregion
}
