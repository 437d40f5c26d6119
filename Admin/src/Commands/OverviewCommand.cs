/*
 * Runs a modal wizard over a StateCollectTask built from the requested instance names and, only
 * when the wizard returns true, opens an OverviewWindow on the collected result. The names come
 * from the constructor or from the Instances property, which is bound as command parameter 1.
 */
using System;
using System.Linq;
using System.ComponentModel;
using RaldaRix.Admin.UI;
using RaldaRix.Admin.Overview;

namespace RaldaRix.Admin.Commands
{
    [CommandAttribute("overview")]
    [Description("Zeigt den Übersichtsdialog an.")]
    public class OverviewCommand : Command
    {
        string[] asInstances;

        public OverviewCommand() { }
        public OverviewCommand( string[] asInstances ) { this.asInstances = asInstances; }

        public override void Run()
        {
            // Bestehende Datenbanken finden
            StateCollectTask sct = new StateCollectTask(true, asInstances);
            if( Wizard.Run( WizardMode.Modal, sct ) )
            {
                // With no names this stays empty; for {"A","B"} the window is handed "B", the last
                // name given.
                string lastInstance = string.Empty;
                if (this.asInstances != null && this.asInstances.Count() > 0)
                    lastInstance = this.asInstances[this.asInstances.Length - 1];

                using (OverviewWindow wnd = new OverviewWindow( sct.Result, lastInstance ))
                    wnd.ShowDialog();
                    
            }
        }

        [Description( "Eine oder mehrere Instanzen die angezeigt werden sollen." )]
        [CommandParameterAttribute( 1 )]
        public string[] Instances
        {
            get { return this.asInstances; }
            set { this.asInstances = value; }
        }
    }
}
