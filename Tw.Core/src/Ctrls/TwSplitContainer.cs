using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using Neo.Lib.Stuff;

namespace RaldaRix.Core.Ctrls
{
  /// <summary>
  /// The toolbox image comes from an embedded resource.
  /// </summary>
  [ToolboxBitmap(typeof(TwSplitContainer), "Imgs.SplitPanel.bmp")]
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float")]
  public class TwSplitContainer : SplitContainer, IPersistState
  {
    #region -- Ctor/Dtor --------------------------------------------------------------

    public TwSplitContainer()
    {
      lPersistSplitterDistance = true;
      // Moving the splitter raises StateChanged with the splitter's own sender and event
      // arguments.
      SplitterMoved += new SplitterEventHandler((sender, e) =>
      {
        if (StateChanged != null)
          StateChanged(sender, e);
      });
    } // ctor

    #endregion

    #region -- SplitterDistance -------------------------------------------------------

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public float PercentSplitterDistance
    {
      get
      {
        // With no client size the fraction is reported as 0.5.
        if (RelativeSize>0)
        {
          // The distance is stored as a fraction of the width (vertical) or height, e.g. 150 of
          // 600 gives 0.25.
          return (float)SplitterDistance / RelativeSize;
        }
        else
          return 0.5F;
      }
      set
      {
        // The setter checks ClientSize.Width even for horizontal orientation, where RelativeSize
        // uses the height.
        if (ClientSize.Width > 0)
        {
          SplitterDistance = (int)Math.Round(RelativeSize * value);
        }
      }
    } // prop PercentSplitterDistance

    /// <summary>
    /// Relative Größe vom Client Rectangle.
    /// </summary>
    private int RelativeSize
    {
      get
      {
        return (Orientation == Orientation.Vertical) ? ClientSize.Width : ClientSize.Height;
      } // get
    } // prop RelativeSize

    #endregion

    /// <summary>
    /// Korrektes skalieren des SplitContainers.
    /// </summary>
    /// <param name="factor"></param>
    /// <param name="specified"></param>
    protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
    {
      base.ScaleControl(factor, specified);

      // Only the first scaling call changes the distance; later calls keep what they find, e.g.
      // 200 × 1.25 gives 250.
      if (lScaled == false)
      {
        lScaled = true;
        // Passt den SplitterAbstand in Abhängigkeit der Kontrolle an.
        if (Orientation == Orientation.Vertical)
        {
          SplitterDistance = (int)(SplitterDistance * factor.Width);
        }
        else
        {
          SplitterDistance = (int)(SplitterDistance * factor.Height);
        }
      }
    } // proc ScaleControl

    #region -- State ------------------------------------------------------------------

    private bool lPersistSplitterDistance;
    private bool lScaled = false;

    public event EventHandler StateChanged;

    void IPersistState.Write(Neo.Lib.Stuff.NeoXmlNode xml)
    {
      // Speichert nur den Splitter Abstand wenn er variable ist.
      if (!IsSplitterFixed && PersistSplitterDistance)
        xml.SetNodeValueAsType("SplitterDistance", PercentSplitterDistance);
    } // proc Write

    void IPersistState.Read(Neo.Lib.Stuff.NeoXmlNode xml)
    {
      // Setzt den Abstandwert nur, wenn dieser variabel ist und das Speichern aktiv ist.
      if (!IsSplitterFixed && PersistSplitterDistance)
        PercentSplitterDistance = xml.GetNodeValueAsType("SplitterDistance", PercentSplitterDistance);
    } // proc Read

    /// <summary>
    /// The container's Name is used as the XML node name, so it must be unique among persisted
    /// siblings.
    /// </summary>
    string IPersistState.NodeName { get { return Name; } }

    #endregion

    #region -- Properties -------------------------------------------------------------

    /// <summary>
    /// Sollen die Ansichten nach außerhalb (XML-Datei) geschrieben werden.
    /// </summary>
    [Description("Soll die Splitter-Distance automatisch gespeichert werden.")]
    [DefaultValue(true)]
    [Category("Daten")]
    [Browsable(true)]
    public bool PersistSplitterDistance
    {
      get { return lPersistSplitterDistance; }
      set { lPersistSplitterDistance = value; }
    } // prop PersistSplitterDistance

    #endregion
  } // class SplitContainer
}
