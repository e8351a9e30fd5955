/*
 * Carries a byte payload together with a remote endpoint and a session number as event data. The
 * constructor fixes all three, and the properties only read them back.
 */
using System;
using System.Net;

namespace Minonia
{
    namespace Transport
    {
        namespace TCP
        {

            public class TcpPayloadEventArgs : EventArgs
            {
                readonly IPEndPoint remoteEndPoint;
                readonly byte[] payload;
                readonly int sessionId;

                public IPEndPoint RemoteEndPoint { get { return remoteEndPoint; } }
                /// <summary>
                /// Returns the stored array itself, so readonly pins the reference but not its
                /// bytes.
                /// </summary>
                public byte[] Payload { get { return payload; } }
                public int SessionId { get { return sessionId; } }

                /// <summary>
                /// Callers that omit the session number get 0. No argument is checked, so null
                /// values pass through unchanged.
                /// </summary>
                public TcpPayloadEventArgs(IPEndPoint remoteEndPoint, byte[] payload, int sessionId = 0)
                {
                    this.remoteEndPoint = remoteEndPoint;
                    this.payload = payload;
                    this.sessionId = sessionId;
                }
            }
        }

    }
}
