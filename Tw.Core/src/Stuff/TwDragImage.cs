using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

using RaldaRix.Core.Ctrls;

namespace RaldaRix.Core.Stuff
{
	#region -- class TwDragObject -----------------------------------------------------

	/// <summary>Enthält einen ganzen Datensatz der TwGrid, um auf ein Drop zu reagieren.
	/// Zeigt einen Drag-Image in der Form des DataGridView Row an.</summary>
	public class TwDragObject : IDisposable
	{
		#region -- class TwDragImage --------------------------------------------------

		/// <summary>
		/// Shows a row image that follows the cursor through the comctl32 image-list drag
		/// functions. A 10 ms timer polls the mouse to move it, rather than drag events.
		/// </summary>
		private class TwDragImage : IDisposable
		{
			[DllImport( "COMCTL32.DLL" )]
			static extern bool ImageList_BeginDrag( IntPtr himlTrack, int iTrack, int dxHotspot, int dyHotspot );

			[DllImport( "COMCTL32.DLL" )]
			private static extern bool ImageList_DragEnter( IntPtr hwndLock, int x, int y );

			[DllImport( "COMCTL32.DLL" )]
			private static extern bool ImageList_DragMove( int x, int y );

			[DllImport( "COMCTL32.DLL" )]
			private static extern bool ImageList_DragLeave( IntPtr hwndLock );

			[DllImport( "COMCTL32.DLL" )]
			private static extern void ImageList_EndDrag();

			[DllImport( "COMCTL32.DLL" )]
			private static extern bool ImageList_DragShowNolock( bool lShow );

			private IntPtr hImgLst;
			private Timer oTimer = new Timer();

			/// <summary>Creates a new drag image from a DataGridView row</summary>
			/// <param name="oGrid">DataGridView, from which the drag image comes</param>
			/// <param name="iRow">GridRow, which is drawn as the drag image</param>
			/// <param name="ptMouse">Mouse position in GridView</param>
			public TwDragImage( DataGridView oGrid, int iRow, Point ptMouse )
			{
				// rc is in grid client coordinates, so the hotspot is the mouse offset inside the
				// row. Example: mouse (150,40) and row top-left (0,30) give hotspot (150,10).
				Rectangle rc = oGrid.GetRowDisplayRectangle( iRow, true );

				CreateDragImageFromGrid( oGrid, iRow, rc, ptMouse.X );
				StartDragOperation( ptMouse.X - rc.Left, ptMouse.Y - rc.Top );
			} // ctor

			/// <summary>Erzeugt ein Drag Bild aus einem DataGridView Row</summary>
			private void CreateDragImageFromGrid( DataGridView oGrid, int iRow, Rectangle rect, int mouseX )
			{
				int nX = rect.Width;
				int nY = rect.Height;

				Bitmap dragImage = new Bitmap( nX, nY );
				using (Graphics dgfx = Graphics.FromImage( dragImage ))
				{
					Rectangle gradRect = new Rectangle( 0, 0, nX, nY );

					// Gradient erzeugen
					Color begin = TwColors.LighterColor( SystemColors.HotTrack, 6 );
					Color end = TwColors.LighterColor( SystemColors.HotTrack, 1 );

					using (LinearGradientBrush brush = new LinearGradientBrush( gradRect, begin, end, 0f, true ))
					{
						// The gradient peak follows the mouse. Example: width 400 and mouseX 100
						// give 0.25. Within 32 px of either edge it snaps to 0 or 1.
						float pos = ((float)mouseX / (float)nX);
						if (mouseX <= 32)
							pos = 0.0f;
						else if (nX - mouseX <= 32)
							pos = 1.0f;

						brush.SetBlendTriangularShape( pos, 1 );
						dgfx.FillRectangle( brush, gradRect );
					}

					// Grid Zeichnen
					using (Bitmap snapshot = GetSnapshot( oGrid, rect ))
					{
						// Selected cells are made transparent so the gradient shows through them.
						// The snapshot is taken from the screen, so the row must be selected and
						// visible.
						snapshot.MakeTransparent( oGrid.Rows[iRow].InheritedStyle.SelectionBackColor );	// gradient durchschlagen lassen

						// Falls noch ein Rahmen gezeichnet wird, diese bei der "Rand-Zellen" auch durchschlagen lassen
						if (oGrid.CellBorderStyle != DataGridViewCellBorderStyle.None)
							snapshot.MakeTransparent( oGrid.GridColor );

						dgfx.DrawImage( snapshot, gradRect, 0, 0, nX, nY, GraphicsUnit.Pixel );
					}
				}

				// Bitmap in die Imageliste schreiben
				CreateDragImageFromBmp( dragImage );
				// DragImage wird nicht mehr benötigt da schon in ImgLst
				dragImage.Dispose();
			}

