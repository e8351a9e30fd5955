/*
 * Identifies an event by its emitter's object number plus an event ID, encoded in that order.
 * Decode writes into the existing EmitterONo and EventID objects rather than replacing them.
 */
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaEvent : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                var size = 0;
                size += EmitterONo.EncodedSize;
                size += EventID.EncodedSize;
                return size;
            }
        }
        public OcaONo EmitterONo { get; set; }

        public OcaEventID EventID { get; set; }

        public OcaEvent()
        {
            EmitterONo = new OcaONo();
            EventID = new OcaEventID();
        }

        public OcaEvent(OcaONo emitterONo, OcaEventID eventID)
        {
            EmitterONo = emitterONo;
            EventID = eventID;
        }

        public override byte[] Encode()
        {
            var data = new List<byte>();
            data.AddRange(EmitterONo.Encode());
            data.AddRange(EventID.Encode());
            return data.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // The bounds check adds the two fields' sizes, as they stand before decoding, to
            // startIndex.
            if (startIndex + EncodedSize > data.Length)
            {
                var msg = $"Data array is too small to read a {EncodedSize}-byte value at offset {startIndex}.";
                throw new System.ArgumentOutOfRangeException("startIndex", msg);
            }
            var index = startIndex;
            EmitterONo.Decode(data, index);
            // The event ID starts right after the bytes the emitter number just consumed.
            index += EmitterONo.EncodedSize;
            EventID.Decode(data, index);
        }

        public override string ToString()
        {
            // Shows the emitter's raw number next to the event ID's own string form.
            return $"EmitterONo:{EmitterONo.Value}, EventID:{EventID}";
        }
    }
}
