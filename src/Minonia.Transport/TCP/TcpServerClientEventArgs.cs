/*
 * Packages a remote endpoint and a session number as event data, with no payload attached. Both
 * are set once in the constructor and exposed read-only.
 */
using System;
using System.Net;

namespace Minonia
{
    namespace Transport
    {
        namespace TCP
        {

            public class TcpServerClientEventArgs : EventArgs
            {
                readonly IPEndPoint remoteEndPoint;
                readonly int sessionId;

                public IPEndPoint RemoteEndPoint { get { return remoteEndPoint; } }
                public int SessionId { get { return sessionId; } }
                /// <summary>
                /// Unlike the payload arguments, the session number here has no default and must be
                /// given.
                /// </summary>
                public TcpServerClientEventArgs(IPEndPoint remoteEndPoint, int sessionId)
                {
                    this.remoteEndPoint = remoteEndPoint;
                    this.sessionId = sessionId;
                }
            }
        }

    }
}
