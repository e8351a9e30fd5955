/*
 * Wraps a string as a length-prefixed value: Value keeps Len equal to the character count, Encode
 * writes Len and then the Codec bytes, and Decode reads Len before the text.
 */
using Minonia.Utilities;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaString : OcaStringTypeBase
    {
        private string strValue;

        public OcaUInt16 Len { get; private set; }

        public override int EncodedSize
        {
            // Counts Value.Length characters after the length field, so "abc" gives
            // Len.EncodedSize + 3, and null or empty gives Len.EncodedSize alone.
            get { return string.IsNullOrEmpty(Value) ? Len.EncodedSize : (Len.EncodedSize + Value.Length) ; }
        }

        public string Value
        {
            get { return strValue; }
            set
            {
                strValue = value;
                // The string constructor reaches this setter before Len exists, so Len is created
                // here.
                if (Len == null) Len = new OcaUInt16();
                Len.Value = string.IsNullOrEmpty(strValue) ? (ushort)0 : (ushort)strValue.Length;
            }
        }

        public OcaString()
        {
            Len = new OcaUInt16(0);
        }

        public OcaString(string value)
        {
            Value = value;
        }

        public override byte[] Encode()
        {
            List<byte> data = new List<byte>();
            data.AddRange(Len.Encode());
            if (Len.Value > 0) data.AddRange(Codec.GetBytes(Value));
            return data.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            Len = new OcaUInt16();
            Len.Decode(data, startIndex);
            // A zero length reads nothing past the length field and stores an empty string, not
            // null.
            if (Len.Value == 0) { Value = string.Empty; return; }
            Value = Codec.ToString(data, startIndex + Len.EncodedSize, Len.Value);
        }

        public override string ToString()
        {
            return Value;
        }

    }
}
