/*
 * Wraps an OcaEvent, and its size, Encode and Decode all delegate to Event, so the wire form is
 * the event alone. OcaPropertyChangedEventData appends its own fields after base.Encode().
 */
namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaEventData : OcaDatatypesBase
    {
        public override int EncodedSize => Event.EncodedSize;

        public OcaEvent Event { get; set; }

        public byte[] RawData { get; set; }

        public OcaEventData() {
            Event = new OcaEvent();
        }

        public OcaEventData(OcaEvent evnt)
        {
            Event = evnt;
        }

        public OcaEventData(OcaEvent evnt, byte[] rawData)
        {
            Event = evnt;
            RawData = rawData;
        }

        public override byte[] Encode()
        {
            return Event.Encode();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            Event.Decode(data, startIndex);
        }
    }
}
