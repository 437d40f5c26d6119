using System.Text;
using System.IO;

namespace ZENVEVO.Log
{
    /// <summary>
    /// Einstellungen für die Log datei
    /// </summary>
    public class LogFileSettings
    {
        private string fileName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogFileSettings"/> class.
        /// </summary>
        public LogFileSettings()
        {
            FileName = string.Empty;
            // Size-based rotation is on unless turned off by setting None.
            RotationMode = LogFileRotationMode.MaxSizeReached;
            // Compared against the file size in thousands of bytes, so 5000 means roughly 5 MB.
            MaxFileSize = 5000;
            // Encoding.Default is the system ANSI code page, so the file bytes depend on the
            // machine's settings.
            Encoding = Encoding.Default;
        }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
                // The directory is created as soon as the name is assigned, so later appends do
                // not fail on a missing folder. An empty name skips this.
                if (!string.IsNullOrEmpty(this.LogDirectory) &&
                    !Directory.Exists(this.LogDirectory))
                {
                    Directory.CreateDirectory(this.LogDirectory);
                }
            }
        }

        /// <summary>
        /// Gets the pure name of the file.
        /// </summary>
        /// <value>The name of the pure file.</value>
        public string PureFileName
        {
            get
            {
                if (string.IsNullOrEmpty(FileName))
                {
                    return string.Empty;
                }

                // Without directory or extension, this is the base for rotated names and for the
                // search pattern that finds them.
                return Path.GetFileNameWithoutExtension(FileName);
            }
        }

        /// <summary>
        /// Gets the directory of the log files.
        /// </summary>
        /// <value>The directory of the log files.</value>
        public string LogDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(FileName))
                {
                    return string.Empty;
                }

                // DirectoryInfo is used on a file path only to get its parent folder; a bare root
                // path has no parent and returns itself.
                var info = new DirectoryInfo(this.FileName);
                if (info.Parent != null)
                {
                    return info.Parent.FullName;
                }
                else
                {
                    return info.FullName;
                }
            }
        }

        /// <summary>
        /// Gets or sets the rotation mode.
        /// </summary>
        /// <value>The rotation mode.</value>
        public LogFileRotationMode RotationMode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the max file size. Is used when rotation is based on max size.
        /// </summary>
        /// <value>The max file size.</value>
        public int MaxFileSize
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the encoding.
        /// </summary>
        /// <value>The encoding.</value>
        public Encoding Encoding
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Die unterschiedlichen Log Roations-möglichkeiten
    /// </summary>
    public enum LogFileRotationMode
    {
        /// <summary>
        /// Keine Rotation
        /// </summary>
        None,
        /// <summary>
        /// Rotation nach eienr gewissen Größe
        /// </summary>
        MaxSizeReached
    }
}
