/*
 * Outcome codes that a transport operation can report; NoError comes first, so it is the enum's
 * zero default.
 */
namespace Minonia.Transport
{
    public enum TransportResult
    {
        NoError,
        RequestInProgress,
        Timeout,
        SocketSendError,
        SocketReceiveError,
        Terminated,
        NoDataReceived,
        AuthenticationError,
        PrivacyError,
        EncodeError,
        DecodeError,
        BufferMismatch
    }
}
