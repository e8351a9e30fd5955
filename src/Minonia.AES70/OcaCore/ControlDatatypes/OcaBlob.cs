/*
 * Holds an OCA blob as a 16-bit byte count followed by that many raw bytes. Setting Data keeps
 * DataSize equal to the array length, with null counted as zero. Decode reads the count first and
 * then copies exactly that many bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaBlob : OcaDatatypesBase
    {
        private byte[] data;

        public OcaUInt16 DataSize { get; private set; }
        /// <summary>
        /// The size is the length prefix plus the payload, so an empty blob still takes the
        /// prefix's bytes.
        /// </summary>
        public override int EncodedSize => Data == null ? DataSize.EncodedSize : DataSize.EncodedSize + Data.Length;

        public byte[] Data
        {
            get =>
                data;
            set
            {
                data = value;
                if (DataSize == null) DataSize = new OcaUInt16();
                // Data and DataSize stay in step: 5 bytes give a size of 5.
                DataSize.Value = data == null ? (ushort)0 : (ushort)data.Length;
            }
        }

        public OcaBlob()
        {
            DataSize = new OcaUInt16(0);
        }

        public OcaBlob(byte[] data)
        {
            Data = data;
        }


        public override byte[] Encode()
        {
            var buf = new List<byte>();
            buf.AddRange(DataSize.Encode());
            // The payload is written only when both the count is positive and an array is present.
            if (DataSize.Value > 0 && Data != null) buf.AddRange(Data);
            return buf.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            DataSize = new OcaUInt16();
            DataSize.Decode(data, startIndex);
            // A zero size reads no payload and leaves Data empty.
            if (DataSize.Value == 0) { Data = null; return; }
            var offset = startIndex + DataSize.EncodedSize;
            // The declared size is checked against what remains after the prefix, so a size of 300
            // with 100 bytes left throws.
            if (offset < 0 || offset > data.Length || DataSize.Value > data.Length - offset)
                throw new ArgumentException("Buffer is shorter than the encoded blob length.", nameof(data));
            // Going through the setter sets DataSize again, to the same count that was just read.
            Data = Utilities.Codec.ToByteArray(data, offset, DataSize.Value);
        }

    }
}
