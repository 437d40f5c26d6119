	/*
	 * Extends TabControl so its look comes from an exchangeable painter object. Painter classes
	 * are found by reflection through TwTabControlPainterAttribute and cached in a static
	 * name-to-type dictionary. DrawStyle turns a name into a new instance through the type's
	 * parameterless constructor and hands it to DrawStylePainter. DrawStylePainter detaches the
	 * old painter and attaches the new one through the painter's Control property. Appearance is
	 * read-only here, so only painters change it, and a new Alignment is applied only when the
	 * current painter's CanAlign allows it.
	 */
	namespace RaldaRix.Core.Ctrls
	{
		using System;
		using System.Collections.Generic;
		using System.Windows.Forms;
		using System.ComponentModel;
		using System.Drawing;
		using System.Reflection;
		using System.Drawing.Design;

		using RaldaRix.Core.Ctrls.Design;
		using RaldaRix.Core.Stuff;
		using RaldaRix.Core.Attributes;

		////////////////////////////////////////////////////////////////////////////
		/// <summary>Erweitertes TabCntrol für Darstellungen</summary>
		[ToolboxBitmap(typeof(TwTabControl), "Imgs.TabControl.bmp")]
		public class TwTabControl : TabControl
		{
			#region -- Konstruktor ------------------------------------------------------

			public TwTabControl()
			{
			} // ctor

			#endregion
		
			#region -- Painter ----------------------------------------------------------

			/// <summary>
			/// This instance is created without its Control being set, so its Attach does not run
			/// until a painter is assigned through DrawStylePainter.
			/// </summary>
			private TwTabControlPainterBase oPainter = new Ctrls.TabControlPainter.NormalTabControl();

			/// <summary>
			/// Filled lazily by InitPainterTypes; null means the scan has not run yet.
			/// </summary>
			private static Dictionary<string, Type> oPainterTypes = null;

			#endregion

			#region -- Appearance - Bremse ----------------------------------------------

			[Browsable(false)]
			public new TabAppearance Appearance { get { return base.Appearance; } }
			public new TabAlignment Alignment
			{
				get { return base.Alignment; }
				set
				{
					// A rejected alignment is ignored without an error; the base painter accepts
					// every value.
					if (oPainter.CanAlign(value))
						base.Alignment = value;
				} // set
			} // prop Alignment

			#endregion

			#region -- Allgemeine Eigenschaften -----------------------------------------

			[TwCategory("Darstellung")]
			[TwDescription("Gibt die Darstellungsklasse an.")]
			[Editor(typeof(TwTabControlDrawStyleEditor), typeof(UITypeEditor))]
			[DefaultValue("Normal")]
			[Browsable(true)]
			public string DrawStyle
			{
				get { return NameFromPainterType(oPainter.GetType()); }
				set
				{
					// Assigning the current name again keeps the existing painter instance.
					if (DrawStyle != value)
					{
						// A name that is not registered makes the dictionary indexer throw
						// KeyNotFoundException.
						Type oType = PainterTypes[value];
						// GetConstructor with Type.EmptyTypes finds only a public parameterless
						// constructor; without one the painter cannot be created and
						// InternalException is thrown.
						ConstructorInfo oInfo = oType.GetConstructor(Type.EmptyTypes);
						if (oInfo == null)
							throw new InternalException("Painter ({0}) hat keinen Standard-Konstruktor.", oType.FullName);
						DrawStylePainter = (TwTabControlPainterBase)oInfo.Invoke(null);
					}
				} // set
			} // prop DrawStyle

			#endregion

			#region -- Painteranbindung -------------------------------------------------

			[Browsable(false)]
			public TwTabControlPainterBase DrawStylePainter
			{
				get
				{
					return oPainter;
				} // get
				set
				{
					if (oPainter != value)
					{
						// Setting Control to null runs Detach on the old painter before it is
						// replaced.
						if (oPainter != null)
							oPainter.Control = null;

						oPainter = value;
						// Assigning null installs a fresh Normal painter instead, so oPainter is
						// not left null.
						if (oPainter == null) // Fallback auf Normal
							oPainter = new Ctrls.TabControlPainter.NormalTabControl();

						if (oPainter != null)
							oPainter.Control = this;
					}
				} // set
			} // prop DrawStylePainter

			#endregion

			#region -- Statische Funktionen ---------------------------------------------

			private static void InitPainterTypes()
			{
				// The scan runs once, and later calls reuse the cache until RefreshPainterTypes
				// clears it.
				if (oPainterTypes != null)
					return;

				oPainterTypes = new Dictionary<string, Type>();
				// Each class found is keyed by its attribute name; when two classes share a name,
				// the one stored later replaces the earlier.
				foreach (CollectedType oInfo in CollectedType.CollectClasses(typeof(TwTabControlPainterAttribute), typeof(TwTabControlPainterBase)))
					oPainterTypes[((TwTabControlPainterAttribute)oInfo.Attribute).Name] = oInfo.Type;
			} // sub InitPainterTypes

			public static void RefreshPainterTypes()
			{
				// Clearing the cache first forces InitPainterTypes to scan again.
				oPainterTypes = null;
				InitPainterTypes();
			} // sub RefreshPainterTypes

			
			public static string NameFromPainterType(Type oType)
			{
				// Passing false means only an attribute declared on the type itself counts; a type
				// without one is listed under its plain class name.
				object[] oAttr = oType.GetCustomAttributes(typeof(TwTabControlPainterAttribute), false);
				return oAttr.Length == 0 ? oType.Name : ((TwTabControlPainterAttribute)oAttr[0]).Name;
			} // func NameFromPainterType

			public static Dictionary<string, Type> PainterTypes
			{
				get
				{
					InitPainterTypes();
					return oPainterTypes;
				} // get
			} // prop PainterTypes

			#endregion
		} // class TwTabControl

		////////////////////////////////////////////////////////////////////////////
		/// <summary>Basisklasse für Painter-Klassen</summary>
		public abstract class TwTabControlPainterBase
		{
			#region -- Konstruktor/Attach/Detach ----------------------------------------

			protected virtual void Attach(TwTabControl oCtrl)
			{
			} // sub Attach

			protected virtual void Detach(TwTabControl oCtrl)
			{
			} // sub Detach

			/// <summary>
			/// Consulted by TwTabControl.Alignment; the base class accepts every alignment.
			/// </summary>
			public virtual bool CanAlign(TabAlignment oNewAlign)
			{
				return true;
			} // func CanAlign

			#endregion

			#region -- Attach Controls --------------------------------------------------

			private TwTabControl oCtrl;

			protected internal TwTabControl Control
			{
				get { return oCtrl; }
				// The setter does not compare values, so assigning the same control again runs
				// Detach and then Attach again. The previous control is always detached before the
				// new one is attached.
				set
				{
					if (oCtrl != null)
						Detach(oCtrl);
					oCtrl = value;
					if (oCtrl != null)
						Attach(oCtrl);
				} // set
			} // prop Control

			#endregion
		}

		/// <summary>Mit diesem Attribute können Darstellungsklassen für das TwTabControl</summary>
		[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
		public class TwTabControlPainterAttribute : Attribute
		{
			public TwTabControlPainterAttribute(string sName)
			{
				this.sName = sName;
			} // ctor

			public string Name { get { return sName; } }
			private string sName;
		} // class TwTabControlPainterAttribute
	} // namespace RaldaRix.Core.Ctrls
