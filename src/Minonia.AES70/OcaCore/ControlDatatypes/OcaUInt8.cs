/*
 * A single-byte unsigned OCA value whose encoding is the byte itself.
 */
using System;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaUInt8 : OcaValueTypeBase
    {
        public byte Value { get; set; }
        public override int EncodedSize => 1;

        public OcaUInt8()
        {
        }

        public OcaUInt8(byte value)
        {
            Value = value;
        }

        public override byte[] Encode()
        {
            var result = new byte[EncodedSize];
            result[0] = Value;
            return result;
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // The read needs one byte at startIndex. With a 4-byte array, startIndex 3 is the last
            // that passes, and 4 throws.
            if (startIndex + 1 > data.Length) throw new ArgumentOutOfRangeException("startIndex", $"Data array is too small to read a 1-byte value at offset {startIndex}.");
            Value = data[startIndex];
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
