/*
 * Encodes a list of AES70 values as a 16-bit item count followed by each item's bytes in order.
 * Encode and Decode walk Items in the same order. Decode measures each item after decoding it, so
 * items of different lengths are laid end to end.
 */
using System;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaList<T> : OcaDatatypesBase where T : OcaDatatypesBase
    {
        /// <summary>
        /// The Count getter overwrites this object with Items.Count on every read, so it never has
        /// to be kept in step by hand. The ushort cast means 65536 items would read back as 0.
        /// </summary>
        private OcaUInt16 count;

        public override int EncodedSize
        {
            get
            {
                int size = Count.EncodedSize;

                foreach (T p in Items)
                    size += p.EncodedSize;

                return size;
            }
        }

        /// <summary>
        /// Number of items in the sequence
        /// </summary>
        public OcaUInt16 Count { get { count.Value = (ushort)Items.Count; return count; } private set { count = value; } }

        /// <summary>
        /// Sequence number
        /// </summary>
        public List<T> Items { get; set; }

        /// <summary>
        /// OcaList constructor
        /// </summary>
        public OcaList()
        {
            this.Count = new OcaUInt16();
            this.Items = new List<T>();
        }

        public override byte[] Encode()
        {
            List<byte> buf = new List<byte>();

            buf.AddRange(this.Count.Encode());

            foreach (var item in this.Items)
                buf.AddRange(item.Encode());

            return buf.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            int idx = startIndex;
            OcaUInt16 count = new OcaUInt16();

            count.Decode(data, idx);
            idx += count.EncodedSize;

            this.Items.Clear();
            if (count.Value == 0)
                return;

            for (int i = 0; i < count.Value; i++)
            {
                // Needs T to have a public parameterless constructor.
                T item = (T)Activator.CreateInstance(typeof(T));
                item.Decode(data, idx);
                idx += item.EncodedSize;

                this.Items.Add(item);
            }
        }
    }
}
