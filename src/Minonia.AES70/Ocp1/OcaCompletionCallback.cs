/*
 * Delegate for a completion handler that receives an OcaStatus and its Ocp1Parameters.
 */
namespace Minonia.AES70.Ocp1
{
    public delegate void OcpCompletionCallback(OcaStatus statusCode, Ocp1Parameters parameters);
}
