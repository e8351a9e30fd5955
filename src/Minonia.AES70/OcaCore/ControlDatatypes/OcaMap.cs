/*
 * Serializes a dictionary of OCA values as a 16-bit entry count followed by each key and its value
 * in turn. Count's getter refreshes the stored count object from Items.Count on each read. Decode
 * reads the count and then builds each key and value with Activator, so K and V need public
 * parameterless constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaMap<K,V> : OcaDatatypesBase where K : OcaDatatypesBase where V : OcaDatatypesBase
    {
        private OcaUInt16 count;
        public override int EncodedSize
        {
            get
            {
                var size = Count.EncodedSize;
                // Entries are visited in the dictionary's enumeration order, the same order Encode
                // writes them.
                foreach (var key in Items.Keys)
                {
                    size += key.EncodedSize;
                    size += Items[key].EncodedSize;
                }
                return size;
            }
        }
        public OcaUInt16 Count
        {
            get { count.Value = (ushort)Items.Count; return count; }
            private set { count = value; }
        }
        public Dictionary<K,V> Items { get; set; }
        public OcaMap()
        {
            Count = new OcaUInt16();
            Items = new Dictionary<K,V>();
        }
        public override byte[] Encode()
        {
            // An empty map encodes as a zero count; only a missing Items is refused.
            if (Items == null) throw new ArgumentNullException("Items", "cannot be null.");
            var data = new List<byte>();
            data.AddRange(Count.Encode());
            foreach (var key in Items.Keys)
            {
                data.AddRange(key.Encode());
                data.AddRange(Items[key].Encode());
            }
            return data.ToArray();
        }
        public override void Decode(byte[] data, int startIndex)
        {
            var index = startIndex;
            var count = new OcaUInt16();
            count.Decode(data, index);
            index += count.EncodedSize;
            // Clearing first means a decoded count of zero leaves an empty map.
            Items.Clear();
            if (count.Value == 0) return;
            for (int i = 0; i < count.Value; i++)
            {
                var key = (K)Activator.CreateInstance(typeof(K));
                var value = (V)Activator.CreateInstance(typeof(V));
                key.Decode(data, index);
                // The offset advances by each key's and value's size after it is decoded, which
                // lines up entries of varying length.
                index += key.EncodedSize;
                value.Decode(data, index);
                index += value.EncodedSize;
                // Dictionary.Add throws ArgumentException if an equal key was already decoded.
                Items.Add(key, value); 
            }
        }
    }
}
