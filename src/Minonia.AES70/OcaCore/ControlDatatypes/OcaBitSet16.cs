/*
 * Holds a 16-bit flag set as a BitArray and moves it to and from the wire as an OcaUInt16. Encode
 * packs the bits into a number through GetValue, and Decode rebuilds the BitArray from the decoded
 * number.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaBitSet16 : OcaDatatypesBase
    {
        private BitArray bitSet;

        public override int EncodedSize
        {
            get { return bitSet == null ? 0 : 2; }
        }

        public BitArray Value { get => bitSet; set => bitSet = value; }

        public OcaBitSet16()
        {
            bitSet = new BitArray(16);
        }

        public OcaBitSet16(BitArray bitSet)
        {
            if(bitSet.Length > 16) throw new ArgumentOutOfRangeException("value", "Maximum size of an OcaBitSet16 is 16 bits.");
            this.bitSet = bitSet;
        }

        public OcaBitSet16(ushort bitSet)
        {
            int[] bits = new int[] { bitSet };
            // new BitArray(int[]) yields 32 bits, with the ushort in the low 16 and the rest
            // clear; for example, 5 sets bits 0 and 2.
            this.bitSet = new BitArray(bits);
        }

        public ushort GetValue()
        {
            int[] bits = new int[1];
            // CopyTo places bit 0 in the lowest bit of bits[0]. The cast then drops anything above
            // bit 15.
            bitSet.CopyTo(bits, 0);
            return (ushort)bits[0];
        }

        public override byte[] Encode()
        {
            OcaUInt16 bitSetToEncode = new OcaUInt16(GetValue());
            return bitSetToEncode.Encode();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            OcaUInt16 decodedData = new OcaUInt16();
            decodedData.Decode(data, startIndex);
            int[] bits = new int[] { decodedData.Value };
            bitSet = new BitArray(bits);
        }
    }
}
