/*
 * Combines an object number with a class identification and serializes them in that order. Decode
 * checks the buffer against the size of a freshly built empty identification. It then decodes ONo
 * and uses ONo's size to find where ClassIdentification begins, so the class identification's
 * length comes from its own decoding.
 */
using System;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaObjectIdentification : OcaDatatypesBase
    {
        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                // Recomputed on each read from the current parts.
                var eventDataSize = 0;
                eventDataSize += ONo.EncodedSize;
                eventDataSize += ClassIdentification.EncodedSize;
                return eventDataSize;
            }
        }

        #endregion
        #region Public Properties

        public OcaONo ONo { get; set; }

        public OcaClassIdentification ClassIdentification { get; set; }

        #endregion
        #region Constructors

        public OcaObjectIdentification()
        {
            ONo = new OcaONo();
            ClassIdentification = new OcaClassIdentification();
        }

        /// <summary>
        /// Keeps the given instances; neither is copied.
        /// </summary>
        public OcaObjectIdentification(OcaONo oNo, OcaClassIdentification classIdentification)
        {
            this.ONo = oNo;
            this.ClassIdentification = classIdentification;
        }

        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            var bytes = new List<Byte>();
            bytes.AddRange(ONo.Encode());
            bytes.AddRange(ClassIdentification.Encode());
            return bytes.ToArray();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // The bounds check uses the size of an empty identification, not that of the current
            // contents, which decoding replaces.
            var minimumSize = new OcaObjectIdentification().EncodedSize;
            // The check only guarantees room for the empty form; longer contents are left to
            // ClassIdentification's Decode.
            if (startIndex + minimumSize > data.Length)
            {
                var msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", minimumSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            int index = startIndex;
            ONo.Decode(data, index);
            // ONo's size, taken after it is decoded, marks the start of ClassIdentification.
            index += ONo.EncodedSize;
            ClassIdentification.Decode(data, index);
        }

        #endregion
        #region Private Methods

        #endregion
    }
}
