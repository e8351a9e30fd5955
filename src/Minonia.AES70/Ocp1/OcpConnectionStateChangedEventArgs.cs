/*
 * Reports a connection change to event handlers: a connected flag, a more detailed state and an
 * optional message. The flag and the state are set by the constructor and are read-only
 * afterwards.
 */
using System;

namespace Minonia.AES70.Ocp1
{
    public class OcpConnectionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Reports whether the application is connected, or not
        /// </summary>
        private bool isConnected;
        public bool IsConnected
        {
            get { return isConnected; }
        }
        /// <summary>
        /// Reports more precisely the connection state
        /// </summary>
        OcpConnectionState state;
        public OcpConnectionState State
        {
            get { return state; }
        }

        #region Constructors

        public OcpConnectionStateChangedEventArgs(bool isConnected, OcpConnectionState state)
            : base()
        {
            this.isConnected = isConnected;
            this.state = state;
        }
        public OcpConnectionStateChangedEventArgs(bool isConnected, OcpConnectionState state, string msg)
            : base()
        {
            this.isConnected = isConnected;
            this.state = state;
            this.Message = msg;
        }
        /// <summary>
        /// Stays null when the two-argument constructor is used. Unlike the other two values, it
        /// can be changed after construction.
        /// </summary>
        public string Message { get; set; }
        #endregion
    }
}
