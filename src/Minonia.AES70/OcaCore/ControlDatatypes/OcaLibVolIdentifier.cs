/*
 * Defines a 32-bit library volume identifier and a composite identifier made of a library object
 * number and such an ID. OcaLibVolID wraps one OcaUInt32, forwarding size, encoding and decoding
 * and comparing by value, while OcaLibVolIdentifier writes Library then ID and decodes them in
 * that order after checking the buffer length. The composite's ToString reaches through to the
 * inner numbers, so both the object number and the volume ID print as plain integers.
 */
using Minonia.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaLibVolID : OcaDatatypesBase
    {
        #region Private Fields

        private OcaUInt32 VolId;

        #endregion
        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                // A null VolId, possible only when null is passed to the OcaUInt32 constructor,
                // reports size 0.
                if (VolId == null)
                {
                    return 0;
                }
                else
                {
                    return VolId.EncodedSize;
                }
            }
        }
        #endregion
        #region Public Properties

        public UInt32 Value
        {
            get
            {
                return VolId.Value;
            }
            set
            {
                VolId.Value = value;
            }
        }
        #endregion
        #region Constructors

        public OcaLibVolID()
        {
            VolId = new OcaUInt32();
        }

        public OcaLibVolID(OcaUInt32 volId)
        {
            // Stores the caller's instance, so changes via Value affect it too.
            VolId = volId;
        }

        public OcaLibVolID(UInt32 volId)
        {
            VolId = new OcaUInt32(volId);
        }


        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            return VolId.Encode();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // Has no length check here; the composite OcaLibVolIdentifier checks the buffer before
            // calling it.
            VolId.Decode(data, startIndex);
        }

        /// <summary>
        /// Two IDs are equal when their 32-bit values match; anything that is not an OcaLibVolID,
        /// including null, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            OcaLibVolID oNoObj = obj as OcaLibVolID;
            if (oNoObj == null)
                return false;
            if (VolId.Value != oNoObj.Value)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            // For value 7 the hash is 391 plus 7's hash code, which agrees with Equals because
            // both look only at the value.
            hash = hash * 23 + VolId.Value.GetHashCode();
            return hash;
        }

        #endregion
        #region Private Methods

        #endregion
    }
    public class OcaLibVolIdentifier : OcaDatatypesBase
    {
        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                var eventDataSize = 0;
                eventDataSize += Library.EncodedSize;
                eventDataSize += ID.EncodedSize;
                return eventDataSize;
            }
        }

        #endregion
        #region Public Properties

        public OcaONo Library { get; set; }

        public OcaLibVolID ID { get; set; }

        #endregion
        #region Constructors

        public OcaLibVolIdentifier()
        {
            Library = new OcaONo();
            ID = new OcaLibVolID();
        }

        public OcaLibVolIdentifier(OcaONo library, OcaLibVolID id)
        {
            this.Library = library;
            this.ID = id;
        }

        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            var bytes = new List<Byte>();
            bytes.AddRange(Library.Encode());
            bytes.AddRange(ID.Encode());
            return bytes.ToArray();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // With a 4-byte object number, a 4-byte ID and startIndex 2, data must hold at least
            // 10 bytes.
            if (startIndex + this.EncodedSize > data.Length)
            {
                var msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", this.EncodedSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            int index = startIndex;
            Library.Decode(data, index);
            // Library's size, read after it is decoded, gives the offset of ID.
            index += Library.EncodedSize;
            ID.Decode(data, index);
            index += ID.EncodedSize;
        }

        public override string ToString()
        {
            return string.Format("Library:{0}, ID:{1}", Library.Value, ID.Value); 
        }
        #endregion
    }
}
