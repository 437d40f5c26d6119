/*
 * Shows a vertical stack of labelled progress bars that callers get from Create and release by
 * disposing them. The panel starts with one idle bar, and while that single bar is unused,
 * lNoProgresbar is true and the next Create hands it out again instead of adding controls. Further
 * Create calls stack new bars under the last one. Disposing a bar other than the last remaining
 * one removes its controls and restacks the rest through AdjustControls. Creation, reading and
 * writing of position and text, and disposal are moved to the UI thread with Invoke when called
 * from another thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using RaldaRix.Core.Ctrls;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.UI
{
    public class ProgressBarPanel : UserControl, IProgressProvider
    {
        /// <summary>
        /// Lets Create call itself on the UI thread through Invoke with the same arguments.
        /// </summary>
        private delegate IProgressBar CreateBarDelegate(string sName, int iMin, int iMax);

        #region -- class Bar ------------------------------------------------------------

        /// <summary>
        /// One label above one progress bar, both added to the owner's Controls; sText keeps the
        /// first caption so an empty StatusText can bring it back.
        /// </summary>
        public class Bar : IProgressBar
        {
            /// <summary>
            /// Signatures used to re-enter the accessors on the control's own thread through
            /// Invoke.
            /// </summary>
            private delegate int GetPositionDelegate();
            private delegate string GetStatusTextDelegate();

            private delegate void SetPositionDelegate(int iValue);
            private delegate void SetStatusTextDelegate(string sText);

            private ProgressBarPanel oOwner;
            private string sText;

            private ProgressBar bar;
            private TwLabel lbl;

            /// <summary>
            /// Places the new pair at the owner's current Offset. Offset is read before the caller
            /// adds this bar to oBars, so the pair lands below the last existing bar, or at 0 for
            /// the panel's first bar.
            /// </summary>
            public Bar(ProgressBarPanel oOwner, SizeF factor, string sText, int iMin, int iMax)
            {
                this.oOwner = oOwner;
                this.sText = sText;

                lbl = new TwLabel();
                lbl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                lbl.AutoEllipsis = true;
                lbl.AutoSize = false;
                lbl.Text = sText;

                bar = new ProgressBar();
                bar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

                SetBarMinMax(iMin, iMax);
                SetControlPosition(oOwner.Offset);

                oOwner.Controls.Add(lbl);
                oOwner.Controls.Add(bar);
            } // ctor

            /// <summary>
            /// Lays out from iOffset using the owner's scale factor: the label is 13 high, and the
            /// bar starts 16 below iOffset and is 16 high. At factor 1 and offset 0 the label
            /// covers 0 to 13 and the bar 16 to 32, so Bottom is 36.
            /// </summary>
            public void SetControlPosition(int iOffset)
            {
                int height = ProcsG.ScaleY(oOwner.factor, 16);

                lbl.Bounds = new Rectangle(0, iOffset, oOwner.Width, ProcsG.ScaleY(oOwner.factor, 13));
                bar.Bounds = new Rectangle(0, iOffset + height, oOwner.Width, height);
            } // proc SetControlPosition

            /// <summary>
            /// Both bounds -1 mean an unknown length: a marquee on XP or later, otherwise an empty
            /// 0 to 100 bar. Any other pair switches to block style with the value set to iMin.
            /// </summary>
            public void SetBarMinMax(int iMin, int iMax)
            {
                if (iMin == -1 && iMax == -1)
                {
                    if (Procs.IsWinXPorHigher)
                    {
                        bar.MarqueeAnimationSpeed = 30;
                        bar.Style = ProgressBarStyle.Marquee;
                    }
                    else
                    {
                        bar.Minimum = 0;
                        bar.Maximum = 100;
                        bar.Value = 0;
                    }
                }
                else
                {
                    bar.Style = ProgressBarStyle.Blocks;
                    bar.Minimum = iMin;
                    bar.Maximum = iMax;
                    bar.Value = iMin;
                }
            } // proc SetBarMinMax

            /// <summary>
            /// Off the UI thread it invokes itself on the bar's thread and returns that result;
            /// SetPosition and the text accessors below work the same way.
            /// </summary>
            private int GetPosition()
            {
                if (bar.InvokeRequired)
                    return (int)bar.Invoke(new GetPositionDelegate(GetPosition));
                else
                    return bar.Value;
            } // proc GetPosition

            private void SetPosition(int iValue)
            {
                if (bar.InvokeRequired)
                    bar.Invoke(new SetPositionDelegate(SetPosition), iValue);
                else
                    bar.Value = iValue;
            } // proc SetPosition

            /// <summary>
            /// The setter clamps to the bar's range, so with 0 to 100 a value of 150 is stored as
            /// 100 and -5 as 0.
            /// </summary>
            public int Position
            {
                get
                {
                    return GetPosition();
                }
                set
                {
                    if (value < bar.Minimum)
                        value = bar.Minimum;

                    if (value > bar.Maximum)
                        value = bar.Maximum;

                    SetPosition(value);
                }
            } // proc Position

            private string GetStatusText()
            {
                if (lbl.InvokeRequired)
                    return (string)lbl.Invoke(new GetStatusTextDelegate(GetStatusText));
                else
                    return lbl.Text;
            } // func GetStatusText

            private void SetStatusText(string sText)
            {
                if (lbl.InvokeRequired)
                    lbl.Invoke(new SetStatusTextDelegate(SetStatusText), sText);
                else
                    lbl.Text = sText;
            } // proc SetStatusText

            public string StatusText
            {
                get
                {
                    return GetStatusText();
                }
                set
                {
                    // A null or empty text falls back to the caption given at construction.
                    if (String.IsNullOrEmpty(value))
                        value = sText;

                    SetStatusText(value);
                }
            } // proc StatusText

            /// <summary>
            /// Runs on the owner's thread. If this is the only bar in oBars it is kept: it is reset
            /// to a marquee with an empty label and flagged as free for the next Create. Any other
            /// bar leaves oBars, frees its controls, and the remaining bars are restacked.
            /// </summary>
            public void Dispose()
            {
                ProgressBarPanel po = oOwner;

                if (po.InvokeRequired)
                    po.Invoke(new ThreadStart(Dispose));
                else
                {
                    if (po.oBars.Count == 1)
                    {
                        po.lNoProgresbar = true;

                        if (bar.Style != ProgressBarStyle.Marquee)
                            SetBarMinMax(-1, -1);
                        lbl.Text = "";
                    }
                    else
                    {
                        po.oBars.Remove(this);
                        lbl.Dispose();
                        bar.Dispose();

                        po.AdjustControls();
                    }
                }

            } // proc Dispose

            /// <summary>
            /// Lower edge of the bar plus a fixed 4-pixel gap, used as the start of the next bar.
            /// </summary>
            public int Bottom
            {
                get
                {
                    return this.bar.Bottom + 4;
                }
            } // prop Bottom
        }

        #endregion -- class Bar ---------------------------------------------------------

        /// <summary>
        /// True while the only bar in oBars is idle and may be handed out again by Create.
        /// </summary>
        private bool lNoProgresbar = true;
        public List<Bar> oBars = new List<Bar>();

        /// <summary>
        /// Last factor passed to ScaleControl; bars read it when laying themselves out.
        /// </summary>
        private SizeF factor = new SizeF(1.0f, 1.0f);
        /// <summary>
        /// Held by Create while it chooses between reusing the idle bar and adding a new one.
        /// </summary>
        private object thisLock = new object();

        /// <summary>
        /// Creates the idle bar at offset 0 with an unknown length, so there is a bar to hand out
        /// from the start.
        /// </summary>
        public ProgressBarPanel()
        {
            this.oBars.Add(new Bar(this, factor, "", -1, -1));
        } // ctor

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            this.factor = factor;
        } // proc ScaleControl

        /// <summary>
        /// Stacks the bars from top to bottom: the first at 0, each following one at the previous
        /// bar's Bottom.
        /// </summary>
        private void AdjustControls()
        {
            for (int i = 0; i < oBars.Count; i++)
                oBars[i].SetControlPosition(i == 0 ? 0 : oBars[i - 1].Bottom);
        } // proc AdjustControls

        /// <summary>
        /// Where the next bar would start: 0 for an empty list, otherwise the Bottom of the last
        /// bar.
        /// </summary>
        internal int Offset
        {
            get
            {
                return oBars.Count == 0 ? 0 : oBars[oBars.Count - 1].Bottom;
            } // prop Offset
        } // prop Offset

        #region -- IProgressProvider methods --------------------------------------------

        /// <summary>
        /// Erstellt einen ProgressBar und liefert das IProgressBar-Interface
        /// </summary>
        public IProgressBar Create(string sName, int iMin, int iMax)
        {
            // Off the UI thread the whole call is repeated there through Invoke and its result is
            // returned.
            if (InvokeRequired)
                return (IProgressBar)Invoke(new CreateBarDelegate(Create), sName, iMin, iMax);
            else
            {
                lock (thisLock)
                {
                    if (lNoProgresbar)
                    {
                        lNoProgresbar = false;

                        // When both bounds are -1 the idle bar keeps the marquee left by the
                        // constructor or by Dispose.
                        if (iMin != -1 || iMax != -1)
                            this.oBars[0].SetBarMinMax(iMin, iMax);

                        this.oBars[0].StatusText = sName;
                        this.AdjustControls();
                        return oBars[0];
                    }
                    else
                    {
                        Bar ib = new Bar(this, factor, sName, iMin, iMax);
                        oBars.Add(ib);
                        AdjustControls();
                        return ib;
                    }
                }
            }
        } // func Create

        #endregion -- IProgressProvider methods -----------------------------------------
    } // class ProgressBarPanel
}
