using System;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// The OrganizationID OCA datatype is used to identify any organization that has been assigned an
    /// OUI (Organizationally Unique Identifier) as discussed in Clauses 5.3.3, 5.4.2.1, and Annex 2.E.4 of
    /// IEEE Std 802-2001.
    /// </summary>
    public class OcaOrganizationID : OcaDatatypesBase
    {
        #region inherited Properties

        public override int EncodedSize => Value.EncodedSize;

        #endregion
        #region Public Properties

        /// <summary>
        /// The 3-octet OUI value assigned to the organization
        /// </summary>
        public OcaBlobFixedLen Value { get; set; }

        #endregion
        #region Constructors

        /// <summary>
        /// A new identifier starts with a fixed 3-byte blob, which sets the encoded size to 3
        /// bytes.
        /// </summary>
        public OcaOrganizationID()
        {
            Value = new OcaBlobFixedLen(3);
        }

        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            return Value.Encode();
        }

        /// <summary>
        /// Reads exactly the blob's fixed length from the starting offset.
        /// </summary>
        public override void Decode(Byte[] data, Int32 startIndex)
        {
            Value.Decode(data, startIndex);
        }
        #endregion
        #region Private Methods

        #endregion
    }
}
