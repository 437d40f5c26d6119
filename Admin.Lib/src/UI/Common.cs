using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RaldaRix.Admin.UI
{
    #region -- class Wizard -----------------------------------------------------------

    /// <summary>
    /// Klasse, um einen Assistenten zum installieren und verwalten zu starten.
    /// </summary>
    public sealed class Wizard : IWizard, IEnumerable<Task>, IServiceProvider, IDisposable
    {
        /// <summary>
        /// Head of the top-level task list. Tasks form a tree: Next links siblings and Child links
        /// to the first task of a nested list.
        /// </summary>
        private Task oFirst;
        private WizardMode iMode = 0;

        private static frmWizard frm = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="Wizard"/> class.
        /// </summary>
        /// <param name="iMode">Mode.</param>
        private Wizard(WizardMode iMode)
        {
            this.iMode = iMode;
        } // ctor

        public void Dispose()
        {
            // Cached server instances are disposed first. Exceptions are swallowed so that one
            // failing instance does not keep the others or the task tree from being released.
            foreach (Instance.ServerInstance c in oInstanceCache.Values)
            {
                try
                {
                    c.Dispose();
                }
                catch (System.Exception)
                {
                }
            }
            oInstanceCache.Clear();

            DisposeTask(oFirst);
        } // proc Dispose

        /// <summary>
        /// Walks the tree depth first. It releases the children, then the following siblings, then
        /// the task itself, and clears each link so no released task stays reachable.
        /// </summary>
        private void DisposeTask(Task oTask)
        {
            if (oTask != null)
            {
                DisposeTask(oTask.Child);
                oTask.Child = null;

                DisposeTask(oTask.Next);
                oTask.Next = null;

                if (oTask is IDisposable)
                    ((IDisposable)oTask).Dispose();
            }
        } // proc DisposeTask

        private Task GetLastTask(Task oTask)
        {
            while (oTask.Next != null)
                oTask = oTask.Next;
            return oTask;
        } // func GetLastTask

        /// <summary>
        /// Searches the whole tree for oFind. When it is found, oParent is the task whose Child
        /// list holds it (null at top level), and oPrevious is the sibling just before it (null if
        /// it heads its list).
        /// </summary>
        private static bool GetTaskPosition(Task oFind, Task oFirst, out Task oParent, out Task oPrevious)
        {
            Task t = oFirst;
            oPrevious = null;
            oParent = null;
            while (t != null)
            {
                if (t == oFind)
                    return true;

                // The recursive call resets both out values, so oPrevious is reassigned to t below
                // whenever the search in the subtree fails.
                if (GetTaskPosition(oFind, t.Child, out oParent, out oPrevious))
                {
                    // Only the innermost list sets the parent; outer levels keep the nearest
                    // enclosing task rather than overwriting it.
                    if (oParent == null)
                        oParent = t;
                    return true;
                }
                else
                    oPrevious = t;

                t = t.Next;
            }

            return false;
        } // func GetTaskPosition

        /// <summary>
        /// Hängt einen neuen Task an das Ende der übergeordneten Liste an.
        /// </summary>
        /// <param name="oParent">Der Task, der bearbeitet wird, wenn die Liste abgearbeitet wird.</param>
        /// <param name="oNewTask">Der neue Task der dieser Liste hinzugefügt wird.</param>
        public void InsertTask(Task oParent, Task oNewTask)
        {
            // A task already anywhere in the tree, compared with Equals, is ignored, so inserting
            // it twice does not link it twice or create a cycle.
            foreach (Task t in this)
                if (t.Equals(oNewTask))
                    return;

            // A null parent appends to the top-level list. Otherwise the task is appended to the
            // end of the parent's Child list.
            if (oParent == null)
            {
                if (oFirst == null)
                    oFirst = oNewTask;
                else
                    GetLastTask(oFirst).Next = oNewTask;
            }
            else
            {
                if (oParent.Child == null)
                    oParent.Child = oNewTask;
                else
                    GetLastTask(oParent.Child).Next = oNewTask;
            }
        } // proc InsertTask

        /// <summary>
        /// Entfernt die Kindelemente des übergebenen Tasks.
        /// </summary>
        public void ClearChilds(Task oTask)
        {
            // Frees the whole subtree below oTask, but leaves oTask and its siblings alone.
            DisposeTask(oTask.Child);
            oTask.Child = null;
        } // proc ClearChilds

        /// <summary>
        /// Entfernt einen einzelnen Task aus der Liste.
        /// </summary>
        /// <param name="oRemoveTask">Der zu löschende Task.</param>
        public void RemoveTask(Task oRemoveTask)
        {
            Task parent;
            Task previous;

            if (GetTaskPosition(oRemoveTask, this.oFirst, out parent, out previous))
            {
                Task next = oRemoveTask.Next;

                // With no previous sibling the task heads its list, so the list's owner (oFirst or
                // the parent's Child) must point past it.
                if (previous == null)
                {
                    if (parent == null)
                        oFirst = next;
                    else
                        parent.Child = next;
                }
                else
                    previous.Next = next;

                oRemoveTask.Next = null;
                DisposeTask(oRemoveTask);
            }
        } // proc RemoveTask

        /// <summary>
        /// Data source names are matched without regard to case. Entries are stored under the
        /// data source string that was requested.
        /// </summary>
        private Dictionary<string, RaldaRix.Admin.Instance.ServerInstance> oInstanceCache = new Dictionary<string, RaldaRix.Admin.Instance.ServerInstance>(Core.Stuff.Strs.IgnoreCaseEqualityComparer);

        /// <summary>
        /// Liefert oder erstellt die Serverinstanz für die Datenquelle
        /// </summary>
        /// <param name="sDataSource">Datenquelle</param>
        /// <param name="iFlags">Welche Informationen sollen im ersten Schritt gelesen werden.</param>
        /// <returns>Serverinstanz</returns>
        public RaldaRix.Admin.Instance.ServerInstance GetInstance(IServiceProvider sp, string sDataSource, Instance.ServerReadState iFlags, bool lEnsure)
        {
            // The -1/-1 range shows an indeterminate bar while the connection is built. The using
            // block removes it again even when an exception is thrown.
            using (new Core.Stuff.ProgressBarProxy(sp, String.Format(Properties.Resources.VerbindungMit0WirdErstellt, sDataSource), -1, -1))
            {
                if (String.IsNullOrEmpty(sDataSource))
                    throw new ArgumentNullException(Properties.Resources.DataSource, Properties.Resources.DarfNichtNullSein);

                RaldaRix.Admin.Instance.ServerInstance oInstance;

                // A cached instance is reused and only re-read with the flags asked for now.
                if (oInstanceCache.TryGetValue(sDataSource, out oInstance))
                {
                    oInstance.Read(iFlags);
                }
                else
                {
                    oInstance = new RaldaRix.Admin.Instance.ServerInstance(sp, sDataSource, null, iFlags);
                    oInstanceCache[sDataSource] = oInstance;
                }

                // The ensure checks apply only to instances that are not new. They throw when a
                // requested part, the connection or the service, is unavailable.
                if (lEnsure && !oInstance.IsNewInstance)
                {
                    if ((iFlags & RaldaRix.Admin.Instance.ServerReadState.Connection) != 0 && !oInstance.IsConnected)
                        throw new Exception(String.Format(Properties.Resources.VerbindungZuDerInstallation0KonnteNichtErstelltWerden, oInstance.DataSource));

                    if ((iFlags & RaldaRix.Admin.Instance.ServerReadState.Service) != 0 && oInstance.Service == null)
                        throw new WizardException(Properties.Resources.DienstDerInstallation0KonnteNichtErmitteltWerden, oInstance.DataSource);
                }

                return oInstance;
            }
        } // func GetInstance

        /// <summary>
        /// Modus des Wizards.
        /// </summary>
        public WizardMode Mode { get { return iMode; } }

        internal Task First { get { return oFirst; } }

        /// <summary>
        /// Liefert den aktuellen Wizard.
        /// </summary>
        internal static IServiceProvider CurrentWizard
        {
            get
            {
                // This is the dialog most recently created by Run. It is null until the first Run
                // and refers to a disposed form after the dialog closes.
                return Wizard.frm;
            }
        } // prop CurrentWizard

        /// <summary>
        /// Findet einen Task und liefert ihn zurück.
        /// </summary>
        /// <typeparam name="T">Typ des Tasks, der gesucht werden soll.</typeparam>
        /// <returns>Task.</returns>
        public T FindTask<T>() where T : Task
        {
            // The type must match exactly, so subclasses of T are not found. The first match in
            // pre-order is returned.
            foreach (Task t in this)
                if (t.GetType() == typeof(T))
                    return (T)t;

            return null;
        } // func FindTask

        /// <summary>
        /// Liefert den Enumarator für alle Tasks.
        /// </summary>
        /// <returns>TaskEnumerator</returns>
        public IEnumerator<Task> GetEnumerator()
        {
            return new TaskEnumerator(oFirst);
        } // func GetEnumerator

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new TaskEnumerator(oFirst);
        } // func GetEnumerator

        /// <summary>
        /// Liefert den Wizard selbst oder das globale Log.
        /// </summary>
        /// <param name="serviceType">Typ des gesuchten Dienstes.</param>
        /// <returns>Dienst oder <c>null</c>.</returns>
        public object GetService(Type serviceType)
        {
            // The wizard is checked before the log, so a type that both satisfy resolves to the
            // wizard.
            if (serviceType.IsAssignableFrom(GetType()))
                return this;
            else if (serviceType.IsAssignableFrom(Global.Log.GetType()))
                return Global.Log;
            else
                return null;
        } // func GetService

        /// <summary>
        /// Enumerates in pre-order: a task, then its whole child subtree, then its next sibling.
        /// The stack holds the ancestors whose siblings are still to be visited.
        /// </summary>
        class TaskEnumerator : IEnumerator<Task>
        {
            private Task oFirst;
            private Task oCurrent;
            private Stack<Task> oParents = new Stack<Task>();

            public TaskEnumerator(Task oFirst)
            {
                this.oFirst = oFirst;
            } // ctor

            public void Dispose() { }

            public void Reset()
            {
                this.oCurrent = null;
            } // proc Reset

            public bool MoveNext()
            {
                // A null current value means enumeration has not started yet, both after
                // construction and after Reset.
                if (oCurrent == null)
                {
                    if (oFirst == null)
                        return false;
                    else
                        oCurrent = oFirst;
                }
                else
                {
                    if (oCurrent.Child != null)
                    {
                        oParents.Push(oCurrent);
                        oCurrent = oCurrent.Child;
                        return true;
                    }
                    else
                    {
                        // When a list is used up, climbs back to the nearest ancestor that still
                        // has a next sibling.
                        while (oCurrent.Next == null && oParents.Count > 0)
                            oCurrent = oParents.Pop();

                        if (oCurrent.Next == null)
                            return false;
                        else
                            oCurrent = oCurrent.Next;
                    }
                }

                return true;
            } // func MoveNext

            public Task Current
            {
                get
                {
                    return oCurrent;
                }
            } // prop Current

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return oCurrent;
                }
            } // prop Current
        } // class TaskEnumerator

        #region -- Run ----------------------------------------------------------------

        private static bool Run(Wizard wiz)
        {
            // The static form reference is set before ShowDialog so CurrentWizard can find the
            // dialog while tasks run.
            using (Wizard.frm = new Admin.UI.frmWizard(wiz))
            {
                return Wizard.frm.ShowDialog() == DialogResult.OK;
            }
        } // proc Run

        /// <summary>
        /// Startet die Abarbeitung des Tasks.
        /// </summary>
        /// <param name="oTask">Task, der abgearbeitet werden soll.</param>
        /// <returns><c>true</c>, wenn der Task erfolgreich abgearbeitet wurde, sonst <c>false</c>.</returns>
        public static bool Run(Task oTask)
        {
            // Quiet mode runs the wizard silently. Otherwise the default mode is used.
            return Wizard.Run(Global.IsQuietMode ? WizardMode.Silent : WizardMode.Default, oTask);
        } // func Run

        /// <summary>
        /// Startet die Abarbeitung der Tasks.
        /// </summary>
        /// <param name="oTasks">Tasks, die ausgeführt werden sollen.</param>
        /// <returns><c>true</c>, wenn der Task erfolgreich abgearbeitet wurde, sonst <c>false</c>.</returns>
        public static bool Run(params Task[] oTasks)
        {
            return Wizard.Run(Global.IsQuietMode ? WizardMode.Silent : WizardMode.Default, oTasks);
        } // func Run

        /// <summary>
        /// Startet die Abarbeitung des Tasks.
        /// </summary>
        /// <param name="iMode">Steuert das Verhalten des Wizard.</param>
        /// <param name="oTask">Task, der abgearbeitet werden soll.</param>
        /// <returns><c>true</c>, wenn der Task erfolgreich abgearbeitet wurde, sonst <c>false</c>.</returns>
        public static bool Run(WizardMode iMode, Task oTask)
        {
            // Disposing the wizard afterwards also disposes every task inserted into it and every
            // cached server instance.
            using (Wizard wiz = new Wizard(iMode))
            {
                wiz.InsertTask(null, oTask);
                return Wizard.Run(wiz);
            }
        } // func Run

        /// <summary>
        /// Startet den Wizard und verarbeitet alle übergebenen Aufgaben.
        /// </summary>
        /// <param name="iMode">Steuert das Verhalten des Wizard.</param>
        /// <param name="tasks">Alle Aufgaben</param>
        /// <returns><c>true</c>, wenn der Task erfolgreich abgearbeitet wurde, sonst <c>false</c>.</returns>
        public static bool Run(WizardMode iMode, params Task[] tasks)
        {
            using (Wizard wiz = new Wizard(iMode))
            {
                // Null entries in the array are skipped.
                foreach (Task task in tasks)
                    if (task != null)
                        wiz.InsertTask(null, task);
                return Wizard.Run(wiz);
            }
        } // func Run
        #endregion -- Run ---------------------------------------------------------------

        #region -- Dialoggröße ------------------------------------------------------------
        public static void SetLastLocation(Form frm)
        {
            System.Drawing.Point pLocation = Location;
            // A stored position of (-1,-1) means no position is known, so the dialog is centred.
            if (pLocation.Equals(new System.Drawing.Point(-1, -1)))
                frm.StartPosition = FormStartPosition.CenterScreen;
            else
            {
                frm.Location = pLocation;
                frm.StartPosition = FormStartPosition.Manual;
            }

            // The size is stored as a Point: X holds the width and Y the height.
            frm.Size = new System.Drawing.Size(Wizard.Dimension.X, Wizard.Dimension.Y);
        } // proc SetLastLocation

        public static System.Drawing.Point Location
        {
            get
            {
                System.Drawing.Point p = (System.Drawing.Point)RaldaRix.Core.AppEnv.Data.Values["UI\\Wizard\\Location"];
                return ValidatePoint(p);
            }
            set
            {
                RaldaRix.Core.AppEnv.Data.Values["UI\\Wizard\\Location"] = ValidatePoint(value);
            }
        } // prop Location

        private static System.Drawing.Point ValidatePoint(System.Drawing.Point p)
        {
            // Any coordinate below -1 resets the whole point to (-1,-1). For example (-5,100)
            // becomes (-1,-1), while (-1,100) is kept.
            return p.X < -1 || p.Y < -1 ? new System.Drawing.Point() { X = -1, Y = -1 } : p;
        } // func ValidatePoint

        public static System.Drawing.Point Dimension
        {
            get
            {
                return (System.Drawing.Point)RaldaRix.Core.AppEnv.Data.Values["UI\\Wizard\\Dimension"];
            }
            set
            {
                RaldaRix.Core.AppEnv.Data.Values["UI\\Wizard\\Dimension"] = value;
            }
        } // prop Dimension
        #endregion -- Dialoggröße ------------------------------------------------------------
    } // class Wizard

    #endregion -- class Wizard -------------------------------------------------------

    #region -- WizardException --------------------------------------------------------

    /// <summary>
    /// Exception, die beim abarbeiten der Tasks auftreten können.
    /// </summary>
    public class WizardException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardException"/> class.
        /// </summary>
        /// <param name="sMessage">Meldung dieser Exception.</param>
        public WizardException(string sMessage) : base(sMessage) { } // ctor

        /// <summary>
        /// Erstellt eine neue Ausnahmebehandlung mit einem Parameter.
        /// </summary>
        public WizardException(string sMessage, object arg0) : base(String.Format(sMessage, arg0)) { } // ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardException"/> class.
        /// </summary>
        /// <param name="sMessage">Meldung dieser Exception.</param>
        /// <param name="args">Parameter der Exceptionmeldung.</param>
        public WizardException(string sMessage, params object[] args) : base(String.Format(sMessage, args)) { } // ctor
    } // class WizardException

    #endregion -- WizardException -----------------------------------------------------

    #region -- WizardCancelException --------------------------------------------------

    /// <summary>
    /// Exception, die beim abbrechen eine Task-Queue auftreten kann.
    /// </summary>
    public class WizardCancelException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardCancelException"/> class.
        /// </summary>
        /// <param name="sMessage">Meldung dieser Exception.</param>
        public WizardCancelException(string sMessage) : base(sMessage) { } // ctor

        /// <summary>
        /// Erstellt eine neue Ausnahmebehandlung mit einem Parameter.
        /// </summary>
        public WizardCancelException(string sMessage, object arg0) : base(String.Format(sMessage, arg0)) { } // ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardCancelException"/> class.
        /// </summary>
        /// <param name="sMessage">Meldung dieser Exception.</param>
        /// <param name="args">Parameter der Exceptionmeldung.</param>
        public WizardCancelException(string sMessage, params object[] args) : base(String.Format(sMessage, args)) { } // ctor
    } // class WizardCancelException

    #endregion -- WizardCancelException -----------------------------------------------
}
