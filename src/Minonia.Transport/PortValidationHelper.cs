/*
 * Checks port ranges: a host port may be 0 through 65535, and a peer port must be 1 through 65535.
 */
namespace Minonia.Transport
{
    internal static class PortValidationHelper
    {
        public static bool ValidateHostPort(int port)
        {
            return (port >= 0 && port <= 65535);
        }

        public static bool ValidatePeerPort(int port)
        {
            return (port > 0 && port <= 65535);
        }
    }
}
