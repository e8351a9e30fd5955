/*
 * Holds event data naming the peer endpoint that a timeout concerns, set once at construction and
 * read-only afterwards.
 */
using System;
using System.Net;

namespace Minonia.Transport
{
    public class TimeoutEventArgs : EventArgs
    {
        private IPEndPoint peer;

        public IPEndPoint Peer
        {
            get { return (peer); }
        }

        public TimeoutEventArgs(IPEndPoint peer)
        {
            this.peer = peer;
        }
    }
}
