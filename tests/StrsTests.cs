/*
 * Checks Strs. EncryptString gives upper-case hex that hides the plain text, and DecryptString
 * restores it, also for a value stored by an earlier process. Empty input stays empty, null stays
 * null, and one changed digit throws CryptographicException. Property lists split into a
 * case-insensitive dictionary and join back to equal values.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using RaldaRix.Core.Stuff;
using Xunit;

namespace Tests
{
	public class StrsTests
	{
		[Fact]
		public void EncryptedPasswordsAreHiddenAndDecryptInLaterRuns()
		{
			const string sPlain = "Geheim; \"Passwort\" äöü";
			string sStored = Strs.EncryptString(sPlain);
			Assert.DoesNotContain("Geheim", sStored);
			Assert.Matches("^[0-9A-F]+$", sStored); // passt in Kommandozeile und XML
			Assert.Equal(sPlain, Strs.DecryptString(sStored));

			// Written by an earlier run: the key must not change between processes.
			Assert.Equal("sa-Kennwort", Strs.DecryptString(csStoredEarlier));
		}

		private const string csStoredEarlier = "3989ADF09084962291E16AC261F182634CDC6FE30B9B26779BF4AC813E5B60AEEF00636F9CE39D5C";

		[Fact]
		public void DecryptLeavesEmptyValuesAndRefusesDamagedOnes()
		{
			Assert.Equal("", Strs.EncryptString(""));
			Assert.Equal("", Strs.DecryptString(""));
			Assert.Null(Strs.DecryptString(null));

			string sStored = Strs.EncryptString("x");
			// Changes the hex digit at index 10 to a different digit, which must make decryption
			// throw instead of returning other text.
			string sDamaged = sStored.Substring(0, 10) + (sStored[10] == '0' ? '1' : '0') + sStored.Substring(11);
			Assert.Throws<CryptographicException>(() => Strs.DecryptString(sDamaged));
		}

		[Fact]
		public void PropertyListsSplitAndJoinBackToTheSameValues()
		{
			var d = Strs.ToDictionary(Strs.SplitPropertyList("KNR=4711; Key = AB-CD ;Flag;Text=\"a;b \"\"c\"\"\";knr=42"));
			// Keys ignore case: knr=42 overwrites the value of KNR, but the first spelling stays
			// as the key and the keys keep their first order.
			Assert.Equal(new[] { "KNR", "Key", "Flag", "Text" }, d.Keys.ToArray());
			Assert.Equal("42", d["Knr"]);
			Assert.Equal("AB-CD", d["key"]);
			Assert.Equal("", d["Flag"]);
			// A quoted value may hold separators, and a doubled quote inside it stands for one
			// quote.
			Assert.Equal("a;b \"c\"", d["Text"]);

			string sJoined = Strs.JoinPropertyList(d);
			Assert.Equal(d, Strs.ToDictionary(Strs.SplitPropertyList(sJoined)));
			// Joining writes names and values without the spaces around them, starting with the
			// first key.
			Assert.StartsWith("KNR=42;Key=AB-CD;", sJoined);
		}
	}
}
