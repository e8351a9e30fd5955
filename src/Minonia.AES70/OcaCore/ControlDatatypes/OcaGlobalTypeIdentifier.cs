/*
 * Pairs an organization identifier with a 32-bit ID and serializes them as Authority followed by
 * ID. Decode reads Authority first, then reads ID at the offset just past Authority's encoded
 * size, mirroring the order Encode writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaGlobalTypeIdentifier : OcaDatatypesBase
    {
        #region inherited Properties

        /// <summary>
        /// The sum of both parts; with a 3-byte Authority and a 4-byte ID this is 7.
        /// </summary>
        public override int EncodedSize => Authority.EncodedSize + ID.EncodedSize;

        #endregion
        #region Public Properties

        public OcaOrganizationID Authority { get; set; }

        public OcaUInt32 ID { get; set; }

        #endregion
        #region Constructors

        public OcaGlobalTypeIdentifier()
        {
            Authority = new OcaOrganizationID();
            ID = new OcaUInt32();
        }

        public OcaGlobalTypeIdentifier(OcaOrganizationID authority, OcaUInt32 id)
        {
            Authority = authority;
            ID = id;
        }

        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            var bytes = new List<Byte>();
            bytes.AddRange(Authority.Encode());
            bytes.AddRange(ID.Encode());
            return bytes.ToArray();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            int index = startIndex;
            Authority.Decode(data, index);
            index += Authority.EncodedSize;
            ID.Decode(data, index);
        }

        public override string ToString()
        {
            // Writes Authority's Value and the ID's Value, so an ID of 42 appears as "ID:42" after
            // the authority.
            return string.Format("Authority:{0}, ID:{1}", Authority.Value, ID.Value); 
        }
        #endregion
        #region Private Methods

        #endregion
    }
}
