/*
 * Command run against a ClientWindow, convertible back into a restart argument.
 */
using System;
using System.Windows.Forms;

namespace RaldaRix.Admin.Client.Interfaces
{
    internal interface ICommand
    {
        void Execute(ClientWindow owner);
        String ToArgument(); // for restart
    } // interface ICommadn
}
