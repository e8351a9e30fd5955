/*
 * A 16-bit unsigned OCA value with a fixed two-byte size, encoded and decoded through the Codec
 * helpers.
 */
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaUInt16 : OcaValueTypeBase
    {
        public ushort Value { get; set; }
        public override int EncodedSize => 2;

        public OcaUInt16()
        {
        }

        public OcaUInt16(ushort value)
        {
            Value = value;
        }

        public override byte[] Encode()
        {
            return Codec.GetBytes(Value);
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // EncodedSize stays 2 whatever the Value, so containers advance their offsets by 2
            // after this read.
            Value = Codec.ToUInt16(data, startIndex, false);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
