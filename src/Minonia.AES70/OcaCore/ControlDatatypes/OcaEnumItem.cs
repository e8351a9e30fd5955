/*
 * Holds one enumeration value as an OcaUInt8 and delegates its size, encoding and decoding to that
 * integer. Value reads and writes the wrapped byte directly, and Decode checks that the buffer can
 * hold the item before reading into it.
 */
using Minonia.Utilities;
using System;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaEnumItem : OcaDatatypesBase
    {
        #region Private Fields

        private OcaUInt8 Item;
        #endregion
        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                // A null item, reachable only by passing null to the OcaUInt8 constructor, reports
                // size 0.
                if (Item == null)
                {
                    return 0;
                }
                else
                {
                    return Item.EncodedSize;
                }
            }
        }
       
        #endregion
        #region Public Properties

        public Byte Value
        {
            get
            {
                return Item.Value;
            }
            set
            {
                Item.Value = value;
            }
        }
        #endregion
        #region Constructors

        public OcaEnumItem()
        {
            Item = new OcaUInt8();
        }

        /// <summary>
        /// Keeps the given OcaUInt8 rather than a copy.
        /// </summary>
        public OcaEnumItem(OcaUInt8 value)
        {
            Item = value;
        }

        public OcaEnumItem(Byte item)
        {
            Item = new OcaUInt8(item);
        }
        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            return Item.Encode();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // Rejects offsets too close to the end: with a 1-byte item and startIndex 9, data must
            // hold at least 10 bytes.
            if (startIndex + this.EncodedSize > data.Length)
            {
                var msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", this.EncodedSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            Item.Decode(data, startIndex);
        }
        #endregion

        #region Private Methods

        #endregion
    }
}