			/// <summary>
			/// Copies what the control currently shows on screen. rect is in the control's client
			/// coordinates, and the caller disposes the returned bitmap.
			/// </summary>
			private Bitmap GetSnapshot( Control oCtl, Rectangle rect )
			{
				Bitmap memoryImage = new Bitmap( rect.Width, rect.Height );

				using (Graphics memoryGraphics = Graphics.FromImage( memoryImage ))
				{
					using (Graphics dc = oCtl.CreateGraphics())
					{
						IntPtr hsrc = dc.GetHdc();
						IntPtr hdst = memoryGraphics.GetHdc();

						SafeNativeMethods.BitBlt( new HandleRef( null, hdst ), 0, 0, rect.Width, rect.Height,
								 new HandleRef( null, hsrc ), rect.X, rect.Y,
							  NativeMethods.SRCCOPY
						);

						// Both device contexts must be released before their Graphics objects are
						// disposed by the using blocks.
						dc.ReleaseHdc( hsrc );
						memoryGraphics.ReleaseHdc( hdst );
					}
				}

				return memoryImage;
			}

			/// <summary>Erzeugt die ImgLst aus einem Bitmap</summary>
			private void CreateDragImageFromBmp( Bitmap oBmp )
			{
				int nX = oBmp.Width;
				int nY = oBmp.Height;

				// The mask is built first because the color bitmap is derived from it. Both GDI
				// handles are deleted right after being added to the list.
				IntPtr hMask = ControlPaint.CreateHBitmapTransparencyMask( oBmp );
				IntPtr hBitmap = ControlPaint.CreateHBitmapColorMask( oBmp, hMask );

				hImgLst = SafeNativeMethods.ImageList_Create( nX, nY, (uint)IOInit.ILC_COLOR32 | (uint)IOInit.ILC_MASK, 1, 0 );

				SafeNativeMethods.ImageList_Add( new HandleRef( this, hImgLst ), new HandleRef( null, hBitmap ), new HandleRef( null, hMask ) );

				SafeNativeMethods.DeleteObject( new HandleRef( null, hBitmap ) );
				SafeNativeMethods.DeleteObject( new HandleRef( null, hMask ) );
			}

			/// <summary>Startet die drag-Operation</summary>
			private void StartDragOperation( int dxHotspot, int dyHotspot )
			{
				// Index 0 because the list holds exactly one image. Dragging is tied to a zero
				// window handle with screen coordinates from Control.MousePosition.
				ImageList_BeginDrag( hImgLst, 0, dxHotspot, dyHotspot );
				ImageList_DragEnter( IntPtr.Zero, Control.MousePosition.X, Control.MousePosition.Y );

				oTimer.Tick += new EventHandler( OnTimerTick );
				oTimer.Interval = 10;
				oTimer.Enabled = true;
			}

			/// <summary>
			/// Releasing the left button ends the drag image, whatever the drop handling does.
			/// </summary>
			private void OnTimerTick( object sender, EventArgs e )
			{
				// Mouse knopf noch gedrückt
				if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
				{
					Point ptCur = Control.MousePosition;
					ImageList_DragMove( ptCur.X, Control.MousePosition.Y );
				}
				else // Mouse wurde losgelassen
				{
					CancelDrag();
				}
			} // proc OnTimerTick

