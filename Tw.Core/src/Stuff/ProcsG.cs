/*
 * Static helpers for Windows Forms code: drawing images through colour matrices, frames and
 * rounded shapes, looking up shell icons, opening stream data in an external program through a
 * temp file, passing a service provider down control trees, pumping messages, scaling by a SizeF
 * factor, detecting the theme, locking redraw, blitting, mixing colours and retrying the
 * clipboard. Icons for extensions are cached in a shared dictionary that the static constructor
 * seeds with a fallback icon under the key "\\". Every native icon handle is cloned into a managed
 * Icon and then destroyed. ShowFile writes the data to a temp file, starts a process on it and
 * hands that process to a background thread, which deletes the file after the process exits. These
 * threads sit in a shared list that the ApplicationExit handler empties by aborting them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using RaldaRix.Core.Properties;

namespace RaldaRix.Core.Stuff
{
  #region -- class ProcsG -------------------------------------------------------

  public static class ProcsG
  {
    #region -- struct SHFILEINFO --------------------------------------------------

    /// <summary>
    /// Managed layout of the shell's file-info record that SHGetFileInfo fills; the fixed string
    /// sizes must match the native buffers so that Marshal.SizeOf gives the size passed as
    /// cbSizeFileInfo.
    /// </summary>
    private struct SHFILEINFO
    {
      public IntPtr hIcon;
      public IntPtr iIcon;
      public uint dwAttributes;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string szDisplayName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
      public string szTypeName;
    }

    #endregion

    [DllImport("shell32.dll")]
    private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

    /// <summary>
    /// Four overloads of one native export let a caller pass IntPtr.Zero for the icon size it does
    /// not want and an array for the one it does; the array receives up to nIcons handles, and
    /// index -1 with no buffers returns the icon count instead.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint ExtractIconEx(string szFileName, int nIconIndex, IntPtr phiconLarge, IntPtr phiconSmall, uint nIcons);
    [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint ExtractIconEx(string szFileName, int nIconIndex, IntPtr[] phiconLarge, IntPtr phiconSmall, uint nIcons);
    [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint ExtractIconEx(string szFileName, int nIconIndex, IntPtr phiconLarge, IntPtr[] phiconSmall, uint nIcons);
    [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint ExtractIconEx(string szFileName, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int DestroyIcon(IntPtr hIcon);

    /// <summary>
    /// SHGFI_USEFILEATTRIBUTES together with FILE_ATTRIBUTE_NORMAL lets the shell answer for a bare
    /// extension without a real file existing.
    /// </summary>
    private const uint SHGFI_ICON = 0x100;
    private const uint SHGFI_LARGEICON = 0x0;    // 'Large icon
    private const uint SHGFI_SMALLICON = 0x1;    // 'Small icon
    private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
    private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

    /// <summary>
    /// Extension-to-icon cache shared by all callers; entries are never removed or disposed, and
    /// the key ignores size, so whichever lSmall value was asked for first is what later calls for
    /// that extension receive.
    /// </summary>
    private static Dictionary<string, Icon> lstIcons = new Dictionary<string, Icon>();
    /// <summary>
    /// Waiter threads started by ShowFile; every access locks the list itself, because the threads
    /// remove their own entries concurrently.
    /// </summary>
    private static List<Thread> oFileWaiters = new List<Thread>();

    /// <summary>
    /// Seeds the cache so that null or empty extensions map to the placeholder icon, and hooks the
    /// exit handler that stops pending ShowFile waiters.
    /// </summary>
    static ProcsG()
    {
      lstIcons.Add("\\", Resources.icoNoFileIcon);
      Application.ApplicationExit += new EventHandler(Application_ApplicationExitShowFile);
    }

    #region -- Geometrie ----------------------------------------------------------

    /// <summary>
    /// Returns a rectangle of size sz centred in rc; integer division drops odd leftovers, e.g. rc
    /// (0,0,10,10) with sz 3x3 gives (3,3,3,3); a larger sz gives negative offsets, so the result
    /// overhangs rc.
    /// </summary>
    public static Rectangle Center(this Rectangle rc, Size sz)
    {
      return new Rectangle(
        rc.Left + (rc.Width - sz.Width) / 2, rc.Top + (rc.Height - sz.Height) / 2,
        sz.Width, sz.Height);
    } // func Center

    /// <summary>
    /// With visual styles, draws a one-pixel border in the theme's text-box border colour and a
    /// second rectangle just inside it in clrInner; otherwise it draws a classic sunken 3D border
    /// on all four sides.
    /// </summary>
    public static void Draw3DFrame(Graphics g, Rectangle rc, Color clrInner)
    {
      if (Application.RenderWithVisualStyles)
      {
        // DrawRectangle covers Width+1 by Height+1 pixels, so shrinking by one keeps the outline
        // inside rc.
        rc.Height -= 1;
        rc.Width -= 1;
        using (Pen p = new Pen(VisualStyleInformation.TextControlBorder, 1))
          g.DrawRectangle(p, rc);

        // Steps in one pixel on every side for the inner line.
        rc.Inflate(-1, -1);
        using (Pen p = new Pen(clrInner, 1))
          g.DrawRectangle(p, rc);
      }
      else
      {
        ControlPaint.DrawBorder3D(g, rc, Border3DStyle.Sunken,
          Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
      }
    } // proc Draw3DFrame

    public static void Draw3DFrame(Graphics g, Rectangle rc)
    {
      Draw3DFrame(g, rc, SystemColors.Window);
    } // proc Draw3DFrame

    /// <summary>
    /// When enabled, draws the whole image with unchanged colours at 65% alpha; when disabled,
    /// GetMatrix takes its gray branch, which ignores the 0.65 and uses a fixed 0.3 alpha.
    /// </summary>
    public static void DrawLighterImage(this Graphics g, Image oImg, Rectangle rcDst, bool lEnabled)
    {
      ColorMatrix cm = GetMatrix(!lEnabled, 0.65F);
      PaintImage(g, oImg, rcDst, new Rectangle(0, 0, oImg.Width, oImg.Height), cm);
    } // proc DrawLighterImage

    /// <summary>
    /// Draws the whole image with colours unchanged and each pixel's alpha multiplied by fAlpha,
    /// e.g. 0.5 halves the opacity.
    /// </summary>
    public static void DrawLighterImage(Graphics g, Image oImg, Rectangle rcDst, float fAlpha)
    {
      ColorMatrix cm = GetMatrix(false, fAlpha);
      PaintImage(g, oImg, rcDst, new Rectangle(0, 0, oImg.Width, oImg.Height), cm);
    } // proc DrawLighterImage

    /// <summary>
    /// Like the overload above, but draws only the rcSrc part of the image, stretched into rcDst.
    /// </summary>
    public static void DrawLighterImage(Graphics g, Image oImg, Rectangle rcDst, Rectangle rcSrc, float fAlpha)
    {
      ColorMatrix cm = GetMatrix(false, fAlpha);
      PaintImage(g, oImg, rcDst, rcSrc, cm);
    } // proc DrawLighterImage

    /// <summary>
    /// Builds a 5x5 GDI+ colour matrix whose rows are R, G, B, A and the translation row; in gray
    /// mode every output channel gets the same weighted sum of input R, G and B, so the pixel turns
    /// gray and alpha is scaled to 0.3; otherwise it is the identity with alpha scaled by fAlpha.
    /// </summary>
    private static ColorMatrix GetMatrix(bool lGray, float fAlpha)
    {
      ColorMatrix cm;
      if (lGray)
      {
        float[][] m = new float[][] {
          new float[] { 0.3F, 0.3F, 0.3F, 0, 0},
          new float[] { 0.59F ,0.59F , 0.59F, 0, 0},
          new float[] { 0.11F, 0.11F, 0.11F, 0, 0},
          new float[] { 0, 0, 0, 0.3F, 0},
          new float[] { 0, 0, 0, 0, 1},
        };
        cm = new ColorMatrix(m);
      }
      else
      {
        float[][] m = new float[][] {
          new float[] { 1, 0, 0, 0, 0},
          new float[] { 0, 1, 0, 0, 0},
          new float[] { 0, 0, 1, 0, 0},
          new float[] { 0, 0, 0, fAlpha, 0},
          new float[] { 0, 0, 0, 0, 1},
        };
        cm = new ColorMatrix(m);
      }
      return cm;
    } // func GetMatrix

    /// <summary>
    /// Null images are skipped. The matrix applies only to bitmap drawing, rcSrc is read in pixels,
    /// and the attributes object lives only for this single draw.
    /// </summary>
    private static void PaintImage(Graphics g, Image oImg, Rectangle rcDst, Rectangle rcSrc, ColorMatrix cm)
    {
      if (oImg == null)
        return;

      using (ImageAttributes ia = new ImageAttributes())
      {
        ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
        g.DrawImage(oImg, rcDst, rcSrc.Left, rcSrc.Top, rcSrc.Width, rcSrc.Height, GraphicsUnit.Pixel, ia);
      }
    } // proc PaintImage

    #endregion

    #region -- Icon-Syncronisation ------------------------------------------------

    /// <summary>
    /// Icon.FromHandle does not take ownership of the handle, so the clone gives the managed icon a
    /// handle of its own before the native one is destroyed; without the clone the result would
    /// point to a destroyed handle, and without DestroyIcon the native handle would stay allocated.
    /// </summary>
    private static Icon ConvertToManagedIcon(IntPtr hIcon)
    {
      Icon icon = (Icon)Icon.FromHandle(hIcon).Clone();
      DestroyIcon(hIcon);
      return icon;
    } // func ConvertToManagedIcon

    public static Icon IconFromFileName(string sName)
    {
      return IconFromFileName(sName, true);
    } // func IconFromFileName

    /// <summary>
    /// A name starting with '.' is treated as an extension and resolved by the shell without
    /// touching disk; anything else, including an empty string, is taken as a file path for
    /// Icon.ExtractAssociatedIcon, which never sees lSmall.
    /// </summary>
    public static Icon IconFromFileName(string sName, bool lSmall)
    {
      if (sName.Length > 0 && sName[0] == '.') // Suche nach einen Icon für eine Extension
      {
        SHFILEINFO x = new SHFILEINFO();
        // For lSmall true this is USEFILEATTRIBUTES|ICON|SMALLICON; for false it adds LARGEICON,
        // which is zero, so only the first two flags remain.
        uint uFlags = (SHGFI_USEFILEATTRIBUTES | SHGFI_ICON) | (lSmall ? SHGFI_SMALLICON : SHGFI_LARGEICON);

        SHGetFileInfo(sName, FILE_ATTRIBUTE_NORMAL, ref x, (uint)Marshal.SizeOf(x), uFlags);
        return ConvertToManagedIcon(x.hIcon);
      }
      else // Suche nach eine Datei
        return Icon.ExtractAssociatedIcon(sName);
    } // func IconFromFileName

    public static Icon IconFromExtension(string sExt)
    {
      return IconFromExtension(sExt, true);
    } // func IconFromExtension

    /// <summary>
    /// Null or empty input returns the cached placeholder. Otherwise the first request for an
    /// extension such as ".txt" costs one shell call, and every later request returns that same
    /// Icon instance, so callers must not dispose it.
    /// </summary>
    public static Icon IconFromExtension(string sExt, bool lSmall)
    {
      if (sExt == null || sExt.Length == 0)
        return lstIcons["\\"];

      Icon icon;
      if (lstIcons.ContainsKey(sExt))
        icon = lstIcons[sExt];
      else
        lstIcons.Add(sExt, icon = IconFromFileName(sExt, lSmall));
      return icon;
    } // func IconFromExtension

    /// <summary>Erzeugt ein Icon auf Dateiebene in der definierten Größe.</summary>
    /// <param name="sFileName">Name der Datei.</param>
    /// <param name="iIndex">Index des Icons, falls ein mehrer Icon in der Datei sind.</param>
    /// <returns>Icon-Objekt, das von diesem Control geschützt wird.</returns>
    public static Icon IconFromResourceFile(string sFileName, int iIndex)
    {
      return IconFromResourceFile(sFileName, iIndex, true);
    } // func IconFromResourceFile
    
    /// <summary>Erzeugt ein Icon auf Dateiebene in der definierten Größe.</summary>
    /// <param name="sFileName">Name der Datei.</param>
    /// <param name="iIndex">Index des Icons, falls ein mehrer Icon in der Datei sind.</param>
    /// <param name="lSmall">Kleines Icon</param>
    /// <returns>Icon-Objekt, das von diesem Control geschützt wird.</returns>
    public static Icon IconFromResourceFile(string sFileName, int iIndex, bool lSmall)
    {
        // -1 is rejected because ExtractIconEx treats it as a request for the icon count rather
        // than for an icon.
        if (iIndex == -1)
            throw new ArgumentException("Index needs to be unequal -1.");

      uint r;
      // One-element buffer; only the slot for the requested size gets it, and the other slot is
      // passed as IntPtr.Zero.
      IntPtr[] hIcons = new IntPtr[1] { IntPtr.Zero };
      if (lSmall)
        r = ExtractIconEx(sFileName, iIndex, IntPtr.Zero, hIcons, 1);
      else
        r = ExtractIconEx(sFileName, iIndex, hIcons, IntPtr.Zero, 1);

      // The call returns how many icons it extracted; anything other than one, such as a missing
      // file or an index past the end, yields null rather than an exception.
      if (r != 1)
        return null;
      else // convert it to a managed icon
        return ConvertToManagedIcon(hIcons[0]);
    } // func IconFromResourceFile

    /// <summary>
    /// Works in two passes: first it asks for the count with index -1 and no buffers, then it
    /// allocates that many slots and extracts from index 0. It returns null when the file holds no
    /// icons or the extraction fails; a file with 5 icons yields a 5-element array sized by the
    /// second result.
    /// </summary>
    public static Icon[] IconsFromResourceFile(string sFileName, bool lSmall)
    {
      uint r = ExtractIconEx(sFileName, -1, IntPtr.Zero, IntPtr.Zero, 0);
      if (r == 0)
        return null;

      IntPtr[] hIcons = new IntPtr[r];

      if (lSmall)
        r = ExtractIconEx(sFileName, 0, IntPtr.Zero, hIcons, r);
      else
        r = ExtractIconEx(sFileName, 0, hIcons, IntPtr.Zero, r);

      if (r == 0)
        return null;

      // Only the first r handles are converted, and each native handle is destroyed after cloning,
      // so hIcons holds stale values afterwards.
      Icon[] icons = new Icon[r];
      for (int i = 0; i < r; i++)
        icons[i] = ConvertToManagedIcon(hIcons[i]);
      return icons;
    } // func IconsFromResourceFile

    /// <summary>
    /// Accepts "file,index" (e.g. "shell32.dll,4" takes icon 4 from that file), ".ext" for the
    /// cached extension icon, or a plain path for its associated icon; whitespace around the
    /// descriptor is trimmed, only the first comma splits it, and a non-numeric index throws
    /// ArgumentException.
    /// </summary>
    public static Icon ExtractIcon(string sIconDescriptor, bool lSmall)
    {
      sIconDescriptor = sIconDescriptor.Trim();
      int iPos = sIconDescriptor.IndexOf(',');
      if (iPos == -1)
      {
        if (!string.IsNullOrEmpty(sIconDescriptor) && sIconDescriptor[0] == '.')
          return IconFromExtension(sIconDescriptor, lSmall);
        else
          return IconFromFileName(sIconDescriptor, lSmall);
      }
      else
      {
        string sFileName = sIconDescriptor.Substring(0, iPos);
        int iIndex;
        if (!int.TryParse(sIconDescriptor.Substring(iPos + 1), out iIndex))
          throw new ArgumentException("Icon index is not a number.");

        return IconFromResourceFile(sFileName, iIndex, lSmall);
      }
    } // proc ExtractIcon

    #endregion

    #region -- ShowFile -----------------------------------------------------------

    /// <summary>
    /// Runs when the application exits: under the lock it repeatedly aborts the first waiter and
    /// removes it until the list is empty, re-reading the count each round because waiters also
    /// remove themselves.
    /// </summary>
    private static void Application_ApplicationExitShowFile(object sender, EventArgs e)
    {
      int iCount;
      lock (oFileWaiters)
        iCount = oFileWaiters.Count;

      if (iCount > 0)
      {
        while (iCount > 0)
        {
          lock (oFileWaiters)
          {
            oFileWaiters[0].Abort();
            oFileWaiters.RemoveAt(0);
            iCount = oFileWaiters.Count;
          }
        }
      }
    } // event Application_ApplicationExitShowFile
    
    /// <summary>
    /// State for one waiter thread: the started process (which may be null), the temp file to
    /// delete and the thread itself, so the thread can remove its own list entry.
    /// </summary>
    private class WaitForFilePidParameter
    {
      public Process process;
      public string sFileName;
      public Thread thread;
    } // class WaitForFilePidParameter

    /// <summary>
    /// Blocks until the viewer exits, waits one more second, then tries to delete the temp file and
    /// ignores any failure, such as the file still being locked. Process.Start returns null when no
    /// new process was started, for example when the file opens in an already running program; then
    /// only the one-second delay precedes the delete. Finally the thread unregisters itself.
    /// </summary>
    private static void WaitForFilePid(object oParams)
    {
      WaitForFilePidParameter p = (WaitForFilePidParameter)oParams;

      if (p.process != null)
        p.process.WaitForExit(); // Warten, bis der Prozess abgeschlossen wurde
      try
      {
        Thread.Sleep(1000);
        File.Delete(p.sFileName); // Löschen der Datei, da wir sie mit Gewalt nicht öffnen können
      }
      catch (Exception)
      {
      }

      lock (oFileWaiters)
        oFileWaiters.Remove(p.thread);
    } // proc WaitForFilePid

    /// <summary>
    /// Wraps the array in a memory stream and copies its full length.
    /// </summary>
    public static void ShowFile(string sFileName, byte[] bFileData)
    {
      using (Stream fs = new MemoryStream(bFileData))
        ShowFile(sFileName, fs, fs.Length);
    } // proc ShowFile

    /// <summary>
    /// Reads srcData.Length, so this overload needs a stream that supports seeking.
    /// </summary>
    public static void ShowFile(string sFileName, Stream srcData)
    {
      ShowFile(sFileName, srcData, srcData.Length);
    } // proc ShowFile

    /// <summary>
    /// With no executable given, the file opens in whatever program the shell associates with its
    /// extension.
    /// </summary>
    public static void ShowFile(string sFileName, Stream srcData, long iLength)
    {
      ShowFile(null, null, sFileName, srcData, iLength);
    } // proc ShowFile

    /// <summary>
    /// Copies iLength bytes of srcData, or all of it when iLength is negative, into a temp file
    /// named after sFileName, then opens it through the shell or with sExecutable. sParams is a
    /// format string whose {0} receives the temp path. A start failure shows an error box and
    /// deletes the file; on success a waiter thread deletes it once the process ends.
    /// </summary>
    public static void ShowFile(string sExecutable, string sParams, string sFileName, Stream srcData, long iLength)
    {
      WaitCursor wc;

      // GetTempFileName creates a unique empty file; its base name becomes a prefix, so the new
      // name is unique as well while keeping sFileName's extension for shell association.
      string sTempFile = Path.GetTempFileName();
      string sFileZero = Path.GetFileNameWithoutExtension(sTempFile);
      string sPath = Path.GetDirectoryName(sTempFile);
      // Example: a 40-character directory, an 8-character prefix and "report.pdf" sum to 58, which
      // is at most 257, so the result is dir\prefix.report.pdf; for a too-long name, only the
      // first 257-8-4-40 = 205 characters of the base survive, and ".pdf" is kept.
      if (sPath.Length + sFileZero.Length + sFileName.Length > 257)
      {
        string sFN = Path.GetFileNameWithoutExtension(sFileName);
        string sNE = Path.GetExtension(sFileName);
        sFileName = Path.Combine(sPath, sFileZero + "." + sFN.Substring(0, 257 - sFileZero.Length - sNE.Length - sPath.Length) + sNE);
      }
      else
      {
        sFileName = Path.Combine(sPath, sFileZero + "." + sFileName);
      }

      // Beschafen der Temp-Datei
      using (wc = new WaitCursor())
      using (FileStream fsOut = new FileStream(sFileName, FileMode.Create))
      {
        if (iLength < 0)
          Procs.CopyStream(srcData, fsOut, 4096);
        else
          Procs.CopyStream(srcData, fsOut, iLength, 4096);
      }
      // The empty file from GetTempFileName is no longer needed once the data has its own name.
      File.Delete(sTempFile); // Löschen der Windows Temp-Datei

      // Erzeugen des Prozesses
      WaitForFilePidParameter p = new WaitForFilePidParameter();
      try
      {
        using (wc = new WaitCursor())
        {
          if (String.IsNullOrEmpty(sExecutable))
            p.process = Process.Start(sFileName);
          else
            p.process = Process.Start(sExecutable, String.IsNullOrEmpty(sParams) ? sFileName : String.Format(sParams, sFileName));
        }
      
        p.sFileName = sFileName;

        // Creating, registering and starting the thread under one lock means the exit handler
        // cannot miss it, and the thread's own removal waits until it is in the list.
        lock (oFileWaiters)
        {
          p.thread = new Thread(WaitForFilePid);
          oFileWaiters.Add(p.thread);
          p.thread.Start(p);
        }
      }
      catch (Exception e)
      {
        // The file is deleted here because no waiter thread exists to remove it.
        MessageBox.Show(e.Message, Resources.rsError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        File.Delete(sFileName);
      }
    } // proc ShowFile

    #endregion

    #region -- SetServiceSite -----------------------------------------------------

    /// <summary>
    /// Throws for a null provider, then hands it to each direct child; ctrl itself is not checked,
    /// and SetServiceSite recurses until it reaches controls that implement IServiceProviderSite.
    /// </summary>
    public static void SetServiceSiteToChilds(this Control ctrl, IServiceProvider sp)
    {
      if (sp == null)
        throw new ArgumentNullException("IServiceProvider");

      for (int i = 0; i < ctrl.Controls.Count; i++)
        SetServiceSite(ctrl.Controls[i], sp);
    } // proc SetServiceSiteToChilds

    /// <summary>
    /// A control that implements IServiceProviderSite takes the provider, and its subtree is not
    /// visited; any other control passes the provider down to its children, so a site nested inside
    /// a plain group box is still reached one level deeper.
    /// </summary>
    public static void SetServiceSite(this Control ctrl, IServiceProvider sp)
    {
      IServiceProviderSite p = ctrl as IServiceProviderSite;
      if (p == null)
        SetServiceSiteToChilds(ctrl, sp);
      else
        p.ServiceProvider = sp;
    } // proc SetServiceSite

    #endregion

    #region -- Wait ---------------------------------------------------------------

    /// <summary>
    /// Peeks at the queue without removing anything and blocks until a message arrives only when
    /// the queue is empty, so a pending message returns at once.
    /// </summary>
    public static void WaitMessage()
    {
      NativeMethods.MSG msg;
      if (!SafeNativeMethods.PeekMessage(out msg, new HandleRef(), 0, 0, 0))
        SafeNativeMethods.WaitMessage();
    } // proc WaitMessage

    /// <summary>
    /// Waits for input, dispatches all queued messages and raises Application.Idle, so idle
    /// handlers such as SettingController's save still run inside a hand-written loop.
    /// </summary>
    public static void ProcessMessages()
    {
      WaitMessage();
      Application.DoEvents();
      Application.RaiseIdle(EventArgs.Empty);
    } // proc ProcessMessages

    #endregion

    #region -- IScaleProvider -----------------------------------------------------

    /// <summary>
    /// A factor of exactly 1 returns x untouched; otherwise the value is multiplied and rounded to
    /// even, e.g. factor 1.25 with x 10 gives 12.5, which becomes 12.
    /// </summary>
    public static int ScaleX(this SizeF factor, int x)
    {
      if (factor.Width == 1.0f)
        return x;
      else
        return (int)Math.Round(factor.Width * x);
    } // func ScaleX

    public static int ScaleY(this SizeF factor, int y)
    {
      if (factor.Height == 1.0f)
        return y;
      else
        return (int)Math.Round(factor.Height * y);
    } // func ScaleY

    /// <summary>
    /// Only the height component decides the shortcut, so a factor of (1.5, 1) returns the point
    /// unscaled; otherwise both coordinates are scaled and rounded.
    /// </summary>
    public static Point ScalePt(this SizeF factor, int x, int y)
    {
      if (factor.Height == 1.0f)
        return new Point(x, y);
      else
        return new Point((int)Math.Round(factor.Width * x), (int)Math.Round(factor.Height * y));
    } // func ScalePt

    public static Point ScalePt(this SizeF factor, Point pt)
    {
      return ScalePt(factor, pt.X, pt.Y);
    } // func ScalePt

    /// <summary>
    /// Position and size are rounded separately, so with factor 1.5, left 1 and width 1 both become
    /// 2, and the right edge lands at 4 rather than at round(3) = 3; a height factor of 1 returns
    /// the input as it is.
    /// </summary>
    public static Rectangle ScaleRc(this SizeF factor, int left, int top, int width, int height)
    {
      if (factor.Height == 1.0f)
        return new Rectangle(left, top, width, height);
      else
        return new Rectangle(
          (int)Math.Round(factor.Width * left), (int)Math.Round(factor.Height * top),
          (int)Math.Round(factor.Width * width), (int)Math.Round(factor.Height * height)
        );
    } // func ScaleRc

    public static Rectangle ScaleRc(this SizeF factor, Rectangle rc)
    {
      return ScaleRc(factor, rc.Left, rc.Top, rc.Width, rc.Height);
    } // func ScalePt

    #endregion

    #region -- Win7 - Aero --------------------------------------------------------

    /// <summary>
    /// True only when Procs.IsWinVista holds, visual styles are on and the current theme file is
    /// named Aero.msstyles, compared without regard to case.
    /// </summary>
    public static bool IsAeroTheme
    {
      get
      {
        if (Procs.IsWinVista && Application.RenderWithVisualStyles)
        {
          string sThemeName = Path.GetFileName(ThemeFilename);
          return String.Equals(sThemeName, "Aero.msstyles", StringComparison.OrdinalIgnoreCase);
        }
        else
          return false;
      }
    } // prop IsAeroTheme

    internal static string ThemeFilename
    {
      get
      {
        // Asks the theme API for the current theme's file path in a 512-character buffer; colour
        // and size names are not requested.
        StringBuilder sb = new StringBuilder(512);
        SafeNativeMethods.GetCurrentThemeName(sb, sb.Capacity, null, 0, null, 0);
        return sb.ToString();
      }
    } // func ThemeFilename

    #endregion

    #region -- RoundRect, Interpolation -------------------------------------------

    public static void DrawRoundRectangle(this Graphics g, Pen pen, RectangleF rect, float radius)
    {
      DrawRoundRectangle(g, pen, rect, radius, radius, radius, radius);
    } // proc DrawRoundRectangle

    /// <summary>
    /// Saves the smoothing and interpolation modes, draws the path anti-aliased and restores both,
    /// so the caller's Graphics is unchanged afterwards; r1 to r4 are the top-left, top-right,
    /// bottom-right and bottom-left radii.
    /// </summary>
    public static void DrawRoundRectangle(this Graphics g, Pen pen, RectangleF rect, float r1, float r2, float r3, float r4)
    {
      SmoothingMode old = g.SmoothingMode;
      InterpolationMode oldI = g.InterpolationMode;

      g.SmoothingMode = SmoothingMode.AntiAlias;
      g.InterpolationMode = InterpolationMode.HighQualityBicubic;

      using (GraphicsPath path = RoundRect(rect, r1, r2, r3, r4))
        g.DrawPath(pen, path);

      g.SmoothingMode = old;
      g.InterpolationMode = oldI;
    } // proc DrawRoundRectangle

    public static void FillRoundRectangle(this Graphics g, Brush brush, RectangleF rect, float radius)
    {
      FillRoundRectangle(g, brush, rect, radius, radius, radius, radius);
    } // proc FillRoundRectangle

    /// <summary>
    /// Same saving and restoring of state as DrawRoundRectangle, but the path is filled rather than
    /// outlined.
    /// </summary>
    public static void FillRoundRectangle(this Graphics g, Brush brush, RectangleF rect, float r1, float r2, float r3, float r4)
    {
      SmoothingMode old = g.SmoothingMode;
      InterpolationMode oldI = g.InterpolationMode;

      g.SmoothingMode = SmoothingMode.AntiAlias;
      g.InterpolationMode = InterpolationMode.HighQualityBicubic;

      using (GraphicsPath path = RoundRect(rect, r1, r2, r3, r4))
        g.FillPath(brush, path);

      g.SmoothingMode = old;
      g.InterpolationMode = oldI;
    } // proc FillRoundRectangle

    /// <summary>
    /// Switches to grid-fitted ClearType text for this one call and restores the previous hint
    /// afterwards.
    /// </summary>
    public static void DrawClearTypeText(this Graphics g, string text, Font font, Rectangle bounds, Color color, TextFormatFlags flags)
    {
      TextRenderingHint old = g.TextRenderingHint;
      g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
      TextRenderer.DrawText(g, text, font, bounds, color, flags);
      g.TextRenderingHint = old;
    } // proc DrawClearTypeText

    public static void DrawClearTypeText(this Graphics g, string text, Font font, Brush brush, Rectangle bounds, StringFormat fmt)
    {
      TextRenderingHint old = g.TextRenderingHint;
      g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
      g.DrawString(text, font, brush, bounds, fmt);
      g.TextRenderingHint = old;
    } // proc DrawClearTypeText

    /// <summary>
    /// Builds the outline clockwise from the top-left corner. Each corner is a cubic Bezier pulled
    /// toward the rectangle's corner point, and straight lines join the corners, the last one
    /// returning to the start. Width and height are reduced by one so that the right and bottom
    /// edges lie on the last pixel inside rect, e.g. a 10x10 rect at the origin spans 0 to 9.
    /// </summary>
    private static GraphicsPath RoundRect(RectangleF rect, float r1, float r2, float r3, float r4)
    {
      float x = rect.X;
      float y = rect.Y;
      float w = rect.Width - 1; // x - xx
      float h = rect.Height - 1; // y - yy
      GraphicsPath path = new GraphicsPath();
      path.AddBezier(x, y + r1, x, y, x + r1, y, x + r1, y);
      path.AddLine(x + r1, y, x + w - r2, y);
      path.AddBezier(x + w - r2, y, x + w, y, x + w, y + r2, x + w, y + r2);
      path.AddLine(x + w, y + r2, x + w, y + h - r3);
      path.AddBezier(x + w, y + h - r3, x + w, y + h, x + w - r3, y + h, x + w - r3, y + h);
      path.AddLine(x + w - r3, y + h, x + r4, y + h);
      path.AddBezier(x + r4, y + h, x, y + h, x, y + h - r4, x, y + h - r4);
      path.AddLine(x, y + h - r4, x, y + r1);
      return path;
    } // func RoundRect
    
    #endregion
    
    #region -- LockWindow ---------------------------------------------------------

    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public static void LockWindow(Control control)
    {
      // WM_SETREDRAW false stops the control from repainting; reading control.Handle creates the
      // handle if it does not exist yet. Pair every call with UnlockWindow.
      UnsafeNativeMethods.SendMessage(new HandleRef(control, control.Handle), NativeMethods.WM_SETREDRAW, false, 0);
    } // proc LockWindow

    public static IDisposable LockWindow2(Control ctrl)
    {
      // Locks now and unlocks when disposed, for use in a using block.
      return new LockWindowHolder(ctrl);
    } // proc LockWindow2

    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public static void UnlockWindow(Control control)
    {
      // Re-enables drawing, then invalidates the control and all its children so that changes made
      // while it was locked get painted.
      UnsafeNativeMethods.SendMessage(new HandleRef(control, control.Handle), NativeMethods.WM_SETREDRAW, true, 0);
      control.Invalidate(true);
    } // proc UnlockWindow

    private class LockWindowHolder : IDisposable
    {
      private Control ctrl;

      public LockWindowHolder(Control ctrl)
      {
        this.ctrl = ctrl;
        LockWindow(ctrl);
      } // ctor

      public void Dispose()
      {
        UnlockWindow(ctrl);
      } // proc Dispose
    } // class LockWindowHolder

    #endregion

    #region -- StretchBlt ---------------------------------------------------------

    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public static void StretchBlt(Graphics gDest, Rectangle rcDest, Graphics gSource, Rectangle rcSource)
    {
      // Copies rcSource stretched into rcDest with a raster copy through both device contexts;
      // while an HDC is held, its Graphics must not be used for GDI+ drawing, so both are released
      // right after the call.
      IntPtr hdcDest = gDest.GetHdc();
      IntPtr hdcSource = gSource.GetHdc();
      // Do not use the stretch mode paramer in StretchBlt
      //     or else the backcolor property of the controls in the tabpages
      //     would not work properly.
      SafeNativeMethods.StretchBlt(new HandleRef(null, hdcDest), rcDest.Left, rcDest.Top, rcDest.Width, rcDest.Height,
                                   new HandleRef(null, hdcSource), rcSource.Left, rcSource.Top, rcSource.Width, rcSource.Height, NativeMethods.SRCCOPY);

      gDest.ReleaseHdc(hdcDest);
      gSource.ReleaseHdc(hdcSource);
    } // proc StretchBlt

    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public static void BitBlt(Graphics gDest, Rectangle rcDest, Graphics gSource, Point ptSource)
    {
      IntPtr hdcDest = gDest.GetHdc();
      IntPtr hdcSource;

      // A Graphics cannot hand out a second HDC before the first is released, so a copy within one
      // surface takes and releases the handle only once.
      if (gSource == gDest)
        hdcSource = hdcDest;
      else
        hdcSource = gSource.GetHdc();

      SafeNativeMethods.BitBlt(new HandleRef(null, hdcDest), rcDest.Left, rcDest.Top, rcDest.Width, rcDest.Height,
                               new HandleRef(null, hdcSource), ptSource.X, ptSource.Y, NativeMethods.SRCCOPY);

      gDest.ReleaseHdc(hdcDest);

      if (gSource != gDest)
        gSource.ReleaseHdc(hdcSource);
    } // proc BitBlt

    #endregion
    
    #region -- Color-Helper -------------------------------------------------------

    /// <summary>
    /// Maps fLight to the alpha of cl and keeps its RGB: 0 or below gives Color.Transparent, 1 or
    /// above returns cl with its own alpha, and 0.5 gives alpha 127 because the cast truncates
    /// 127.5.
    /// </summary>
    public static Color GetLightColor(Color cl, float fLight)
    {
      if (fLight <= 0.0)
        return Color.Transparent;
      else if (fLight >= 1.0)
        return cl;
      else
        return Color.FromArgb((byte)(255 * fLight), cl.R, cl.G, cl.B);
    } // func GetLightColor

    public static Color CombinedColor(Color clA, Color clB)
    {
      // Opaque colour whose channels are the truncated averages, e.g. R values 255 and 0 give 127;
      // the alpha of both inputs is ignored.
      return Color.FromArgb(255, (clA.R + clB.R) >> 1, (clA.G + clB.G) >> 1, (clA.B + clB.B) >> 1);
    } // func CombinedColor

    #endregion

    #region -- Clipboard ----------------------------------------------------------

    public static void SetClipboardText(string sText)
    {
      SetClipboardText(sText, true);
    } // proc SetClipboardText

    /// <summary>
    /// Lets the framework try 10 times, 50 ms apart; if another process still holds the clipboard,
    /// pending messages are pumped once and the whole attempt repeats, and a second failure reaches
    /// the caller. lCopy keeps the data after the application exits.
    /// </summary>
    public static void SetClipboardText(object data, bool lCopy)
    {
      try
      {
        Clipboard.SetDataObject(data, lCopy, 10, 50);
      }
      catch (ExternalException)
      {
        Application.DoEvents();
        try
        {
          Clipboard.SetDataObject(data, lCopy, 10, 50);
        }
        catch (ExternalException)
        {
          throw;
        }
      }
    } // proc SetClipboardText

    #endregion
  } // class ProcsG

  #endregion
}
