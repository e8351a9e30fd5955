/*
 * Represents a path of names as a list of OcaString and hands size, encoding and decoding entirely
 * to that list, so its wire form is the list's.
 */
using System;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaNamePath : OcaDatatypesBase
    {
        #region inherited Properties

        public override int EncodedSize
        { get => this.Value.EncodedSize; }

        #endregion
        #region Public Properties

        public OcaList<OcaString> Value { get; set; }
        #endregion
        #region Constructors

        /// <summary>
        /// Starts with an empty list, and Decode is called on this same list object.
        /// </summary>
        public OcaNamePath()
        {
            Value = new OcaList<OcaString>();
        }


        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            return Value.Encode();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            Value.Decode(data, startIndex);
        }

       
        #endregion
        #region Private Methods

        #endregion
    }
}
