/*
 * Checks product licenses for the admin wizard and records them in the database. The constructor
 * imports a key blob from resources and reads two XML package items into caches: license data per
 * customer number (oLicenseCache) and replacement number/key pairs (oLicenseOW). The first
 * CheckProdukt calls TryReadLicense, which gets the customer number and key from a stored
 * procedure or from the replacement table, then decodes the cached data into aCurrentLicense.
 * SetLicense and SetDemoLicense replace that shared state from the UI and set lLizenzInfoUpdated.
 * RegisterLicense writes a per-product entry and, when that flag is set, stores KNR and key back
 * through SetLizTypData.
 */
using System;
using System.Collections.Generic;
using System.Text;

using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using RaldaRix.License;
using RaldaRix.Packages;
using System.Security.Cryptography;
using Neo.Lib.Stuff;
using RaldaRix.Admin.UI;
using RaldaRix.Admin.Commands;
using System.IO;

namespace RaldaRix.Admin
{
	internal class TwLicenseSystem : ILicenseCheck, ILicenseBuy
	{
		#region -- OverwriteLicense --

		/// <summary>
		/// One entry of the update-license file, stored in oLicenseOW under its ck_knr attribute;
		/// supplies the customer number and key string when no own license is stored.
		/// </summary>
		private struct OverwriteLicense
		{
			public string MT_KNR { get; set; }
			public string Key { get; set; }
		}

		#endregion

		/// <summary>
		/// Compared with Package.ProductID: MaWiCore and MaWiProf are approved by SetDemoLicense
		/// and withdrawn again by SetLicense, and MWDental is approved in non-silent checks without
		/// any license.
		/// </summary>
		public readonly static Guid guidMaWiCore = new Guid("ADEFD7E0-381A-42F5-A6F2-7324241DD052");
		public readonly static Guid guidMaWiProf = new Guid("E605E0A9-CC8D-48A2-91B6-5179F5C62947");
		public readonly static Guid guidMWDental = new Guid("FCB88BDE-1ABA-4049-BBF8-BF5D8783D6B2");

		/// <summary>
		/// Returned by the ILicenseBuy.ID property.
		/// </summary>
		private readonly static Guid guidID = new Guid("2DB9690341254A74AC680DF0E2A7D97C");

		private LoggerProxy log;
		private DBCon con;
		private RSACryptoServiceProvider rsa;
		private Dictionary<string, byte[]> oLicenseCache = new Dictionary<string, byte[]>(); // Hash-Liste mit Schlüssel-Lizenz-Zuordnungen, Parameter = Schlüssel
		private Dictionary<string, OverwriteLicense> oLicenseOW = new Dictionary<string, OverwriteLicense>(); // Hash-Liste mit zusätzlichen Lizenzen (Kommunalwahl) , Parameter = Schlüssel
		/// <summary>
		/// Products approved without a decoded license; RegisterLicense returns early for these, so
		/// they get no license entry.
		/// </summary>
		private List<Guid> oDemoList = new List<Guid>();

		/// <summary>
		/// Set by SetLicense and SetDemoLicense so that the next RegisterLicense that gets past its
		/// early returns writes KNR and key to the database; cleared after that write.
		/// </summary>
		private bool lLizenzInfoUpdated = false;
		private string sCurrentKNr;
		private string sCurrentName;
		private byte[] bCurrentKey;
		private TwLicense[] aCurrentLicense;
		/// <summary>
		/// Set on the first TryReadLicense and never reset, so the database lookup runs once per
		/// instance and later checks use whatever SetLicense or SetDemoLicense left.
		/// </summary>
		private bool lLizenzSearch;

		public TwLicenseSystem(IServiceProvider sp)
		{
			log = new LoggerProxy(sp);
			con = sp.GetService<DBCon>(true);
			rsa = new RSACryptoServiceProvider();
			// This key is the one passed to every TwLicense.DecodeLicense call in this class.
			rsa.ImportCspBlob(Properties.Resources.pupLicense);

			// Lizenzen ermitteln
			IWizard wizard = sp.GetService<IWizard>(true);
			// A missing task aborts construction, whereas missing packages or items below only log
			// a warning and leave the caches empty.
			CollectPackagesTask collect = wizard.FindTask<CollectPackagesTask>();
			if (collect == null)
				throw new ArgumentNullException("CollectPackagesTask needed.");

			// Both reads only fill caches; nothing is decoded until CheckProdukt triggers
			// TryReadLicense.
			ReadLicenseInfo(collect.FindByName("TwLicense"));
			ReadOverwriteInfo(collect.FindByName("MaWi"));
		} // ctor

