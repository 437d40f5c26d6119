/*
 * Draws tool strips and menus with rounded, gradient-filled highlights taken from a
 * ProfessionalColorTable, and defers to the base professional renderer whenever the table asks for
 * system colors or visual styles are off. Item backgrounds funnel into a few private helpers that
 * fill and outline rounded rectangles, with the shared radius field and the table's gradient pairs
 * deciding the look. A static, lock-guarded cache hands out one renderer per TwToolStripType
 * value, created from the TwRendererAttribute on that enum field. The subclasses differ from this
 * renderer only in how a strip's own background is painted: a form gradient, a control-color
 * gradient, nothing, or colors from a parent's grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Core.Ctrls
{
	#region class TwToolStripRenderer ----------------------------------------

	///////////////////////////////////////////////////////////////////////////////
	public class TwToolStripRenderer : ToolStripProfessionalRenderer
	{
		#region -- Garmevio-Styles ------------------------------------------------------
		/// <summary>
		/// Corner radius for item fills and borders; split button halves and dropped-down items
		/// pass it for only some of the four radius arguments.
		/// </summary>
		private float radius = 1.5F;
		#endregion

		#region -- Ctor -----------------------------------------------------------
		public TwToolStripRenderer()
			:base(new TwProfessionalColors())
		{
			// Both constructors switch off the base renderer's rounded strip edges.
			RoundedEdges = false;
		}

		/// <summary>
		/// Every helper reads colors through ColorTable, so the supplied table decides all
		/// gradients and borders.
		/// </summary>
		public TwToolStripRenderer(ProfessionalColorTable colortable)
			: base(colortable)
		{
			RoundedEdges = false;
		}
		#endregion

		#region -- overrides ------------------------------------------------------
		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			// Only drop-down menus get the base border; top-level strips are drawn without one.
			if (e.ToolStrip.IsDropDown)
				base.OnRenderToolStripBorder(e);
		}

		protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
		{
			// Panel zeichnen, wenn enabled
			if (!e.Item.Enabled)
				return;

			// Menu
			if (UseSystemColors)
				base.OnRenderMenuItemBackground(e);
			else
			{
				if (e.Item.Selected)
				{
					// Inset 3 px at the left and 2 px at the right: for an item 100 px wide the
					// highlight covers x 3 through 97 (width 95).
					Rectangle rct = new Rectangle(0 + 3, 0, e.Item.Width - 1 - 4, e.Item.Height);

					// The top color is white blended with ButtonSelectedGradientBegin at 75, and
					// the border below uses 50, so menu highlights differ from button highlights,
					// which use the raw table colors.
					using (Brush brh = new LinearGradientBrush(rct, 
                                               RaldaRix.Core.Stuff.TwColors.GetAlphaBlendedColor(Color.White, ColorTable.ButtonSelectedGradientBegin, 75),
						                                           ColorTable.ButtonSelectedGradientEnd, 
                                               LinearGradientMode.Vertical))
					{
						e.Graphics.FillRoundRectangle(brh, rct, 3f);
					}
					using (Pen pn = new Pen(RaldaRix.Core.Stuff.TwColors.GetAlphaBlendedColor(Color.White, ColorTable.ButtonSelectedBorder, 50)))
						e.Graphics.DrawRoundRectangle(pn, rct, 3f);
				}
			}
		}

    protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
    {
      if (e.Image == null)
        return;

      Rectangle r = e.ImageRectangle;
      // Exact type test, so subclasses of ToolStripMenuItem are not shifted; the 2 px shift
      // matches the ones in OnRenderItemCheck and DrawCheckBackground, keeping image and check
      // frame aligned.
      if (e.Item.GetType() == typeof(ToolStripMenuItem))
        r.Offset(2, 0);

      // Full color only while an enabled item is hot or pressed; otherwise DrawLighterImage is
      // told whether the item is enabled.
      if ((e.Item.Selected || e.Item.Pressed) && e.Item.Enabled)
        e.Graphics.DrawImage(e.Image, r);
      else
        e.Graphics.DrawLighterImage(e.Image, r, e.Item.Enabled);
    } // proc OnRenderItemImage

		protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
		{
			// An item with its own image gets only the check frame behind it; the image itself
			// comes from OnRenderItemImage.
			if (e.Item.Image != null)
			{
				DrawCheckBackground(e);
				return;
			}

			// Without an item image, the check glyph in e.Image is drawn, offset the same way as
			// item images.
			if (e.Image != null && e.ImageRectangle != Rectangle.Empty)
			{
				Rectangle r = e.ImageRectangle;
				if (e.Item.GetType() == typeof(ToolStripMenuItem))
					r.Offset(2, 0);

				DrawCheckBackground(e);
				r.Offset(0, 1);                        // Image etwas nach unten verschieben
				// Draws pixel for pixel from the glyph's top-left corner, cropping to the
				// rectangle's size instead of scaling.
				e.Graphics.DrawImage(e.Image, r, new Rectangle(Point.Empty, r.Size), GraphicsUnit.Pixel);
			}
		}

		protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
		{
			Rectangle rct = e.AffectedBounds;
			// The margin starts 2 px in and is 4 px shorter than the bounds; e.g. bounds
			// (0,0,24,100) give (2,2,25,96), and the separator line runs at x = 27 from y = 2 to
			// 97.
			Rectangle r = new Rectangle(rct.X + 2, e.AffectedBounds.Y + 2, e.AffectedBounds.Width + 1, e.AffectedBounds.Height - 4);

			using (Brush brh = new LinearGradientBrush(r, ColorTable.ImageMarginGradientBegin, ColorTable.ImageMarginGradientEnd, LinearGradientMode.Horizontal))
				e.Graphics.FillRectangle(brh, r);
			using (Pen p = new Pen(ColorTable.SeparatorDark))
				e.Graphics.DrawLine(p, r.Right, r.Top, r.Right, r.Bottom - 1);
		}
		#endregion

		#region -- Zeichnen der ButtonGrafik --------------------------------------

		protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
		{
			// Optional public bool property RenderButtonBackground on the item: the background is
			// skipped only when that property exists and is false; items without it are painted as
			// usual.
			PropertyInfo pi = e.Item.GetType().GetProperty("RenderButtonBackground", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, typeof(bool), new Type[] { }, null);
			if (pi != null && (bool)pi.GetValue(e.Item, null) == false)
				return;

			if (UseSystemColors)
				base.OnRenderDropDownButtonBackground(e);
			else
			{
				ToolStripDropDownItem item = e.Item as ToolStripDropDownItem;
				if (item != null)
				{
					// An open drop-down that has entries gets the menu-pressed gradient shaped by
					// its drop-down direction; otherwise the ordinary hot or pressed background
					// applies.
					if (item.Pressed && item.HasDropDownItems)
					{
						DrawPressedGradient(e.Graphics, new Rectangle(Point.Empty, item.Size), item.DropDownDirection);
						return;
					}
				}
				DrawItemBackGround(e);
			}
		}

		protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
		{
			PropertyInfo pi = e.Item.GetType().GetProperty("RenderButtonBackground", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, typeof(bool), new Type[] { }, null);
			if (pi != null && (bool)pi.GetValue(e.Item, null) == false)
				return;

			if (UseSystemColors)
			{
				ToolStripButton stb = e.Item as ToolStripButton;
				// In system-color mode, a checked button with an image gets no background unless
				// it is hot or pressed.
				if (stb.CheckState == CheckState.Checked && stb.Image != null && !stb.Pressed && !stb.Selected)
					return;
				else
					base.OnRenderButtonBackground(e);
			}
			else
			{
				ToolStripButton stb = e.Item as ToolStripButton;
				// Unchecked buttons and buttons with images get the ordinary hot or pressed
				// background; a checked or indeterminate button without an image always gets a
				// fill and a border, in pressed style while hot.
				if (stb.CheckState == CheckState.Unchecked || stb.Image != null)
					DrawItemBackGround(e);
				else
				{
					Graphics g = e.Graphics;
					Rectangle r = new Rectangle(Point.Empty, stb.Size);
					if (stb.Selected)
						DrawPressedButtonFill(g, r);
					else
						DrawCheckedButtonFill(g, r);

					DrawItemBorder(g, r);
				}
			}
		}

		protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
		{
			if (UseSystemColors)
				base.OnRenderSplitButtonBackground(e);
			else
			{
				ToolStripSplitButton item = e.Item as ToolStripSplitButton;
				Graphics g = e.Graphics;

				if (item != null)
				{
					// The whole split button counts as highlighted if either half is hot or
					// pressed.
					bool bSelected = item.Pressed || item.ButtonPressed || item.Selected || item.ButtonSelected;
					if (bSelected)
						DrawItemBackGround(e);

					if (item.ButtonPressed)
					{
						Rectangle r = item.ButtonBounds;
						// Trims 1 px off the top, bottom and left of the button part (the right
						// side instead of the left for RightToLeft); ButtonBounds (0,0,30,22)
						// become (1,1,29,20).
						Padding p = item.RightToLeft == RightToLeft.Yes ? new Padding(0, 1, 1, 1) : new Padding(1, 1, 0, 1);
						r = DeflateRect(r, p);
						// Only the first and last radius arguments are nonzero, the same pattern
						// DrawPressedGradient uses for a rightward drop-down.
						DrawPressedButtonFill(g, r, radius, 0.0f, 0.0f, radius);
					}
					else if (item.Pressed)
						DrawPressedGradient(e.Graphics, new Rectangle(Point.Empty, item.Size), item.DropDownDirection);

					// The splitter is painted in the border color only while the button is
					// highlighted and not dropped down.
					if (bSelected && item.Pressed == false)
					{
						using (Brush brh = new SolidBrush(ColorTable.ButtonSelectedBorder))
							g.FillRectangle(brh, item.SplitterBounds);
					}

					bool bShouldDrawArrow = true;
					if (!bSelected)
					{
						// When not highlighted, the arrow is hidden only if the tool strip has a
						// public bool ShowSplitButtonArrowAlways that is false; strips without
						// that property always show the arrow.
						PropertyInfo pi = e.ToolStrip.GetType().GetProperty("ShowSplitButtonArrowAlways", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, typeof(bool), new Type[] { }, null);
						if (pi != null && (bool)pi.GetValue(e.ToolStrip, null) == false)
							bShouldDrawArrow = false;
					}

					if (bShouldDrawArrow)
					{
						Rectangle r = item.DropDownButtonBounds;
						// Moves the arrow box 1 px left within the drop-down part.
						r.Offset(-1, 0);
						DrawArrow(new ToolStripArrowRenderEventArgs(g, item, r, SystemColors.ControlText, ArrowDirection.Down));
					}

				}
			}
		}
		#endregion

		#region -- helper ----------------------------------------------------------

    private void DrawCheckBackground(ToolStripItemImageRenderEventArgs e)
    {
      Graphics g = e.Graphics;
      if (UseSystemColors)
      {
        Rectangle r = e.ImageRectangle;
        // The check frame is 2 px wider than the image on each side and spans the item height
        // minus 1 px at top and bottom: ImageRectangle X 4, width 16 in a 22 px item gives
        // (2,1,20,20), then (4,1,20,20) for a menu item.
        Rectangle rct = new Rectangle(r.Left - 2, 1, e.ImageRectangle.Width + 4, e.Item.Height - 2);

        if (e.Item.GetType() == typeof(ToolStripMenuItem))
          rct.Offset(2, 0);

        Color col = e.Item.Selected ? ColorTable.CheckSelectedBackground : ColorTable.CheckBackground;
        // Pressed wins over selected when choosing the fill.
        col = e.Item.Pressed ? ColorTable.CheckPressedBackground : col;
        using (Brush brh = new SolidBrush(col))
          g.FillRectangle(brh, rct);
        using (Pen p = new Pen(ColorTable.ButtonSelectedBorder))
          g.DrawRectangle(p, rct.X, rct.Y, rct.Width - 1, rct.Height - 1);

      }
      else
      {
        Rectangle r = e.ImageRectangle;
        Rectangle rct = new Rectangle(r.Left - 2, 1, e.ImageRectangle.Width + 4, e.Item.Height - 2);

        if (e.Item.GetType() == typeof(ToolStripMenuItem))
          rct.Offset(2, 0);

        Color col = e.Item.Pressed ? ColorTable.ButtonPressedHighlight : ColorTable.ButtonCheckedGradientBegin;
        if (e.Item.Selected && e.Item.Enabled)
        {
          // The hot frame grows: (4,1,20,20) becomes (2,0,24,22) and then width 22; only the first
          // and last radius arguments are nonzero.
          rct.Inflate(2, 1);
          rct.Width -= 2;
          using (Brush brh = new SolidBrush(col))
            g.FillRoundRectangle(brh, rct, 3f, 0f, 0f, 3F);
          using (Pen p1 = new Pen(ColorTable.ButtonSelectedBorder))
            g.DrawRoundRectangle(p1, rct, 3f, 0f, 0f, 3f);
        }
        else
        {
          using (Brush brh = new SolidBrush(col))
            g.FillRoundRectangle(brh, rct, 3f);
          using (Pen p1 = new Pen(ColorTable.ButtonSelectedBorder))
            g.DrawRoundRectangle(p1, rct, 3);
        }
      }
    } // proc DrawCheckBackground

		private void DrawItemBackGround(ToolStripItemRenderEventArgs e)
		{
			Graphics g = e.Graphics;
			ToolStripItem item = e.Item;
			Rectangle rct = new Rectangle(Point.Empty, item.Size);

			// Pressed takes precedence over selected; an idle item draws nothing, not even a
			// border.
			if (item.Pressed)
				DrawPressedButtonFill(g, rct);
			else if (item.Selected)
				DrawSelectedButtonFill(g, rct);
			else
				return;

			DrawItemBorder(g, rct);
		}

		private void DrawItemBorder(Graphics g, Rectangle bounds)
		{
			using (Pen p1 = new Pen(ColorTable.ButtonSelectedBorder))
				g.DrawRoundRectangle(p1, bounds, radius);
			// A second outline 1 px inside the first, white at alpha 72, drawn over the fill.
			bounds.Inflate(-1, -1);
			using (Pen p2 = new Pen(Color.FromArgb(72, 255, 255, 255)))
				g.DrawRoundRectangle(p2, bounds, radius);
		}

		private void DrawPressedButtonFill(Graphics g, Rectangle bounds)
		{
			// Passes the same radius for all four arguments; the split button calls the overload
			// with its own four values.
			DrawPressedButtonFill(g, bounds, radius, radius, radius, radius);
		}

		private void DrawPressedButtonFill(Graphics g, Rectangle bounds, float r1, float r2, float r3, float r4)
		{
			using (Brush brh = new LinearGradientBrush(bounds,
				ColorTable.ButtonPressedGradientBegin, ColorTable.ButtonPressedGradientEnd,
				LinearGradientMode.Vertical))
				g.FillRoundRectangle(brh, bounds, r1, r2, r3, r4);
		}

		private void DrawSelectedButtonFill(Graphics g, Rectangle bounds)
		{
			using (Brush brh = new LinearGradientBrush(bounds,
				ColorTable.ButtonSelectedGradientBegin, ColorTable.ButtonSelectedGradientEnd,
				LinearGradientMode.Vertical))
				g.FillRoundRectangle(brh, bounds, radius);
		}

		private void DrawCheckedButtonFill(Graphics g, Rectangle bounds)
		{
			using (Brush brh = new LinearGradientBrush(bounds,
				ColorTable.ButtonCheckedGradientBegin, ColorTable.ButtonCheckedGradientEnd,
				LinearGradientMode.Vertical))
				g.FillRoundRectangle(brh, bounds, radius);
		}

		private void DrawPressedGradient(Graphics g, Rectangle bounds, ToolStripDropDownDirection direct)
		{
			using (Brush brh = new LinearGradientBrush(bounds,
				ColorTable.MenuItemPressedGradientBegin, ColorTable.MenuItemPressedGradientEnd,
				LinearGradientMode.Vertical))
			{
				// The drop-down direction decides which radius arguments are zero; fill and
				// outline use the same set so their shapes line up. Every direction other than
				// Right or Left, such as Below, uses the third pattern.
				switch (direct)
				{
					case ToolStripDropDownDirection.Right:
						g.FillRoundRectangle(brh, bounds, radius, 0, 0, radius);
						break;
					case ToolStripDropDownDirection.Left:
						g.FillRoundRectangle(brh, bounds, 0, radius, radius, 0);
						break;
					default:
						g.FillRoundRectangle(brh, bounds, radius, radius, 0, 0);
						break;
				}
			}
			using (Pen pn = new Pen(ColorTable.MenuBorder))
			{
				switch (direct)
				{
					case ToolStripDropDownDirection.Right:
						g.DrawRoundRectangle(pn, bounds, radius, 0, 0, radius);
						break;
					case ToolStripDropDownDirection.Left:
						g.DrawRoundRectangle(pn, bounds, 0, radius, radius, 0);
						break;
					default:
						g.DrawRoundRectangle(pn, bounds, radius, radius, 0, 0);
						break;
				}
			}
		}

		/// <summary>
		/// Rectangle is a value type, so the caller's value is untouched; Horizontal and Vertical
		/// are left plus right and top plus bottom.
		/// </summary>
		private Rectangle DeflateRect(Rectangle rect, Padding padding)
		{
			rect.X += padding.Left;
			rect.Y += padding.Top;
			rect.Width -= padding.Horizontal;
			rect.Height -= padding.Vertical;

			return rect;
		}

		/// <summary>
		/// True when the table requests system colors or visual styles are disabled; most overrides
		/// then hand over to the base renderer.
		/// </summary>
		private bool UseSystemColors { get { return ColorTable.UseSystemColors || !ToolStripManager.VisualStylesEnabled; } }
		#endregion

		#region -- Static ---------------------------------------------------------

		public static ToolStripRenderer GetDefault(TwToolStripType iTyp)
		{
			// The cache is static, so every caller gets the same renderer instance for a given
			// type.
			lock (rendererCache)
			{
				ToolStripRenderer r;
				if (!rendererCache.TryGetValue(iTyp, out r))
				{
					// Looks up the enum field by name; a value with no named field, such as an
					// undefined number cast to the enum, throws here.
					FieldInfo fi = typeof(TwToolStripType).GetField(iTyp.ToString());
					if (fi == null)
						throw new ArgumentNullException("FieldInfo");

					TwRendererAttribute ra = (TwRendererAttribute)Attribute.GetCustomAttribute(fi, typeof(TwRendererAttribute));
					// A field without TwRendererAttribute yields null, which is not cached, so the
					// lookup repeats on each call.
					if (ra == null)
						r = null;
					else
					{
						r = ra.CreateInstance();
						rendererCache.Add(iTyp, r);
					}
				}
				return r;
			}
		}

		/// <summary>
		/// Maps a renderer back to its enum value; this static overload takes a parameter, so calls
		/// such as r.GetType() below still reach object.GetType.
		/// </summary>
		public static TwToolStripType GetType(ToolStripRenderer oInstance)
		{
			if (oInstance == null)
				throw new ArgumentNullException("Instance");

			lock (rendererCache)
			{
				foreach (TwToolStripType iTyp in rendererCache.Keys)
				{
					ToolStripRenderer r = rendererCache[iTyp];
					// Matches either the same instance or any cached renderer of the same runtime
					// type.
					if (r == oInstance || r.GetType() == oInstance.GetType())
						return iTyp; // returnt wird der Key!
				}
			}

			// andere Möglichkeit herauszufinden ist:
			// Alle TwToolStripType Felder prüfen, ob an diesem Feld ein passendes Renderer-Attribut hängt.
			FieldInfo[] fiTw = typeof(TwToolStripType).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
			// Fallback for renderers not in the cache: returns the first public static enum field
			// whose attribute names exactly this runtime type, so subclasses do not match.
			foreach (FieldInfo fi in fiTw)
			{
				TwRendererAttribute ra = (TwRendererAttribute)Attribute.GetCustomAttribute(fi, typeof(TwRendererAttribute));
				if (ra != null)
				{
					if (ra.Type == oInstance.GetType())
						return (TwToolStripType)fi.GetValue(null);
				}
			}

			// With no match at all, the result is None.
			return TwToolStripType.None;
		}

		/// <summary>
		/// Guarded by locking on the dictionary itself in GetDefault and GetType.
		/// </summary>
		private static Dictionary<TwToolStripType, ToolStripRenderer> rendererCache = new Dictionary<TwToolStripType, ToolStripRenderer>();
		#endregion

		#region -- Properties -----------------------------------------------------

		/// <summary>
		/// Returns the cached renderer for Normal, created on first access.
		/// </summary>
		public static ToolStripRenderer Normal { get { return GetDefault(TwToolStripType.Normal); } }
		#endregion
	} // class TwToolStripRenderer

	#endregion

	#region class TwRendererAttribute ----------------------------------------

	/// <summary>
	/// Placed on TwToolStripType fields to name the renderer class that GetDefault instantiates for
	/// that value.
	/// </summary>
	[
	AttributeUsage(AttributeTargets.Field),
	]
	public class TwRendererAttribute : Attribute
	{
		#region -- Ctor/Dtor -------------------------------------------------------

		public TwRendererAttribute(Type type)
		{
			oType = type;
			// IsSubclassOf rejects ToolStripRenderer itself as well as unrelated types.
			if (!type.IsSubclassOf(typeof(ToolStripRenderer)))
				throw new ArgumentException("Muss von ToolStripRenderer abgeleitet sein.", "type");
		}
		#endregion

		#region -- Internal --------------------------------------------------------

		internal ToolStripRenderer CreateInstance()
		{
			// Needs a public parameterless constructor; each call builds a new renderer, and reuse
			// comes only from the cache in GetDefault.
			ConstructorInfo ci = oType.GetConstructor(new Type[] { });
			if (ci == null)
				throw new InvalidOperationException("Kein Standardconstructor gefunden.");

			return (ToolStripRenderer)ci.Invoke(null);
		}
		#endregion

		#region -- Properties ------------------------------------------------------

		public Type Type { get { return oType; } }

		private Type oType;
		#endregion
	} // class TwRendererAttribute

	#endregion

	#region class TwToolStripRendererForm ------------------------------------

	/// <summary>ToolStrip auf einem Form, zeichnet einen Farbverlauf als Hintergrund.</summary>
	internal class TwToolStripRenderForm : TwToolStripRenderer
	{
		#region -- overrides ------------------------------------------------------------

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			// Drop-downs keep the base background; only the strip itself gets the form gradient.
			if (e.ToolStrip.IsDropDown)
				base.OnRenderToolStripBackground(e);
			else
			{
				using (LinearGradientBrush brush =
					new LinearGradientBrush(e.AffectedBounds,
						Stuff.TwColors.TSFormGradientBegin,
						Stuff.TwColors.TSFormGradientEnd,
						LinearGradientMode.Vertical))
				{
					e.Graphics.FillRectangle(brush, e.AffectedBounds);
				}
			}
		}
		#endregion
	} // class TwToolStripRendererForm

	#endregion

	#region class TwToolStripRendererControl ---------------------------------

	/// <summary>ToolStrip auf einem Control, zeichnet einen Farbverlauf aus der Steuerelementfarbe als Hintergrund.</summary>
	internal class TwToolStripRenderControl : TwToolStripRenderer
	{
		#region -- overrides ------------------------------------------------------------
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			if (e.ToolStrip.IsDropDown)
				base.OnRenderToolStripBackground(e);
			else
			{
				using (LinearGradientBrush brush =
					new LinearGradientBrush(e.AffectedBounds,
											Stuff.TwColors.LighterColor(SystemColors.Control, 1),
											SystemColors.Control,
											e.ToolStrip.LayoutStyle == ToolStripLayoutStyle.VerticalStackWithOverflow ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical))
				{
					e.Graphics.FillRectangle(brush, e.AffectedBounds);
				}
			}
		}
		#endregion
	} // class TwToolStripRendererControl

	#endregion

	#region class TwToolStripRendererTransparent -----------------------------

	/// <summary>Zeichnet nur für DropDowns einen Hintergrund, sonst nichts.</summary>
	internal class TwToolStripRenderTransparent : TwToolStripRenderer
	{
		#region -- overrides ------------------------------------------------------------
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			// Non-drop-down strips get no background painted here.
			if (e.ToolStrip.IsDropDown)
				base.OnRenderToolStripBackground(e);
		}
		#endregion
	} // class TwToolStripRendererTransparent

	#endregion

	#region class TwToolStripRendererOnBrowser -------------------------------

	internal class TwToolStripRenderOnBrowser : TwToolStripRenderer
	{
		#region -- overrides ------------------------------------------------------------
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			// Takes colors from a public instance field named grdData on the strip's parent, which
			// must hold a DataGridView for the cast to succeed. With no parent, no such field or a
			// null grid, nothing is painted.
			object oCtrl = e.ToolStrip.Parent;
			if (oCtrl != null)
			{
				FieldInfo fiGrid = oCtrl.GetType().GetField("grdData", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField);
				if (fiGrid != null)
				{
					DataGridView oGrid = (DataGridView)fiGrid.GetValue(oCtrl);
					if (oGrid != null)
					{
						using (SolidBrush brh = new SolidBrush(oGrid.BackgroundColor))
							e.Graphics.FillRectangle(brh, e.AffectedBounds);

						// Draws a top edge line in the grid's line color.
						using (Pen pn = new Pen(oGrid.GridColor, 1))
							e.Graphics.DrawLine(pn, e.AffectedBounds.Left, e.AffectedBounds.Top, e.AffectedBounds.Right, e.AffectedBounds.Top);
					}
				}
			}
		}
		#endregion
	} // class TwToolStripRendererOnBrowser

	#endregion
}
