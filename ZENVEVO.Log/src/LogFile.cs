using System;
using System.Text;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace ZENVEVO.Log
{
    /// <summary>
    /// Creates a log file object
    /// </summary>
    public class LogFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogFile"/> class.
        /// </summary>
        /// <param name="fileName">Path to the file.</param>
        public LogFile(string fileName)
        {
            Settings = new LogFileSettings();
            Settings.FileName = fileName;
        }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public LogFileSettings Settings { get; set; }

        /// <summary>
        /// Writes the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        public void Write(string text)
        {
            Write(LogEntryType.Information, text);
        }

        /// <summary>
        /// Writes the specified exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void Write(Exception exception)
        {
            // A null exception throws here before anything is written.
            Write(LogEntryType.Error, exception.ToString());
        }

        /// <summary>
        /// Writes the specified text.
        /// </summary>
        /// <param name="type">The type of the log entry.</param>
        /// <param name="text">The text.</param>
        public void Write(LogEntryType type, string text)
        {
            // Zeitstempel, wird am Anfang der Logzeile geschrieben
            string tstamp;
            tstamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff");
            // Each continuation line of a multi-line text gets the same timestamp prefix, so every
            // physical line in the file starts with a time. A null text throws here.
            text = text.Replace(Environment.NewLine, Environment.NewLine + tstamp + ":   ");
            // Log-Textzeile mit Zeitstempel und Text kombnieren
            const string textformat = "{0}: {1}{2}{3}";
            // Layout is "timestamp: type prefix + text" followed by a newline; information entries
            // have an empty prefix.
            text = string.Format(textformat, tstamp, this.GetTypeString(type), text, Environment.NewLine);
            // Log schreiben:
            this.WriteIntern(text);
        }

        /// <summary>
        /// Writes the specified text.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="text">The text with format parameter.</param>
        /// <param name="arg0">The argument 0.</param>
        public void Write(LogEntryType type, string text, object arg0)
        {
            // The text is used as a format string, so literal braces in it must be doubled or
            // Format throws.
            Write(type, string.Format(text, arg0));
        }

        /// <summary>
        /// Writes the specified text.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="text">The text with format parameter.</param>
        /// <param name="args">The arguments.</param>
        public void Write(LogEntryType type, string text, params object[] args)
        {
            Write(type, string.Format(text, args));
        }

        /// <summary>
        /// Gets the log entry type string.
        /// </summary>
        /// <param name="type">Der Typ.</param>
        /// <returns>The type as a string for writing in the log</returns>
        private string GetTypeString(LogEntryType type)
        {
            switch (type)
            {
                case LogEntryType.Information:
                    // Information lines carry no label, so only warnings and errors are marked.
                    return "";
                case LogEntryType.Error:
                    return "Error: ";
                case LogEntryType.Warning:
                    return "Warning: ";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Internal Writes the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        private void WriteIntern(string text)
        {
            // Writes through this object are serialized on the settings instance; replacing
            // Settings while a write runs lets another write lock a different object.
            lock (Settings)
            {
                // AppendAllText creates the file when it is missing, so rotation only needs to
                // move the old file away.
                File.AppendAllText(Settings.FileName, text, Settings.Encoding);
                TestRotation();
            }
        }

        /// <summary>
        /// Testet ob die rotation durchgeführt werden soll.
        /// </summary>
        private void TestRotation()
        {
            long size = 0;
            switch (Settings.RotationMode)
            {
                case LogFileRotationMode.None:
                    break;
                case LogFileRotationMode.MaxSizeReached:
                    // Size is checked after the append, so the entry that crosses the limit ends
                    // up in the rotated file and the next write starts a fresh one.
                    size = FileSystem.GetFileInfo(Settings.FileName).Length;
                    if (size > 0)
                    {
                        // Bytes are divided by 1000, so MaxFileSize is in thousands of bytes: the
                        // default 5000 rotates once the file exceeds about 5,000,000 bytes.
                        // Integer division means 5,000,999 bytes gives 5000 and does not rotate
                        // yet.
                        size = size / 1000;
                        if (size > Settings.MaxFileSize)
                        {
                            MakeNewLogFile();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Makes the new log file.
        /// </summary>
        private void MakeNewLogFile()
        {
            // Das letzte Log suchen damit man den nächsten Suffix nehmen kann:
            string[] files = Directory.GetFiles(Settings.LogDirectory, Settings.PureFileName + "_*");

            int max = 0;
            string name;
            string[] parts;
            foreach (var item in files)
            {
                name = Path.GetFileNameWithoutExtension(item);
                // Splitting on '_' and '.' and taking the last part reads the number from names
                // like "app_7"; names whose last part is not an integer are ignored, leaving max
                // at 0 if none match.
                parts = name.Split(new char[] { '_', '.' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 1)
                {
                    int number = 0;
                    if (int.TryParse(parts[parts.Length -1], out number))
                    {
                        if (number > max)
                        {
                            max = number;
                        }
                    }
                }
            }

            // Das alte verschieben
            FileSystem.MoveFile(
                Settings.FileName,
                Path.Combine(
                    Settings.LogDirectory,
                    string.Format("{0}_{1}.log", Settings.PureFileName, ++max)),
                true);
        }

    }
    /// <summary>
    /// Der log typen
    /// </summary>
    public enum LogEntryType
    {
        /// <summary>
        /// Normale Meldung, kein Fehler
        /// </summary>
        Information,
        /// <summary>
        /// Eine Warnung
        /// </summary>
        Warning,
        /// <summary>
        /// Ein Fehler
        /// </summary>
        Error
    }
}
