using System;

namespace Minonia.AES70.Ocp1
{
    /// <summary>
    /// Reports when the busy state turns on or off.
    /// </summary>
    public class OcpIsBusyEventArgs : EventArgs
    {
        /// <summary>
        /// Reports whether the application is busy, or not.
        /// </summary>
        public bool IsBusy { get; private set; }

        public OcpIsBusyEventArgs(bool isBusy)
            : base()
        {
            this.IsBusy = isBusy;
        }
    }
}
