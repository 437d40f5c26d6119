	namespace RaldaRix.Core.Ctrls
	{
		using System;
		using System.Text;
		using System.ComponentModel;
		using System.Windows.Forms;

		using RaldaRix.Core.Properties;
		using RaldaRix.Core.Stuff;

		////////////////////////////////////////////////////////////////////////////
		/// <summary>Eingabefeld für Kurztasten</summary>
		public class TwHotKeyBox : TextBox
		{
			#region -- Konstruktor ------------------------------------------------------

			/// <summary>Eingabefeld für Kurztasten</summary>
			public TwHotKeyBox()
				: base()
			{
				// Shows the "no hotkey" text from the start.
				UpdateKeyText();
			} // ctor

			#endregion

			#region -- Eingabeüberwachung -----------------------------------------------

			/// <summary>
			/// This uses a bit outside the standard modifier mask so the Windows key can be stored
			/// in a Keys value.
			/// </summary>
			public const Keys VK_WIN = (Keys)0x00080000;

			public override bool PreProcessMessage(ref Message m)
			{
				// All keyboard messages are taken here, so the TextBox never types characters;
				// only the shortcut text is shown.
				if (m.Msg >= 0x100 && // WM_KEYFIRST
					m.Msg <= 0x0108) // WM_KEYLAST
				{
					if (m.Msg == 0x0100 /*WM_KEYDOWN*/ || m.Msg == 0x0104 /* WM_SYSKEYDOWN */)
					{
						// When AcceptsTab is false, Tab still moves focus instead of being
						// recorded.
						if (!AcceptsTab && m.WParam.ToInt32() == 9) // TAB Funktion nur aktiv, wenn Tab am kommen gehindert wird
							return base.PreProcessMessage(ref m);
						Keys iNewKey = (Keys)m.WParam;
						int iFlags = m.LParam.ToInt32();
						// Bit 30 of lParam is the previous key state. Repeats are swallowed so
						// holding a key does not rebuild the shortcut.
						if ((iFlags & 0x40000000) != 0) // Key wurde bereits gedrückt (Autorepeat) Keine NotSupport-Exception
							return true;
						else if (!lReading)
						{
							iCurrentKey = Keys.None;
							lReading = true;
						}
						if (iNewKey == Keys.ShiftKey) // NewKey = Shift
							iCurrentKey |= Keys.Shift;
						else if (iNewKey == Keys.ControlKey) // NewKey = Control
							iCurrentKey |= Keys.Control;
						else if (iNewKey == Keys.Menu) // NewKey = Alt
							iCurrentKey |= Keys.Alt;
						else if (iNewKey == Keys.LWin || iNewKey == Keys.RWin) // NewKey = Win
						{
							// The Windows key is ignored unless CanUseWinKey is set.
							if (lCanUseWinKey)
								iCurrentKey  |= VK_WIN;
						}
						else if (!lModifiersOnly || (iCurrentKey != Keys.None && iCurrentKey != Keys.Shift))
							iCurrentKey = (iCurrentKey & Keys.Modifiers) | iNewKey;
						UpdateKeyText();
					} // if WM_KEYDOWN || WM_SYSKEYDOWN
					else if (m.Msg == 0x0101 /*WM_KEYUP*/ || m.Msg == 0x0105 /* WM_SYSKEYUP */)
					{
						if (!AcceptsTab && m.WParam.ToInt32() == 9) // TAB Funktion nur aktiv, wenn Tab am kommen gehindert wird
							return base.PreProcessMessage(ref m);
						if (!lReading) return true;
						Keys iNewKey = (Keys)m.WParam;
						if (iNewKey == Keys.ShiftKey)
							iCurrentKey &= ~Keys.Shift;
						else if (iNewKey == Keys.ControlKey)
							iCurrentKey &= ~Keys.Control;
						else if (iNewKey == Keys.Menu)
							iCurrentKey &= ~Keys.Alt;
						else if (iNewKey == Keys.LWin || iNewKey == Keys.RWin)
							iCurrentKey &= ~VK_WIN;
						else if ((iCurrentKey & Keys.KeyCode) != Keys.None)
						{
							lReading = false;
							SetValidKey(iCurrentKey);
							return true;
						}

						// Releasing every modifier without a main key clears the shortcut to None.
						if (iCurrentKey == Keys.None)
						{
							lReading = false;
							SetValidKey(Keys.None);
							return true;
						}
						else
						{
							UpdateKeyText();
						}
					}
					return true;
				}
				return base.PreProcessMessage(ref m);
			} // func PreProcessMessage

			/// <summary>
			/// lReading starts as true, so the first key down does not reset state that is already
			/// empty.
			/// </summary>
			private bool lModifiersOnly = true, lReading = true;

			private void UpdateKeyText()
			{
				// The flag lets only this method's own text updates raise TextChanged.
				lCanChangeText = true;
				try
				{
					// While recording, the partial combination is shown with a trailing plus, for
					// example "Ctrl+"; otherwise the committed key is shown.
					base.Text = ConvertKeyToString(iCurrentKey == Keys.None ? iValidKey : iCurrentKey, false);
				}
				finally
				{
					lCanChangeText = false;
				}
				Select(Text.Length, 0);
			} // proc UpdateKeyText

			#endregion

			#region -- Allgemeine Ereignisse --------------------------------------------

			private bool lCanChangeText = false;

			/// <summary>
			/// Any other text change, such as a paste, is reverted to the shortcut display.
			/// </summary>
			protected override void OnTextChanged(EventArgs e)
			{
				if (lCanChangeText)
					base.OnTextChanged(e);
				else
					UpdateKeyText();
			} // proc OnTextChanged

			protected override void OnLeave(EventArgs e)
			{
				lReading = false;
				// Leaving the box drops a half-entered combination and shows the committed key
				// again.
				iCurrentKey = Keys.None;
				UpdateKeyText();
				base.OnLeave(e);
			} // proc OnLeave

			#endregion

			#region -- Kurztastenverarbeitung -------------------------------------------

			public event EventHandler HotKeyChanged;

			public event EventHandler HotKeyValueChanged;

			/// <summary>
			/// Both events fire together; HotKeyValueChanged serves data binding of HotKeyValue.
			/// </summary>
			protected virtual void OnHotKeyChanged(EventArgs e)
			{
				if (HotKeyChanged != null)
					HotKeyChanged(this, e);

				if (HotKeyValueChanged != null)
					HotKeyValueChanged(this, e);
			} // proc OnHotKeyChanged

			private void SetValidKey(Keys iNewKey)
			{
				iCurrentKey = Keys.None;
				// Events fire only when the committed key actually changes.
				if (iNewKey != iValidKey)
				{
					iValidKey = iNewKey;
					OnHotKeyChanged(EventArgs.Empty);
				}
				UpdateKeyText();
			} // proc SetValidKey

			private Keys iValidKey = Keys.None, iCurrentKey = Keys.None;
			private bool lCanUseWinKey = false;

			#endregion

			#region -- Properties -------------------------------------------------------

			[Browsable(false)]
			[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public override string Text
			{
				get { return base.Text; }
				// Text cannot be set from outside; the display always comes from the hotkey.
				set { }
			} // prop Text

			/// <summary>Aktuell gültige Kurztaste</summary>
			[Category("Daten")]
			[Browsable(true)]
			[DefaultValue(Keys.None)]
			[Description("Gewählte Kurztaste.")]
			public Keys HotKey
			{
				get { return iValidKey; }
				set
				{
					SetValidKey(value);
				}
			} // prop HotKey

			[Category("Daten")]
			[Browsable(true)]
			[DefaultValue(0)]
			[Bindable(BindableSupport.Yes)]
			[Description("Gewählte Kurztaste als Integer.")]
			public int HotKeyValue
			{
				get { return (int)HotKey; }
				set { HotKey = (Keys)value; }
			} // prop HotKeyValue

			/// <summary>Erlaubt es nur Tasten mit Modifikator einzugeben (HotKey kann auch 'None' sein)</summary>
			[Category("Daten")]
			[Browsable(true)]
			[DefaultValue(true)]
			[Description("Werden nur Tasten akzeptiert, die einen Modifikator besitzen. (Ausgenommen Umschalt)")]
			public bool ModifiersOnly
			{
				get { return lModifiersOnly; }
				set { lModifiersOnly = value; }
			} // prop ModifiersOnly

			/// <summary>Erlaubt es die Windowstaste als Bestandteil der Kombination zu verwenden.</summary>
			[Category("Daten")]
			[Browsable(true)]
			[DefaultValue(false)]
			[Description("Wird die Windowstaste als Modifikator akzeptiert.")]
			public bool CanUseWinKey
			{
				get { return lCanUseWinKey; }
				set { lCanUseWinKey = value; }
			} // prop CanUseWinKey

			#endregion

			#region -- HotKey zu Zeichenkette umwandeln ---------------------------------

			/// <summary>Wandelt eine Zeichenkette in eine Kurztaste um (Aktuelles GUI-Culture)</summary>
			/// <param name="sValue">Eingabe</param>
			/// <param name="iKey">Kurztaste</param>
			/// <returns>War die Umwandlung erfolgreich</returns>
			public static bool ConvertStringToKey(string sValue, out Keys iKey)
			{
				return ConvertStringToKey(sValue, System.Globalization.CultureInfo.CurrentUICulture, out iKey);
			} // func ConvertStringToKey

			/// <summary>Wandelt eine Zeichenkette in eine Kurztaste um</summary>
			/// <param name="sValue">Eingabe</param>
			/// <param name="culture">Culture.</param>
			/// <param name="iKey">Kurztaste</param>
			/// <returns>War die Umwandlung erfolgreich</returns>
			public static bool ConvertStringToKey(string sValue, System.Globalization.CultureInfo culture, out Keys iKey)
			{
				iKey = Keys.None;
				if (String.IsNullOrEmpty(sValue))
					return true;

				// Parts are split on "+", so a plus key written as "+" cannot be parsed.
				string[] sComponents = sValue.Split(new char[] { '+' });

				string[] sModifiers = new string[]
					{
						Resources.ResourceManager.GetString("rsCtrl", culture),
						Resources.ResourceManager.GetString("rsShift", culture),
						Resources.ResourceManager.GetString("rsAlt", culture),
						Resources.ResourceManager.GetString("rsWin", culture),
						Resources.ResourceManager.GetString("rsNoHotkey", culture)
					};

				int iFoundIndex = -1;
				int iFoundCount = 0;
				for (int i = 0; i < sComponents.Length; i++)
				{
					// Modifier names match the localized resources of the given culture, ignoring
					// case.
					int iIndex = Array.FindIndex<string>(sModifiers, delegate(string cur) { return String.Compare(cur, sComponents[i], true) == 0; });

					if (iIndex == -1)
					{
						// Entries that are not modifiers are counted, and only the position of the
						// last one is kept.
						iFoundIndex = i;
						iFoundCount++;
					}

					// Index 4, the "no hotkey" text, adds no bits, so it parses as None.
					switch (iIndex)
					{
						case 0: // Ctrl
							iKey |= Keys.Control;
							break;
						case 1: // Shift
							iKey |= Keys.Shift;
							break;
						case 2: // Alt
							iKey |= Keys.Alt;
							break;
						case 3: // Win
							iKey |= VK_WIN;
							break;
					} // switch
				} // for

				if (iFoundCount == 0) // Keine unbekannten Keys -> Kurztastenkombination ohne Taste
					return true;
				else if (iFoundCount == 1) // Ein Key -> normale Kurztaste
				{
					TypeConverter converter = TypeDescriptor.GetConverter(typeof(Keys));
					object oKey;
					try
					{
						oKey = converter.ConvertFromString(null, culture, sComponents[iFoundIndex]);
					}
					catch (FormatException)
					{
						return false;
					}
					catch (ArgumentException)
					{
						return false;
					}
					if (oKey == null)
						return false;
					iKey |= (Keys)oKey;
					return true;
				}
				else
					return false; // Fehler in der Unwandlung
			} // func ConvertStringToKey

			/// <summary>Wandelt eine Kurztaste in eine normale Zeichenkette um (Aktuelles GUI-Culture)</summary>
			/// <param name="iKey">Kurztaste</param>
			/// <returns>Zeichenkette</returns>
			public static string ConvertKeyToString(Keys iKey)
			{
				return ConvertKeyToString(iKey, true);
			} // func ConvertKeyToString

			/// <summary>Wandelt eine Kurztaste in eine normale Zeichenkette um (Aktuelles GUI-Culture)</summary>
			/// <param name="iKey">Kurztaste</param>
			/// <param name="lNoTrailingPlus">Soll ein nachfolgendes + verhindert werden.</param>
			/// <returns>Zeichenkette</returns>
			public static string ConvertKeyToString(Keys iKey, bool lNoTrailingPlus)
			{
				return ConvertKeyToString(iKey, lNoTrailingPlus, System.Globalization.CultureInfo.CurrentUICulture);
			} // func ConvertKeyToString

			/// <summary>Wandelt eine Kurztaste in einer normale Zeichenkette um</summary>
			/// <param name="iKey">Kurztaste</param>
			/// <param name="lNoTrailingPlus">Soll ein nachfolgendes + verhindert werden.</param>
			/// <param name="culture">Culture.</param>
			/// <returns>Zeichenkette</returns>
			public static string ConvertKeyToString(Keys iKey, bool lNoTrailingPlus, System.Globalization.CultureInfo culture)
			{
				// There is room for at most four modifiers and one key code.
				string[] drTeile = new string[5];
				int iIndex = 0;

				if ((iKey & Keys.Control) != 0)
					drTeile[iIndex++] = Resources.ResourceManager.GetString("rsCtrl", culture);
				if ((iKey & Keys.Shift) != 0)
					drTeile[iIndex++] = Resources.ResourceManager.GetString("rsShift", culture);
				if ((iKey & Keys.Alt) != 0)
					drTeile[iIndex++] = Resources.ResourceManager.GetString("rsAlt", culture);
				if ((iKey & VK_WIN) != 0)
					drTeile[iIndex++] = Resources.ResourceManager.GetString("rsWin", culture);

				Keys iNewKey = iKey & Keys.KeyCode;
				if (iNewKey != Keys.None)
				{
					TypeConverter converter = TypeDescriptor.GetConverter(typeof(Keys));
					drTeile[iIndex++] = converter.ConvertToString(null, culture, iNewKey);
				}
				else if (iIndex > 0 && !lNoTrailingPlus)
					drTeile[iIndex++] = "";

				if (iIndex == 0)
					return Resources.ResourceManager.GetString("rsNoHotkey", culture);
				return String.Join("+", drTeile, 0, iIndex);
			} // func ConvertKeyToString

			#endregion
		} // class TwHotKeyBox
	} // namespace RaldaRix.Core.Ctrls
