/*
 * Two service kinds: Insecure is 0 and the default, and Secure is 1.
 */
namespace Minonia.AES70.Ocp1
{
    public enum OcpServiceType
    {
        Insecure,
        Secure
    }
}