			/// <summary>
			/// Guarded by the timer state, so a release followed by Dispose ends the drag only
			/// once.
			/// </summary>
			private void CancelDrag()
			{
				if (oTimer.Enabled)
				{
					oTimer.Enabled = false;
					ImageList_DragLeave( IntPtr.Zero );
					ImageList_EndDrag();
				}
			}

			/// <summary>Zerstört den DragImg wieder</summary>
			public void Dispose()
			{
				CancelDrag();

				oTimer.Dispose();
				SafeNativeMethods.ImageList_Destroy( new HandleRef( null, hImgLst ) );
			}

			/// <summary>
			/// Has no effect once the drag has ended.
			/// </summary>
			internal void Show( bool lShow )
			{
				if (oTimer != null && oTimer.Enabled )
					ImageList_DragShowNolock( lShow );
			}
		} // class TwDragImage

		#endregion

		private Control source;
		private DataRowView row;
		private Object item;
		private TwDragImage image;

		/// <summary>
		/// The row and item are captured now. Later changes to the grid's rows do not update them.
		/// </summary>
		public TwDragObject( TwGrid oGrid, int iRow, Point ptMouse, bool lWithImage )
		{
			source = oGrid;
			row = oGrid.GetDataRowView( iRow );
			item = oGrid.Rows[iRow].DataBoundItem;

			if (lWithImage)
				image = new TwDragImage( oGrid, iRow, ptMouse );
			else
				image = null;
		}

		/// <summary>Free resources</summary>
		public void Dispose()
		{
			Procs.FreeAndNil( ref image );
		} // proc Dispose

		/// <summary>
		/// Only DataRowView is answered; every other type gives null.
		/// </summary>
		private object GetData( Type type )
		{
			if (type == typeof( DataRowView ))
				return row;

			return null;
		} // func GetData

		public void ShowDragImage( bool lShow )
		{
			if (image != null)
				image.Show( lShow );
		} // proc ShowDragImage

		/// <summary>Quelle des Drags</summary>
		public Control SourceControl { get { return source; } }
		/// <summary>Bei TwGrids liegt der Datensatz vor</summary>
		public DataRowView AsDataRowView { get { return row; } }
		/// <summary>Bei TwGrids oder anderen DataBoundControls liegt das Item vor</summary>
		public Object DataBoundItem { get { return item; } }
	} // class TwDragObject

	#endregion

	#region -- class TwGridDragObject ---------------------------------------------------

	/// <summary>Enthält bis zum drop selektierte Datensätze aus der TwGrid als DataRowView</summary>
	public class TwGridDragObject : TwDragObject, IEnumerable<DataRowView>
	{
		#region -- struct DragRow -----------------------------------------------------

		private struct DragRow
		{
			public int Index;
			public object Item;

			public void Set( DataGridViewRow row )
			{
				Item = row.DataBoundItem;
				Index = row.Index;
			}
		} // struct DragRow

		#endregion

		private DragRow[] rows;

		public TwGridDragObject( TwGrid grid, int iRow )
			:base(grid, iRow, Point.Empty, false)
		{
			// Captures every selected row, not only iRow, which just seeds the base object.
			rows = new DragRow[grid.SelectedRows.Count];
			for (int i = 0; i < rows.Length; i++)
				rows[i].Set( grid.SelectedRows[i] );

			// Descending index order, so removing rows in enumeration order never shifts the index
			// of a row still to come.
			Array.Sort<DragRow>( rows, (a, b) => { return b.Index - a.Index; } );
		} // ctor

		#region -- IEnumerable Member -------------------------------------------------

