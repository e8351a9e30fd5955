/*
 * Identifies a property by a definition level and a property index, both OcaUInt16, serialized
 * DefLevel first. Encode concatenates the two encodings, and Decode makes one bounds check for the
 * whole pair before reading them back at consecutive offsets in the same order.
 */
using System;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaPropertyID : OcaDatatypesBase
    {
        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                // Total of both fields; two 2-byte fields give 4.
                return DefLevel.EncodedSize + PropertyIndex.EncodedSize;
            }
        }
        #endregion
        #region Public Properties

        public OcaUInt16 DefLevel { get; set; }

        public OcaUInt16 PropertyIndex { get; set; }
        #endregion
        #region Constructors

        public OcaPropertyID()
        {
            DefLevel = new OcaUInt16();
            PropertyIndex = new OcaUInt16();
        }

        /// <summary>
        /// Stores the passed instances, so they stay shared with the caller.
        /// </summary>
        public OcaPropertyID(OcaUInt16 defLevel, OcaUInt16 propertyIndex)
        {
            DefLevel = defLevel;
            PropertyIndex = propertyIndex;
        }

        public OcaPropertyID(UInt16 defLevel, UInt16 propertyIndex)
        {
            DefLevel = new OcaUInt16(defLevel);
            PropertyIndex = new OcaUInt16(propertyIndex);
        }
        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            var bytes = new List<Byte>();
            bytes.AddRange(DefLevel.Encode());
            bytes.AddRange(PropertyIndex.Encode());
            return bytes.ToArray();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // With a 4-byte total and startIndex 8, an array of 11 bytes throws and one of 12
            // passes.
            if (startIndex + this.EncodedSize > data.Length)
            {
                var msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", this.EncodedSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            int index = startIndex;
            DefLevel.Decode(data, index);
            // PropertyIndex begins right after DefLevel's encoding.
            index += DefLevel.EncodedSize;
            PropertyIndex.Decode(data, index);
        }
        #endregion
    }
}
