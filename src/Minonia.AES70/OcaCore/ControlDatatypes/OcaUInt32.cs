/*
 * Holds a 32-bit unsigned value whose encoded form is always four bytes, with Encode and Decode
 * both handing the byte layout to Codec so the two directions match.
 */
using Minonia.Utilities;
using System.Text;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaUInt32 : OcaValueTypeBase
    {
        public uint Value { get; set; }

        public override int EncodedSize
        {
            get
            {
                return 4;
            }
        }

        public OcaUInt32()
        {
        }

        public OcaUInt32(uint value)
        {
            Value = value;
        }

        public override byte[] Encode()
        {
            return Codec.GetBytes(Value);
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // Reads the value from the four bytes beginning at startIndex, leaving data unchanged.
            Value = Codec.ToUInt32(data, startIndex);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }
}