		public IEnumerator<DataRowView> GetEnumerator()
		{
			for (int i = 0; i < rows.Length; i++)
			{
				// Selected rows whose bound item is not a DataRowView are skipped.
				DataRowView row = rows[i].Item as DataRowView;
				if (row != null)
					yield return row;
			}
		} // func IEnumerable<DataRowView>.GetEnumerator

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		} // func IEnumerable.GetEnumerator
		#endregion
	} // class TwGridDragObject

	#endregion

	#region -- class DragCursors --------------------------------------------------------

	public static class DragCursors
	{
		private static Cursor cursorMoving;
		private static Cursor cursorCopying;

		/// <summary>
		/// Both cursors are loaded once per process from embedded resources and never disposed. The
		/// resource names must match the embedded names exactly.
		/// </summary>
		static DragCursors()
		{
			Type trgType = typeof(DragCursors);

			using (Stream sr = trgType.Assembly.GetManifestResourceStream( "RaldaRix.Core.Resources.dragMove.cur" ))
				cursorMoving = new Cursor( sr );

			using (Stream sr = trgType.Assembly.GetManifestResourceStream( "RaldaRix.Core.Resources.dragCopy.cur" ))
				cursorCopying = new Cursor( sr );
		}

		/// <summary>Permission to copy a record</summary>
		public static Cursor Copying { get { return cursorCopying; } }
		/// <summary>Permission to move a record</summary>
		public static Cursor Moving { get { return cursorMoving; } }
	} // class DragCursors

	#endregion

	#region -- class TwDragDropArgs -----------------------------------------------------

	/// <summary>Arguments for preparing drag and drops.</summary>
	/// <remarks>The arguments can also contain a dragimage.</remarks>
	public class TwDragDropArgs : EventArgs, IDisposable
	{
		private Point ptLocation;
		private MouseButtons iButton;
		private TwDragInitialize iDragInitialize;
		private Image oDragImage;
		private Color clColorKey;
		private DragDropEffects iAllowedEffect;

		private Point ptOffset;

		private IDataObject oData;

		/// <summary></summary>
		/// <param name="ptLocation">Position on which the drag was started.</param>
		/// <param name="iButton">Mouse button</param>
		public TwDragDropArgs( Point ptLocation, MouseButtons iButton )
			: base()
		{
			this.ptLocation = ptLocation;
			this.iButton = iButton;
			this.oDragImage = null;
			this.clColorKey = Color.Magenta;
			// All three effects are allowed at first, the offset starts at the drag location, and
			// the color key is Magenta.
			this.Effects = this.iAllowedEffect = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll;

			this.ptOffset = ptLocation;
			this.oData = new TwDataObject();
		} // ctor

		public void Dispose()
		{
			Procs.FreeAndNil( ref oDragImage );
		} // proc Dispose

		/// <summary>Location of the drag-start.</summary>
		public Point Location { get { return ptLocation; } }
		/// <summary>Mouse button</summary>
		public MouseButtons Button { get { return iButton; } }
		/// <summary>Drag state</summary>
		public TwDragInitialize DragInitialize { get { return iDragInitialize; } set { iDragInitialize = value; } }
		/// <summary>Bitmap, which is drawn at the offset position.</summary>
		public Image DragImage
		{
			get { return oDragImage; }
			// The args own the image. The previous one is disposed on replace and the current one
			// in Dispose, so do not pass an image that is still used elsewhere.
			set
			{
				if (oDragImage != null)
					Procs.FreeAndNil( ref oDragImage );
				oDragImage = value;
			}
		} // prop DragImage
		/// <summary>Key Color for the image</summary>
		public Color ColorKey { get { return clColorKey; } }
		/// <summary>Permited Drag-Effects</summary>
		public DragDropEffects AllowedEffects { get { return iAllowedEffect; } set { iAllowedEffect = value; } }
		/// <summary>Used effects for the drag and drop</summary>
		public DragDropEffects Effects { get; set; }


		/// <summary>An offset for the image.</summary>
		public Point Offset { get { return ptOffset; } set { ptOffset = value; } }
		/// <summary>Data.</summary>
		public IDataObject Data { get { return oData; } }
	} // class TwDragDropArgs

	#endregion
}
