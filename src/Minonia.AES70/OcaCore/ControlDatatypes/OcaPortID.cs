/*
 * Identifies a port by a mode, held in an enumeration item built from a byte, and a 16-bit index,
 * encoded mode first. The Mode and Index properties read and write the private field objects,
 * which Encode and Decode use directly.
 */
using System.Collections.Generic;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaPortID : OcaDatatypesBase
    {
        private OcaEnumItem mode;
        private OcaUInt16 index;

        public override int EncodedSize
        {
            get
            {
                var size = 0;
                size += mode.EncodedSize;
                size += index.EncodedSize;
                return size;
            }
        }

        /// <summary>
        /// Mode casts the enumeration to and from the byte kept in the item, so each OcaPortMode
        /// value must fit in a byte.
        /// </summary>
        public OcaPortMode Mode { get => (OcaPortMode)mode.Value; set => mode.Value = (byte)value; }

        public ushort Index { get => index.Value; set => index.Value = value; }

        public OcaPortID()
        {
            mode = new OcaEnumItem();
            index = new OcaUInt16();
        }

        /// <summary>
        /// The index object is kept as passed, while the mode is wrapped in a new OcaEnumItem.
        /// </summary>
        public OcaPortID(OcaPortMode mode, OcaUInt16 index)
        {
            this.mode = new OcaEnumItem((byte)mode);
            this.index = index;
        }

        public OcaPortID(OcaPortMode mode, ushort index)
        {
            this.mode = new OcaEnumItem((byte)mode);
            this.index = new OcaUInt16(index);
        }

        public override byte[] Encode()
        {
            var data = new List<byte>();
            data.AddRange(mode.Encode());
            data.AddRange(index.Encode());
            return data.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            if (startIndex + EncodedSize > data.Length)
            {
                var msg = $"Data array is too small to read a {EncodedSize}-byte value at offset {startIndex}.";
                throw new System.ArgumentOutOfRangeException("startIndex", msg);
            }
            // This local shadows the index field, which is why the second decode goes through
            // this.index.
            var index = startIndex;
            mode.Decode(data, index);
            index += mode.EncodedSize;
            this.index.Decode(data, index);
        }

        public override string ToString()
        {
            return $"[Mode{Mode.GetDescription()}, Index:{Index}]";
        }
    }
}
