/*
 * Event data for a property change: the event, the property's ID, its new value of type T and a
 * change type. Encode writes the event through the base class and then the three property fields.
 * Decode reads PropertyID, the value and the change type starting at startIndex.
 */
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaPropertyChangedEventData<T> : OcaEventData where T : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                var size = base.EncodedSize;
                size += PropertyID.EncodedSize;
                // A null value counts as zero bytes here.
                size += this.PropertyValue == null ? 0 : this.PropertyValue.EncodedSize;
                // The added 1 accounts for the change type, which Encode writes as an OcaEnumItem
                // made from its byte value.
                size += 1;
                return size;
            }
        }

        public OcaPropertyID PropertyID { get; set; }

        public T PropertyValue { get; set; }

        public OcaPropertyChangeType ChangeType { get; set; }

        public OcaPropertyChangedEventData()
        {
            PropertyID = new OcaPropertyID();
            // T needs a public parameterless constructor; otherwise Activator.CreateInstance
            // throws.
            PropertyValue = (T)System.Activator.CreateInstance(typeof(T));
            ChangeType = default(OcaPropertyChangeType);
        }

        public OcaPropertyChangedEventData(OcaEvent evnt, OcaPropertyID propertyID, T propertyValue, OcaPropertyChangeType changeType) : base(evnt)
        {
            PropertyID = propertyID;
            PropertyValue = propertyValue;
            ChangeType = changeType;
        }

        public override byte[] Encode()
        {
            var data = new List<byte>();
            data.AddRange(base.Encode());
            data.AddRange(PropertyID.Encode());
            data.AddRange(PropertyValue.Encode());
            data.AddRange(new OcaEnumItem((byte)ChangeType).Encode());
            return data.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            var index = startIndex;
            PropertyID.Decode(data, index);
            index += PropertyID.EncodedSize;
            PropertyValue.Decode(data, index);
            // The offset moves by the value's size after decoding, so a value of any length is
            // followed correctly by the change type.
            index += PropertyValue.EncodedSize;
            OcaEnumItem changeType = new OcaEnumItem();
            changeType.Decode(data, index);
            index += changeType.EncodedSize;
            ChangeType = (OcaPropertyChangeType)changeType.Value;
        }
    }
}
