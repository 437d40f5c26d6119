/*
 * Builds and manages a tree of installable modules for a server instance by merging what the
 * database reports as installed with the packages offered by the wizard's package-collecting task.
 * CreateTree is the entry point: it reads installed products through ProductReader, adds system
 * modules and reads their installed version from database extended properties, merges the
 * available packages with their license checks, and finally runs CalcState to sort children and
 * pick default actions. Later, SetAction propagates Install, Remove and None up to parents and
 * down to children so the selection stays consistent. AddTasks then walks the tree, turning each
 * item's action into a wizard task and a summary line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Text;

using RaldaRix.Admin.Commands;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Admin.Interfaces;
using RaldaRix.Admin.Properties;
using RaldaRix.Admin.Tasks;
using RaldaRix.Admin.UI;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using RaldaRix.Packages;
using PU = Onlinedienste.Update.v1.Client;

namespace RaldaRix.Admin.Instance
{
	#region -- class ModulItem ----------------------------------------------------------

	public class ModulItem : IModulInfo, IEnumerable<ModulItem>
	{
		#region -- class ProductReader --------------------------------------------------

		/// <summary>
		/// Wraps a data reader on module-list rows, resolving the column ordinals once in the
		/// constructor so that each property reads the current row by index; callers must advance
		/// it with Read before reading values.
		/// </summary>
		private class ProductReader
		{
			DbDataReader r = null;
			int iID;
			int iParentID;
			int iName;
			int iDescription;
			int iVersion;
			int iScriptVersion;
			int iDatum;
			int iIcon;
			int iHidden;

			public ProductReader(DbDataReader r)
			{
				this.r = r;
				iID = r.FindColumn("ID", true);
				iParentID = r.FindColumn("ParentID", true);
				iName = r.FindColumn("Name", true);
				iDescription = r.FindColumn("Beschreibung", true);
				iVersion = r.FindColumn("Version", true);
				iScriptVersion = r.FindColumn("ScriptVersion", true);
				iDatum = r.FindColumn("Datum", true);
				iIcon = r.FindColumn("Icon", true);
				// Hidden is the only column looked up with false, and the Hidden property treats
				// an ordinal of -1 as a missing column and reports false for it.
				iHidden = r.FindColumn("Hidden", false);
			} // ctor

			public bool Read()
			{
				return r.Read();
			} // func Read

			/// <summary>
			/// Returns null for a database null; otherwise the column bytes are decoded as an icon
			/// through a memory stream.
			/// </summary>
			public Icon GetIcon()
			{
				if (r.IsDBNull(iIcon))
					return null;

				byte[] icon = (byte[])r.GetValue(iIcon);
				using (MemoryStream mem = new MemoryStream(icon))
					return new Icon(mem);
			} // func GetIcon

			public Guid ID { get { return r.GetGuid(iID); } }
			/// <summary>
			/// A row whose parent equals its own ID is a top-level product, so it is mapped to
			/// Guid.Empty, which is the ID of the root item; this is what lets top-level rows match
			/// the root in CollectInstalledProductItems.
			/// </summary>
			public Guid ParentID
			{
				get
				{
					Guid g = r.GetGuid(iParentID);
					return g == ID ? Guid.Empty : g;
				}
			} // func ParentID

			public string Name { get { return r.GetString(iName); } }
			public string Description { get { return r.IsDBNull(iDescription) ? "" : r.GetString(iDescription); } }
			/// <summary>
			/// The version column is parsed as a version string, so a malformed value makes the
			/// Version constructor throw.
			/// </summary>
			public Version Version { get { return new Version(r.GetString(iVersion)); } }
			public int ScriptVersion { get { return r.IsDBNull(iScriptVersion) ? 0 : r.GetInt32(iScriptVersion); } }
			public DateTime DateTime { get { return r.IsDBNull(iDatum) ? DateTime.MinValue : r.GetDateTime(iDatum); } }
			public bool Hidden { get { return iHidden == -1 ? false : r.GetBoolean(iHidden); } }
		} // class ProductReader

		#endregion

		/// <summary>
		/// Parent link; the root built by the parameterless constructor has none, and its ID stays
		/// Guid.Empty.
		/// </summary>
		private ModulItem miParent;

		private List<ModulItem> childs = new List<ModulItem>();

		private Guid guidID = Guid.Empty;
		private string sName = null;
		private string sDescription = null;
		private int? iScriptVersion = null;
		/// <summary>
		/// A non-null installed version is what marks an item as installed (IsInstalled); items
		/// created from packages only get one when InitSystemModul assigns it.
		/// </summary>
		private Version verInstalled = null;
		private DateTime? dtInstalled = null;
		private Icon icoProduct = null;

		private bool lSystemModule = false;
		private bool lAutoSelect = false;
		private bool lHidden = false;
		private bool lRemove = false;
		/// <summary>
		/// pkgLocal comes from the local archive and pkgRemote from the collected package list;
		/// HasPackage is true when either of them is set.
		/// </summary>
		private Package pkgLocal = null;
		private Package pkgRemote = null;

		private ModulAction iAction = ModulAction.None;
		private LicenseState iLicense = LicenseState.Unknown;

		#region -- Ctor/Dtor ----------------------------------------------------------

		private ModulItem()
		{
		} // ctor

		/// <summary>
		/// Creates an installed item from the reader's current row; it has no packages until
		/// CollectAvailableProducts calls Update on it.
		/// </summary>
		private ModulItem(ModulItem miParent, ProductReader r)
		{
			this.miParent = miParent;

			guidID = r.ID;
			sName = r.Name;
			sDescription = r.Description;
			iScriptVersion = r.ScriptVersion;
			verInstalled = r.Version;
			dtInstalled = r.DateTime;
			icoProduct = r.GetIcon();
			lHidden = r.Hidden;
		} // ctor

		/// <summary>
		/// Creates an item that is known only from a package; all of its display data and its
		/// license state are filled in by Update.
		/// </summary>
		private ModulItem(ModulItem miParent, Package pkgRemote, LicenseManager lm, bool lSystemModule)
		{
			this.miParent = miParent;
			this.guidID = pkgRemote.ProductID;
			this.lSystemModule = lSystemModule;
			Update(pkgRemote, lm);
		} // ctor

		/// <summary>
		/// If a package is already attached and compares greater than the offered one, the offered
		/// one is ignored, so seeing several packages for one product keeps the one that orders
		/// highest, whatever order they arrive in.
		/// </summary>
		private void Update(Package pkgRemote, LicenseManager lm)
		{
			if (this.pkgRemote != null && this.pkgRemote.CompareTo(pkgRemote) > 0)
				return;

			// The name is reset from the package before any license suffix is appended below, so
			// repeated updates never stack the suffixes.
			sName = pkgRemote.Product;
			sDescription = pkgRemote.GetProperty<string>("Description", "");
			icoProduct = GetIconFromPackage(pkgRemote);
			lAutoSelect = pkgRemote.GetProperty<bool>("AutoSelect", false);
			lHidden = pkgRemote.Hidden;
			lRemove = pkgRemote.Remove;

			try
			{
				// The local copy is looked up by package name; an ArgumentException from the
				// lookup is treated as having no local package.
				pkgLocal = Global.Archive.Packages[pkgRemote.Name, false];
			}
			// invalid package
			catch (ArgumentException)
			{
				pkgLocal = null;
			}

			this.pkgRemote = pkgRemote;

			// Default
			iAction = ModulAction.None;
			// The license manager is consulted only for packages whose License property is true;
			// all other packages stay Unknown.
			iLicense = CheckLicense(pkgRemote, lm);

			if (iLicense == LicenseState.Denied)
				sName += " - keine Lizenz";
			else if (iLicense == LicenseState.VersionCheckFailed)
				sName += " - Versionsprüfung fehlgeschlagen";
		} // proc Update

		private LicenseState CheckLicense(Package pkgTest, LicenseManager lm)
		{
			if (pkgTest.GetProperty<bool>("License", false))
				return lm.CheckProduct(pkgTest, LicenseCheckMode.Check);
			else
				return LicenseState.Unknown;
		} // func CheckLicense

		/// <summary>
		/// Searches the direct children in order and, if recursive, descends into each child's
		/// subtree before moving to the next sibling; returns null if nothing matches.
		/// </summary>
		private ModulItem Find(Guid guidID, bool lRecursive)
		{
			foreach (ModulItem mi in this)
			{
				if (mi.ID == guidID)
					return mi;

				if (lRecursive)
				{
					ModulItem miCur = mi.Find(guidID, true);
					if (miCur != null)
						return miCur;
				}
			}
			return null;
		} // func Find

		private void CalcState()
		{
			// System modules sort first, then names compare case-insensitively; for example, a
			// system module compared with a normal one yields -1 and moves ahead of it.
			childs.Sort(
					delegate(ModulItem a, ModulItem b)
					{
						return a.lSystemModule != b.lSystemModule ?
							(!a.lSystemModule ? +1 : -1) :
							String.Compare(a.Name, b.Name, true);
					}
				);

			// The root gets no action. Parents are processed before their children (the recursion
			// comes last), so a child can rely on its parent's action already being set here.
			if (miParent != null)
			{
				// Default action
				if (IsInstalled)
				{
					if (lRemove || miParent.Action == ModulAction.Remove)
						SetAction(ModulAction.Remove);
					else if (RequestedUpdate())
						iAction = ModulAction.Update;
				}
				else if (CanInstall && lAutoSelect)
				{
					// Auto-selected items are only preselected when they are top-level (their
					// parent is the root), when their parent is installed, or when the parent is
					// about to be installed.
					if (miParent.Parent == null || miParent.IsInstalled || miParent.Action == ModulAction.Install)
						SetAction(ModulAction.Install);
				}
			}

			// Sub-Items
			foreach (ModulItem mi in this)
				mi.CalcState();
		} // proc CalcState

		private bool RequestedUpdate()
		{
			if (verInstalled == null ||
				pkgRemote == null ||
				iLicense == LicenseState.Rejected ||
				iLicense == LicenseState.VersionCheckFailed ||
				verInstalled >= pkgRemote.Version)
				return false;
			else
				return true;
		} // func RequestedUpdate

		#endregion

		#region -- SetAction ----------------------------------------------------------

		/// <summary>
		/// Items whose license is Rejected or VersionCheckFailed ignore every requested change.
		/// </summary>
		public void SetAction(ModulAction iNewAction)
		{
			switch (License)
			{
				case LicenseState.Rejected:
				case LicenseState.VersionCheckFailed:
					break;
				default:
					if (iNewAction == ModulAction.Install)
					{
						iAction = ModulAction.Install;
						// Installing a child requires its parent: an uninstalled parent is set to
						// Install, recursing upward, and an installed parent is reset to None,
						// which also cancels any pending Remove on it. The root has no package, so
						// the climb stops at top-level items.
						if (miParent.HasPackage)
						{
							if (miParent.IsInstalled)
								miParent.SetAction(ModulAction.None);
							else if (miParent.Action != ModulAction.Install)
								miParent.SetAction(ModulAction.Install);
						}

						// Auto-select children are pulled in, except those whose package is
						// flagged for removal.
						foreach (ModulItem mi in this)
						{
							if (mi.lAutoSelect && !mi.lRemove)
								mi.SetAction(ModulAction.Install);
						}
					}
					else if (iNewAction == ModulAction.Remove)
					{
						iAction = ModulAction.Remove;

						// Removal cascades: installed children are removed as well, and children
						// that were only going to be installed lose that action.
						foreach (ModulItem mi in this)
						{
							if (mi.IsInstalled)
								mi.SetAction(ModulAction.Remove);
							else if (mi.Action == ModulAction.Install)
								mi.SetAction(ModulAction.None);
						}
					}
					else if (iNewAction == ModulAction.None)
					{
						// Check, if we have a update
						if (RequestedUpdate())
							iAction = ModulAction.Update;
						else
							iAction = ModulAction.None;

						// An uninstalled item that is deselected also clears any actions of its
						// children, since they cannot be installed without it.
						if (!IsInstalled)
						{
							// Entferne Aktionen der Subpunkte
							foreach (ModulItem mi in this)
							{
								if (mi.Action != ModulAction.None)
									mi.SetAction(ModulAction.None);
							}
						}
						else
						{
							// Entferne Remove Aktionen, die dieses Modul wieder deaktivieren
							if (miParent.IsInstalled && miParent.Action == ModulAction.Remove)
								miParent.SetAction(ModulAction.None);

							if (IsInstalled)
							{
								// Hidden installed children that were marked for removal by the
								// cascade are reset as well.
								foreach (ModulItem mi in this)
								{
									if (mi.IsInstalled && mi.IsHidden && mi.Action == ModulAction.Remove)
										mi.SetAction(ModulAction.None);
								}
							}
						}
					}
					break;
			}
		} // proc SetAction

		/// <summary>
		/// Maps a checked state onto an action: checked keeps an installed item (None) or installs
		/// it, and unchecked removes an installed item or clears the action. Returns false, without
		/// changes, for items that have no package.
		/// </summary>
		public bool SetAction(bool lChecked)
		{
			if (HasPackage)
			{
				if (lChecked)
				{
					if (IsInstalled)
						SetAction(ModulAction.None);
					else
						SetAction(ModulAction.Install);
				}
				else
				{
					if (IsInstalled)
						SetAction(ModulAction.Remove);
					else
						SetAction(ModulAction.None);
				}
				return true;
			}
			return false;
		} // proc SetAction

		#endregion

		#region -- Liste der Aktionen -------------------------------------------------

		/// <summary>
		/// System modules use the raw action and only create tasks for Update or Install; other
		/// items handle Install, Update and Remove.
		/// </summary>
		public void AddTasks(Task oTask, string sDataSource, LicenseManager lm, List<string> lstSummary, bool lInitTasks)
		{
			bool lHandled = false;

			if (HasPackage)
			{
				ModulTask mt = null;

				if (lSystemModule)
				{
					switch (iAction)
					{
						case ModulAction.Update:
							mt = new SystemModuleUpdateTask(sDataSource, ID);
							lstSummary.Add(String.Format("Aktualisiere Systemmodul '{0}' auf Version {1}...", Name, ReleaseVersion));
							break;
						case ModulAction.Install:
							mt = new SystemModuleInstallTask(sDataSource, ID, null);
							lstSummary.Add(String.Format("Installiere Systemmodul '{0}' auf Version {1}...", Name, ReleaseVersion));
							break;
					}							
				}
				else
				{
					switch (Action)
					{
						case ModulAction.Install:
							mt = new InstallTask(sDataSource, ID, lm);
							lstSummary.Add(String.Format("Installiere '{0}' der Version {1}...", Name, ReleaseVersion));
							break;
						case ModulAction.Update:
							mt = new UpdateTask(sDataSource, ID, lm);
							lstSummary.Add(String.Format("Aktualisiere '{0}' auf Version {1}...", Name, ReleaseVersion));
							break;
						case ModulAction.Remove:
							mt = new RemoveTask(sDataSource, ID);
							lstSummary.Add(String.Format("Entferne '{0}'...", Name));
							break;
					}
				}

				// Starte Aufgabe
				if (mt != null)
				{
					// For a removal, the children's tasks are added before this item's own task,
					// so the sub-modules are removed first; lHandled then stops the children from
					// being visited a second time below.
					if (Action == ModulAction.Remove)
					{
						// Entferne zuerst Untermenüpunkte
						foreach (ModulItem mi in this)
							mi.AddTasks(oTask, sDataSource, lm, lstSummary, lInitTasks);

						lHandled = true;
					}

					oTask.Wizard.InsertTask(oTask, mt);

					// When requested, the new task gets the wizard task's service provider before
					// Init is called on it.
					if (lInitTasks)
					{
						ITaskInit ti = mt;
						mt.ServiceProvider = oTask.ServiceProvider;
						if (ti != null)
							ti.Init();
					}
				}
			}

			if (!lHandled)
			{
				// Unterpunkte starten und den gleichen Wizard benutzen
				foreach (ModulItem mi in this)
					mi.AddTasks(oTask, sDataSource, lm, lstSummary, lInitTasks);
			}
		} // proc AddTasks

		/// <summary>
		/// Counts an Update, or any action at all on an item with the hidden flag or with an
		/// ADMIN-type package; this uses the raw hidden flag rather than IsHidden.
		/// </summary>
		public bool HasUpdateAction(bool lRecursive)
		{
			if (iAction == ModulAction.Update ||
				((lHidden || IsSystemModulePackage) && iAction != ModulAction.None))
				return true;

			if (lRecursive)
			{
				foreach (ModulItem mi in this)
				{
					if (mi.HasUpdateAction(true))
						return true;
				}
			}
			return false;
		} // func HasUpdateAction

		/// <summary>
		/// Collects items in preorder, with each item placed before its descendants, and tests each
		/// item non-recursively so that none is added twice.
		/// </summary>
		public void CollectUpdateActions(List<ModulItem> lstActions)
		{
			if (HasUpdateAction(false))
				lstActions.Add(this);
			childs.ForEach(delegate(ModulItem miCur) { miCur.CollectUpdateActions(lstActions); });
		} // proc CollectUpdateActions

		/// <summary>
		/// Removals of items with the hidden flag are not reported.
		/// </summary>
		public bool HasRemoveAction(bool lRecursive)
		{
			if (iAction == ModulAction.Remove && !lHidden)
				return true;

			if (lRecursive)
			{
				foreach (ModulItem mi in this)
				{
					if (mi.HasRemoveAction(true))
						return true;
				}
			}
			return false;
		} // func HasRemoveAction

		public void CollectRemoveActions(List<ModulItem> lstActions)
		{
			if (HasRemoveAction(false))
				lstActions.Add(this);
			childs.ForEach(delegate(ModulItem miCur) { miCur.CollectRemoveActions(lstActions); });
		} // proc CollectRemoveActions

		/// <summary>
		/// Always recursive: true if this item or any descendant has an action other than None.
		/// </summary>
		public bool HasModulAction
		{
			get
			{
				if (Action != ModulAction.None)
					return true;

				foreach (ModulItem mi in this)
				{
					if (mi.HasModulAction)
						return true;
				}
				return false;
			}
		} // prop HasModulAction

		/// <summary>
		/// Gathers the packages of descendants (not of this item itself) that are going to be
		/// installed or updated but whose license was denied, in preorder.
		/// </summary>
		public void NeedLicense(List<Package> oNeed)
		{
			foreach (ModulItem mi in this)
			{
				if ((mi.Action == ModulAction.Install || mi.Action == ModulAction.Update) &&
					mi.License == LicenseState.Denied)
					oNeed.Add(mi.Package);

				mi.NeedLicense(oNeed);
			}
		} // proc NeedLicense

		#endregion

		#region -- ToString -----------------------------------------------------------

		public override string ToString()
		{
			return String.Format("{0} ({1} <-> {2}) - {3}", sName, VersionLocal, VersionRemote, guidID);
		} // func ToString

		#endregion

		public Guid ID { get { return guidID; } }

		// Informations from the server
		public string Name { get { return sName; } }
		public string Description { get { return sDescription; } }
		public int? ScriptVersion { get { return iScriptVersion; } }
		public Version InstalledVersion { get { return verInstalled == null ? new Version(0, 0, 0, 0) : verInstalled; } }
		public string InstalledVersionString { get { return verInstalled == null ? Resources.NoVersionInstalled : verInstalled.ToString(); } }
		public DateTime? InstallDate { get { return dtInstalled; } }
		public Icon Icon { get { return icoProduct; } }

		// Local or remote information
		public Version ReleaseVersion
		{
			get
			{
				return pkgRemote == null ? new Version("0.0.0.0") : pkgRemote.Version;
			}
		} // func ReleaseVersion

		public string ReleaseVersionString
		{
			get
			{
				return pkgRemote == null ? Resources.NoVersionAvailable : ReleaseVersion.ToString();
			}
		} // func ReleaseVersionString

		public DateTime ReleaseDate
		{
			get
			{
				return pkgRemote == null ? DateTime.MinValue : pkgRemote.Release;
			}
		} // func ReleaseDate

		/// <summary>
		/// Returns the newer of the local and remote packages, preferring the local one when their
		/// versions are equal; it throws when the item has neither.
		/// </summary>
		public Package Package
		{
			get
			{
				if (pkgLocal == null && pkgRemote == null)
					throw new InvalidOperationException("Has no package.");
				else if (pkgLocal != null && pkgRemote != null)
					return pkgLocal.Version < pkgRemote.Version ? pkgRemote : pkgLocal;
				else if (pkgLocal != null)
					return pkgLocal;
				else
					return pkgRemote;
			}
		} // func Package

		public string VersionLocal { get { return verInstalled == null ? "" : verInstalled.ToString(); } }
		public object VersionRemote
		{
			get
			{
				// Empty when there is no package or the item is about to be removed.
				return !HasPackage || iAction == ModulAction.Remove ? "" : Package.Version.ToString();
			}
		} // func VersionRemote

		public bool IsInstalled { get { return verInstalled != null; } }
		public bool HasRemotePackage { get { return pkgRemote != null; } }
		public bool HasPackage { get { return pkgRemote != null || pkgLocal != null; } }
		public bool CanInstall { get { return iLicense != LicenseState.Rejected && HasPackage; } }
		/// <summary>
		/// Hidden when the item has the hidden flag, when the parent's license was rejected, or
		/// when the remote package is of type LIZ.
		/// </summary>
		public bool IsHidden
		{
			get
			{
				if (lHidden)
					return true;
				if (miParent != null && miParent.License == LicenseState.Rejected)
					return true;
				if (pkgRemote != null && pkgRemote.Type != null && pkgRemote.Type.Equals("LIZ", StringComparison.CurrentCultureIgnoreCase))
					return true;
				return false;
			}
		} // func IsHidden

		public bool IsSystemModulePackage
		{
			get
			{
				return pkgRemote != null &&
					pkgRemote.Type != null &&
					pkgRemote.Type.Equals("ADMIN", StringComparison.CurrentCultureIgnoreCase);
			}
		} // func IsSystemModulePackage

		public LicenseState License { get { return iLicense; } }

		public ModulAction Action { get { return iAction; } }
		public ModulItem Parent { get { return miParent; } }
		public int Count { get { return childs.Count; } }

		#region IEnumerable<ModulItem> Members

		public IEnumerator<ModulItem> GetEnumerator()
		{
			return childs.GetEnumerator();
		} // GetEnumerator

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return childs.GetEnumerator();
		} // GetEnumerator

		#endregion

		/// <summary>
		/// The package's Icon property names one of its items, whose data is decoded as an icon; it
		/// returns null when the property or the item is missing.
		/// </summary>
		private static Icon GetIconFromPackage(Package pkg)
		{
			string sIcon = pkg.GetProperty<string>("Icon", null);
			if (sIcon != null)
			{
				PackageItem pkgi = pkg.Items.Find(sIcon);
				if (pkgi != null)
				{
					using (MemoryStream dat = new MemoryStream(pkgi.Data.ReadToArray()))
						return new Icon(dat);
				}
			}
			return null;
		} // proc GetIconFromPackage

		#region -- Informationen von der Installierten Instanz ------------------------

		/// <summary>
		/// Expects rows in preorder, with each item's children directly after it. The loop takes
		/// rows belonging to miParent and recurses when the next row is a child of the item just
		/// added; it returns false once the reader is exhausted, which unwinds every level. For
		/// example, with rows A, B (child of A) and C (top-level), the recursion under A adds B and
		/// then returns true at C, and the root loop adds C.
		/// </summary>
		private static bool CollectInstalledProductItems(ProductReader r, ModulItem miParent)
		{
			while (r.ParentID == miParent.ID)
			{
				ModulItem mi = new ModulItem(miParent, r);
				miParent.childs.Add(mi);
				
				if (!r.Read())
					return false;
				else if (mi.ID == r.ParentID)
				{
					if (!CollectInstalledProductItems(r, mi))
						return false;
				}
			}

			// A row whose parent is not found in the current chain unwinds all the way to the
			// root, where it is reported as a damaged structure.
			if (miParent.ID != Guid.Empty)
				return true;
			else
				throw new InternalException("Structure is damaged.");
		} // proc CollectInstalledProductItems

		/// <summary>
		/// SQL errors are only logged, so the tree keeps whatever rows were collected before the
		/// failure.
		/// </summary>
		private static void CollectInstalledProducts(LoggerProxy oLog, ModulItem miRoot, ServerInstance oInst)
		{
			try
			{
                using (DbCommand cmd = oInst.Connection.CreateCommand("exec Module.dbo.ModulList 1"))
				using (DbDataReader r = cmd.ExecuteReader())
				{
					if (r.Read())
						CollectInstalledProductItems(new ProductReader(r), miRoot);
				}
			}
			catch (System.Data.SqlClient.SqlException e)
			{
				oLog.Except(e);
			}
		} // proc CollectInstalledProducts

		#endregion

		#region -- Available Packages -------------------------------------------------

		/// <summary>
		/// For each parent, the whole package list is scanned. At the root, top-level packages are
		/// those whose parent ID equals their own ID; below it, packages match on their parent ID.
		/// Packages with an empty product ID are skipped.
		/// </summary>
		private static void CollectAvailableProducts(ModulItem miRoot, ModulItem miParent, CollectPackagesTask oArcAdmin, LicenseManager lm)
		{
			foreach (Package p in oArcAdmin.Packages)
			{
				if (p.ProductID != Guid.Empty && // Version2010 hat ModulStatus == 0
					((miParent.ID == Guid.Empty && p.ProductID == p.ParentProductID) ||
					 (p.ProductID != p.ParentProductID && p.ParentProductID == miParent.ID)))
				{
					// Find Kind in des Tree
					ModulItem miCur = miParent.Find(p.ProductID, false);

					// Modul gibt es schon?
					if (miCur == null && miRoot.Find(p.ProductID, true) != null)
						throw new InternalException("Structure is damaged.");

					// Neuen Eintrag anlegen
					if (miCur == null)
						miParent.childs.Add(miCur = new ModulItem(miParent, p, lm, false));
					else if (!miCur.lSystemModule) // Systemmodule werden nicht über das online-updates aktualisiert
						miCur.Update(p, lm);

					// Neuer Parent --> alle Kinder der Packages prüfen
					CollectAvailableProducts(miRoot, miCur, oArcAdmin, lm);
				}
			}
		} // proc CollectAvailableProducts

		/// <summary>
		/// Adds a system module from its package and reads the installed version from the
		/// database-level Version extended property of the database named by the package (master by
		/// default).
		/// </summary>
		private static void InitSystemModul(LoggerProxy oLog, ModulItem miRoot, CollectPackagesTask arcAdmin, DBCon oCon, Guid guid, bool mustExist)
		{
			Version verInstalled = null;

			// find package
			Package pkgMaster = arcAdmin.FindByProductID(guid);
			if (pkgMaster == null)
			{
				// A missing required module aborts the tree; a missing optional module is skipped.
				if (mustExist)
					throw new WizardException(Resources.SourceOfSystemModuleNotFound, CoreDB.GetSystemModuleName(guid));
				else
					return;
			}

			// bekommen wir heraus, ob der Dienst installiert ist und, in welcher Version?
			try
			{
				string sDatabase = pkgMaster.GetProperty<string>("Database", "master");
				if (sDatabase != null)
					sDatabase = sDatabase.Replace("]", "]]");
				using (DbCommand cmd = oCon.CreateCommand(String.Format("select value from [{0}].sys.extended_properties where class = 0 and name = 'Version'", sDatabase)))
				using (DbDataReader r = cmd.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (r.Read())
						verInstalled = new Version(r.GetString(0));
				}
			}
			catch (Exception)
			{
				// Any failure, including a missing property, is logged and leaves the version
				// null, so the module counts as not installed.
				oLog.Warn("Version des Produktes {0} konnte nicht ermittelt werden -> Installation notwendig", guid);
			}
			
			ModulItem miParent = miRoot;
			if (pkgMaster.ProductID != pkgMaster.ParentProductID)
				miParent = miRoot.Find(pkgMaster.ParentProductID, true);

			// Created with no license manager and marked as a system module, so
			// CollectAvailableProducts later leaves it unchanged.
			ModulItem mi = new ModulItem(miParent, pkgMaster, null, true);
			mi.verInstalled = verInstalled;
			miParent.childs.Add(mi);
		} // proc InitSystemModul

		#endregion

		#region -- CreateTree ---------------------------------------------------------

		/// <summary>
		/// The order matters: installed products come first so that system modules and packages can
		/// find their parents in the tree, and CalcState runs last because it needs the complete
		/// tree and the license states.
		/// </summary>
		public static ModulItem CreateTree(IServiceProvider sp, ServerInstance oInst, bool lEnforcePackages)
		{
			// Initialisiere
			IWizard oWiz = sp.GetService<IWizard>(true);
			LoggerProxy oLog = new LoggerProxy(sp);

			CollectPackagesTask arcAdmin = oWiz.FindTask<CollectPackagesTask>();
			// A missing package task is only an error when packages are enforced; otherwise the
			// tree holds just the installed products.
			if (lEnforcePackages && arcAdmin == null)
				throw new InvalidOperationException("CollectArchivesTask needed.");

			// Starte alle Routinen
			ModulItem miRoot = new ModulItem();

			if (oInst != null && oInst.IsConnected)
				CollectInstalledProducts(oLog, miRoot, oInst);
			if (arcAdmin != null)
			{
				InitSystemModul(oLog, miRoot, arcAdmin, oInst.Connection, CoreDB.guidCore, true);
				InitSystemModul(oLog, miRoot, arcAdmin, oInst.Connection, CoreDB.guidModule, true);
				InitSystemModul(oLog, miRoot, arcAdmin, oInst.Connection, CoreDB.guidDistributeClients, false);

				bool lOwnLicenseManager;
				LicenseManager lm = LicenseManager.GetLicenseManager(sp, out lOwnLicenseManager);
				try
				{
					CollectAvailableProducts(miRoot, miRoot, arcAdmin, lm);
				}
				finally
				{
					// The license manager is freed only when GetLicenseManager reported that this
					// call owns it, and the finally block ensures this even if collecting fails.
					if (lOwnLicenseManager)
						Procs.FreeAndNil(ref lm);
				}
			}

			// Berechne die Status
			miRoot.CalcState();

			// Rückgabe
			return miRoot;
		} // proc CreateTree

		#endregion
	} // class ModulItem

	#endregion
}
