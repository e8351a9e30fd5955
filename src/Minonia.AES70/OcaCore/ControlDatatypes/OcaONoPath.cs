/*
 * Represents a path of object numbers as an OcaList of OcaONo and delegates size, encoding,
 * decoding and text form to that list.
 */
using System;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaONoPath : OcaDatatypesBase
    {
        #region inherited Properties

        public override int EncodedSize
        { get => this.Value.EncodedSize; }

        #endregion
        #region Public Properties

        public OcaList<OcaONo> Value { get; set; }
        #endregion
        #region Constructors

        /// <summary>
        /// Starts with an empty list, and Decode is then invoked on that list.
        /// </summary>
        public OcaONoPath()
        {
            Value = new OcaList<OcaONo>();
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

        public override string ToString()
        {
            // The text form comes from the list's own ToString.
            return Value.ToString();
        }
        #endregion
        #region Private Methods

        #endregion
    }
}
