/*
 * Count is refreshed from Items.Count on every read, so Encode and EncodedSize reflect the list as
 * it stands. Decode clears Items and fills it with new instances of T.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of value types encoded as a 16-bit item count followed by the items in order. An empty
    /// list encodes as just the two count bytes.
    /// </summary>
    public class OcaValueList<T> : OcaValueTypeBase where T : OcaValueTypeBase
    {
        private OcaUInt16 count;
        public override int EncodedSize
        {
            get
            {
                // Starts from the two count bytes and adds each item's reported size.
                var size = Count.EncodedSize;
                foreach (var item in Items)
                {
                    size += item.EncodedSize;
                }
                return size;
            }
        }
        public OcaUInt16 Count
        {
            get { count.Value = (ushort)Items.Count; return count; }
            private set { count = value; }
        }
        public List<T> Items { get; set; }
        public OcaValueList()
        {
            Count = new OcaUInt16();
            Items = new List<T>();
        }
        public override byte[] Encode()
        {
            var data = new List<byte>();
            data.AddRange(Count.Encode());
            foreach (var item in Items)
            {
                data.AddRange(item.Encode());
            }
            return data.ToArray();
        }
        public override void Decode(byte[] data, int startIndex)
        {
            var index = startIndex;
            var count = new OcaUInt16();
            count.Decode(data, index);
            index += count.EncodedSize;
            Items.Clear();
            if (count.Value == 0) return;
            for(int i = 0; i < count.Value; i++)
            {
                // Each item is built by Activator, so T needs a public parameterless constructor.
                var item = (T)Activator.CreateInstance(typeof(T));
                item.Decode(data, index);
                // The offset moves after each decode by that item's size. For example, with
                // OcaUInt8 items and a count of 3, the items sit at startIndex+2, +3 and +4.
                index += item.EncodedSize;
                Items.Add(item); 
            }
        }
    }
}
