/*
 * Declares Win32 message numbers, flags and structure layouts, and the P/Invoke entry points into
 * user32, kernel32, gdi32, comctl32 and uxtheme that the rest of the program calls. The structs
 * travel through these imports: FORMATRANGE, which nests RECT and CHARRANGE, goes with
 * EM_FORMATRANGE through SendMessage, COPYDATASTRUCT goes with WM_COPYDATA, and PeekMessage fills
 * MSG. The file mapping imports work as a sequence: OpenFileMapping yields a handle, MapViewOfFile
 * maps a view of it, and UnmapViewOfFile and CloseHandle release the view and the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RaldaRix.Core
{
	#region -- class NativeMethods ----------------------------------------------------

	/// <summary>
	/// Win32 constants and structures. Public, because Admin.Client uses WM_COPYDATA and
	/// COPYDATASTRUCT for its single-instance handshake.
	/// </summary>
	public static class NativeMethods
	{
		/// <summary>
		/// A false wParam stops the window from repainting and true resumes it; the SendMessage
		/// overload with a bool wParam fits this message.
		/// </summary>
		public const int WM_SETREDRAW = 0x000B;
		/// <summary>
		/// The lParam points to a COPYDATASTRUCT, and the receiver may only read the data while the
		/// SendMessage call is running.
		/// </summary>
		public const int WM_COPYDATA = 0x004A;
		public const int WM_USER = 0x0400;

		/// <summary>
		/// Rich edit message 0x0400 + 57 = 0x0439; lParam points to a FORMATRANGE, and a nonzero
		/// wParam renders while zero only measures.
		/// </summary>
		public const int EM_FORMATRANGE = WM_USER + 57;

		/// <summary>Raster operation for BitBlt/StretchBlt: copy the source.</summary>
		public const int SRCCOPY = 0x00CC0020;

		#region -- enum FileMapAccess ---------------------------------------------------

		/// <summary>
		/// The values combine with |; FileMapAllAccess sets the Copy, Write and Read bits among
		/// others.
		/// </summary>
		[Flags]
		public enum FileMapAccess : uint
		{
			FileMapCopy = 0x0001,
			FileMapWrite = 0x0002,
			FileMapRead = 0x0004,
			FileMapAllAccess = 0x001F,
			/// <summary>
			/// 0x0020 &amp; 0x001F = 0, so execute access has to be added to FileMapAllAccess
			/// explicitly.
			/// </summary>
			FileMapExecute = 0x0020
		} // enum FileMapAccess

		#endregion

		#region -- struct RECT ----------------------------------------------------------

		/// <summary>
		/// Sequential layout keeps the native field order so the struct marshals into the native
		/// structures. Within FORMATRANGE the values are in twips, so a one inch margin is 1440.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		} // struct RECT

		#endregion

		#region -- struct CHARRANGE -----------------------------------------------------

		/// <summary>
		/// cpMin 0 with cpMax -1 selects the whole text.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct CHARRANGE
		{
			public int cpMin;
			public int cpMax;
		} // struct CHARRANGE

		#endregion

		#region -- struct FORMATRANGE ---------------------------------------------------

		/// <summary>Parameter of EM_FORMATRANGE, the field order is the native one.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FORMATRANGE
		{
			/// <summary>
			/// hdc is the device that is drawn on, and hdcTarget is the device used for measuring
			/// the layout.
			/// </summary>
			public IntPtr hdc;
			public IntPtr hdcTarget;
			public RECT rc;
			public RECT rcPage;
			public CHARRANGE chrg;
		} // struct FORMATRANGE

		#endregion

		#region -- struct COPYDATASTRUCT ------------------------------------------------

		/// <summary>
		/// dwData is a free value for the receiver, and cbData counts the bytes at lpData, e.g. 20
		/// for ten UTF-16 characters without a terminator.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		} // struct COPYDATASTRUCT

		#endregion

		#region -- struct MSG -----------------------------------------------------------

		/// <summary>
		/// pt_x and pt_y flatten the native POINT member so that the layout stays the same.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MSG
		{
			public IntPtr hwnd;
			public int message;
			public IntPtr wParam;
			public IntPtr lParam;
			public int time;
			public int pt_x;
			public int pt_y;
		} // struct MSG

		#endregion
	} // class NativeMethods

	#endregion

	#region -- class UnsafeNativeMethods ----------------------------------------------

	/// <summary>
	/// user32/kernel32 calls with side effects on other windows or processes. Public, because
	/// Admin.Client activates and finds windows through them.
	/// </summary>
	public static class UnsafeNativeMethods
	{
		#region -- user32 ---------------------------------------------------------------

		/// <summary>
		/// The overloads differ only in how wParam and lParam are marshalled. HandleRef keeps the
		/// owner of the handle alive until the call returns, and the string overload passes a
		/// pointer to a UTF-16 copy.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessage(HandleRef hWnd, int msg, bool wParam, int lParam);
		[DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, string lParam);

		/// <summary>
		/// The IntPtr overloads let a caller pass IntPtr.Zero where a name is to be ignored.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindWindow(string lpClassName, IntPtr lpWindowName);
		[DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindWindow(IntPtr lpClassName, string lpWindowName);

		/// <summary>
		/// GetActiveWindow only sees windows of the calling thread's queue, while
		/// GetForegroundWindow reports the foreground window of the whole desktop.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetActiveWindow();
		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();
		/// <summary>
		/// Returns false when the system refuses to change the foreground window.
		/// </summary>
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool IsWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool IsIconic(IntPtr hWnd);
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool IsWindowVisible(IntPtr hWnd);

		/// <summary>Returns the id of the thread that created the window (not the process id).</summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

		/// <summary>
		/// A nonzero fAttach joins the input queues of the two threads and zero separates them
		/// again. The thread ids come from GetWindowThreadProcessId.
		/// </summary>
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, IntPtr fAttach);
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, int fAttach);

		#endregion

		#region -- kernel32 -------------------------------------------------------------

		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error explain an IntPtr.Zero result. Access is a
		/// plain uint here, so FileMapAccess values need a cast.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "OpenFileMappingW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr OpenFileMapping(uint dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, string lpName);
		/// <summary>
		/// The offset is split into high and low 32 bits, and a byte count of 0 maps up to the end
		/// of the mapping.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, NativeMethods.FileMapAccess dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);
		/// <summary>
		/// The base address must be the value MapViewOfFile returned.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);
		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool CloseHandle(IntPtr hObject);

		#endregion
	} // class UnsafeNativeMethods

	#endregion

	#region -- class SafeNativeMethods ------------------------------------------------

	/// <summary>gdi32, comctl32, user32 and uxtheme calls that only touch the caller's own objects.</summary>
	internal static class SafeNativeMethods
	{
		#region -- gdi32 ----------------------------------------------------------------

		/// <summary>
		/// With SRCCOPY the source pixels replace the destination pixels unchanged.
		/// </summary>
		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool BitBlt(HandleRef hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, HandleRef hdcSrc, int nXSrc, int nYSrc, int dwRop);
		/// <summary>
		/// When the sizes differ the image is scaled, e.g. a 100 x 50 source into 200 x 100 doubles
		/// it in both directions.
		/// </summary>
		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool StretchBlt(HandleRef hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, HandleRef hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, int dwRop);
		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool DeleteObject(HandleRef hObject);

		#endregion

		#region -- comctl32 -------------------------------------------------------------

		/// <summary>
		/// Flags from IOInit combine as ILC_MASK | ILC_COLOR32 = 0x0021. A zero result means
		/// failure, and the list has to be released with ImageList_Destroy.
		/// </summary>
		[DllImport("comctl32.dll")]
		public static extern IntPtr ImageList_Create(int cx, int cy, uint flags, int cInitial, int cGrow);
		/// <summary>
		/// Returns the index of the first added image, or -1 on failure.
		/// </summary>
		[DllImport("comctl32.dll")]
		public static extern int ImageList_Add(HandleRef himl, HandleRef hbmImage, HandleRef hbmMask);
		[DllImport("comctl32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool ImageList_Destroy(HandleRef himl);

		#endregion

		#region -- user32 ---------------------------------------------------------------

		/// <summary>
		/// A filter range of 0, 0 accepts every message; wRemoveMsg 0 leaves the message in the
		/// queue and 1 removes it.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "PeekMessageW", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool PeekMessage(out NativeMethods.MSG msg, HandleRef hwnd, int wMsgFilterMin, int wMsgFilterMax, int wRemoveMsg);
		/// <summary>
		/// Blocks until a new message is in the queue, so a loop of PeekMessage and WaitMessage
		/// does not spin.
		/// </summary>
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool WaitMessage();

		#endregion

		#region -- uxtheme --------------------------------------------------------------

		/// <summary>
		/// Returns an HRESULT where 0 means success. Each count is in characters and must not
		/// exceed the capacity of its StringBuilder.
		/// </summary>
		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
		public static extern int GetCurrentThemeName(StringBuilder pszThemeFileName, int dwMaxNameChars, StringBuilder pszColorBuff, int cchMaxColorChars, StringBuilder pszSizeBuff, int cchMaxSizeChars);

		#endregion
	} // class SafeNativeMethods

	#endregion

	#region -- class NativeWindowMethods ----------------------------------------------

	/// <summary>Message numbers of the window manager.</summary>
	internal static class NativeWindowMethods
	{
		/// <summary>First message number free for control-specific messages.</summary>
		public const int WM_USER = NativeMethods.WM_USER;
	} // class NativeWindowMethods

	#endregion

	#region -- class IOInit -----------------------------------------------------------

	/// <summary>Flags of ImageList_Create.</summary>
	internal static class IOInit
	{
		/// <summary>The image list gets a mask bitmap (transparent parts).</summary>
		public const int ILC_MASK = 0x0001;
		/// <summary>32 bit colour depth.</summary>
		public const int ILC_COLOR32 = 0x0020;
	} // class IOInit

	#endregion
} // namespace RaldaRix.Core
