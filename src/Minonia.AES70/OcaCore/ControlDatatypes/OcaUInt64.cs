/*
 * Holds a 64-bit unsigned value whose encoded form is always eight bytes, with Encode and Decode
 * both handing the byte layout to Codec so the two directions match.
 */
using Minonia.Utilities;
using System.Text;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaUInt64 : OcaValueTypeBase
    {
        public ulong Value { get; set; }

        public override int EncodedSize
        {
            get
            {
                return 8;
            }
        }

        public OcaUInt64()
        {
        }

        public OcaUInt64(ulong value)
        {
            Value = value;
        }

        public override byte[] Encode()
        {
            return Codec.GetBytes(Value);
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // Reads the value from the eight bytes beginning at startIndex, leaving data
            // unchanged.
            Value = Codec.ToUInt64(data, startIndex);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
