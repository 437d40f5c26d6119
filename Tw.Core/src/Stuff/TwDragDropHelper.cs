/*
 * Couples one WinForms control to the shell's drag-image helper and turns its mouse and drag
 * events into a coordinated drag-and-drop with a drag image. On the source side, a left or right
 * press records a small rectangle around the cursor. Moving outside that rectangle calls
 * DoDragDrop, which raises StartDrag to collect data and an image, sets up the source helper from
 * a bitmap or from the control's window, runs the control's drag loop and raises FinishDrag. On
 * the target side, each drag event raises DragEffect and then the matching public event, and
 * passes the position and the chosen effect to the target helper. Both sides share one lazily
 * created helper object, and the Control, AllowDrag and AllowDrop setters detach handlers under
 * the old state before reattaching them under the new one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RaldaRix.Core.Stuff
{
    #region -- class TwDragDropHelper ---------------------------------------------

    /// <summary>
    /// Helper for drag/drop operations
    /// </summary>
    public partial class TwDragDropHelper : Component
    {
        #region -- Internals --------------------------------------------------------

        /// <summary>
        /// Sequential layout keeps x then y as two 32-bit ints, so the struct matches the native
        /// point when it is passed by ref to the COM methods.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Laid out like POINT, with width then height as 32-bit ints, so it can sit inside
        /// ShDragImage.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SIZE
        {
            public int cx;
            public int cy;
        }

        /// <summary>
        /// The field order must match the native drag-image structure exactly (size, cursor offset,
        /// bitmap handle, color key); reordering the fields would hand the helper a wrong bitmap
        /// handle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct ShDragImage
        {
            public SIZE sizeDragImage;
            public POINT ptOffset;
            public IntPtr hbmpDragImage;
            public int crColorKey;
        }

        /// <summary>
        /// With ComImport and an IUnknown base, calls are dispatched by vtable slot after the
        /// IUnknown methods, so these methods must keep this order and no methods may be inserted.
        /// </summary>
        [ComVisible(true)]
        [ComImport]
        [Guid("DE5BF786-477A-11D2-839D-00C04FD918D0")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDragSourceHelper
        {
            void InitializeFromBitmap([In, MarshalAs(UnmanagedType.Struct)] ref ShDragImage dragImage, [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IDataObject dataObject);
            void InitializeFromWindow([In] IntPtr hwnd, [In] ref POINT pt, [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IDataObject dataObject);
        }

        /// <summary>
        /// The two base methods are repeated before SetFlags because the derived interface's vtable
        /// starts with its base's slots; leaving them out would shift SetFlags into the wrong slot.
        /// </summary>
        [ComVisible(true)]
        [ComImport]
        [Guid("83E07D0D-0C5F-4163-BF1A-60B274051E40")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDragSourceHelper2
        {
            void InitializeFromBitmap([In, MarshalAs(UnmanagedType.Struct)] ref ShDragImage dragImage, [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IDataObject dataObject);
            void InitializeFromWindow([In] IntPtr hwnd, [In] ref POINT pt, [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IDataObject dataObject);
            void SetFlags([In] int dwFlags);
        }

        private const int DSH_ALLOWDROPDESCRIPTIONTEXT = 0x0001;

        /// <summary>
        /// The target-side notifications take the cursor as a POINT by ref and the effect as the
        /// int value of DragDropEffects.
        /// </summary>
        [ComImport]
        [Guid("4657278B-411B-11D2-839A-00C04FD918D0")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(true)]
        private interface IDropTargetHelper
        {
            void DragEnter([In] IntPtr hwndTarget, [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IDataObject dataObject, [In] ref POINT pt, [In] int effect);
            void DragLeave();
            void DragOver([In] ref POINT pt, [In] int effect);
            void Drop([In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IDataObject dataObject, [In] ref POINT pt, [In] int effect);
            void Show([In] bool show);
        }

        #endregion

        #region -- Data and private classes -----------------------------------------

        /// <summary>
        /// The single coupled control; it is the sender of every raised event, and while it is null
        /// no handlers are attached.
        /// </summary>
        private Control ctrl;
        /// <summary>
        /// Defaults to false, so no mouse handlers are attached until AllowDrag is set to true.
        /// </summary>
        private bool lAllowDrag;
        /// <summary>
        /// Defaults to true, but drop handlers are only attached once Control is assigned.
        /// </summary>
        private bool lAllowDrop = true;
        /// <summary>
        /// Rectangle.Empty means no press is armed; a press sets it and a drag clears it, so one
        /// press starts at most one drag.
        /// </summary>
        private Rectangle rcDragStart = Rectangle.Empty;

        /// <summary>
        /// These stay null until CreateDragDropHelper runs, and only this first field is tested
        /// there.
        /// </summary>
        private IDropTargetHelper oDropTargetHelper = null;
        private IDragSourceHelper oDragSourceHelper = null;
        private IDragSourceHelper2 oDragSourceHelper2 = null;

        /// <summary>
        /// The handlers are stored so that -= can remove the same delegate instances; a new lambda
        /// would not match, and the old one would stay subscribed.
        /// </summary>
        private DragEventHandler evDragEnter;
        private DragEventHandler evDragOver;
        private EventHandler evDragLeave;
        private DragEventHandler evDragDrop;
        private MouseEventHandler evMouseDown;
        private MouseEventHandler evMouseMove;

        #endregion

        #region -- Ctor -------------------------------------------------------------

        /// <summary>
        /// Helper for drag/drop operations
        /// </summary>
        public TwDragDropHelper()
            : base()
        {
            // The drop handlers ignore events whose sender is not the current control.
            this.evDragEnter = (s, e) =>
                {
                    if (s != ctrl)
                        return;
                    OnDragEnter(e);
                };
            this.evDragOver = (s, e) =>
                {
                    if (s != ctrl)
                        return;
                    OnDragOver(e);
                };
            this.evDragLeave = (s, e) =>
                {
                    if (s != ctrl)
                        return;
                    OnDragLeave();
                };
            this.evDragDrop = (s, e) =>
                {
                    if (s != ctrl)
                        return;
                    OnDragDrop(e);
                };

            // The mouse handlers have no sender check and forward every event.
            this.evMouseDown = (s, e) => OnMouseDown(e);
            this.evMouseMove = (s, e) => OnMouseMove(e);
        } // ctor

        /// <summary>
        /// One object is cast to all three interfaces. The direct casts throw InvalidCastException
        /// if an interface is missing, while the `as` cast leaves oDragSourceHelper2 null instead.
        /// </summary>
        private void CreateDragDropHelper()
        {
            if (oDropTargetHelper == null)
            {
                var DragDropHelper = new DragDropHelper();

                oDropTargetHelper = (IDropTargetHelper)DragDropHelper;
                oDragSourceHelper = (IDragSourceHelper)DragDropHelper;
                oDragSourceHelper2 = DragDropHelper as IDragSourceHelper2;
            }
        } // proc CreateDragDropHelper

        #endregion

        #region -- Drag support -----------------------------------------------------

        /// <summary>
        /// Attach and Detach test the same condition, so when a setter calls Detach under the old
        /// state, each += is matched by exactly one -=.
        /// </summary>
        private void AttachDragEvents()
        {
            if (ctrl != null && lAllowDrag)
            {
                ctrl.MouseDown += evMouseDown;
                ctrl.MouseMove += evMouseMove;
            }
        } // proc AttachDragEvents

        private void DetachDragEvents()
        {
            if (ctrl != null && lAllowDrag)
            {
                ctrl.MouseDown -= evMouseDown;
                ctrl.MouseMove -= evMouseMove;
            }
        } // prod DetachDragEvents

        /// <summary>
        /// Looks up a method by name on the control's runtime type, public or not, and calls it
        /// with one argument. If no such method exists, nothing happens; if it exists, it must take
        /// a single parameter that accepts TwDragDropArgs, or Invoke throws.
        /// </summary>
        private void InvokeEventMethod(string sMethodName, TwDragDropArgs e)
        {
            var MI = ctrl.GetType().GetMethod(sMethodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod);
            if (MI != null)
                MI.Invoke(ctrl, new object[] { e });
        } // proc InvokeEventMethod

        /// <summary>Occures, when the drag operation will be start.</summary>
        protected virtual void OnStartDrag(TwDragDropArgs e)
        {
            // The control's own method runs before the StartDrag subscribers, so the subscribers
            // see any values it set.
            InvokeEventMethod("OnStartDrag", e);
            if (StartDrag != null)
                StartDrag(ctrl, e);
        } // event OnStartDrag

        /// <summary>Occures, when the drag operation has been finished.</summary>
        protected virtual void OnFinishDrag(TwDragDropArgs e)
        {
            // As in OnStartDrag, the control's method sees the finished args first, including the
            // final Effects.
            InvokeEventMethod("OnFinishDrag", e);
            if (FinishDrag != null)
                FinishDrag(ctrl, e);
        } // event OnFinishDrag

        /// <summary>
        /// Start the coordinated drag&amp;drop operation.
        /// </summary>
        /// <param name="ptLocation">Offset relativ to the left corner of the drag image.</param>
        /// <param name="iButton">Button, that starts the drag operation.</param>
        /// <returns>DragDrop effects</returns>
        public DragDropEffects DoDragDrop(Point ptLocation, MouseButtons iButton)
        {
            // The args are disposed on every exit, including the early return, so handlers must
            // not keep them.
            using (var e = new TwDragDropArgs(ptLocation, iButton))
            {
                OnStartDrag(e);

                // Some StartDrag code must set Data. If none does, no drag starts, None is
                // returned and FinishDrag is not raised.
                if (e.Data == null)
                    return DragDropEffects.None;

                // In bitmap mode with no DragImage, the helper is not initialised, but the drag
                // still runs without an image.
                if (e.DragInitialize == TwDragInitialize.Bitmap)
                {
                    if (e.DragImage != null)
                    {
                        var di = new ShDragImage();

                        // Set the dimensions of the drag image.
                        di.sizeDragImage.cx = e.DragImage.Width;
                        di.sizeDragImage.cy = e.DragImage.Height;

                        // Set the offset of the mouse pointer from the bottom-left corner of the drag image.
                        di.ptOffset.x = e.Offset.X;
                        di.ptOffset.y = e.Offset.Y;

                        // Set the transparency color.
                        var bitmap = e.DragImage as Bitmap;
                        // GetHbitmap exists only on Bitmap, so any other Image is first copied
                        // into a new Bitmap.
                        if (bitmap == null)
                            bitmap = new Bitmap(e.DragImage);

                        di.hbmpDragImage = bitmap.GetHbitmap();

                        // Converts to the Win32 color value with red in the low byte; for example,
                        // Color.Red (255,0,0) becomes 0x000000FF.
                        di.crColorKey = ColorTranslator.ToWin32(e.ColorKey);

                        CreateDragDropHelper();
                        // At runtime, the object in Data must also implement the COM IDataObject
                        // interface, or the cast throws InvalidCastException.
                        oDragSourceHelper.InitializeFromBitmap(ref di, (System.Runtime.InteropServices.ComTypes.IDataObject)(object)e.Data);
                    }
                }
                else
                {
                    // Set the offset of the mouse pointer.
                    POINT pt = new POINT();
                    pt.x = e.Offset.X;
                    pt.y = e.Offset.Y;

                    CreateDragDropHelper();
                    // Reading ctrl.Handle creates the control's window handle if it does not exist
                    // yet.
                    oDragSourceHelper.InitializeFromWindow(ctrl.Handle, ref pt, (System.Runtime.InteropServices.ComTypes.IDataObject)(object)e.Data);
                }

                // Begin the drag-and-drop operation.
                e.Effects = ctrl.DoDragDrop(e.Data, e.AllowedEffects);

                // ctrl.DoDragDrop only returns when the drop completes or is cancelled, and its
                // result is stored in e.Effects before FinishDrag, so handlers see the outcome.
                OnFinishDrag(e);
                return e.Effects;
            } // using TwDragDropArgs
        } // proc DoDragDrop

        /// <summary>Initialize the drag&amp;drop operation.</summary>
        /// <param name="e">Mouse button event arguments</param>
        protected virtual void OnMouseDown(MouseEventArgs e)
        {
            // Button is a flags value, so the AND test arms a drag for left or right, alone or
            // together, and ignores middle and extra buttons.
            if ((e.Button & (MouseButtons.Left | MouseButtons.Right)) == 0)
                return;

            var szDrag = SystemInformation.DragSize;

            // Centres the drag-size box on the press point. For example, with a 4x4 size and a
            // press at (10,20), the box covers x 8..11 and y 18..21; Contains excludes the right
            // and bottom edges, so a move to (12,20) starts the drag.
            rcDragStart = new Rectangle(new Point(e.X - szDrag.Width / 2, e.Y - szDrag.Height / 2), szDrag);
        } // event OnMouseDown

        /// <summary>Start the drag&amp;drop operation.</summary>
        /// <param name="e">Mouse event arguments</param>
        protected virtual void OnMouseMove(MouseEventArgs e)
        {
            if ((e.Button & (MouseButtons.Left | MouseButtons.Right)) == 0)
                return;

            // A move with a button held but no recorded press on this control leaves the rectangle
            // Empty and does nothing.
            if (this.rcDragStart != Rectangle.Empty && !this.rcDragStart.Contains(e.X, e.Y))
            {
                // Cleared before DoDragDrop so that moves arriving after the drag ends cannot
                // start a second drag from the same press.
                this.rcDragStart = Rectangle.Empty;
                this.DoDragDrop(e.Location, e.Button);
            }
        } // event OnMouseMove

        /// <summary>Is the dragging allowed</summary>
        [Browsable(true), DefaultValue(false)]
        public bool AllowDrag
        {
            get { return lAllowDrag; }
            set
            {
                // For example, going from true to false: Detach removes the handlers because the
                // old value is true, and Attach adds nothing because the new value is false.
                if (lAllowDrag != value)
                {
                    this.DetachDragEvents();
                    lAllowDrag = value;
                    this.AttachDragEvents();
                }
            }
        } // prop AllowDrag
        #endregion

        #region -- Drop support -----------------------------------------------------

        private void AttachDropEvents()
        {
            if (ctrl != null && lAllowDrop)
            {
                // WinForms raises DragEnter, DragOver and DragDrop on a control only when its
                // AllowDrop is true.
                ctrl.AllowDrop = true;
                ctrl.DragEnter += evDragEnter;
                ctrl.DragOver += evDragOver;
                ctrl.DragLeave += evDragLeave;
                ctrl.DragDrop += evDragDrop;
            }
        } // proc AttachDropEvents

        private void DetachDropEvents()
        {
            if (ctrl != null && lAllowDrop)
            {
                // Sets the control's AllowDrop to false, even if other code had enabled it.
                ctrl.AllowDrop = false;
                ctrl.DragEnter -= evDragEnter;
                ctrl.DragOver -= evDragOver;
                ctrl.DragLeave -= evDragLeave;
                ctrl.DragDrop -= evDragDrop;
            }
        } // proc DetachDropEvents

        /// <summary>Ask for effects.</summary>
        protected virtual void OnDragEffect(DragEventArgs e) { if (DragEffect != null) DragEffect(ctrl, e); }

        private void ConvertPoint(int x, int y, ref POINT pt)
        {
            // The shell helper expects screen coordinates, which the DragEventArgs X and Y already are.
            pt.x = x;
            pt.y = y;
        } // proc ConvertPoint

        /// <summary>Initialize drop action</summary>
        protected virtual void OnDragEnter(DragEventArgs e)
        {
            // DragEffect handlers choose e.Effect first, DragEnter handlers may then change it,
            // and the resulting value is what the helper receives.
            OnDragEffect(e);

            if (DragEnter != null)
                DragEnter(ctrl, e);

            // create the helper
            CreateDragDropHelper();

            // call the object
            POINT pt = new POINT();
            ConvertPoint(e.X, e.Y, ref pt);

            // The control's handle tells the helper which window to draw the drag image over.
            oDropTargetHelper.DragEnter(ctrl.Handle, (System.Runtime.InteropServices.ComTypes.IDataObject)e.Data, ref pt, (int)e.Effect);
        } // event OnDragEnter

        /// <summary>Dropzone</summary>
        protected virtual void OnDragOver(DragEventArgs e)
        {
            OnDragEffect(e);

            if (DragOver != null)
                DragOver(ctrl, e);

            // create the helper
            CreateDragDropHelper();

            // call the object
            POINT pt = new POINT();
            ConvertPoint(e.X, e.Y, ref pt);

            // Only the position and effect are passed here, because the data was handed over in
            // DragEnter.
            oDropTargetHelper.DragOver(ref pt, (int)e.Effect);
        } // event OnDragOver

        /// <summary>Destroy drop action.</summary>
        protected virtual void OnDragLeave()
        {
            // No effect is asked for on leave, since the helper only needs to remove its image.
            if (DragLeave != null)
                DragLeave(ctrl, EventArgs.Empty);

            // create the helper
            CreateDragDropHelper();

            // call the object
            oDropTargetHelper.DragLeave();
        } // event OnDragLeave

        /// <summary>Drop action</summary>
        protected virtual void OnDragDrop(DragEventArgs e)
        {
            // The effect is decided before the DragDrop handlers run, so they act on the chosen
            // effect.
            OnDragEffect(e);

            if (DragDrop != null)
                DragDrop(ctrl, e);

            // create the helper
            CreateDragDropHelper();

            // call the object
            POINT pt = new POINT();
            ConvertPoint(e.X, e.Y, ref pt);

            // As in DragEnter, Data must also implement the COM IDataObject interface or the cast
            // throws.
            oDropTargetHelper.Drop((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data, ref pt, (int)e.Effect);
        } // event OnDragDrop

        /// <summary>Allow a target to accept dragged objects.</summary>
        [Browsable(true), DefaultValue(true)]
        public bool AllowDrop
        {
            get { return lAllowDrop; }
            set
            {
                // Follows the same detach-then-attach order as AllowDrag, so turning it off both
                // removes the handlers and clears the control's AllowDrop.
                if (value != lAllowDrop)
                {
                    this.DetachDropEvents();
                    lAllowDrop = value;
                    this.AttachDropEvents();
                }
            }
        } // prop AllowDrop
        #endregion

        /// <summary>Control, that is coupled with the helper.</summary>
        [Browsable(true)]
        public Control Control
        {
            get { return ctrl; }
            set
            {
                // Both handler sets are removed from the old control under the current flags and
                // added to the new one; assigning null only detaches.
                if (ctrl != value)
                {
                    this.DetachDragEvents();
                    this.DetachDropEvents();
                    ctrl = value;
                    this.AttachDragEvents();
                    this.AttachDropEvents();
                }
            }
        } // prop Control

        #region -- Events -----------------------------------------------------------

        /// <summary>This event is used to set the drageffects</summary>
        public event DragEventHandler DragEffect;
        /// <summary>This event occurs, when the drag operation has been started.</summary>
        public event EventHandler<TwDragDropArgs> StartDrag;
        /// <summary>This event occurs, when the drag operation has been finished.</summary>
        public event EventHandler<TwDragDropArgs> FinishDrag;

        /// <summary>This event occurs, when a control enters the dropping area.</summary>
        public event DragEventHandler DragEnter;
        /// <summary>This event occurs, when a control is moved over the dropping area.</summary>
        public event DragEventHandler DragOver;
        /// <summary>This event occurs, when a control leaves the dropping area.</summary>
        public event EventHandler DragLeave;
        /// <summary>This event occurs, when a control is exact dropped.</summary>
        public event DragEventHandler DragDrop;

        #endregion
    } // class TwDragDropHelper

    #endregion
} // namespace RaldaRix.Core.Stuff