		#region -- License/OverwriteLicense ---------------------------------------

		private void ReadLicenseInfo(Package pkg)
		{
			if (pkg == null)
			{
				log.Warn("TwLicense: Lizenzpaket nicht gefunden.");
				return; // keine Lizenzen vorhanden
			}

			PackageItem item = pkg.Items.Find("_367FC6E4514244389A896D4E708C4943.xml");
			if (item == null)
			{
				log.Warn("TwLicense: Lizenzdatei nicht gefunden.");
				return;
			}

			// Lese Lizenz-Text
			using (MemoryStream mem = new MemoryStream(item.Data.ReadToArray()))
			{
				NeoXmlNode nLic = NeoXmlNode.FromStream(mem);
				// Each license node needs a non-empty knr attribute and data child; others are
				// skipped, and a repeated knr replaces the earlier entry.
				foreach (NeoXmlNode cur in nLic.Find("license"))
				{
					string sKNr = cur.GetAttributeAsString("knr", String.Empty);
					string sData = cur.GetNodeValueAsString("data", String.Empty);
					if (sData.Length > 0 && sKNr.Length > 0)
						oLicenseCache[sKNr] = Convert.FromBase64String(sData);
				}
			}
		} // proc ReadLicenseInfo

		private void TryReadLicense()
		{
			if (lLizenzSearch)
				return;

			lLizenzSearch = true;

			//now search in SQL
			bool lProcExist = false;
			// Checking for the procedure first lets databases without GetLizTypData fall through
			// to the replacement lookup instead of failing on the call.
			using (System.Data.Common.DbCommand command = con.CreateCommand("select count(*) from Module.sys.objects where name = 'GetLizTypData' and type = 'P'"))
			{
				lProcExist = (int)command.ExecuteScalar() > 0;
			}
			if (lProcExist)
			{
				using (System.Data.Common.DbCommand command = con.CreateProcedure("Module..GetLizTypData"))
				{
					ParameterDictionary parameter = null;

					command.AddParameter("@TYP", 1);
					using (System.Data.Common.DbDataReader data = command.ExecuteReader(System.Data.CommandBehavior.SingleResult))
					{
						// The value is the Unicode bytes of a parameter string, the same
						// "KNR=...;Key=..." format RegisterLicense writes.
						if (data.Read() && !data.IsDBNull(0))
							parameter = new ParameterDictionary(Encoding.Unicode.GetString((byte[])data.GetValue(0)));
					}
					if (parameter != null)
					{
						// extract the information
						try
						{
							sCurrentKNr = parameter.GetParameterAsString("KNR", String.Empty);
							bCurrentKey = TwLicense.StringToKey(parameter.GetParameterAsString("Key", String.Empty));
						}
						catch (Exception e)
						{
							log.Except(e);
						}
					}
				}
			}

			// Without a stored number and key, the replacement table may supply both.
			if (String.IsNullOrEmpty(sCurrentKNr) || bCurrentKey == null)
			{
				// Ohne eigene Lizenz kann sich diese Lizenz aus
				// der Vorgänger-Lizenz ergeben, z.B. MW-Basis => MW-Kommunalwahl
				// Suche nach einer 5-stelligen MW-Lizenz
				try
				{
					// The module id matches guidMaWiCore; a 5-character Lizenz value found there
					// is used as the ck_knr key into oLicenseOW, and any database error is logged,
					// not thrown.
					using (System.Data.Common.DbCommand command = con.CreateCommand("select cast(Lizenz as varchar(5)) from Module.dbo.Lizenz " +
						"  where ModulID = 'ADEFD7E0-381A-42F5-A6F2-7324241DD052' and len(Lizenz) = 5"))
					{
						using (System.Data.Common.DbDataReader data = command.ExecuteReader(System.Data.CommandBehavior.SingleResult))
						{
							if (data.Read() && !data.IsDBNull(0))
							{
								string sMWNr = data.GetString(0);

								// Lizenz suchen
								OverwriteLicense ol;
								if (oLicenseOW.TryGetValue(sMWNr, out ol))
								{
									sCurrentKNr = ol.MT_KNR;
									bCurrentKey = TwLicense.StringToKey(ol.Key);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					log.Except(e);
				}
			}

			// Keine Lizenz vorhanden
			if (String.IsNullOrEmpty(sCurrentKNr) || bCurrentKey == null)
				return;

			log.Info("TwLicense: Key Gefunden = {0}", sCurrentKNr);

			// Suche Lizenz zur Kundennummer
			byte[] lizData;
			// The number must also have data in oLicenseCache; otherwise aCurrentLicense stays
			// null and only MWDental and demo products are approved.
			if (!oLicenseCache.TryGetValue(sCurrentKNr, out lizData))
				return; // Keine Lizenz vorhanden

			try
			{
				log.Info("TwLicense: Lizenz gefunden.");
				// A decode error is logged and leaves aCurrentLicense unchanged.
				this.aCurrentLicense = TwLicense.DecodeLicense(rsa, sCurrentKNr, bCurrentKey, lizData, out sCurrentName);
				if (this.aCurrentLicense == null)
					log.Warn("TwLicense: Keine Produkte gefunden.");
				else
				{
					log.Info("TwLicense: Dump");
					log.Indent(2);
					foreach (TwLicense l in this.aCurrentLicense)
						log.Info("Produkt: {0}", l.Id);
					log.Indent(-2);
				}
			}
			catch (Exception e)
			{
				log.Except(e);
			}
		} // proc TryReadLicense

		private void ReadOverwriteInfo(Package pkg)
		{
			if (pkg == null)
			{
				log.Warn("TwLicense: Pakete der MaWi nicht gefunden.");
				return; // keine Lizenzen vorhanden
			}

			PackageItem item = pkg.Items.Find("_72563B41356A4DEC9D226C2E988AC7D1");
			if (item == null)
			{
				log.Warn("TwLicense: Datei mit Update-Lizenzen nicht gefunden.");
				return;
			}

			// Lese Lizenz-Text
			using (MemoryStream mem = new MemoryStream(item.Data.ReadToArray()))
			{
				NeoXmlNode nLic = NeoXmlNode.FromStream(mem);
				foreach (NeoXmlNode cur in nLic.Find("Lizenz"))
				{
					// A missing ck_knr attribute gives the key String.Empty; repeated keys
					// overwrite earlier entries.
					oLicenseOW[cur.GetAttributeAsString("ck_knr", String.Empty)] = new OverwriteLicense()
					{
						MT_KNR = cur.GetAttributeAsString("mt_knr", String.Empty),
						Key = cur.GetAttributeAsString("key", String.Empty)
					};
				}
			}
		} // proc ReadOverwriteInfo

		#endregion

		#region -- ILicenseCheck Member -------------------------------------------

		public bool FindLicense(string sKNr, out string sLizText)
		{
			// sLizText auf Default belegen
			sLizText = null;

			// Sucht die Lizenz und belegt KNr, Key und Lizenz-Text
			if (sKNr == null || sKNr == String.Empty)
				return false;

			// Lizenz vorhanden?
			byte[] ls;
			if (oLicenseCache.TryGetValue(sKNr, out ls))
			{
				// Returns the cached bytes as base64 with line breaks, text SetLicense can parse
				// back since it splits on newlines and removes empty lines.
				sLizText = Convert.ToBase64String(ls, Base64FormattingOptions.InsertLineBreaks);
				return true;
			}
			else
				return false;
		} // func FindLicense

		public bool SetLicense(string sKNr, string sKey, string sLizText, out string sErrorText)
		{
			int iStart = -1;
			int iEnd = -1;
			byte[] lic;
			string[] sLines = sLizText.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

			// Inhalt gültig?
			for (int i = 0; i < sLines.Length; i++)
			{
				// Markers are trimmed and matched case-insensitively; for the lines "== Begin
				// License ==", "AAA", "BBB", "== End License ==" iStart is 1 and iEnd is 2, so
				// "AAA" and "BBB" are joined; with no markers the whole text is used.
				if (String.Compare(sLines[i].Trim(), "== Begin License ==", true) == 0)
					iStart = i + 1;
				else if (String.Compare(sLines[i].Trim(), "== End License ==", true) == 0)
					iEnd = i - 1;
			}
			if (iStart == -1)
				iStart = 0;
			if (iEnd == -1)
				iEnd = sLines.Length - 1;

			// Konvertiere Lizenztext in Daten
			try
			{
				lic = Convert.FromBase64String(String.Join(Environment.NewLine, sLines, iStart, iEnd - iStart + 1));
				// An empty result is thrown into the same catch, so it returns the same fixed
				// message as invalid base64.
				if (lic == null || lic.Length == 0)
					throw new ArgumentNullException();
			}
			catch (Exception)
			{
				sErrorText = "Lizenzdaten konnten nicht gefunden werden.";
				return false;
			}

			// Registriere Lizenz
			try
			{
				sErrorText = null;
				this.sCurrentKNr = sKNr;
				this.bCurrentKey = TwLicense.StringToKey(sKey);
				// On success the decoded products replace the current license, the update flag is
				// set and the two MaWi demo ids are removed; an exception from StringToKey or
				// DecodeLicense is returned as its message.
				this.aCurrentLicense = TwLicense.DecodeLicense(rsa, sCurrentKNr, bCurrentKey, lic, out this.sCurrentName);
				lLizenzInfoUpdated = true;
				oDemoList.Remove(guidMaWiCore);
				oDemoList.Remove(guidMaWiProf);
				return true;
			}
			catch (Exception err) // decodieren fehlgeschlagen
			{
				sErrorText = err.Message;
				return false;
			}
		} // proc SetLicense

		public void SetDemoLicense()
		{
			// Clears the current license so only the demo list and MWDental can approve products.
			sCurrentKNr = null;
			sCurrentName = null;
			aCurrentLicense = null;
			bCurrentKey = null;
			lLizenzInfoUpdated = true;
			oDemoList.Add(guidMaWiCore);
			oDemoList.Add(guidMaWiProf);
		} // proc SetDemoLicense

		public LicenseState CheckProdukt(Package pkgProduct, LicenseCheckMode checkMode)
		{
			// Only the first call queries the database.
			TryReadLicense(); // check for a new license

			// only in interactive mode -> MWDental is free of charge
			if (checkMode != LicenseCheckMode.Silent && pkgProduct.ProductID == guidMWDental)
				return LicenseState.Approved;
			
			// Checked in order: decoded licenses, then the demo list; anything else is denied.
			if (aCurrentLicense != null && Array.Exists<TwLicense>(aCurrentLicense, cur => cur.Id == pkgProduct.ProductID))
				return LicenseState.Approved;
			if (oDemoList.Exists(cur => cur == pkgProduct.ProductID))
				return LicenseState.Approved;
			else
				return LicenseState.Denied;
		} // func CheckProdukt

		public void RegisterLicense(Package pkgProduct)
		{
			// Demo products and a missing license return before the update-flag block, so the
			// pending KNR and key write waits for a later licensed product.
			if (oDemoList.Exists(cur => cur == pkgProduct.ProductID))
				return;
			if (aCurrentLicense == null)
				return;

			TwLicense pkgLicense = Array.Find<TwLicense>(aCurrentLicense, cur => cur.Id == pkgProduct.ProductID);
			if (pkgLicense != null)
			{ // Lizenz eintrag
				CoreDB.SetLicenseInformation(con, pkgProduct.ProductID,
					TwLicense.MakeLicenseText(sCurrentKNr, sCurrentName),
					Encoding.Unicode.GetBytes(pkgLicense.Data),
					1);
			}
			if (lLizenzInfoUpdated)
			{
				using (System.Data.Common.DbCommand cmd = con.CreateProcedure("Module..SetLizTypData"))
				{
					cmd.AddParameter("@TYP", 1);
					// Written in the format TryReadLicense parses with KNR and Key on the next
					// start.
					cmd.AddParameter("@DATA", Encoding.Unicode.GetBytes(String.Format("KNR={0};Key={1}", sCurrentKNr, TwLicense.KeyToString(bCurrentKey))));
					cmd.ExecuteNonQuery();
				}
				lLizenzInfoUpdated = false;
			}
		} // proc RegisterLicense

		#endregion

		#region -- ILicenseBuy Member ---------------------------------------------

		public Guid ID { get { return guidID; } }

		public WizardPanel CreatePanel(Package[] oNeedLicense)
		{
			// The panel receives this instance.
			return new LicensePanel(oNeedLicense, this);
		} // CreatePanel

		public bool IsMyPanel(Type typeFrom)
		{
			return (typeof(LicensePanel) == typeFrom || typeof(LicenseInfoPanel) == typeFrom);
		} // IsMyPanel

		public string CurrentKNR { get { return sCurrentKNr; } }
		public string CurrentName { get { return sCurrentName; } }
		/// <summary>
		/// String.Empty when no key is set, as after SetDemoLicense.
		/// </summary>
		public string CurrentKey { get { return (bCurrentKey != null ? TwLicense.KeyToString(bCurrentKey) : String.Empty); } }

		#endregion
	} // class TwLicenseSystem
} // namespace RaldaRix.Admin
