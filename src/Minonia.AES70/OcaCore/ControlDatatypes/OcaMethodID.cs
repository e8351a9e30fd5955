/*
 * Identifies a method by a definition level and a method index, both OcaUInt16, serialized
 * DefLevel first. The constructor taking OcaUInt16 instances stores them as given, while the
 * others create new wrappers, and Decode fills the existing wrappers in place in the same order
 * Encode writes them.
 */
using System;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaMethodID : OcaDatatypesBase
    {
        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                // With two 2-byte fields this is 4.
                return DefLevel.EncodedSize + MethodIndex.EncodedSize;
            }
        }
        #endregion
        #region Public Properties

        public OcaUInt16 DefLevel { get; set; }

        public OcaUInt16 MethodIndex { get; set; }
        #endregion
        #region Constructors

        public OcaMethodID()
        {
            DefLevel = new OcaUInt16();
            MethodIndex = new OcaUInt16();
        }

        public OcaMethodID(OcaUInt16 defLevel, OcaUInt16 methodIndex)
        {
            DefLevel = defLevel;
            MethodIndex = methodIndex;
        }

        public OcaMethodID(UInt16 defLevel, UInt16 methodIndex)
        {
            DefLevel = new OcaUInt16(defLevel);
            MethodIndex = new OcaUInt16(methodIndex);
        }
        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            var bytes = new List<Byte>();
            bytes.AddRange(DefLevel.Encode());
            bytes.AddRange(MethodIndex.Encode());
            return bytes.ToArray();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // For startIndex 6 and a 4-byte total, data must have at least 10 bytes or Decode
            // throws before touching either field.
            if (startIndex + this.EncodedSize > data.Length)
            {
                var msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", this.EncodedSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            int index = startIndex;
            DefLevel.Decode(data, index);
            // MethodIndex starts where DefLevel's encoding ends.
            index += DefLevel.EncodedSize;
            MethodIndex.Decode(data, index);
        }

        public override string ToString()
        {
            // DefLevel is printed by its numeric Value, MethodIndex through its own ToString.
            return string.Format("[DefLevel:{0}, Index:{1}]", DefLevel.Value, MethodIndex);
        }
        #endregion
        #region Private Methods

        #endregion


    }
}
