/*
 * Wraps a 32-bit object number in an OcaUInt32 and forwards size, encoding and decoding to it.
 * Equality, hashing and ToString all use the numeric value, so two instances holding the same
 * number match and print alike.
 */
using Minonia.Utilities;
using System;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaONo : OcaDatatypesBase
    {
        #region Private Fields

        private OcaUInt32 ONo;
        #endregion
        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                // Returns 0 when the OcaUInt32 constructor was given null.
                if (ONo == null)
                {
                    return 0;
                }
                else
                {
                    return ONo.EncodedSize;
                }
            }
        }
       
        #endregion
        #region Public Properties

        public UInt32 Value
        {
            get
            {
                return ONo.Value;
            }
            set
            {
                ONo.Value = value;
            }
        }
        #endregion
        #region Constructors

        public OcaONo()
        {
            ONo = new OcaUInt32();
        }

        /// <summary>
        /// Shares the given OcaUInt32 instead of copying it.
        /// </summary>
        public OcaONo(OcaUInt32 oNo)
        {
            ONo = oNo;
        }

        public OcaONo(UInt32 oNo)
        {
            ONo = new OcaUInt32(oNo);
        }
        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            return ONo.Encode();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // No bounds check here; containers such as OcaLibVolIdentifier check the buffer before
            // calling this.
            ONo.Decode(data, startIndex);
        }

        public override bool Equals(object obj)
        {
            OcaONo oNoObj = obj as OcaONo;
            if (oNoObj == null)
                return false; 
            if (ONo.Value != oNoObj.Value)
                return false; 

            return true;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            // For object number 4096 the hash is 391 plus that number's hash code; Equals uses the
            // same value.
            hash = hash * 23 + ONo.Value.GetHashCode(); 
            return hash;
        }

        public override string ToString()
        {
            return ONo.Value.ToString();
        }

        #endregion

    }
}
