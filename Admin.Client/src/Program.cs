/*
 * Starts the admin client as a single instance that runs from a cached copy under the local
 * application data folder. Main takes a named mutex, and if another process already created it,
 * the command line goes to that instance's window through WM_COPYDATA and this process ends; the
 * receiving side decodes it with CheckForCommand. A first instance not started for uninstall calls
 * PreparedShadow, which either copies the program files into the cache and relaunches from there,
 * or, when already running from the cache, relaunches the registered install location unless that
 * path arrived as the first argument. Only then is the environment set up and the ClientWindow
 * run, and a Restart call made meanwhile is acted on after the window closes.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Message = System.Windows.Forms.Message;

using ZENVEVO.Controls;
using RaldaRix.Core;
using RaldaRix.Admin.Client.Interfaces;
using RaldaRix.Admin.Client.Stuff;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;

namespace RaldaRix.Admin.Client
{
    public static class Program
    {
        #region -- Signal Fremdinstanz --------
        // Find an external instances, like the external openfile command
        public static String[] CheckForCommand(ref Message m)
        {
            // Returns an argument list only for a WM_COPYDATA message tagged 256, the tag
            // SendCommandLine sets; every other message yields null so the caller can handle it as
            // usual.
            switch (m.Msg)
            {
                case NativeMethods.WM_COPYDATA: // second application
                    NativeMethods.COPYDATASTRUCT cds = (NativeMethods.COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.COPYDATASTRUCT));
                    if ((int)cds.dwData == 256)
                    {
                        byte[] data = new byte[cds.cbData];
                        Marshal.Copy(cds.lpData, data, 0, cds.cbData);
                        String sArguments = Encoding.Unicode.GetString(data);
                        // The sender ends every argument with '\0', so the split yields one
                        // trailing empty entry: a.exe, -r, x arrives as "a.exe\0-r\0x\0" and
                        // splits into a.exe, -r, x and an empty string, with the program path as
                        // element zero.
                        return sArguments.Split(new Char[] { '\0' });
                    }
                    break;
            }

            return null;
        } // func CheckForCommand

        /// <summary>
        /// Element zero is the executable path, and every argument, the last too, is followed by a
        /// '\0' separator.
        /// </summary>
        private static string GetFormatedArguments()
        {
            var args = Environment.GetCommandLineArgs();
            var sb = new StringBuilder();
            foreach (string sArg in args)
            {
                sb.Append(sArg).Append('\0');
            } // foreach args
            return sb.ToString();
        } // func GetFormatedArguments

        /// <summary>
        /// Brings the given window to the front, showing it first if it is minimized or not
        /// visible.
        /// </summary>
        private static void ActiveApp(IntPtr hwndNew)
        {
            // get current foreground window
            IntPtr hwndFore = UnsafeNativeMethods.GetForegroundWindow();
            if (UnsafeNativeMethods.IsIconic(hwndNew) || !UnsafeNativeMethods.IsWindowVisible(hwndNew))
            {
                UnsafeNativeMethods.ShowWindow(hwndNew, 1);
            }

            // get process id for both process and connect threads
            IntPtr idForeThread = UnsafeNativeMethods.GetWindowThreadProcessId(hwndFore, IntPtr.Zero);
            IntPtr idNewThread = UnsafeNativeMethods.GetWindowThreadProcessId(hwndNew, IntPtr.Zero);
            // GetWindowThreadProcessId returns the thread owning each window; when the foreground
            // window belongs to another thread, its input is attached to the target thread around
            // SetForegroundWindow so the switch is allowed, then detached right after.
            if (idForeThread != idNewThread)
            {
                UnsafeNativeMethods.AttachThreadInput(idForeThread, idNewThread, (IntPtr)1);
                UnsafeNativeMethods.SetForegroundWindow(hwndNew);
                UnsafeNativeMethods.AttachThreadInput(idForeThread, idNewThread, (IntPtr)0);
            }
            else
            {
                UnsafeNativeMethods.SetForegroundWindow(hwndNew);
            }
        } // proc ActiveApp

        /// <summary>
        /// Returns false only when no client window is found, which makes SendToExistingStartCenter
        /// try again; with no arguments beyond the program path it just activates that window.
        /// </summary>
        private static bool SendCommandLine()
        {
            IntPtr hwnd = FindStartCenterWindow();
            if (hwnd == IntPtr.Zero)
                return false;

            // Get the parameters
            var args = Environment.GetCommandLineArgs();
            if (args.Length == 1)
            {
                ActiveApp(hwnd);
                return true;
            }
            else
            {
                // Arguments travel as UTF-16 bytes, matching the Encoding.Unicode decoding in
                // CheckForCommand.
                var parameters = Encoding.Unicode.GetBytes(GetFormatedArguments());
                IntPtr dataPtr = IntPtr.Zero;
                IntPtr targetDataPtr = IntPtr.Zero;
                try
                {
                    // Copy the parameters into global memory
                    dataPtr = Marshal.AllocHGlobal(parameters.Length);
                    // Both the text and the COPYDATASTRUCT live in unmanaged memory because
                    // WM_COPYDATA passes the structure by pointer in lParam.
                    targetDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMethods.COPYDATASTRUCT)));

                    Marshal.Copy(parameters, 0, dataPtr, parameters.Length);

                    // create copyData structure
                    NativeMethods.COPYDATASTRUCT cds = new NativeMethods.COPYDATASTRUCT();
                    cds.dwData = new IntPtr(256);
                    cds.cbData = parameters.Length;
                    cds.lpData = dataPtr;
                    // false because targetDataPtr is freshly allocated and holds no earlier
                    // structure to release.
                    Marshal.StructureToPtr(cds, targetDataPtr, false);

                    // activate this app and switch to the other window
                    ActiveApp(hwnd);

                    // Send the arguments to the opening app.
                    hwnd = FindStartCenterWindow();
                    // The handle is looked up again after activation; if the window is gone by
                    // then, nothing is sent and false is returned, while the finally block still
                    // frees both buffers.
                    if (hwnd == IntPtr.Zero)
                        return false;

                    // SendMessage blocks until the other instance has handled the message, so the
                    // buffers may be freed right afterwards.
                    UnsafeNativeMethods.SendMessage(hwnd, NativeMethods.WM_COPYDATA, IntPtr.Zero, targetDataPtr);
                }
                finally
                {
                    // Free the unmanaged memory.
                    Marshal.FreeHGlobal(dataPtr);
                    // Either pointer can still be IntPtr.Zero if allocation failed early;
                    // FreeHGlobal does nothing for a zero pointer.
                    Marshal.FreeHGlobal(targetDataPtr);
                }
                return true;
            }
        } // proc SendCommandLine

        static IntPtr FindStartCenterWindow()
        {
            // Find the other application
            IntPtr hwnd = UnsafeNativeMethods.FindWindow(IntPtr.Zero, Properties.Resources.windowTitle);
            // The legacy title is searched only when the resource title finds nothing and differs
            // from it.
            if (hwnd == IntPtr.Zero && !String.Equals(Properties.Resources.windowTitle, csLegacyWindowTitle, StringComparison.Ordinal))
                hwnd = UnsafeNativeMethods.FindWindow(IntPtr.Zero, csLegacyWindowTitle);
            return hwnd;
        } // func FindStartCenterWindow

        #endregion

        #region -- CopyFile -----------------------------------------------------------

        /// <summary>
        /// Copies one file, named relative to both directories, only when the source exists and the
        /// destination is missing or differs in length or UTC write time; a missing source is
        /// skipped silently.
        /// </summary>
        static void CopyFile(string sFileName, DirectoryInfo diSrc, DirectoryInfo diDest)
        {
            FileInfo fi = new FileInfo(Path.Combine(diSrc.FullName, sFileName));
            FileInfo fiDest = new FileInfo(Path.Combine(diDest.FullName, sFileName));
            if (fi.Exists && (!fiDest.Exists || fi.Length != fiDest.Length || fi.LastWriteTimeUtc != fiDest.LastWriteTimeUtc))
            {
                // directory exists?
                try
                {
                    if (!fiDest.Directory.Exists)
                        fiDest.Directory.Create();

                    for (int i = 0; ; i++)
                    {
                        try
                        {
                            fi.CopyTo(fiDest.FullName, true);
                            break;
                        }
                        catch (IOException e)
                        {
                            // Failures with i from 0 to 3 each wait 500 ms, so five attempts run
                            // before the user is asked; from then on every failure shows
                            // Retry/Cancel, and Cancel ends the process with exit code 1.
                            if (i < 4)
                            {
                                Thread.Sleep(500);
                            }
                            else
                            {
                                if (PUMessageBox.Show(e.Message, Properties.Resources.rsQuestion, MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                                    Environment.Exit(1);
                            }
                        }
                    }


                    // Copying the source timestamps makes the next comparison see the files as
                    // equal, so unchanged files are not copied again.
                    fiDest.LastWriteTimeUtc = fi.LastWriteTimeUtc;
                    fiDest.CreationTimeUtc = fi.CreationTimeUtc;
                }
                catch (IOException e)
                {
                    // Reached for an IOException outside the retry loop, such as creating the
                    // directory or setting timestamps.
                    PUExceptionBox.Show(e);
                    Environment.Exit(1);
                }
            }
        } // proc CopyFile

        /// <summary>
        /// Returns true only when this process may go on; on false it has already started another
        /// process and the caller just returns.
        /// </summary>
        static bool PreparedShadow()
        {
            // The first entry must stay the main executable, since the cached copy is launched
            // from sFiles[0].
            String[] sFiles = new String[] { "Admin.Client.exe", "Tw.Core.dll", "Tw.GUI.dll", "Admin.ClLib.dll", "PU.Controls.dll", "Microsoft.ExceptionMessageBox.dll", "TeamViewerQS.exe", "Admin.Client.exe.config", "Tw.Core.dll.config", "System.Resources.Extensions.dll", "System.Memory.dll", "System.Buffers.dll", "System.Runtime.CompilerServices.Unsafe.dll", "System.Numerics.Vectors.dll", "ZENVEVO.Log.dll", "System.ServiceProcess.dll", "libtwuser32.so", "libtwgdi32.so" };
            String[] sLang = new String[] { "de" };

            DirectoryInfo diApp = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RaldaRix\\Admin.Client.Cache"));
            // Folder of the running assembly, compared case-insensitively with the cache folder to
            // tell whether this process already runs from the cache.
            DirectoryInfo diLocal = new DirectoryInfo(Path.GetDirectoryName(typeof(Program).Assembly.Location));

            // should r should not to shadow
            if (String.Compare(diApp.FullName, diLocal.FullName, true) == 0)
            {
                // get standard path from registry
                String sRegPath;
                // The install path is the Location value under HKLM, then under the Wow6432Node
                // view; if neither exists, an error is shown and the process exits with code 0.
                using (var lm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\RaldaRix\Admin.Client", false))
                {
                    if (lm == null)
                        sRegPath = null;
                    else
                        sRegPath = lm.GetValue("Location") as String;
                } // using hklm
                // get path from wow6432Node
                if (sRegPath == null)
                {
                    using (var lm2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\RaldaRix\Admin.Client", false))
                    {
                        if (lm2 == null)
                            sRegPath = null;
                        else
                            sRegPath = lm2.GetValue("Location") as String;
                    } // using hklm
                }
                if (sRegPath == null)
                {
                    PUExceptionBox.Show(Properties.Resources.rsRegistryKeyMissing);
                    Environment.Exit(0);
                }

                // restart, if original path is not called
                String[] args = Environment.GetCommandLineArgs();
                // A copy started from the cache receives Environment.CommandLine, which begins
                // with the launching executable's path, so args[1] is that path; only when it
                // equals the registered path, ignoring case, may the cached copy run, otherwise
                // the registered program is started with this command line.
                if (args.Length == 1 || String.Compare(args[1], sRegPath, true) != 0)
                {
                    ProcessStartInfo psi = new ProcessStartInfo(sRegPath, Environment.CommandLine);
                    psi.WorkingDirectory = Path.GetDirectoryName(sRegPath);
                    Process.Start(psi).Dispose();

                    return false; // we should restart
                }
                else
                    return true; // can run
            }
            else // copy all needed files
            {
                // For each file the de satellite assembly is tried too: Tw.Core.dll gives
                // de\Tw.Core.resources.dll and Admin.Client.exe.config gives
                // de\Admin.Client.exe.resources.dll; names absent from the source folder are
                // skipped by CopyFile.
                foreach (String sFile in sFiles)
                {

                    CopyFile(sFile, diLocal, diApp);

                    // also for dir lang
                    foreach (String s in sLang)
                        CopyFile(s + "\\" + Path.GetFileNameWithoutExtension(sFile) + ".resources.dll", diLocal, diApp);
                }

                // The cached executable gets the full current command line, so it sees this
                // program's path as args[1].
                ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(diApp.FullName, sFiles[0]), Environment.CommandLine);
                psi.WorkingDirectory = diApp.FullName;

                Process.Start(psi).Dispose();

                return false; // we should restart
            }
        } // func PrepareShadow

        #endregion

        #region -- Main ---------------------------------------------------------------

        /// <summary>
        /// Fallback title searched when no window carries the title from the resources.
        /// </summary>
        const string csLegacyWindowTitle = "lanvotro - StartCenter";

        /// <summary>
        /// Named mutex whose existence marks a running instance; it lives until the using block in
        /// Main ends.
        /// </summary>
        static Mutex mtx;

        /// <summary>
        /// Path of the program that launched the cached copy; stays null in uninstall mode.
        /// </summary>
        static string sOrginalExecutable = null;
        /// <summary>
        /// Set by Restart while the window runs and read by Main after Application.Run returns.
        /// </summary>
        static bool lRestart = false;
        static string sCommandLine = null;

        /// <summary>
        /// Only records the request; Main starts the new process once the message loop has ended
        /// and the mutex is disposed.
        /// </summary>
        public static void Restart(string sCommandLine)
        {
            Program.lRestart = true;
            Program.sCommandLine = sCommandLine;
        } // proc Restart

        [STAThread]
        public static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // --uninstall, in any letter case, skips both the single-instance check and the
                // shadow copy.
                bool lUninstallAccess = TestUninstall();

                bool createdNew = false;
                using (mtx = new Mutex(false, @"ADM_CLIENT_2D4BCD09A44347B28977DE3080BD5210", out createdNew))
                {
                    // createdNew is false when another process already created this named mutex;
                    // that instance receives this command line and this process ends.
                    if (!lUninstallAccess && !createdNew)
                    {
                        SendToExistingStartCenter();

                        return;
                    } // if !createNew

                    // copy to local
                    if (!lUninstallAccess)
                    {
                        if (!PreparedShadow())
                            return;

                        // After PreparedShadow returns true, args[1] holds the launching program's
                        // path, as traced in PreparedShadow.
                        sOrginalExecutable = Environment.GetCommandLineArgs()[1]; // first argument
                    }

                    AppEnv.Init("Admin.Client", "1.0", new AppData(new AppDataAutoSaveFiles(10000)));

                    // command line options
                    ArgParser.Add("lang", 1, 1);
                    ArgParser.Add("run", 1, -1, 'r');
                    ArgParser.Add("add", 1, 3);
                    ArgParser.Add("update", 1, 1);
                    ArgParser.Add("del", 1, 1);
                    ArgParser.Add("min", 0, 0);
                    ArgParser.Add("show", 1, 1);
                    ArgParser.Add("close", 0, 0);
                    ArgParser.Add("uninstall", 0, 0);

                    Procs.SetLanguage();

                    Application.Run(new ClientWindow());

                    AppEnv.Done();
                } // using mtx

                // Runs after the mutex is disposed, so the restarted process can create it anew as
                // first instance; it starts the original executable when known, otherwise this
                // assembly.
                if (Program.lRestart) // restart client
                {
                    if (string.IsNullOrEmpty(sOrginalExecutable))
                    {
                        var proc = Process.Start(typeof(Program).Assembly.Location, Program.sCommandLine);
                        if (proc != null)
                            proc.Dispose();
                    }
                    else
                    {
                        var proc = Process.Start( sOrginalExecutable, Program.sCommandLine ); 
                        if (proc != null)
                            proc.Dispose();
                    }
                } // Restart
            }
            finally
            {
                // Runs on every exit from Main, including the early returns.
                GC.Collect();
            }
        } // proc Main

        /// <summary>
        /// Tries up to three times, waiting 500 ms after each failure, and stops once
        /// SendCommandLine finds a window; if none appears, this instance ends without any message.
        /// </summary>
        static void SendToExistingStartCenter()
        {
            var retries = 3;
            while (retries-- > 0 && !Program.SendCommandLine())
                Thread.Sleep(500);
        } // proc SendToExistingStartCenter

        static bool TestUninstall()
        {
            foreach (var c in Environment.GetCommandLineArgs())
            {
                if (String.Compare(c, "--uninstall", true) == 0)
                {
                    return true;
                }
            }
            return false;
        } // func TestUninstall

        /// <summary>
        /// The launching program when the process runs from the cache, otherwise this assembly's
        /// own location.
        /// </summary>
        public static string OrginalExecutable
        {
            get
            {
                if (string.IsNullOrEmpty(sOrginalExecutable))
                {
                    return typeof(Program).Assembly.Location;
                }
                else
                {
                    return sOrginalExecutable;
                }
            }
        } // prop OrginalExecutable

        #endregion
    }
}
