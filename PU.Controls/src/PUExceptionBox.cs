namespace ZENVEVO.Controls
{
  using System;
  using System.IO;
  using System.Text;
  using System.Windows.Forms;
  using ZENVEVO.Log;

  /// <summary>
  /// Static helpers to show an error text and/or an exception in a message box
  /// </summary>
  public static class PUExceptionBox
  {
    /// <summary>
    /// What a box shows besides the message texts, and whether it writes to the log.
    /// </summary>
    [Flags]
    public enum MessageLevel
    {
      /// <summary>Only the text and the messages of the exception and its inner exceptions.</summary>
      Message = 0,
      /// <summary>Also the details of the exception (types and stack traces).</summary>
      Exception = 1,
      /// <summary>Also writes the box's text and the exception to the log file.</summary>
      WriteLog = 2
    }

    /// <summary>
    /// Caption of every box; it also names the log file (see LogFileName).
    /// </summary>
    public static string Caption { get; set; } = PUMessageBox.ErrorCaption;

    /// <summary>
    /// The level of every box shown through these helpers.
    /// </summary>
    public static MessageLevel MessageLevelDefault { get; set; } = MessageLevel.Exception;

    public static void Show(string message)
    {
      Show(null, message, null);
    }
    public static void Show(Exception exception)
    {
      Show(null, null, exception);
    }
    /// <summary>
    /// Shows a message with a longer explanation below it.
    /// </summary>
    public static void Show(string message, string extended)
    {
      Show(null, String.IsNullOrEmpty(extended) ? message : message + Environment.NewLine + Environment.NewLine + extended, null);
    }
    public static void Show(string message, Exception exception)
    {
      Show(null, message, exception);
    }
    public static void Show(IWin32Window parent, Exception exception)
    {
      Show(parent, null, exception);
    }
    public static void Show(IWin32Window parent, string message)
    {
      Show(parent, message, null);
    }
    public static void Show(IWin32Window parent, string message, Exception exception)
    {
      // All other overloads funnel into this call.
      MessageLevel level = MessageLevelDefault;
      string text = GetMessageText(message, exception);
      string details = exception == null ? null : exception.ToString();

      if ((level & MessageLevel.WriteLog) != 0)
        WriteLog(details == null ? text : text + Environment.NewLine + details);

      if ((level & MessageLevel.Exception) != 0 && details != null)
        text = text + Environment.NewLine + Environment.NewLine + "Details:" + Environment.NewLine + details;

      MessageBox.Show(parent, text, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>
    /// The log file of the boxes: &lt;LocalApplicationData&gt;\&lt;Caption&gt;\&lt;Caption&gt;.log.
    /// </summary>
    private static string LogFileName
    {
      get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Caption, Caption + ".log"); }
    }

    /// <summary>
    /// The message, then the messages of the exception and its inner exceptions, each on its own
    /// line; a message equal to the line before is left out.
    /// </summary>
    private static string GetMessageText(string message, Exception exception)
    {
      StringBuilder sb = new StringBuilder();
      string last = null;
      if (!String.IsNullOrEmpty(message))
        sb.Append(last = message);

      for (Exception e = exception; e != null; e = e.InnerException)
      {
        if (String.IsNullOrEmpty(e.Message) || e.Message == last)
          continue;
        if (sb.Length > 0)
          sb.AppendLine();
        sb.Append(last = e.Message);
      }
      return sb.ToString();
    }

    private static void WriteLog(string text)
    {
      try
      {
        new LogFile(LogFileName).Write(LogEntryType.Error, text);
      }
      catch (IOException)
      {
        // The box is shown even if the log cannot be written.
      }
      catch (UnauthorizedAccessException)
      {
      }
    }
  }
}
