/*
 * Wraps one Ocp1Notification so it can be passed to event handlers through the standard EventArgs
 * pattern.
 */
using System;

namespace Minonia.AES70.Ocp1
{
    public class Ocp1NtfEventArgs : EventArgs
    {
        public Ocp1Notification Notification { get; set; }

        // Constructor
        public Ocp1NtfEventArgs(Ocp1Notification notification) : base()
        {
            this.Notification = notification;
        }
    }
}
