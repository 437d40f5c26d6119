/*
 * Supplies a tool strip and menu color table whose button, menu item, check, image margin and
 * border colors come from the shared TwColors palette instead of the system defaults. Many entries
 * are derived from other entries of the same table, such as a Begin color computed from its End
 * color with LighterColor. Because those reads go through virtual properties, a subclass that
 * overrides one entry also shifts every entry derived from it. The two pressed menu item gradient
 * colors depend on whether visual styles are on and whether the active scheme is "Metallic", and
 * fall back to the base table otherwise.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RaldaRix.Core.Ctrls
{
  public class TwProfessionalColors : ProfessionalColorTable
  {
    /// <summary>
    /// Reads ButtonSelectedGradientEnd through the virtual property, so the gradient start follows
    /// whatever end color the table reports.
    /// </summary>
    public override Color ButtonSelectedGradientBegin
    {
      get { return Stuff.TwColors.LighterColor(ButtonSelectedGradientEnd, 1); }
    }

    public override Color ButtonSelectedGradientEnd
    {
      get { return Stuff.TwColors.MenuItemSelected; }
    }

    public override Color ButtonSelectedBorder
    {
      get { return Stuff.TwColors.MenuItemSelectedBorder; }
    }

    public override Color ButtonPressedGradientBegin
    {
      get { return Stuff.TwColors.LighterColor(ButtonPressedGradientEnd, 1); }
    }

    public override Color ButtonPressedGradientEnd
    {
      get { return Stuff.TwColors.MenuItemPressed; }
    }

    public override Color MenuItemPressedGradientBegin
    {
      get
      {
        if (Application.RenderWithVisualStyles)
          return System.Windows.Forms.VisualStyles.VisualStyleInformation.ColorScheme == "Metallic"
            ? Color.FromArgb(232, 233, 241) : Color.FromArgb(251, 251, 249);
        else
          return base.MenuItemPressedGradientBegin;
      }
    }

    public override Color MenuItemPressedGradientEnd
    {
      get
      {
        if (Application.RenderWithVisualStyles)
          return System.Windows.Forms.VisualStyles.VisualStyleInformation.ColorScheme == "Metallic"
            ? Color.FromArgb(177, 176, 198) : Color.FromArgb(246, 244, 237);
        else
          return base.MenuItemPressedGradientBegin;
      }
    }

    public override Color MenuItemSelected
    {
      get { return Stuff.TwColors.MenuItemSelected; }
    }

    public override Color MenuItemBorder
    {
      get { return Stuff.TwColors.MenuItemSelectedBorder; }
    }

    public override Color MenuBorder
    {
      get { return Stuff.TwColors.MenuBorder; }
    }

    public override Color ImageMarginGradientBegin
    {
      get { return Stuff.TwColors.ImageMarginGradientBegin; }
    }

    public override Color ImageMarginGradientEnd
    {
      get { return Stuff.TwColors.ImageMarginGradientEnd; }
    }

    /// <summary>
    /// The top uses MenuItemSelected through LighterColor with 2 and the bottom with 1;
    /// CheckBackground and ButtonCheckedGradientMiddle reuse this top color.
    /// </summary>
    public override Color ButtonCheckedGradientBegin
    {
      get { return Stuff.TwColors.LighterColor(Stuff.TwColors.MenuItemSelected, 2); }
    }

    public override Color ButtonCheckedGradientMiddle
    {
      get { return ButtonCheckedGradientBegin; }
    }

    public override Color ButtonCheckedGradientEnd
    {
      get { return Stuff.TwColors.LighterColor(Stuff.TwColors.MenuItemSelected, 1); }
    }

    public override Color CheckBackground
    {
      get { return ButtonCheckedGradientBegin; }
    }

    public override Color CheckSelectedBackground
    {
      get { return ButtonPressedGradientEnd; }
    }

    /// <summary>
    /// Chains through CheckSelectedBackground and ButtonPressedGradientEnd, so this is
    /// TwColors.MenuItemPressed passed to DarkenColor with 36.
    /// </summary>
    public override Color CheckPressedBackground
    {
      get { return Stuff.TwColors.DarkenColor(CheckSelectedBackground, 36); }
    }

    public override Color SeparatorDark
    {
      get { return Stuff.TwColors.LighterColor(SystemColors.GrayText, 1); }
    }

    public override Color SeparatorLight
    {
      get { return Color.Transparent; }
    }
  } // class TwProfessionalColors
}
