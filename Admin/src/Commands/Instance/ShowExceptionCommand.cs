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
        /// The exception is passed in by the caller; from the command line it comes from the text parameter;
        /// without one nothing is stored and the box shows no text.
        /// </summary>
        public ShowExceptionCommand(Exception exception)
            : base()
        {
            this.Exception = exception;
        } // ctor

        Exception Exception { get; set; }

        [CommandParameter(1, Name = "Meldung", Optional = true)]
        [Description("Text der Ausnahme, die angezeigt wird.")]
        public string Message { get { return Exception == null ? null : Exception.Message; } set { Exception = new Exception(value); } }

        public override void Run()
        {
            // Shows the stored exception.
            PUExceptionBox.Show(Exception);
        } // proc Run
    }
}
