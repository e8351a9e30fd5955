using Minonia.AES70.OcaCore.ControlClasses;
using System.Collections.Concurrent;

namespace Galladex.MXE5Api
{
    /// <summary>
    /// The VirtualConsoleCommand class is for a command line interface. This class simply contains the course for a console command.
    /// </summary>
    internal class VirtualConsoleCommand
    {
        /// <summary>
        /// Name the command is invoked by.
        /// </summary>
        public string UserCmdName { get; set; }
        public string UserHelp { get; set; }
        /// <summary>
        /// Delegate run when the command is invoked.
        /// </summary>
        public VirtualConsoleCmdFunction UserFunction { get; set; }
        /// <summary>
        /// The delegate comes first in the parameter order, ahead of the name and help text.
        /// </summary>
        public VirtualConsoleCommand(VirtualConsoleCmdFunction UserFunction, string UserCmdName, string UserHelp)
        {
            this.UserFunction = UserFunction;
            this.UserCmdName = UserCmdName;
            this.UserHelp = UserHelp;            
        }
    }
}
