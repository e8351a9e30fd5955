/*
 * Wraps one Ocp1Command so it can be passed to event handlers through the standard EventArgs
 * pattern.
 */
using System;

namespace Minonia.AES70.Ocp1
{
    public class Ocp1CmdEventArgs : EventArgs
    {
        public Ocp1Command Command { get; set; }

        // Constructor
        public Ocp1CmdEventArgs(Ocp1Command command) : base()
        {
            this.Command = command;
        }
    }
}
