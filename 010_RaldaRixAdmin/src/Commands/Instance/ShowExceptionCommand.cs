using System;
using System.ComponentModel;

using ZENVEVO.Controls;

namespace RaldaRix.Admin.Commands.Instance
{
    [Description("Zeigt eine Ausnahme an"), Command("showexception")]
    public class ShowExceptionCommand : Command
    {        
        public ShowExceptionCommand()
            : base()// wird benötigt da der Standardkonstruktor verschwindet
        { }

        /// <summary>
        /// The exception is passed in by the caller; the parameterless constructor leaves it null.
        /// </summary>
        public ShowExceptionCommand(Exception exception)
            : base()
        {
            this.Exception = exception;
        } // ctor

        Exception Exception { get; set; }

        public override void Run()
        {
            // Shows the stored exception; with the parameterless constructor nothing was stored.
            PUExceptionBox.Show(Exception);
        } // proc Run
    }
}
