/*
 * Builds a tree of product command views from a database reader and supplies two small types used
 * alongside it. ReadProductsHelper looks up its column positions once, then Add walks the reader's
 * rows in order. Each row becomes a CommandView carrying a ModulInfoAction, and a row is nested
 * under the row before it when its ParentID equals that row's ID. InstanceState bundles a title,
 * subtitle, flags, a data source and a set of command views that callers can enumerate.
 * ShowErrorAction is an IAction that shows an exception in a message box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using RaldaRix.Admin;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Commands.Module;
using RaldaRix.Core.Data;

using System.IO;

namespace RaldaRix.Admin.Overview
{
    #region -- class InstanceState ----------------------------------------------------

    /// <summary>
    /// The command array passed in is stored as the same reference, so later changes made to that
    /// array by the caller show up when this object is enumerated.
    /// </summary>
    public class InstanceState : IEnumerable<CommandView>
    {
        public InstanceState(string title, string subTitle, bool isStandard, bool isLocal,  string dataSource, CommandView[] commands)
        {
            Title = title;
            SubTitle = subTitle;
            IsLocal = isLocal;
            IsStandard = isStandard;
            DataSource = dataSource;
            this.Commands = commands;
        }

        public string Title { get; private set; }
        public string SubTitle { get; private set; }
        public string DataSource { get; private set; }
        public bool IsLocal { get; private set; }
        public bool IsStandard { get; private set; }
        private CommandView[] Commands { get; set; }

        /// <summary>
        /// Yields the commands in array order, which keeps the private array itself out of callers'
        /// hands.
        /// </summary>
        public IEnumerator<CommandView> GetEnumerator()
        {
            foreach (CommandView c in Commands)
                yield return c;
        }

        IEnumerator IEnumerable.GetEnumerator() { return Commands.GetEnumerator(); }
    } // class InstanceState

    #endregion
    #region -- class ReadProductsHelper -----------------------------------------------

    /// <summary>
    /// Liest die Produkte
    /// </summary>
    internal class ReadProductsHelper
    {
        /// <summary>
        /// Resolves each column ordinal once, so the getters below read by index. The reader must
        /// stay open and be used only through this helper while Add runs.
        /// </summary>
        public ReadProductsHelper(ServerInstance oInst, DbDataReader r)
        {
            this.oInst = oInst;
            this.r = r;

            this.iID = r.FindColumn("ID", true);
            this.iParentID = r.FindColumn("ParentID", true);
            this.iName = r.FindColumn("Name", true);
            this.iBeschreibung = r.FindColumn("Beschreibung", true);
            this.iVersion = r.FindColumn("Version", true);
            this.iScriptVersion = r.FindColumn("ScriptVersion", true);
            this.iDatum = r.FindColumn("Datum", true);
            this.iIcon = r.FindColumn("Icon", true);
        } // ctor

        /// <summary>
        /// Expects the reader to already sit on a row, and rows must come depth-first, with
        /// children right after their parent. For rows A (root), B and C (parent A), then D (root),
        /// a call with Guid.Empty adds A. It reads B and recurses under A, adding B and C. When D's
        /// ParentID is not A, the recursion returns true with the reader left on D. The outer loop
        /// then adds D and returns false at the end of the data.
        /// </summary>
        public bool Add(List<CommandView> lstCmds, CommandView cvParent, Guid guidParent)
        {
            do
            {
                // Lese das Icon
                Image imgIcon = null;
                Byte[] iconData = null;
                // Icon bytes are drawn at 16×16 onto white, and white is then made transparent.
                // The raw bytes are also kept for the ModulInfoAction.
                if (!r.IsDBNull(iIcon))
                {
                    using (MemoryStream ms = new MemoryStream(iconData = (Byte[])r.GetValue(iIcon)))
                    {
                        imgIcon = new Bitmap(16, 16);
                        using (Graphics g = Graphics.FromImage(imgIcon))
                        {
                            using (Icon oIcon = new Icon(ms, 16, 16))
                            {
                                Rectangle rc = new Rectangle(0, 0, 16, 16);
                                g.FillRectangle(Brushes.White, rc);
                                g.DrawIcon(oIcon, rc);
                            }
                        }

                        ((Bitmap)imgIcon).MakeTransparent(Color.White);
                    }
                }// if

                CommandView cmd = new CommandView(cvParent, String.Format("{0} - Version {1}", Name, Version),
                    new ModulInfoAction(oInst, ID, Name, Beschreibung, Version, ScriptVersion, Datum, iconData),
                    CommandView.ProductGroup, Color.Black, imgIcon);

                lstCmds.Add(cmd);

                // The ID is saved before Read moves the reader. If Read finds no more rows, false
                // travels up through every recursion level. If the next row's ParentID equals the
                // saved ID, that row is added as a child of this command.
                Guid guidCurrent = ID;

                // Lese die Datensätze
                if (!r.Read())
                    return false;

                // Füge alle Werte ein
                if (guidCurrent == ParentID && !Add(lstCmds, cmd, guidCurrent))
                    return false;
            } while (guidParent == Guid.Empty || guidParent == ParentID);
            // Reached only inside a recursive call, once a row names a different parent. The
            // reader stays on that row so the caller's loop handles it.
            return true;
        }

        #region -- Get Spalten---------------------------------------------------------

        /// <summary>
        /// Each getter reads the reader's current row. Null values in the optional columns become
        /// "", version 0.0, 0 or DateTime.MinValue.
        /// </summary>
        private Guid ID { get { return r.GetGuid(iID); } }
        private Guid ParentID { get { return r.GetGuid(iParentID); } }
        private String Name { get { return r.GetString(iName); } }
        private String Beschreibung { get { return r.IsDBNull(iBeschreibung) ? "" : r.GetString(iBeschreibung); } }
        /// <summary>
        /// A non-null version string that new Version cannot parse throws here.
        /// </summary>
        private Version Version { get { return r.IsDBNull(iVersion) ? new Version() : new Version(r.GetString(iVersion)); } }
        private Int32 ScriptVersion { get { return r.IsDBNull(iScriptVersion) ? 0 : r.GetInt32(iScriptVersion); } }
        private DateTime Datum { get { return r.IsDBNull(iDatum) ? DateTime.MinValue : r.GetDateTime(iDatum); } }

        #endregion

        #region -- Variablen ----------------------------------------------------------

        private ServerInstance oInst;
        private DbDataReader r;
        private int iID;
        private int iParentID;
        private int iName;
        private int iBeschreibung;
        private int iVersion;
        private int iScriptVersion;
        private int iDatum;
        private int iIcon;

        #endregion
    } // class ReadProductsHelper

    #endregion
    #region -- class ShowErrorAction --------------------------------------------------

    internal class ShowErrorAction : IAction
    {
        public ShowErrorAction(Exception exception)
        {
            Exception = exception;
        } // ctor

        /// <summary>
        /// Shows the exception's message together with the exception itself, parented to oOwner,
        /// and returns false in every case.
        /// </summary>
        public bool AddCommand(IWin32Window oOwner)
        {
            ZENVEVO.Controls.PUExceptionBox.Show(oOwner, Exception.Message, Exception);
            return false;
        }

        public string Title { get { return "Fehler"; } }
        private Exception Exception { get; set; }
    } // class ShowErrorAction

    #endregion
}
