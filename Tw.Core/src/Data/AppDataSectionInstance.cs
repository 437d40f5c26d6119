/*
 * Each section of the settings tree keeps its own values under case-insensitive names, plus child
 * sections that are matched by both name and definition. A read falls back to the section at the
 * same place in the defaults tree, found again on every read. Values go to and from XML value
 * nodes whose type attribute names the .NET type. ICustomTypeDescriptor shows each value as a
 * bindable property with a change event. All state is guarded by the owner's SyncRoot, and change
 * events are raised only after that lock is released.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Neo.Lib.Stuff;

namespace RaldaRix.Core.Data
{
	#region -- class AppDataSectionInstance -------------------------------------------

	/// <summary>Eine Sektion der Einstellungen. Für die Datenbindung von Windows Forms hat sie je
	/// Wert eine Eigenschaft gleichen Namens, z.B. <c>DataBindings.Add("Checked", section,
	/// "FilterVisible")</c>; auch noch nicht gesetzte Werte lassen sich binden.</summary>
	public sealed class AppDataSectionInstance : ICustomTypeDescriptor
	{
		#region -- class ValueDescriptor ----------------------------------------------

		/// <summary>
		/// One property per value name. Reads go through the section's GetValue, so they include
		/// the defaults, and ResetValue removes only the section's own value so that the default
		/// shows again.
		/// </summary>
		private sealed class ValueDescriptor : PropertyDescriptor
		{
			private readonly Type type;

			public ValueDescriptor(string sName, Type type)
				: base(sName, null)
			{
				this.type = type;
			} // ctor

			public override bool CanResetValue(object component) { return GetValue(component) != null; }
			public override object GetValue(object component) { return ((AppDataSectionInstance)component).GetValue(Name); }
			public override void ResetValue(object component) { SetValue(component, null); }
			public override void SetValue(object component, object value) { ((AppDataSectionInstance)component).SetValue(Name, value); }
			public override bool ShouldSerializeValue(object component) { return GetValue(component) != null; }

			/// <summary>
			/// Gives the section access to the protected OnValueChanged, which reaches the handlers
			/// that bindings registered with AddValueChanged.
			/// </summary>
			internal void RaiseValueChanged(object component)
			{
				OnValueChanged(component, EventArgs.Empty);
			} // proc RaiseValueChanged

			public override Type ComponentType { get { return typeof(AppDataSectionInstance); } }
			public override bool IsReadOnly { get { return false; } }
			public override Type PropertyType { get { return type; } }
			public override bool SupportsChangeEvents { get { return true; } }
		} // class ValueDescriptor

		#endregion

		#region -- class ValueChangedDescriptor ---------------------------------------

		/// <summary>Ereignis "&lt;Wert&gt;Changed" (Mono meldet Bindungen Änderungen nur über
		/// solche Ereignisse).</summary>
		private sealed class ValueChangedDescriptor : EventDescriptor
		{
			private readonly ValueDescriptor value;

			/// <summary>
			/// The event handlers are forwarded to the value descriptor's change handlers, so
			/// subscribing to "XChanged" or to property X's value change reaches the same list.
			/// </summary>
			public ValueChangedDescriptor(ValueDescriptor value)
				: base(value.Name + "Changed", null)
			{
				this.value = value;
			} // ctor

			public override void AddEventHandler(object component, Delegate value) { this.value.AddValueChanged(component, (EventHandler)value); }
			public override void RemoveEventHandler(object component, Delegate value) { this.value.RemoveValueChanged(component, (EventHandler)value); }

			public override Type ComponentType { get { return typeof(AppDataSectionInstance); } }
			public override Type EventType { get { return typeof(EventHandler); } }
			public override bool IsMulticast { get { return true; } }
		} // class ValueChangedDescriptor

		#endregion

		#region -- class ValueDescriptorCollection ------------------------------------

		/// <summary>Find ohne Beachtung der Groß-/Kleinschreibung (so suchen Bindungen) liefert
		/// auch für noch fehlende Werte eine Eigenschaft. Exakt gesucht werden nur vorhandene
		/// Werte (Mono fragt so nach einer Eigenschaft "&lt;Name&gt;IsNull").</summary>
		private sealed class ValueDescriptorCollection : PropertyDescriptorCollection
		{
			private readonly AppDataSectionInstance section;

			public ValueDescriptorCollection(AppDataSectionInstance section, PropertyDescriptor[] properties)
				: base(properties)
			{
				this.section = section;
			} // ctor

			/// <summary>
			/// A case-insensitive search with a name goes through GetDescriptor, which creates a
			/// descriptor even when the value is missing. Any other search only sees the
			/// descriptors taken when the collection was built.
			/// </summary>
			public override PropertyDescriptor Find(string name, bool ignoreCase)
			{
				return ignoreCase && !String.IsNullOrEmpty(name) ? section.GetDescriptor(name) : base.Find(name, ignoreCase);
			} // func Find
		} // class ValueDescriptorCollection

		#endregion

		private readonly AppData owner;
		private readonly AppDataSectionInstance parent;
		private readonly string sName;
		private readonly AppDataSectionDef def;
		private readonly AppDataSectionInstance defaults;
		/// <summary>
		/// Keys are compared case-insensitively, so "Path" and "path" are the same value.
		/// </summary>
		private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private readonly List<AppDataSectionInstance> children = new List<AppDataSectionInstance>();
		/// <summary>
		/// Descriptors are cached per name and never removed, so bound controls keep their
		/// descriptor through Clear and Assign.
		/// </summary>
		private readonly Dictionary<string, ValueDescriptor> descriptors = new Dictionary<string, ValueDescriptor>(StringComparer.OrdinalIgnoreCase);
		private readonly AppDataValues oValues;
		private readonly AppDataSectionCollection oSections;

		/// <param name="defaults">Nur ohne parent: die Sektion mit den Vorgaben.</param>
		internal AppDataSectionInstance(AppData owner, AppDataSectionInstance parent, string sName, AppDataSectionDef def, AppDataSectionInstance defaults)
		{
			this.owner = owner;
			this.parent = parent;
			this.sName = sName;
			this.def = def;
			this.defaults = defaults;
			this.oValues = new AppDataValues(this);
			this.oSections = new AppDataSectionCollection(this);
		} // ctor

		/// <summary>
		/// Gives "srv@LocInst" for instance srv of LocInst, but only "LocInst" for the default
		/// instance.
		/// </summary>
		public override string ToString()
		{
			return IsDefault || def == null ? sName : sName + "@" + def.Name;
		} // func ToString

		#region -- Change -------------------------------------------------------------

		/// <summary>Nur Änderungen im Baum der AppData (nicht in Kopien) sind zu speichern.</summary>
		private void OnChanged()
		{
			// Walks up to the top section. Copies from CreateCopy have no parent and the defaults
			// tree is a separate root, so changes there never mark the files as changed.
			AppDataSectionInstance r = this;
			while (r.parent != null)
				r = r.parent;
			if (r == owner.Instance)
				owner.OnChanged();
		} // proc OnChanged

		/// <summary>
		/// The lock covers only the lookup, so handlers run without holding it. A name with no
		/// descriptor has nothing bound and raises nothing.
		/// </summary>
		private void OnValueChanged(string sValueName)
		{
			ValueDescriptor d;
			lock (owner.SyncRoot)
				descriptors.TryGetValue(sValueName, out d);
			if (d != null)
				d.RaiseValueChanged(this);
		} // proc OnValueChanged

		/// <summary>
		/// The descriptors are taken as a snapshot under the lock and raised afterwards. Only this
		/// section's descriptors are raised, not those of its children.
		/// </summary>
		private void OnAllValuesChanged()
		{
			ValueDescriptor[] ds;
			lock (owner.SyncRoot)
				ds = descriptors.Values.ToArray();
			foreach (ValueDescriptor d in ds)
				d.RaiseValueChanged(this);
		} // proc OnAllValuesChanged

		#endregion

		#region -- Values -------------------------------------------------------------

		internal object GetValue(string sValueName)
		{
			lock (owner.SyncRoot)
			{
				object v;
				if (values.TryGetValue(sValueName, out v))
					return v;
				// The section's own value wins. Otherwise the lookup repeats in the default
				// section, which may in turn fall back further.
				AppDataSectionInstance d = DefaultSection;
				return d == null ? null : d.GetValue(sValueName);
			}
		} // func GetValue

		/// <summary>Die Sektion der Vorgaben an derselben Stelle; für eine Instanz ohne eigene
		/// Vorgaben die Standardinstanz ihrer Definition (z.B. für "srv@LocInst" "LocInst").</summary>
		private AppDataSectionInstance DefaultSection
		{
			// Worked through for "srv@LocInst" under the root: the root gives the defaults tree,
			// which is searched for srv@LocInst and then for LocInst@LocInst. Inside the defaults
			// tree, the defaults root has no defaults, so the chain ends with null.
			get
			{
				if (parent == null)
					return defaults;
				AppDataSectionInstance p = parent.DefaultSection;
				return p == null ? null : p.FindChild(sName, def) ?? p.FindChild(def.Name, def);
			}
		} // prop DefaultSection

		internal void SetValue(string sValueName, object value)
		{
			if (String.IsNullOrEmpty(sValueName))
				throw new ArgumentNullException("sValueName");

			lock (owner.SyncRoot)
			{
				object old;
				bool lExists = values.TryGetValue(sValueName, out old);
				// Setting null on a missing value does nothing. On an existing value it removes
				// it, so the default shows through again.
				if (value == null)
				{
					if (!lExists)
						return;
					values.Remove(sValueName);
				}
				else
				{
					// Equal values are skipped, but an IObjectSerialize value always counts as a
					// change, even when it is the same reference.
					if (lExists && Object.Equals(old, value) && !(value is IObjectSerialize))
						return;
					values[sValueName] = value;
				}
				OnChanged();
			}
			// Raised outside the lock, after OnChanged has already marked the change.
			OnValueChanged(sValueName);
		} // proc SetValue

		private static object CloneValue(object value)
		{
			IObjectSerialize o = value as IObjectSerialize;
			// IObjectSerialize values are cloned. Any other value is stored as the same reference.
			return o != null ? o.Clone() : value;
		} // func CloneValue

		#endregion

		#region -- Sections -----------------------------------------------------------

		private AppDataSectionInstance FindChild(string sChildName, AppDataSectionDef childDef)
		{
			// Comparing def with == is valid because AppData.GetDef returns one object per name,
			// and copies share the same owner.
			return children.Find(c => c.def == childDef && String.Compare(c.sName, sChildName, StringComparison.OrdinalIgnoreCase) == 0);
		} // func FindChild

		/// <summary>
		/// Takes no lock itself. Every caller shown (GetSection, Add, AssignCore via Assign,
		/// ReadContent via AppData.Read) already holds the owner's lock.
		/// </summary>
		private AppDataSectionInstance GetChild(string sChildName, AppDataSectionDef childDef, bool lCreate)
		{
			AppDataSectionInstance c = FindChild(sChildName, childDef);
			if (c == null && lCreate)
				children.Add(c = new AppDataSectionInstance(owner, this, sChildName, childDef, null));
			return c;
		} // func GetChild

		/// <summary>Sektion zum Pfad <c>a\b@def\c</c>; ohne lCreate null, wenn sie fehlt.</summary>
		internal AppDataSectionInstance GetSection(string sPath, bool lCreate)
		{
			lock (owner.SyncRoot)
			{
				AppDataSectionInstance cur = this;
				// Empty parts are skipped, so a leading or doubled backslash is harmless and an
				// empty path returns this section. "Update" becomes name and definition "Update",
				// while "srv@LocInst" becomes name srv with definition LocInst.
				foreach (string sPart in sPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
				{
					int iPos = sPart.IndexOf('@');
					string sChildName = iPos < 0 ? sPart : sPart.Substring(0, iPos);
					string sDefName = iPos < 0 ? sPart : sPart.Substring(iPos + 1);

					cur = cur.GetChild(sChildName, owner.GetDef(sDefName), lCreate);
					// Only possible without lCreate: the walk stops at the first missing step.
					if (cur == null)
						return null;
				}
				return cur;
			}
		} // func GetSection

		/// <summary>Die Untersektionen mit Inhalt.</summary>
		internal AppDataSectionInstance[] GetChildren()
		{
			// A snapshot, so enumerating it needs no lock. Empty children stay in the list but are
			// left out here.
			lock (owner.SyncRoot)
				return children.Where(c => !c.IsEmpty).ToArray();
		} // func GetChildren

		/// <summary>Legt eine weitere Instanz der Definition dieser Sektion im selben
		/// Elternknoten an (gibt es sie schon, wird sie zurückgegeben).</summary>
		public AppDataSectionInstance Add(string sInstanceName)
		{
			if (String.IsNullOrEmpty(sInstanceName))
				throw new ArgumentNullException("sInstanceName");
			// The top section has no siblings. For example, LocInst.Add("srv2") gives the parent's
			// child "srv2@LocInst", or returns it if it already exists.
			if (parent == null)
				throw new InvalidOperationException(String.Format("Die Sektion '{0}' hat keinen Elternknoten.", this));

			lock (owner.SyncRoot)
				return parent.GetChild(sInstanceName, def, true);
		} // func Add

		/// <summary>Entfernt alle Werte, auch die der Untersektionen. Eine leere Sektion wird
		/// weder aufgezählt noch gespeichert.</summary>
		public void Clear()
		{
			lock (owner.SyncRoot)
			{
				// An empty section returns early, so it neither marks a change nor raises events.
				if (IsEmpty)
					return;
				ClearCore();
				OnChanged();
			}
			OnAllValuesChanged();
		} // proc Clear

		/// <summary>Die Untersektionen bleiben als leere Objekte, damit gehaltene Verweise gültig
		/// bleiben.</summary>
		private void ClearCore()
		{
			// Recursive, but it raises no events, and the child objects stay in the children list.
			values.Clear();
			foreach (AppDataSectionInstance c in children)
				c.ClearCore();
		} // proc ClearCore

		/// <summary>Tiefe Kopie, die nicht zur AppData gehört (mit denselben Vorgaben).</summary>
		internal AppDataSectionInstance CreateCopy()
		{
			// With no parent the copy is its own top section, so OnChanged in it reaches no file.
			// It stores this section's current default section, so reads in the copy fall back to
			// the same defaults.
			AppDataSectionInstance copy = new AppDataSectionInstance(owner, null, sName, def, DefaultSection);
			copy.Assign(this);
			return copy;
		} // func CreateCopy

		/// <summary>Übernimmt Werte und Untersektionen von src (tief kopiert).</summary>
		internal void Assign(AppDataSectionInstance src)
		{
			lock (owner.SyncRoot)
			{
				AssignCore(src);
				OnChanged();
			}
			// Only this section's descriptors are notified. Bound values in child sections get no
			// event.
			OnAllValuesChanged();
		} // proc Assign

		private void AssignCore(AppDataSectionInstance src)
		{
			values.Clear();
			foreach (KeyValuePair<string, object> kv in src.values)
				values[kv.Key] = CloneValue(kv.Value);

			// vorhandene Sektionen bleiben erhalten, damit gehaltene Verweise gültig bleiben
			foreach (AppDataSectionInstance c in children)
			{
				// Children that src lacks are emptied, not removed. Children of src are matched by
				// name and definition, or created, and then filled recursively.
				if (src.FindChild(c.sName, c.def) == null)
					c.ClearCore();
			}
			foreach (AppDataSectionInstance c in src.children)
				GetChild(c.sName, c.def, true).AssignCore(c);
		} // proc AssignCore

		#endregion

		#region -- Xml ----------------------------------------------------------------

		private static string GetTypeName(Type type)
		{
			// Core library types are written by full name, such as "System.Int32". All other types
			// are written with their assembly-qualified name.
			return type.Assembly == typeof(object).Assembly ? type.FullName : type.AssemblyQualifiedName;
		} // func GetTypeName

		private static Type ResolveType(string sTypeName)
		{
			Type type = Type.GetType(sTypeName, false);
			if (type != null)
				return type;

			// Assembly schon geladen, aber in anderer Version
			int iPos = sTypeName.IndexOf(',');
			// The name is cut at its first comma, and the type is then looked up in every loaded
			// assembly. If no assembly has it, null is returned and ReadValue skips the value.
			string sFullName = iPos < 0 ? sTypeName : sTypeName.Substring(0, iPos).Trim();
			foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = asm.GetType(sFullName, false);
				if (type != null)
					return type;
			}
			return null;
		} // func ResolveType

		/// <summary>
		/// Returns false when the value cannot be written as text, and the caller then deletes the
		/// node. The value is never null here, because SetValue and ReadContent store no nulls.
		/// </summary>
		private static bool WriteValue(NeoXmlNode x, object value)
		{
			IObjectSerialize o = value as IObjectSerialize;
			if (o != null)
				o.Write(x);
			else if (value is string)
				x.AsString = (string)value;
			else if (value is DateTime)
				x.AsString = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
			else
			{
				TypeConverter conv = TypeDescriptor.GetConverter(value.GetType());
				// The converter has to work in both directions, otherwise ReadValue could not
				// restore the value.
				if (!conv.CanConvertFrom(typeof(string)) || !conv.CanConvertTo(typeof(string)))
					return false; // nicht als Text darstellbar
				x.AsString = conv.ConvertToInvariantString(value);
			}
			x.SetAttributeAsString("type", GetTypeName(value.GetType()));
			return true;
		} // func WriteValue

		private static object ReadValue(NeoXmlNode x)
		{
			// A node without a type attribute is read as a string.
			Type type = ResolveType(x.GetAttributeAsString("type", "System.String"));
			if (type == null)
				return null;

			if (typeof(IObjectSerialize).IsAssignableFrom(type))
			{
				// Needs a public parameterless constructor. Any exception here is caught per value
				// in ReadContent.
				IObjectSerialize o = (IObjectSerialize)Activator.CreateInstance(type);
				o.Read(x);
				return o;
			}
			else if (type == typeof(string))
				return x.AsString;
			else if (type == typeof(DateTime))
				return XmlConvert.ToDateTime(x.AsString, XmlDateTimeSerializationMode.RoundtripKind);
			else
				return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(x.AsString);
		} // func ReadValue

		/// <summary>
		/// Takes no lock; AppData.Write holds it. Values are written before sections, and empty
		/// sections are left out.
		/// </summary>
		internal void WriteContent(NeoXmlNode xml)
		{
			foreach (KeyValuePair<string, object> kv in values)
			{
				NeoXmlNode x = xml.Add("value", true);
				x.SetAttributeAsString("name", kv.Key);
				if (!WriteValue(x, kv.Value))
					x.Delete();
			}
			foreach (AppDataSectionInstance c in children)
			{
				if (c.IsEmpty)
					continue;
				NeoXmlNode x = xml.Add("section", true);
				x.SetAttributeAsString("name", c.sName);
				// The def attribute is left out for a default instance, and ReadContent then takes
				// the name as the definition, so both forms read back the same.
				if (!c.IsDefault)
					x.SetAttributeAsString("def", c.def.Name);
				c.WriteContent(x);
			}
		} // proc WriteContent

		internal void ReadContent(NeoXmlNode xml)
		{
			// Values are added to the existing ones, which AppData.Read has cleared beforehand.
			// Reading calls neither OnChanged nor any change event.
			foreach (NeoXmlNode x in xml.Find("value"))
			{
				string sValueName = x.GetAttributeAsString("name", null);
				if (String.IsNullOrEmpty(sValueName))
					continue;
				try
				{
					object value = ReadValue(x);
					if (value != null)
						values[sValueName] = value;
				}
				catch (Exception e) when (!(e is OutOfMemoryException))
				{
					// ein nicht lesbarer Wert fehlt, die übrigen Einstellungen bleiben
				}
			}
			foreach (NeoXmlNode x in xml.Find("section"))
			{
				string sChildName = x.GetAttributeAsString("name", null);
				if (String.IsNullOrEmpty(sChildName))
					continue;
				// Creates the child if needed, under the lock held by AppData.Read.
				GetChild(sChildName, owner.GetDef(x.GetAttributeAsString("def", sChildName)), true).ReadContent(x);
			}
		} // proc ReadContent

		internal bool HasObjectValues()
		{
			// Checks the whole subtree. AppDataFiles.IsChanged uses it to decide whether the XML
			// must be built and compared.
			return values.Values.Any(v => v is IObjectSerialize) || children.Any(c => c.HasObjectValues());
		} // func HasObjectValues

		#endregion

		#region -- ICustomTypeDescriptor ----------------------------------------------

		private ValueDescriptor GetDescriptor(string sValueName)
		{
			lock (owner.SyncRoot)
			{
				ValueDescriptor d;
				if (!descriptors.TryGetValue(sValueName, out d))
				{
					object v = GetValue(sValueName);
					// The property type is fixed by the first value found, including defaults, or
					// is object if there is none. A later value of another type does not change
					// it.
					descriptors[sValueName] = d = new ValueDescriptor(sValueName, v == null ? typeof(object) : v.GetType());
				}
				return d;
			}
		} // func GetDescriptor

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			string[] names;
			lock (owner.SyncRoot)
				names = values.Keys.ToArray();
			// Only the section's own values become properties, not names found only in the
			// defaults. Other names are still reached through Find.
			return new ValueDescriptorCollection(this, names.Select(n => (PropertyDescriptor)GetDescriptor(n)).ToArray());
		} // func ICustomTypeDescriptor.GetProperties

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
		{
			// The attribute filter is ignored, so the same properties are returned.
			return ((ICustomTypeDescriptor)this).GetProperties();
		} // func ICustomTypeDescriptor.GetProperties

		/// <summary>
		/// Passing true tells TypeDescriptor to skip this custom descriptor, which avoids recursing
		/// back into these methods.
		/// </summary>
		AttributeCollection ICustomTypeDescriptor.GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
		string ICustomTypeDescriptor.GetClassName() { return TypeDescriptor.GetClassName(this, true); }
		string ICustomTypeDescriptor.GetComponentName() { return sName; }
		TypeConverter ICustomTypeDescriptor.GetConverter() { return TypeDescriptor.GetConverter(this, true); }
		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() { return null; }
		object ICustomTypeDescriptor.GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
		/// <summary>Je Wert mit Eigenschaft ein Ereignis "&lt;Wert&gt;Changed".</summary>
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			// Only values that already have a descriptor, because a binding has looked them up,
			// get a "Changed" event.
			lock (owner.SyncRoot)
				return new EventDescriptorCollection(descriptors.Values.Select(d => (EventDescriptor)new ValueChangedDescriptor(d)).ToArray());
		} // func ICustomTypeDescriptor.GetEvents

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
		{
			return ((ICustomTypeDescriptor)this).GetEvents();
		} // func ICustomTypeDescriptor.GetEvents
		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) { return this; }

		#endregion

		/// <summary>Name der Instanz.</summary>
		public string Name { get { return sName; } }
		/// <summary>Definition der Sektion; Instanzen derselben Definition teilen das Objekt.</summary>
		public AppDataSectionDef Def { get { return def; } }
		/// <summary>Ist dies die Standardinstanz der Definition (Name gleich Definitionsname)?</summary>
		public bool IsDefault { get { return def != null && String.Compare(sName, def.Name, StringComparison.OrdinalIgnoreCase) == 0; } }
		/// <summary>Werte der Sektion.</summary>
		public AppDataValues Values { get { return oValues; } }
		/// <summary>Untersektionen.</summary>
		public AppDataSectionCollection Sections { get { return oSections; } }

		/// <summary>
		/// Recursive: a section is empty only when it and all its children hold no values. The lock
		/// is reentrant, so the nested calls do not block.
		/// </summary>
		private bool IsEmpty
		{
			get
			{
				lock (owner.SyncRoot)
					return values.Count == 0 && children.All(c => c.IsEmpty);
			}
		} // prop IsEmpty
	} // class AppDataSectionInstance

	#endregion
}
