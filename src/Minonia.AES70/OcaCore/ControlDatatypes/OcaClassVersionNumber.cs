/*
 * Wraps a single OcaUInt16 as a class version number and forwards sizing, encoding and decoding to
 * it, so its wire form is exactly that of the wrapped integer. Equality and hashing compare only
 * the numeric value, which lets two separately decoded instances match in dictionaries and
 * comparisons.
 */
using Minonia.Utilities;
using System;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaClassVersionNumber : OcaDatatypesBase
    {
        #region Private Fields

        private OcaUInt16 version;

        #endregion

        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                // The wrapped value can be null only when null is passed to the OcaUInt16
                // constructor; in that case the size is reported as 0 instead of throwing.
                if (version == null)
                {
                    return 0;
                }
                else
                {
                    return version.EncodedSize;
                }
            }
        }
        #endregion
        #region Public Properties

        public UInt16 Value
        {
            get
            {
                return version.Value;
            }
            set
            {
                version.Value = value;
            }
        }
        #endregion
        #region Constructors

        public OcaClassVersionNumber()
        {
            version = new OcaUInt16();
        }

        public OcaClassVersionNumber(UInt16 versionNumber)
        {
            version = new OcaUInt16(versionNumber);
        }

        /// <summary>
        /// Stores the given instance itself, so later changes through Value also show in the
        /// caller's object.
        /// </summary>
        public OcaClassVersionNumber(OcaUInt16 versionNumber)
        {
            version = versionNumber;
        }

        #endregion

        #region inherited Methods

        public override byte[] Encode()
        {
            return version.Encode();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            version.Decode(data, startIndex);
        }

        public override bool Equals(object obj)
        {
            OcaClassVersionNumber versionObj = obj as OcaClassVersionNumber;
            if (versionObj == null)
                return false; 
            if (version.Value != versionObj.Value)
                return false; 

            return true;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            // Seeds with 17 and multiplies by 23 so equal values hash alike; a value v yields 391
            // plus v's hash code.
            hash = hash * 23 + version.Value.GetHashCode(); 
            return hash;
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }

        #endregion

        #region Private Methods

        #endregion


    }
}
