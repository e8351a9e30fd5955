/*
 * Identifies an event by a definition level and an index, each an OcaUInt16, and serializes them
 * back to back with DefLevel first. Encode concatenates the two encodings, Decode reads them at
 * consecutive offsets in the same order, and EncodedSize is the sum of both, so all three must
 * change together if a field is added.
 */
using System;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaEventID : OcaDatatypesBase
    {
        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                // Summed from the current fields, so it follows whatever instances the setters
                // installed.
                int EventIDSize = 0;
                EventIDSize += DefLevel.EncodedSize;
                EventIDSize += EventIndex.EncodedSize;
                return EventIDSize;
            }
        }
        #endregion
        #region Public Properties

        public OcaUInt16 DefLevel { get; set; }
        
        public OcaUInt16 EventIndex { get; set; }
        #endregion
        #region Constructors

        public OcaEventID()
        {
            DefLevel = new OcaUInt16();
            EventIndex = new OcaUInt16();
        }

        public OcaEventID(OcaUInt16 defLevel, OcaUInt16 eventIndex)
        {
            DefLevel = defLevel;
            EventIndex = eventIndex;
        }

        public OcaEventID(UInt16 defLevel, UInt16 eventIndex)
        {
            DefLevel = new OcaUInt16(defLevel);
            EventIndex = new OcaUInt16(eventIndex);
        }
        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            var bytes = new List<Byte>();
            bytes.AddRange(DefLevel.Encode());
            bytes.AddRange(EventIndex.Encode());
            return bytes.ToArray();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // Checks the whole two-field length up front: with 2-byte fields and startIndex 3,
            // data needs 7 bytes.
            if (startIndex + this.EncodedSize > data.Length)
            {
                var msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", this.EncodedSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            int index = startIndex;
            DefLevel.Decode(data, index);
            // Advances past DefLevel by its own encoded size so EventIndex is read right after it.
            index += DefLevel.EncodedSize;
            EventIndex.Decode(data, index);
        }

        public override string ToString()
        {
            return string.Format("[DefLevel:{0}, Index:{1}]", DefLevel.Value, EventIndex);
        }
        #endregion
        #region Private Methods

        #endregion


    }
}
