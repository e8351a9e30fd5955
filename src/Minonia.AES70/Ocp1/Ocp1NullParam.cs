/*
 * Outbound parameter that always encodes as a single zero byte, with EncodedSize fixed at 1 to
 * match; it carries no state.
 */
using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.Ocp1
{
    /// <summary>
    /// Outbound NULL parameter
    /// </summary>
    public class Ocp1NullParam : IOcp1Parameter
    {
        public int EncodedSize { get { return 1; } }
        public Ocp1NullParam()
        {
            return;
        }

        public byte[] Encode()
        {
            byte[] buf = new byte[1];
            buf[0] = 0;
            return buf;
        }
    }
}
