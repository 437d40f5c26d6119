/*
 * Collects a mail message's subject, body, sender, recipients and attachments in managed objects,
 * then hands it to the user's mail client for interactive sending. Send first tries Outlook
 * through late-bound COM automation, but only when the registry names Outlook as the default mail
 * client. Otherwise it falls back to Simple MAPI through MAPI32.DLL. On the MAPI path, the sender,
 * recipient and file lists are marshalled into unmanaged memory, which is freed along with the
 * session in a finally block. Every Send ends with Clear, so subject, text, sender, recipients and
 * attachments must be set again for each message, while UserName and Password persist.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace RaldaRix.Core.Stuff
{
	/// <summary>Adds support for sending mail messages.</summary>
	public sealed class MapiMessage
	{
		#region -- enums ------------------------------------------------------------------

		/// <summary>
		/// Flag values for MAPILogon; this class only passes None or LogonUI combined with
		/// NewSession.
		/// </summary>
		[Flags]
		private enum LogonFlags
		{
			None = 0,
			LogonUI = 0x01,
			PasswordUI = 0x00020000,
			NewSession = 0x02,
			ForceDownload = 0x00001000,
			ExtendedUI = 0x00000020
		} // end enumeration

		/// <summary>Gibt den Typ des Empfängers an.</summary>
		public enum ReciptType
		{
			/// <summary>Empfänger</summary>
			TO = 0x01,
			/// <summary>Zur Kenntnis</summary>
			CC = 0x02,
			/// <summary>Nachricht ist im Header nicht sichtbar</summary>
			BCC = 0x03
		} // end enumeration

		/// <summary>
		/// Passed as the flags argument of MAPISendMail, so MAPI shows its compose dialog instead
		/// of sending silently.
		/// </summary>
		private const int MapiDialog = 0x8;

		#endregion

		#region -- struct -----------------------------------------------------------------

		/// <summary>
		/// Declared as a class with sequential layout so it can be handed to MAPISendMail by
		/// reference; field order must match the native message structure, and the string fields
		/// are marshalled as ANSI pointers.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class MapiMsg
		{  // A simple MAPI message
			public int reserved;				// reserved : must be nIntPtr.Zero
			[MarshalAs(UnmanagedType.LPStr)]
			public string subject; // subject
			[MarshalAs(UnmanagedType.LPStr)]
			public string noteText; // note
			[MarshalAs(UnmanagedType.LPStr)]
			public string messageType; // type : must be nIntPtr.Zero
			[MarshalAs(UnmanagedType.LPStr)]
			public string dateReceived; // date, : must be nIntPtr.Zero
			[MarshalAs(UnmanagedType.LPStr)]
			public string conversationID; // conversation ID : must be nIntPtr.Zero
			public int flags;				// options
			public IntPtr originator;
			public int recipCount;
			public IntPtr recips;
			public int fileCount;
			public IntPtr files;
		}  // Array of files

		/// <summary>
		/// Used both for the sender (origin) and for each recipient; recipClass holds a ReciptType
		/// value, and AddRecipt stores the address with an "SMTP:" prefix.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class MapiRecipDesc
		{
			public int reserved;
			public int recipClass;
			[MarshalAs(UnmanagedType.LPStr)]
			public string name;
			[MarshalAs(UnmanagedType.LPStr)]
			public string address;
			public int eIDSize;
			public IntPtr entryID;
		}

		/// <summary>
		/// AddAttachment always sets position to -1 and a non-empty name; type stays zero.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class MapiFileDesc
		{
			public int reserved;
			public int flags;
			public int position;
			[MarshalAs(UnmanagedType.LPStr)]
			public string path;
			[MarshalAs(UnmanagedType.LPStr)]
			public string name;
			public IntPtr type;
		}

		#endregion

		#region -- PInvoke ----------------------------------------------------------------

		/// <summary>
		/// Ansi marshalling sends the profile name and password as ANSI strings; on success the
		/// session handle is written back through sess.
		/// </summary>
		[DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
		private static extern int MAPILogon(
			IntPtr hwnd,
			string prf,
			string pw,
			LogonFlags flg,
			int rsv,
			ref IntPtr sess
		);

		[DllImport("MAPI32.DLL")]
		private static extern int MAPILogoff(
			IntPtr sess,
			IntPtr hwnd,
			int flg,
			int rsv
		);

		/// <summary>
		/// The message is a class, so it is passed as a pointer to its marshalled copy, including
		/// the unmanaged recipient and file arrays.
		/// </summary>
		[DllImport("MAPI32.DLL")]
		private static extern int MAPISendMail(
			IntPtr sess,
			IntPtr hwnd,
			MapiMsg message,
			int flg,
			int rsv
		);

		#endregion

		#region -- Ctor/Dtor --------------------------------------------------------------

		/// <summary>Constructor</summary>
		public MapiMessage()
		{
			// Clear creates the message, sender and both lists, so the properties and Add methods
			// work right after construction.
			Clear();
		}

		#endregion

		#region -- AddRecipt/AddAttachment/Clear ------------------------------------------

		/// <summary>Adds recipt to the message</summary>
		/// <paranm name="sName">Name of the recipt.</paranm>
		/// <paranm name="sAddr">Addresses of the recipt.</paranm>
		public void AddRecipt(string sName, string sAddr)
		{
			AddRecipt(sName, sAddr, ReciptType.TO);
		} // func AddRecipt

		/// <summary>Adds recipt to the message</summary>
		/// <paranm name="sName">Name of the recipt.</paranm>
		/// <paranm name="sAddr">Addresses of the recipt.</paranm>
		/// <paranm name="iType">Type of the recipt.</paranm>
		public void AddRecipt(string sName, string sAddr, ReciptType iType)
		{
			// Whitespace-only values count as empty, and at least one of name or address is
			// required; for example, name "  " with address "x" stores only the address as
			// "SMTP:x".
			bool isEmptyName = sName == null || String.IsNullOrEmpty(sName.Trim());
			bool isEmptyAddress = sAddr == null || String.IsNullOrEmpty(sAddr.Trim());
			if (isEmptyName && isEmptyAddress)
				throw new ArgumentException("Es muss ein Name oder eine Addresse angegeben werden.");

			MapiRecipDesc r = new MapiRecipDesc();
			r.recipClass = (int)iType;

			// The name is stored untrimmed; trimming is used only for the emptiness test.
			if (!isEmptyName)
				r.name = sName;

			if (!isEmptyAddress)
				r.address = String.Format("SMTP:{0}", sAddr);

			oRecipts.Add(r);
		}

		/// <summary>Add an attachment to the message</summary>
		/// <param name="sFileName">Filename of the </param>
		public void AddAttachment(string sFileName)
		{
			AddAttachment(sFileName, null);
		}

		/// <summary>Add an attachment to the message</summary>
		/// <param name="sFileName">Filename of the attachment.</param>
		/// <param name="sName">Name of the attachment in the Mail.</param>
		public void AddAttachment(string sFileName, string sName)
		{
			// Only null or empty paths are rejected; whether the file exists is not checked here.
			if (String.IsNullOrEmpty(sFileName))
				throw new ArgumentNullException("FileName");

			MapiFileDesc f = new MapiFileDesc();
			// Without a display name, the file name part of the path is used, so "C:\\tmp\\a.txt"
			// is shown as "a.txt".
			f.name = String.IsNullOrEmpty(sName) ? Path.GetFileName(sFileName) : sName;
			f.path = sFileName;
			f.position = -1;

			oFiles.Add(f);
		} // proc AddAttachment

		/// <summary>Free all internal datastructs</summary>
		public void Clear()
		{
			msg = new MapiMsg();
			origin = new MapiRecipDesc();
			oRecipts = new List<MapiRecipDesc>();
			oFiles = new List<MapiFileDesc>();
		} // proc Clear

		#endregion

		#region -- Send -------------------------------------------------------------------

		/// <summary>Send the accumulated message</summary>
		/// <param name="hwnd">Parent window for modal user interface</param>
		/// <returns>Nachricht abgeschickt wurde.</returns>
		public bool Send(IWin32Window hwnd)
		{
			try
			{
				// The || short-circuits, so MAPI is tried only when SendOutlook returns false.
				// Because SendOutlook also returns true after reporting an automation error, such
				// an error does not lead to a MAPI attempt.
				return SendOutlook(hwnd) || SendMapi(hwnd);
			}
			finally
			{
				// Runs even when SendMapi throws a MapiException, so a failed send still discards
				// the accumulated message.
				Clear();
			}
		}

		private bool SendOutlook(IWin32Window hwnd)
		{
			// The comparison ignores case; a missing registry key yields an empty string, which
			// makes this return false.
			if (String.Compare(GetStandardMailClient(), "Microsoft Outlook", true) != 0)
				return false;

			Type type = Type.GetTypeFromProgID("Outlook.Application", false);
			if (type == null)
				return false;

			try
			{
				Object objApp = Activator.CreateInstance(type);
				// All calls on the created item are late-bound by member name through
				// InvokeMember, so no Outlook interop assembly is referenced.
				Object objItem = type.InvokeMember("CreateItem", BindingFlags.InvokeMethod, null, objApp, new object[] { 0 });
				Type itemType = objItem.GetType();

				itemType.InvokeMember("Subject", BindingFlags.SetProperty, null, objItem, new object[] { Subject });
				if (!String.IsNullOrEmpty(Text))
					itemType.InvokeMember("Body", BindingFlags.SetProperty, null, objItem, new object[] { Text });


				// Recipients are split into three semicolon-separated lists by recipClass; any
				// class other than CC or BCC goes to To.
				StringBuilder sbTo = new StringBuilder();
				StringBuilder sbCC = new StringBuilder();
				StringBuilder sbBCC = new StringBuilder();
				foreach (MapiRecipDesc c in oRecipts)
				{
					StringBuilder sb;
					switch (c.recipClass)
					{
						case (int)ReciptType.CC:
							sb = sbCC;
							break;
						case (int)ReciptType.BCC:
							sb = sbBCC;
							break;
						default:
							sb = sbTo;
							break;
					} // switch

					if (!String.IsNullOrEmpty(c.name) || !String.IsNullOrEmpty(c.address))
					{
						string sUser;
						// Address only gives the bare address without "SMTP:"; name only gives the
						// name; both give "Name <address>", so name "Sales" with "SMTP:x" becomes
						// "Sales <x>".
						if (String.IsNullOrEmpty(c.name))
						{
							if (c.address.StartsWith("SMTP:", StringComparison.OrdinalIgnoreCase))
								sUser = c.address.Substring(5);
							else
								sUser = c.address;
						}
						else if (String.IsNullOrEmpty(c.address))
							sUser = c.name;
						else if (c.address.StartsWith("SMTP:", StringComparison.OrdinalIgnoreCase))
							sUser = c.name + " <" + c.address.Substring(5) + ">";
						else
							sUser = c.name + " <" + c.address + ">";

						// A separator is added only between entries, so "a" then "b" becomes
						// "a;b".
						if (sb.Length > 0)
							sb.Append(';');
						sb.Append(sUser);
					}
				} // foreach

				if (sbTo.Length > 0)
					itemType.InvokeMember("To", BindingFlags.SetProperty, null, objItem, new object[] { sbTo.ToString() });
				if (sbCC.Length > 0)
					itemType.InvokeMember("CC", BindingFlags.SetProperty, null, objItem, new object[] { sbCC.ToString() });
				if (sbBCC.Length > 0)
					itemType.InvokeMember("BCC", BindingFlags.SetProperty, null, objItem, new object[] { sbBCC.ToString() });

				if (oFiles.Count > 0)
				{
					Object objAttachments = itemType.InvokeMember("Attachments", BindingFlags.GetProperty, null, objItem, null);
					Type attachmentssType = objAttachments.GetType();
					// Each stored path is added with its display name, which AddAttachment always
					// fills, so the Type.Missing branch is not reached for names added there.
					foreach (MapiFileDesc fd in oFiles)
						attachmentssType.InvokeMember("Add", BindingFlags.InvokeMethod, null, objAttachments, new object[] { fd.path, 1, Type.Missing, !String.IsNullOrEmpty(fd.name) ? fd.name : Type.Missing });
					objAttachments = null;
				}

				// The item is displayed to the user rather than sent, so true here means Outlook
				// took over the message, not that it was delivered.
				itemType.InvokeMember("Display", BindingFlags.InvokeMethod, null, objItem, null);
				objItem = null;
				objApp = null;
				return true;
			}
			catch (Exception e)
			{
				// The error is shown to the user, and true is still returned, which stops Send
				// from trying MAPI.
				StdDias.ShowException(e, hwnd, e.Message);
				return true;
			}
		} // proc SendOutlook

		/// <summary>
		/// Reads the default value of HKLM\Software\Clients\Mail.
		/// </summary>
		private static string GetStandardMailClient()
		{
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Clients\\Mail", false))
			{
				if (rk == null)
					return String.Empty;
				return ((string)(rk.GetValue(null)));
			}
		}

		/// <summary>
		/// Packs the structures back to back in one HGlobal block; with 3 items of size S it
		/// allocates 3*S bytes, and item i starts at offset i*S. An empty list allocates nothing
		/// and returns IntPtr.Zero, which SendMapi treats as nothing to free.
		/// </summary>
		private unsafe IntPtr CreateArray(System.Collections.IList oArray, Type type)
		{
			if (oArray.Count == 0)
				return IntPtr.Zero;

			int iSize = Marshal.SizeOf(type);
			IntPtr result = Marshal.AllocHGlobal(iSize * oArray.Count);

			void* va = result.ToPointer();
			for (int i = 0; i < oArray.Count; i++)
			{
				Marshal.StructureToPtr(oArray[i], new IntPtr(va), false);
				va = (void*)((byte*)va + iSize);
			} // foreach

			return result;
		} // func CreateArray

		/// <summary>
		/// Mirrors CreateArray. DestroyStructure releases the strings that StructureToPtr allocated
		/// for each element before the block is freed, so iCount must equal the count used when
		/// creating.
		/// </summary>
		private unsafe void DestroyArray(IntPtr hArray, int iCount, Type type)
		{
			int iSize = Marshal.SizeOf(type);
			void* va = hArray.ToPointer();
			for (int i = 0; i < iCount; i++)
			{
				Marshal.DestroyStructure(new IntPtr(va), type);
				va = (void*)((byte*)va + iSize);
			}
			Marshal.FreeHGlobal(hArray);
		} // proc DestroyArray

		/// <summary>
		/// 0 maps to true and 1 to false, which Send reports as not sent; any other code throws a
		/// MapiException carrying it.
		/// </summary>
		private bool ThrowIfFailed(int hr)
		{
			if (hr == 0)
				return true;
			if (hr == 1)
				return false;
			throw new MapiException(hr);
		} // proc ThrowIfFailed

		private bool SendMapi(IWin32Window hwnd)
		{
			IntPtr sessionHandle = IntPtr.Zero;
			IntPtr senderPtr = IntPtr.Zero;
			IntPtr hRecipArray = IntPtr.Zero;
			IntPtr hFileArray = IntPtr.Zero;

			IntPtr hWnd = hwnd == null ? IntPtr.Zero : hwnd.Handle;

			try
			{
				// attempt a logon
				int firstLogon = MAPILogon(hWnd, sUser, sPwd, LogonFlags.None, 0, ref sessionHandle);
				// The first logon shows no UI; if it returns nonzero, a second logon with LogonUI
				// and NewSession is tried, and any code other than 0 or 1 throws.
				if (firstLogon != 0)
					ThrowIfFailed(MAPILogon(hWnd, sUser, sPwd, LogonFlags.LogonUI | LogonFlags.NewSession, 0, ref sessionHandle));

				// The originator field is a pointer, so the sender is copied into its own
				// unmanaged block.
				senderPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiRecipDesc)));
				Marshal.StructureToPtr(origin, senderPtr, false);
				msg.originator = senderPtr;
				
				// The list counts set here are reused in the finally block, so the lists must not
				// change between creation and cleanup.
				hRecipArray = CreateArray(oRecipts, typeof(MapiRecipDesc));
				msg.recips = hRecipArray;
				msg.recipCount = oRecipts.Count;

				hFileArray = CreateArray(oFiles, typeof(MapiFileDesc));
				msg.files = hFileArray;
				msg.fileCount = oFiles.Count;

				return ThrowIfFailed( MAPISendMail(sessionHandle, hWnd, msg, MapiDialog, 0));
			}
			finally
			{
				// release resources and logoff
				if (senderPtr != IntPtr.Zero)
				{
					// Frees the sender's marshalled strings before releasing the block itself.
					Marshal.DestroyStructure(senderPtr, typeof(MapiRecipDesc));
					Marshal.FreeHGlobal(senderPtr);
				}
				// Each array is freed only if it was allocated, so an empty list or an exception
				// before allocation skips it.
				if (hRecipArray != IntPtr.Zero)
					DestroyArray(hRecipArray, oRecipts.Count, typeof(MapiRecipDesc));
				if (hFileArray != IntPtr.Zero)
					DestroyArray(hFileArray, oFiles.Count, typeof(MapiFileDesc));
				// Logoff happens only when a logon produced a session handle.
				if (sessionHandle != IntPtr.Zero)
					MAPILogoff(sessionHandle, hWnd, 0, 0);
			}
		} // proc SendMapi

		#endregion

		#region -- Properties -------------------------------------------------------------

		/// <summary>Subject of the message</summary>
		public string Subject
		{
			// Subject and Text live directly on msg, so the MAPI path sends them as they are, and
			// the Outlook path reads them back.
			get { return msg.subject; }
			set { msg.subject = value; }
		}

		/// <summary>Body of the message</summary>
		public string Text
		{
			get { return msg.noteText; }
			set { msg.noteText = value; }
		}

		/// <summary>Gibt die angehängten Daten an.</summary>
		public object Data { get; set; }

		/// <summary>Sender of the message</summary>
		public string SenderName
		{
			// The sender properties edit origin, which only the MAPI path uses; Outlook ignores
			// them.
			get { return origin.name; }
			set { origin.name = value; }
		}

		/// <summary>Senders address</summary>
		public string SenderAddress
		{
			get { return origin.address; }
			set { origin.address = value; }
		}

		/// <summary>Benutzername (Default: NULL)</summary>
		public string UserName
		{
			// UserName and Password are passed to MAPILogon as profile name and password, and
			// Clear leaves them unchanged.
			get { return sUser; }
			set { sUser = value; }
		}

		/// <summary>Kennwort (Default: NULL)</summary>
		public string Password
		{
			get { return sPwd; }
			set { sPwd = value; }
		}
		#endregion

		#region -- Data ---------------------------------------------------------------

		/// <summary>
		/// Clear replaces msg, origin and both lists; sUser and sPwd keep their values across
		/// sends.
		/// </summary>
		private MapiMsg msg;
		private MapiRecipDesc origin;
		private List<MapiRecipDesc> oRecipts;
		private List<MapiFileDesc> oFiles;
		private string sUser;
		private string sPwd;

		#endregion
	} // end class
} // end namespace
