/*
 * Holds an OCA bit string as a 16-bit bit count followed by the packed bytes. Setting Bitstring
 * derives the count as eight bits per byte. Decode keeps the count as read and sizes the byte
 * array from it, so a decoded count need not be a multiple of eight.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaBitstring : OcaDatatypesBase
    {
        private byte[] bitstring;

        public OcaUInt16 NrBits { get; private set; }
        /// <summary>
        /// Counts the length prefix plus one per stored byte, not per bit: a decoded 10-bit string
        /// holds 2 bytes.
        /// </summary>
        public override int EncodedSize => Bitstring == null ? NrBits.EncodedSize : NrBits.EncodedSize + Bitstring.Length;

        public byte[] Bitstring
        {
            get =>
                bitstring;
            set
            {
                bitstring = value;
                if (NrBits == null) NrBits = new OcaUInt16();
                // A null array gives a count of zero; 3 bytes give 24 bits.
                NrBits.Value = bitstring == null ? (ushort)0 : (ushort)(bitstring.Length * 8);
            }
        }

        public OcaBitstring()
        {
            NrBits = new OcaUInt16(0);
        }

        public OcaBitstring(byte[] bitstring)
        {
            Bitstring = bitstring;
        }


        public override byte[] Encode()
        {
            var buf = new List<byte>();
            buf.AddRange(NrBits.Encode());
            if (NrBits.Value > 0) buf.AddRange(Bitstring);
            return buf.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            NrBits = new OcaUInt16();
            NrBits.Decode(data, startIndex);
            // Rounds the bit count up to whole bytes: 10 bits give ceil(1.25) = 2 bytes, and 16
            // bits give exactly 2.
            var nrBytes = (int)Math.Ceiling(NrBits.Value / 8.0);
            var offset = startIndex + NrBits.EncodedSize;
            // Compares against the bytes remaining after the prefix, so a count longer than the
            // buffer throws before any copy.
            if (offset < 0 || offset > data.Length || nrBytes > data.Length - offset)
                throw new ArgumentException("Buffer is shorter than the encoded bit string length.", nameof(data));
            // The field is set, not Bitstring, whose setter would round NrBits up to whole bytes.
            bitstring = Utilities.Codec.ToByteArray(data, offset, nrBytes);
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
