/*
 * Wraps an OcaBitSet16 as a mask of parameter flags and forwards size, encoding and decoding to
 * it. The flags are read and written as a BitArray through Pars, and GetValue returns the bit
 * set's own UInt16 form.
 */
using Minonia.Utilities;
using System;
using System.Collections;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaParameterMask : OcaDatatypesBase
    {
        #region Private Fields

        private OcaBitSet16 bitSet;
        #endregion
        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                // A null bit set, possible only through the OcaBitSet16 constructor, reports size
                // 0.
                if (bitSet == null)
                {
                    return 0;
                }
                else
                {
                    return bitSet.EncodedSize;
                }
            }
        }
       
        #endregion
        #region Public Properties

        /// <summary>
        /// Passes straight through to the bit set's Value property.
        /// </summary>
        public BitArray Pars
        {
            get
            {
                return bitSet.Value;
            }
            set
            {
                bitSet.Value = value;
            }
        }
        #endregion
        #region Constructors

        public OcaParameterMask()
        {
            bitSet = new OcaBitSet16();
        }

        public OcaParameterMask(OcaBitSet16 pars)
        {
            bitSet = pars;
        }

        public OcaParameterMask(BitArray pars)
        {
            bitSet = new OcaBitSet16(pars);
        }

        /// <summary>
        /// Builds the bit set from a 16-bit number.
        /// </summary>
        public OcaParameterMask(UInt16 pars)
        {
            bitSet = new OcaBitSet16(pars);
        }
        #endregion
        #region Public Methods

        public UInt16 GetValue()
        {
            return bitSet.GetValue();
        }
        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            return bitSet.Encode();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // No length check here; the bit set's Decode reads at startIndex.
            bitSet.Decode(data, startIndex);
        }

       

        #endregion

        #region Private Methods

        #endregion


    }
}
