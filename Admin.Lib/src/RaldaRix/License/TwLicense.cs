/*
 * Turns a signed, encrypted license block into license entries, each a GUID with a property list.
 * DecodeLicense first checks the RSA signature over the ciphertext. It then builds a Rijndael key
 * and IV with CreateSymetricKey, from the 12-byte license key and a SHA-1 hash of the customer
 * number, and reads the entries from the decrypted stream. KeyToString and StringToKey convert
 * that 12-byte key to and from a 20-symbol code over the 32-character csAlpha alphabet, shown as
 * five dash-separated groups of four.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using RaldaRix.Core.Stuff;

namespace RaldaRix.License
{
	#region -- class TwLicense --------------------------------------------------------

	/// <summary>Lizenzblockeintrag</summary>
	public sealed class TwLicense
	{
		#region -- Ctor/Dtor ------------------------------------------------------------

		/// <summary>
		/// Private, so instances come only from DecodeLicense; the property text is split by Strs
		/// and kept in oParams, which GetProperty, Data and Params all read.
		/// </summary>
		private TwLicense(Guid guidId, string sProperties)
		{
			this.guidId = guidId;
			this.oParams = Strs.ToDictionary(Strs.SplitPropertyList(sProperties));
		} // ctor

		public string GetProperty(string sPropertyName)
		{
			// A missing property yields an empty string, never null, so an absent property looks
			// the same as one set to empty.
			string sValue;
			if (oParams.TryGetValue(sPropertyName, out sValue))
				return sValue;
			else
				return string.Empty;
		} // func GetProperty

		#endregion

		#region -- Properties -----------------------------------------------------------

		public Guid Id { get { return guidId; } }
		public string Data { get { return Strs.JoinPropertyList(oParams); } }
		/// <summary>
		/// Returns the live dictionary, so changes made through it show up in Data and GetProperty.
		/// </summary>
		public Dictionary<string, string> Params { get { return oParams; } }

		#endregion

		#region -- Hilfsfunktionen ------------------------------------------------------

		public const string csPackage = "TwLicense";
		public const string csItemName = "_367FC6E4514244389A896D4E708C4943.xml";

		public static bool IsInAlpha(char c)
		{
			// Ordinal, case-sensitive test: lowercase letters and the omitted O, Q, Y and 0 return
			// false.
			return csAlpha.IndexOf(c) >= 0;
		} // func IsInAlpha

		public static string KeyToString(byte[] bKey)
		{
			return KeyToString(bKey, 0);
		} // func KeyToString

		/// <summary>
		/// Reads 12 bytes starting at iOffset, so bKey must hold at least iOffset + 12 bytes; the
		/// 96 bits are cut, most significant first, into 5-bit csAlpha indexes. Example: a first
		/// byte of 0xFF gives index 31, which is '9', as the first symbol, and its last three bits
		/// start the second symbol.
		/// </summary>
		public static string KeyToString(byte[] bKey, int iOffset)
		{
			if (bKey == null)
				throw new ArgumentNullException();

			// Bits 0-94 give 19 full symbols and the 20th is added after the loop, so 20 slots
			// suffice.
			char[] sRes = new char[20];
			int iBackU = 0, iDest=0, iSrc = iOffset;
			byte bLeft = 0, bB = 0;

			while (iBackU < 96) // 12*8
			{
				// A new source byte is loaded every 8 bits; shifting bLeft keeps the next bit to
				// take in its top position.
				if ((iBackU & 7) == 0)
					bLeft = bKey[iSrc++];

				// bB is a byte, so older bits fall off the top; only its low five bits are used
				// per symbol.
				bB = (byte)((bB << 1) | ((bLeft & 0x80) >> 7));

				bLeft <<= 1;
				iBackU++;

				// After every fifth bit, the last five collected bits form one index from 0 to 31.
				if (iBackU % 5 == 0)
					sRes[iDest++] = csAlpha[bB & 0x1F];
			} // while iBackU

			// The 96th bit is left over and becomes the top bit of the last symbol, with four zero
			// bits below it because bLeft has been shifted empty by then; the last symbol is
			// therefore 'A' (0) or 'S' (16).
			sRes[iDest] = csAlpha[(bB << 4)&0x1f | (bLeft >> 4)];
			// Twenty symbols in groups of four joined by dashes make a 24-character result.
			return new string(sRes, 0, 4) + '-' + new string(sRes, 4, 4) + '-' + new string(sRes, 8, 4) + '-' + new string(sRes, 12, 4) + '-' + new string(sRes, 16, 4);
		} // func KeyToString

		public static byte[] StringToKey(string sKey)
		{
			// Whatever Strs.GetCleanCode returns must be exactly 20 characters; both shorter and
			// longer input throw.
			char[] sSrc = Strs.GetCleanCode(sKey).ToCharArray();
			if(sSrc.Length != 20)
				throw new ArgumentException("Schlüssel zu kurz.");

			byte[] bRes = new byte[12];
			int iBackU = 0, iSrc = 0, iDest = 0;
			byte bLeft = 0, bB = 0;

			// Mirrors KeyToString: each symbol supplies five bits, taken from bit 4 downward, and
			// every 8 collected bits become one byte. The 96 bits fill 12 bytes and use only the
			// top bit of the 20th symbol, so its lower four bits are ignored.
			while (iBackU < 96)
			{
				if ((iBackU % 5) == 0)
					bLeft = GetAlphaValue(sSrc[iSrc++]);

				bB = (byte)((bB << 1) | ((bLeft & 0x10) >> 4));
				bLeft <<= 1;
				iBackU++;
				if ((iBackU & 7) == 0)
					bRes[iDest++] = bB;
			} // while iBackU

			return bRes;
		} // func StringToKey

		private static byte GetAlphaValue(char c)
		{
			// The position in csAlpha is the symbol's 5-bit value; any character not in csAlpha
			// raises FormatException.
			int i = csAlpha.IndexOf(c);
			if (i == -1)
				throw new FormatException("Ungültiges Zeichen.");
			return (byte)i;
		} // func GetAlphaValue

		#endregion

		/// <summary>Erstelle den Symetrischen 2 Schlüssel</summary>
		public static SymmetricAlgorithm CreateSymetricKey(string sKNr, byte[] bLicenseKey)
		{
			// The key is the 12 license-key bytes followed by bytes 0-3 of the SHA-1 hash of the
			// ASCII customer number. The IV is hash bytes 4-19, which uses the 20-byte hash
			// exactly. bLicenseKey needs at least 12 bytes, and non-ASCII characters hash as '?'.
			// Equal inputs always give the same key and IV, which is what DecodeLicense needs to
			// decrypt.
			byte[] bKey = new byte[16];
			byte[] bIV = new byte[16];

			// Erzeute den Schlüssel und eine IV
			SHA1 sha = SHA1.Create();
			byte[] bHash = sha.ComputeHash(Encoding.ASCII.GetBytes(sKNr));

			Array.Copy(bLicenseKey, 0, bKey, 0, 12);
			Array.Copy(bHash, 0, bKey, 12, 4);
			Array.Copy(bHash, 4, bIV, 0, 16);

			// Uses a 128-bit key and a 128-bit block; mode and padding stay at the
			// SymmetricAlgorithm defaults, CBC and PKCS7.
			SymmetricAlgorithm sra = new RijndaelManaged()
			{
				BlockSize = 128,
				Key = bKey,
				IV = bIV,
			};

			return sra;
		} // func CreateSymetricKey

		/// <summary>Entschlüsselt einen Lizenzblock</summary>
		/// <param name="rsa">Rsa-Key</param>
		/// <param name="sKNr">Kundennumer</param>
		/// <param name="bKey">Schlüssel für den Datenblock</param>
		/// <param name="bLicenseData">Zu entschlüsselnde Daten</param>
		public static TwLicense[] DecodeLicense(RSACryptoServiceProvider rsa, string sKNr, byte[] bKey, byte[] bLicenseData, out string sLicenseName)
		{
			// test auf rechten header
			ushort iBlockVersion = BitConverter.ToUInt16(bLicenseData, 0);
			// Block layout: a UInt16 version at offset 0 that must be 1, an Int32 total length at
			// offset 2, the ciphertext from offset 6, and a 256-byte signature as the last bytes.
			// BitConverter reads these values in machine byte order.
			if (iBlockVersion != 1)
				throw new ArgumentException("Unknown License-Block-Version");

			int iBlockLength = BitConverter.ToInt32(bLicenseData, 2);

			// Example: an iBlockLength of 1000 gives a 738-byte ciphertext at offsets 6-743 and
			// the signature at 744-999. A length below 262 makes the array size negative, and the
			// allocation throws.
			byte[] bCrypted = new byte[iBlockLength - 6 - 256];
			byte[] bSignature = new byte[256];

			// entnehme das gesamte verschlüsselte Paket und die Signatur
			Array.Copy(bLicenseData, 6, bCrypted, 0, bCrypted.Length);
			// The signature covers only the ciphertext, hashed with SHA-1, so a changed block is
			// rejected before any decryption is tried.
			Array.Copy(bLicenseData, iBlockLength - 256, bSignature, 0, 256);

			// Öffentlicher Schlüssel, zur Überprüfung
			if (rsa.VerifyData(bCrypted, typeof(SHA1CryptoServiceProvider), bSignature) == false)
				throw new ArgumentException("Verification failed.");

			// Erzeuge einen symetrischen Schlüssel
			SymmetricAlgorithm sra = CreateSymetricKey(sKNr, bKey);

			List<TwLicense> oLicenses = new List<TwLicense>();

			// entschlüssle das Paket
			using (Stream srcStream = new MemoryStream(bCrypted))
			{
				using (CryptoStream sDec = new CryptoStream(srcStream, sra.CreateDecryptor(), CryptoStreamMode.Read))
				{
					using (BinaryReader sr = new BinaryReader(sDec, Encoding.Unicode))
					{
						// Prüfblock
						byte b1 = sr.ReadByte();
						// Check bytes: the second must equal the first XOR 0xF0. A wrong customer
						// number or license key yields unrelated bytes that are unlikely to pass,
						// so the error names the key instead of parsing garbage.
						if (b1 != (sr.ReadByte() ^ 0xF0))
							throw new ArgumentException("Invalid Key");
						if (sr.ReadByte() != 0)
							throw new ArgumentException("Unknown Version");

						// Strings are length-prefixed BinaryReader strings in UTF-16, from
						// Encoding.Unicode. sLicenseName is set only if decoding gets this far;
						// earlier failures leave through an exception.
						sLicenseName = sr.ReadString();

						// The count is a UInt16, so it allows at most 65535 entries, each a
						// 16-byte GUID followed by its property string; a count of zero returns an
						// empty array.
						int iCount = sr.ReadUInt16();
						while (iCount-- > 0)
						{
							oLicenses.Add(new TwLicense(new Guid(sr.ReadBytes(16)), sr.ReadString()));
						} // while count
					} // using bReader
				} // using sDec
			} // using ...

			return oLicenses.ToArray();
		} // func DecodeLicense

		public static string MakeLicenseText(string sKNr, string sName)
		{
			// Example: sName "Praxis" and sKNr "4711" give "Praxis (4711)".
			return String.Format("{0} ({1})", sName, sKNr);
		} // func MakeLicenseText

		private Guid guidId;
		private System.Collections.Generic.Dictionary<string, string> oParams;

		private const string csAlpha = "ABCDEFGHIJKLMNPRSTUVWXZ123456789"; // ohne O, Q, Y, 0

	} // class TwLicense

	#endregion
} // namespace RaldaRix.License
