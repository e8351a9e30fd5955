/*
 * Holds one 16-bit enumeration value as an OcaUInt16 and delegates its size, encoding and decoding
 * to that integer. Decode checks the buffer length against the item's encoded size before reading,
 * so a short buffer is reported as an ArgumentOutOfRangeException naming startIndex.
 */
using Minonia.Utilities;
using System;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaEnumItem16 : OcaDatatypesBase
    {
        #region Private Fields

        private OcaUInt16 Item;
        #endregion
        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                // Reports size 0 when the constructor taking an OcaUInt16 was given null.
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

        public UInt16 Value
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

        public OcaEnumItem16()
        {
            Item = new OcaUInt16();
        }

        /// <summary>
        /// Stores the passed instance, so it is shared with the caller.
        /// </summary>
        public OcaEnumItem16(OcaUInt16 value)
        {
            Item = value;
        }

        public OcaEnumItem16(UInt16 item)
        {
            Item = new OcaUInt16(item);
        }
        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            return Item.Encode();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // With a 2-byte item and startIndex 4, data needs at least 6 elements; a 5-byte array
            // throws.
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
