/*
 * Declares the user32 interop the StartCenter uses. NativeMethods holds the WM_COPYDATA message id
 * and its COPYDATASTRUCT. UnsafeNativeMethods declares P/Invoke signatures to find windows, send
 * messages, query window state and bring a window to the foreground.
 */
using System;
using System.Runtime.InteropServices;

namespace RaldaRix.Admin.Client
{
	#region -- class NativeMethods ----------------------------------------------------

	internal static class NativeMethods
	{
		/// <summary>
		/// With this message, lParam points to a COPYDATASTRUCT.
		/// </summary>
		public const int WM_COPYDATA = 0x004A;

		/// <summary>
		/// Sequential layout keeps the field order of the Win32 structure: dwData is pointer-sized,
		/// cbData counts the bytes at lpData.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		} // struct COPYDATASTRUCT
	} // class NativeMethods

	#endregion

	#region -- class UnsafeNativeMethods ----------------------------------------------

	/// <summary>Die Fensterfunktionen von user32.dll, die das StartCenter ruft.</summary>
	internal static class UnsafeNativeMethods
	{
		/// <summary>
		/// The FindWindow overloads let either argument be passed as IntPtr.Zero, so the search
		/// matches on the other argument only.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindWindow(IntPtr lpClassName, string lpWindowName);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindWindow(string lpClassName, IntPtr lpWindowName);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();
		[DllImport("user32.dll")]
		public static extern IntPtr GetActiveWindow();
		[DllImport("user32.dll")]
		public static extern bool IsIconic(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern bool IsWindowVisible(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
		/// <summary>
		/// Passing IntPtr.Zero for lpdwProcessId skips the process id; only the thread id is
		/// returned.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);
		/// <summary>
		/// The two AttachThreadInput overloads differ only in how fAttach is marshalled; a nonzero
		/// value attaches input, zero detaches it.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, IntPtr fAttach);
		[DllImport("user32.dll")]
		public static extern bool AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, int fAttach);
	} // class UnsafeNativeMethods

	#endregion
}
