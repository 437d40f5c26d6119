/*
 * Holds drag-and-drop and clipboard data in a list of items, serving both the Windows Forms
 * DataObject overrides and the COM IDataObject interface from that list. Managed SetData calls
 * store TwObjectDataItem entries, which hold a .NET object under a format name. COM SetData stores
 * TwMediumDataItem entries, which hold a native STGMEDIUM and FORMATETC. Every lookup goes through
 * FindData, which relies on each item's Equals override to match a format name, a FORMATETC or
 * another item. Format names are grouped into compatibility sets, so a request for one name can be
 * met by an item stored under a sibling name. Dispose releases every item and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace RaldaRix.Core.Stuff
{
	#region -- class TwDataObject -----------------------------------------------------

	/// <summary>TwDataObject</summary>
	[ComVisible(true)]
	public class TwDataObject : DataObject, System.Runtime.InteropServices.ComTypes.IDataObject, IDisposable
	{
		#region -- Constants ----------------------------------------------------------

		private const int S_OK = 0;
		private const int S_FALSE = 1;
		private const int OLE_E_ADVISENOTSUPPORTED = unchecked((int)0x80040003);
		private const uint WM_INVALIDATEDRAGIMAGE = 0x0403;
		private const int DV_E_FORMATETC = unchecked((int)0x80040064);
		private const int DV_E_TYMED = unchecked((int)0x80040069);
		private const int DV_E_CLIPFORMAT = unchecked((int)0x8004006A);
		private const int DV_E_DVASPECT = unchecked((int)0x8004006B);
		private const string CFSTR_DROPDESCRIPTION = "DropDescription";
		/// <summary>
		/// Legacy file-name formats, grouped with FileDrop in asCompatibleList.
		/// </summary>
		private const string CF_DEPRECATED_FILENAME = "FileName";
		private const string CF_DEPRECATED_FILENAMEW = "FileNameW";
		/// <summary>
		/// Clipboard format name whose id GetClipFormat reports for any managed format name it does
		/// not recognise.
		/// </summary>
		private const string CF_SERIALIZEDOBJECT = "SerializedObject";

		#endregion

		#region -- Struct DropDescription ---------------------------------------------

		/// <summary>
		/// Fixed 1044-byte Unicode layout: a 4-byte int followed by two inline strings of 260
		/// UTF-16 chars each (4 + 520 + 520 = 1044).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Size = 1044)]
		private struct DropDescription
		{
			public int type;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szMessage;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szInsert;
		}

		#endregion

		#region -- Interop Types ------------------------------------------------------

		/// <summary>
		/// OLE advise holder interface, used by the DAdvise, DUnadvise and EnumDAdvise
		/// implementations to keep sink connections.
		/// </summary>
		[Guid("00000110-0000-0000-C000-000000000046"), ComImport]
		[System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IDataAdviseHolder
		{
			void Advise(
				[In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IDataObject pDataObject,
				[In, MarshalAs(UnmanagedType.LPArray)] System.Runtime.InteropServices.ComTypes.FORMATETC[] pFetc,
				[In, MarshalAs(UnmanagedType.U4)] System.Runtime.InteropServices.ComTypes.ADVF advf,
				[In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IAdviseSink pAdvise,
				[Out, MarshalAs(UnmanagedType.U4)] out int pdwConnection
				);

			void Unadvise([In, MarshalAs(UnmanagedType.U4)] int dwConnection);

			void EnumAdvise(
				[Out, MarshalAs(UnmanagedType.Interface)] out System.Runtime.InteropServices.ComTypes.IEnumSTATDATA ppenumAdvise
				);

			void SendOnDataChange(
				[In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IDataObject pDataObject,
				[In] uint dwReserved,
				[In] uint ADVF
				);
		}

		/// <summary>
		/// Builds the IEnumFORMATETC that EnumFormatEtc returns from a FORMATETC array; the result
		/// is an HRESULT.
		/// </summary>
		[DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
		private static extern int CreateFormatEnumerator(int cfmtetc, FORMATETC[] rgfmtetc, out IEnumFORMATETC ppenumfmtetc);

		[DllImport("ole32.dll")]
		private static extern int CreateDataAdviseHolder(out IDataAdviseHolder dah);

		[DllImport("user32.dll")]
		private static extern void PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Used only by CopyMedium; returns an HRESULT that is checked there.
		/// </summary>
		[DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
		private static extern int CopyStgMedium(ref STGMEDIUM pcstgmedSrc, ref STGMEDIUM pstgmedDest);

		/// <summary>
		/// Frees the storage a medium refers to; called by TwMediumDataItem.ReleaseData for media
		/// this object owns.
		/// </summary>
		[DllImport("ole32.dll")]
		private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

		#endregion

		#region -- class TwDataItem ---------------------------------------------------

		/// <summary>Abstract holder of the data for the drag&amp;drop interface.</summary>
		private abstract class TwDataItem : IDisposable
		{
			#region -- Dispose ------------------------------------------------------------

			/// <summary>
			/// The finalizer is suppressed before releasing, so release runs once; without Dispose
			/// the finalizer calls Dispose(false) instead.
			/// </summary>
			public void Dispose()
			{
				GC.SuppressFinalize(this);
				Dispose(true);
			} // proc Dispose
			
			/// <summary>
			/// No-op in the base; subclasses override it to free what they own.
			/// </summary>
			protected virtual void Dispose(bool lDisposing)
			{
			} // proc Dispose

			#endregion

			#region -- Equals, GetHashCode, Owner -----------------------------------------

			/// <summary>
			/// tymed is a bit mask, so a single shared medium bit is enough:
			/// TYMED_HGLOBAL|TYMED_ISTREAM matches TYMED_HGLOBAL. lindex and ptd are not compared.
			/// </summary>
			private bool CompareFormat(ref FORMATETC x, ref FORMATETC y)
			{
				return ((x.tymed & y.tymed) > 0)
					&& x.dwAspect == y.dwAspect
					&& x.cfFormat == y.cfFormat;
			} // func CompareFormat

			/// <summary>
			/// FindData passes a format name, a FORMATETC or an item here. Strings compare against
			/// Format, and a FORMATETC compares against this item's own FORMATETC through
			/// CompareFormat.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj is string)
				{
					return Format.Equals(obj);
				}
				else if (obj is FORMATETC)
				{
					FORMATETC ofx;

					GetFormat(out ofx);
					FORMATETC x = (FORMATETC)obj;
					return CompareFormat(ref ofx, ref x);
				}
				else if (obj is TwDataItem)
				{
					// Two medium items compare by full FORMATETC; any other pairing compares by
					// format name only.
					if (obj is TwMediumDataItem && this is TwMediumDataItem)
					{
						FORMATETC x;
						((TwMediumDataItem)obj).GetFormat(out x);
						return Equals(x);
					}
					else
						return Equals(((TwDataItem)obj).Format);
				}
				else
					return base.Equals(obj);
			} // proc Equals

			public override int GetHashCode()
			{
				return base.GetHashCode();
			} // proc GetHashCode

			public TwDataObject Owner { get { return oOwner; } }

			#endregion

			public TwDataItem(TwDataObject oOwner)
			{
				this.oOwner = oOwner;
			} // ctor

			/// <summary>
			/// Lets subclasses free native memory when Dispose was never called.
			/// </summary>
			~TwDataItem()
			{
				Dispose(false);
			} // dtor

			/// <summary>
			/// Fills a medium for COM callers; GetFormat describes that medium, and GetData(string)
			/// serves managed callers.
			/// </summary>
			public abstract void GetData(out STGMEDIUM medium);
			public abstract void GetFormat(out FORMATETC format);

			public abstract object GetData(string sFormat);

			public abstract string Format { get; }

			private TwDataObject oOwner;
		} // class TwDataItem

		#endregion

		#region -- class TwMediumDataItem ---------------------------------------------

		/// <summary>
		/// Holds a native medium received through COM SetData. The item owns both the medium (after
		/// SetData) and its own copy of the target-device block.
		/// </summary>
		private class TwMediumDataItem : TwDataItem
		{
			private FORMATETC format;
			private STGMEDIUM medium;

			#region -- Ctor/Dtor ----------------------------------------------------------

			/// <summary>
			/// The target device is deep-copied so the item never points into the caller's memory.
			/// TYMED_NULL marks "no medium yet" for ReleaseData.
			/// </summary>
			public TwMediumDataItem(TwDataObject oOwner, FORMATETC format)
				: base(oOwner)
			{
				this.format = format;
				if (format.ptd != IntPtr.Zero)
					this.format.ptd = CopyTargetDevice(format.ptd);
				this.medium.tymed = TYMED.TYMED_NULL;
			} // ctor

			/// <summary>
			/// A DVTARGETDEVICE starts with its total byte size as a 32-bit value. The whole block
			/// of that size is copied into a new CoTaskMem allocation.
			/// </summary>
			private static IntPtr CopyTargetDevice(IntPtr ptd)
			{
				int iSize = Marshal.ReadInt32(ptd);
				byte[] bData = new byte[iSize];
				Marshal.Copy(ptd, bData, 0, iSize);
				IntPtr ptdRes = Marshal.AllocCoTaskMem(iSize);
				Marshal.Copy(bData, 0, ptdRes, iSize);
				return ptdRes;
			} // func CopyTargetDevice

			#endregion

			#region -- Dispose ------------------------------------------------------------

			/// <summary>
			/// Not gated on lDisposing, so the native medium and ptd copy are also freed when
			/// called from the finalizer.
			/// </summary>
			protected override void Dispose(bool lDisposing)
			{
				ReleaseData();

				// The ptd block is this item's own copy of the one passed to SetData and is freed
				// here; the caller keeps and frees its original.
				if (format.ptd != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(format.ptd);
					format.ptd = IntPtr.Zero;
				}

				base.Dispose(lDisposing);
			} // proc Dispose
			
			#endregion

			#region -- Release Data -------------------------------------------------------
			
			private void ReleaseData()
			{
				// The reset to TYMED_NULL keeps a second call (SetData, then Dispose) from
				// releasing the same medium twice.
				if (medium.tymed != TYMED.TYMED_NULL)
				{
					TwDataObject.ReleaseStgMedium(ref medium);
					medium.tymed = TYMED.TYMED_NULL;
				}
			} // proc ReleaseData

			#endregion

			#region -- Equals, Format, ClipFormat, TyMedFormat ----------------------------

			/// <summary>
			/// Sum of tymed, clip id and aspect; for example TYMED_HGLOBAL (1) + cfFormat 13 +
			/// DVASPECT_CONTENT (1) gives 15.
			/// </summary>
			public override int GetHashCode()
			{
				return (int)format.tymed + format.cfFormat + (int)format.dwAspect;
			} // proc GetHashCode

			public override void GetFormat(out FORMATETC format)
			{
				format = this.format;
			} // proc GetFormat

			#endregion

			#region -- GetData, SetData ---------------------------------------------------

			/// <summary>
			/// Hands out a fresh copy, so the caller can release its medium while this item keeps
			/// its own.
			/// </summary>
			public override void GetData(out STGMEDIUM medium)
			{
				medium = CopyMedium(ref this.medium);
			} // proc GetData

			/// <summary>
			/// With lRelease true, the caller's medium struct is stored as is and this item
			/// releases it later. With false, a copy is stored and the caller keeps ownership of
			/// the original. Any previous medium is released first.
			/// </summary>
			public void SetData(ref STGMEDIUM medium, bool lRelease)
			{
				ReleaseData();
				this.medium = (lRelease ? medium : CopyMedium(ref medium));
			} // proc SetData

			public override object GetData(string sFormat)
			{
				throw new NotImplementedException();
			} // proc GetData

			#endregion

			/// <summary>
			/// Maps the clip id back to a registered name, which is how string lookups such as
			/// GetData("Text") can match a medium item.
			/// </summary>
			public override string Format { get { return DataFormats.GetFormat(format.cfFormat).Name; } }
			public short ClipFormat { get { return format.cfFormat; } }
			/// <summary>
			/// Changing tymed changes which FORMATETC requests this item matches in CompareFormat.
			/// </summary>
			public TYMED TyMedFormat { get { return format.tymed; } set { format.tymed = value; } }

			#region -- CopyMedium ---------------------------------------------------------

			/// <summary>
			/// Any non-zero HRESULT becomes a thrown exception. On success, the returned medium is
			/// independent of the source and must be released separately.
			/// </summary>
			private static STGMEDIUM CopyMedium(ref STGMEDIUM medium)
			{
				int hr;
				STGMEDIUM mediumRes = new STGMEDIUM();

				hr = TwDataObject.CopyStgMedium(ref medium, ref mediumRes);
				if (hr != 0)
					throw Marshal.GetExceptionForHR(hr);

				return mediumRes;
			} // func CopyMedium

			#endregion	
		} // class TwMediumDataItem

		#endregion

		#region -- class TwObjectDataItem ---------------------------------------------

		/// <summary>
		/// Holds a managed object under a format name set through the managed SetData overloads. It
		/// produces an HGLOBAL for COM callers only for Text and UnicodeText.
		/// </summary>
		private class TwObjectDataItem : TwDataItem
		{
			private object oData;
			private string sFormat;

			#region -- Ctor/Dtor ----------------------------------------------------------

			public TwObjectDataItem(TwDataObject oOwner, string sFormat)
				: base(oOwner)
			{
				this.sFormat = sFormat;
				this.oData = null;
			} // ctor

			#endregion

			#region -- GetHashCode, ReleaseData -------------------------------------------
			
			/// <summary>
			/// Hashes the name, in line with Equals matching strings by Format.
			/// </summary>
			public override int GetHashCode()
			{
				return sFormat.GetHashCode();
			} // func GetHashCode

			private void ReleaseData()
			{
				Procs.FreeAndNil(ref oData);
			} // proc ReleaseData

			#endregion

			#region -- Dispose ------------------------------------------------------------

			/// <summary>
			/// Only an explicit Dispose releases the held object; the finalizer path leaves managed
			/// references alone.
			/// </summary>
			protected override void Dispose(bool lDisposing)
			{
				if (lDisposing)
					ReleaseData();

				base.Dispose(lDisposing);
			} // proc Dispose

			#endregion

			#region -- GetClipFormat ------------------------------------------------------

			/// <summary>
			/// Both the Bitmap format and the full name of System.Drawing.Bitmap map to the Bitmap
			/// id. Any name not listed, such as two different custom type names, maps to the same
			/// SerializedObject id.
			/// </summary>
			private short GetClipFormat()
			{
				if (sFormat.Equals(DataFormats.Bitmap) || sFormat.Equals(typeof(Bitmap).FullName))
					return (short)DataFormats.GetFormat(DataFormats.Bitmap).Id;
				else if (sFormat.Equals(DataFormats.Text))
					return (short)DataFormats.GetFormat(DataFormats.Text).Id;
				else if (sFormat.Equals(DataFormats.UnicodeText))
					return (short)DataFormats.GetFormat(DataFormats.UnicodeText).Id;
				else if (sFormat.Equals(DataFormats.StringFormat))
					return (short)DataFormats.GetFormat(DataFormats.StringFormat).Id;
				else if (sFormat.Equals(DataFormats.FileDrop))
					return (short)DataFormats.GetFormat(DataFormats.FileDrop).Id;
				else
					return (short)DataFormats.GetFormat(TwDataObject.CF_SERIALIZEDOBJECT).Id;
			} // GetClipFormat

			#endregion

			#region -- GetFormat ----------------------------------------------------------

			/// <summary>
			/// Always content aspect, lindex -1, no target device and HGLOBAL, so only a COM
			/// request with those values plus the matching clip id finds this item.
			/// </summary>
			public override void GetFormat(out FORMATETC format)
			{
				format.cfFormat = this.GetClipFormat();
				format.dwAspect = DVASPECT.DVASPECT_CONTENT;
				format.lindex = -1;
				format.ptd = IntPtr.Zero;
				format.tymed = TYMED.TYMED_HGLOBAL;
			}

			#endregion

			#region -- GetData ------------------------------------------------------------

			private IntPtr CreateHGlobal(byte[] bData)
			{
				IntPtr hGlobal = Marshal.AllocHGlobal(bData.Length);
				Marshal.Copy(bData, 0, hGlobal, bData.Length);
				return hGlobal;
			} // func GetHGlobal

			/// <summary>
			/// pUnkForRelease is null, so the receiver owns and frees the returned handle. No
			/// stored object gives a zero handle. Text uses Encoding.Default; UnicodeText uses
			/// UTF-16, so "ab" plus the terminator becomes 6 bytes. Both casts require the stored
			/// object to be a string.
			/// </summary>
			public override void GetData(out STGMEDIUM medium)
			{
				medium.tymed = TYMED.TYMED_HGLOBAL;
				medium.pUnkForRelease = null;

				if (oData == null)
				{
					medium.unionmember = IntPtr.Zero;
					return;
				}

				if (sFormat == DataFormats.Text)
					medium.unionmember = CreateHGlobal(Encoding.Default.GetBytes((string)oData + '\0'));
				else if (sFormat == DataFormats.UnicodeText)
					medium.unionmember = CreateHGlobal(Encoding.Unicode.GetBytes((string)oData + '\0'));
				else
					throw new NotImplementedException();
			} // proc GetData

			/// <summary>
			/// The stored object is returned whatever name was asked for, so a lookup through a
			/// compatible name yields the object as stored.
			/// </summary>
			public override object GetData(string sFormat)
			{
				return oData;
			} // proc GetData

			/// <summary>
			/// The previous object goes through ReleaseData before being replaced.
			/// </summary>
			public void SetData(object oData)
			{
				ReleaseData();
				this.oData = oData;
			} // proc SetData

			#endregion

			public override string Format { get { return sFormat; } }
		} // class TwObjectDataItem

		#endregion

		#region -- Ctor/Dtor ----------------------------------------------------------

		public TwDataObject()
			: base()
		{
		} // ctor

		~TwDataObject()
		{
			Dispose(false);
		} // dtor
		
		#endregion

		#region -- Dispose ------------------------------------------------------------

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		} // proc Dispose

		/// <summary>
		/// Only the explicit path walks the list; each item is disposed before the list is cleared.
		/// On the finalizer path, items rely on their own finalizers.
		/// </summary>
		private void Dispose(bool lDisposing)
		{
			if (lDisposing)
			{
				// dispose all data items
				oItems.ForEach(delegate(TwDataItem oCur)
				{
					oCur.Dispose();
				});

				oItems.Clear();
			}
		} // proc Dispose

		#endregion

		#region -- ForSome Enumeration support ----------------------------------------

		/// <summary>
		/// Linear scan in insertion order that returns the first item whose Equals accepts the key
		/// (a name, a FORMATETC or an item), or null.
		/// </summary>
		private TwDataItem FindData(object oFormat)
		{
			foreach (TwDataItem oCur in oItems)
				if (oCur.Equals(oFormat))
					return oCur;

			return null;
		} // func FindData

		private bool ExistsData(object oFormat)
		{
			return FindData(oFormat) != null;
		} // func ExistsData

		/// <summary>
		/// The item is disposed before it leaves the list, so its native medium is freed.
		/// </summary>
		private void RemoveData(object oFormat)
		{
			TwDataItem oData = FindData(oFormat);
			if (oData != null)
			{
				oData.Dispose();
				oItems.Remove(oData);
			}
		} // proc RemoveData

		#endregion

		#region -- GetData, GetDataPresent --------------------------------------------

		/// <summary>
		/// Keys by full type name, for example "System.Drawing.Bitmap", which is in the Bitmap
		/// compatibility group.
		/// </summary>
		public override object GetData(Type format)
		{
			return GetData(format.FullName);
		} // func GetData

		public override object GetData(string format)
		{
			return GetData(format, true);
		} // func GetData

		/// <summary>
		/// Tries the exact name first, then each sibling from GetCompatibleFormats in group order.
		/// For example, with data stored under Text, a UnicodeText request misses, then finds the
		/// Text item on the first sibling and returns its object.
		/// </summary>
		public override object GetData(string format, bool autoConvert)
		{
			String[] asAlteFormats = autoConvert ? GetCompatibleFormats(format) : null;

			TwDataItem oItem = FindData(format);
			if (oItem == null && asAlteFormats != null)
			{
				for (int i = 0; i < asAlteFormats.Length; i++)
				{
					oItem = FindData(asAlteFormats[i]);
					if (oItem != null)
						break;
				}
			}

			return oItem == null ? null : oItem.GetData(format);
		} // func GetData

		public override bool GetDataPresent(Type format)
		{
			return GetDataPresent(format.FullName);
		} // func GetDataPresent

		public override bool GetDataPresent(string format)
		{
			return GetDataPresent(format, true);
		} // func GetDataPresent

		/// <summary>
		/// Same search order as GetData(string, bool), but it only reports whether any item
		/// matched.
		/// </summary>
		public override bool GetDataPresent(string format, bool autoConvert)
		{
			String[] asAlteFormats = autoConvert ? GetCompatibleFormats(format) : null;

			// the inernal format
			if (ExistsData(format))
				return true;

			// Now test all compatible formats
			if (asAlteFormats != null)
			{
				for (int i = 0; i < asAlteFormats.Length; i++)
					if (ExistsData(asAlteFormats[i]))
						return true;
			}

			return false;
		} // func GetDataPresent

		#endregion

		// Determines the formats present anywhere in the DataObject
		// (including any automatically converted formats per
		// the value of the autoConvert parameter). To retrieve data
		// in a specific format, use one of the GetData() methods.

		#region -- GetFormats ----------------------------------------------------------

		public override string[] GetFormats()
		{
			// One entry per item in list order, with no compatible names added.
			string[] asFormats = new string[oItems.Count];

			for (int i = 0; i < asFormats.Length; i++)
				asFormats[i] = oItems[i].Format;

			return asFormats;
		} // func GetFormats

		/// <summary>
		/// Each item's name is expanded to its whole compatibility group and deduplicated in
		/// first-seen order. Items Text and FileDrop give Text, UnicodeText, StringFormat,
		/// FileDrop, FileName, FileNameW.
		/// </summary>
		public override string[] GetFormats(bool autoConvert)
		{
			List<string> vFormats = new List<string>();

			foreach (TwDataItem oCur in oItems)
			{
				foreach (String sCurFormat in GetCompatibleFormats(oCur.Format))
				{
					if (vFormats.IndexOf(sCurFormat) == -1)
						vFormats.Add(sCurFormat);
				}
			}
			
			return vFormats.ToArray();
		} // func GetFormats

		#endregion

		#region -- SetData ------------------------------------------------------------

		/// <summary>
		/// Strings and bitmaps are stored under Text and Bitmap. Anything else is keyed by the full
		/// name of its runtime type. A null argument throws.
		/// </summary>
		public override void SetData(object data)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			if (data is string)
				SetData(DataFormats.Text, false, data);
			else if (data is Bitmap)
				SetData(DataFormats.Bitmap, false, data);
			else
				SetData(data.GetType(), data);
		} // proc SetData

		public override void SetData(Type format, object data)
		{
			SetData(format.FullName, data);
		} // proc SetData

		public override void SetData(string format, object data)
		{
			SetData(format, true, data);
		} // proc SetData

		/// <summary>
		/// An object item with a matching name is reused. A medium item whose Format name matches
		/// is disposed and replaced by a new object item appended at the end.
		/// </summary>
		public override void SetData(string format, bool autoConvert, object data)
		{
			TwDataItem oOldItem = FindData(format);
			TwObjectDataItem oItem = oOldItem as TwObjectDataItem;

			if (oItem == null)
			{
				if (oOldItem != null)
					RemoveData(oOldItem);

				oItems.Add(oItem = new TwObjectDataItem(this, format));
			}

			oItem.SetData(data);
		} // proc SetData

		#endregion

		#region -- IDataObject: Member ----------------------------------------------

		/// <summary>
		/// The advise holder is created on the first DAdvise, and a failing HRESULT is thrown.
		/// Later calls share the same holder.
		/// </summary>
		int System.Runtime.InteropServices.ComTypes.IDataObject.DAdvise(ref FORMATETC pFormatetc, ADVF advf, IAdviseSink adviseSink, out int connection)
		{
			if (this.oDataAdviseHolder == null)
				Marshal.ThrowExceptionForHR(CreateDataAdviseHolder(out oDataAdviseHolder));

			FORMATETC[] formatetc = new FORMATETC[1] { pFormatetc };
			this.oDataAdviseHolder.Advise(this, formatetc, advf, adviseSink, out connection);

			return S_OK;
		} // func DAdvise

		/// <summary>
		/// Before any DAdvise there is no holder, so OLE_E_ADVISENOTSUPPORTED is thrown as an
		/// exception.
		/// </summary>
		void System.Runtime.InteropServices.ComTypes.IDataObject.DUnadvise(int connection)
		{
			if (oDataAdviseHolder == null)
				throw Marshal.GetExceptionForHR(OLE_E_ADVISENOTSUPPORTED);

			oDataAdviseHolder.Unadvise(connection);
		} // proc DUnadvise

		int System.Runtime.InteropServices.ComTypes.IDataObject.EnumDAdvise(out IEnumSTATDATA enumAdvise)
		{
			if (oDataAdviseHolder == null)
				throw Marshal.GetExceptionForHR(OLE_E_ADVISENOTSUPPORTED);

			oDataAdviseHolder.EnumAdvise(out enumAdvise);
			return S_OK;
		} // func EnumAdvise

		/// <summary>
		/// For DATADIR_GET, each item's FORMATETC goes into an array in list order, and urlmon
		/// builds the enumerator from it. Any other direction throws.
		/// </summary>
		IEnumFORMATETC System.Runtime.InteropServices.ComTypes.IDataObject.EnumFormatEtc(DATADIR direction)
		{
			if (DATADIR.DATADIR_GET == direction)
			{
				int nFormats = oItems.Count;
				IEnumFORMATETC enumFormat = null;
				FORMATETC[] aFormats = new FORMATETC[nFormats];

				for (int i = 0; i < nFormats; i++)
					oItems[i].GetFormat(out aFormats[i]);
				
				Marshal.ThrowExceptionForHR(CreateFormatEnumerator(nFormats, aFormats, out enumFormat));
				
				return enumFormat;
			}
			else
				throw new NotImplementedException("OLE_S_USEREG");
		} // func EnumFormatEtc

		/// <summary>
		/// Reports no canonical form; the output is a copy of the input.
		/// </summary>
		int System.Runtime.InteropServices.ComTypes.IDataObject.GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut)
		{
			formatOut = formatIn;
			return DV_E_FORMATETC;
		} // proc GetCanonicalFormatEtc

		/// <summary>
		/// Matching is by FORMATETC, through CompareFormat. With no match, the caller gets a zeroed
		/// STGMEDIUM, whose tymed is TYMED_NULL.
		/// </summary>
		void System.Runtime.InteropServices.ComTypes.IDataObject.GetData(ref FORMATETC format, out STGMEDIUM medium)
		{
			TwDataItem oItem = FindData(format);
			if (oItem == null)
			{
				medium = new STGMEDIUM();
				return;
			}

			oItem.GetData(out medium);
		} // proc GetData

		void System.Runtime.InteropServices.ComTypes.IDataObject.GetDataHere(ref FORMATETC format, ref STGMEDIUM medium)
		{
			throw new NotSupportedException();
		} // proc GetDataHere

		/// <summary>
		/// An aspect without the content bit gives DV_E_DVASPECT. A content request that no item
		/// matches gives DV_E_TYMED.
		/// </summary>
		int System.Runtime.InteropServices.ComTypes.IDataObject.QueryGetData(ref FORMATETC format)
		{
			if ((format.dwAspect & DVASPECT.DVASPECT_CONTENT) == 0)
				return DV_E_DVASPECT;
			else if (!ExistsData(format))
				return DV_E_TYMED;
			else
				return S_OK;
		} // proc QueryGetData

		/// <summary>
		/// Matching is by FORMATETC, so an object item whose generated FORMATETC matches is
		/// disposed and replaced by a medium item. The release flag passes straight through to
		/// decide ownership.
		/// </summary>
		void System.Runtime.InteropServices.ComTypes.IDataObject.SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release)
		{
			TwDataItem oOldItem = FindData(formatIn);
			TwMediumDataItem oItem = oOldItem as TwMediumDataItem;

			if (oItem == null)
			{
				if (oOldItem != null)
					RemoveData(oOldItem);

				oItems.Add(oItem = new TwMediumDataItem(this, formatIn));
			}

			oItem.SetData(ref medium, release);
		} // proc SetData

		#endregion

		#region -- Compatible Liste ---------------------------------------------------

		/// <summary>
		/// Each row is a set of interchangeable names; GetCompatibleFormats returns the first row
		/// that contains the name.
		/// </summary>
		private static readonly String[][] asCompatibleList = new String[][]
		{
			new String[] { DataFormats.Text, DataFormats.UnicodeText, DataFormats.StringFormat },
			new String[] { DataFormats.FileDrop, CF_DEPRECATED_FILENAME, CF_DEPRECATED_FILENAMEW },
			new String[]{ DataFormats.Bitmap, typeof(Bitmap).FullName }
		};

		/// <summary>
		/// A null or empty name returns null, so callers try no alternatives. A name in no row
		/// returns a one-element array of itself, for example "MyFormat" gives { "MyFormat" }.
		/// </summary>
		private static String[] GetCompatibleFormats(String sFormat)
		{
			int i;

			if (String.IsNullOrEmpty(sFormat))
				return null;

			for (i = 0; i < asCompatibleList.GetLength(0); i++)
			{
				String[] asCur = asCompatibleList[i];

				// Compare the format with the format list
				if (Array.Exists(asCur, delegate(string sCur)
											{
												return sFormat.Equals(sCur);
											}))
					return asCompatibleList[i];
			}
			return new String[] { sFormat };
		} // func GetCompatibleFormats

		#endregion

		#region -- Test ---------------------------------------------------------------

		/// <summary>
		/// Returns the registered clipboard id of StringFormat as text.
		/// </summary>
		public static String Test()
		{
			return DataFormats.GetFormat(DataFormats.StringFormat).Id.ToString();
		} // func Test

		#endregion

		#region -- Private Atrribute --------------------------------------------------

		/// <summary>
		/// Stays null until the first DAdvise.
		/// </summary>
		private IDataAdviseHolder oDataAdviseHolder = null;

		/// <summary>
		/// Kept in insertion order, with replacements appended. This is the order GetFormats() and
		/// EnumFormatEtc report and the order FindData searches.
		/// </summary>
		private List<TwDataItem> oItems = new List<TwDataItem>();

		#endregion
	} // class TwDataObject

	#endregion
}
