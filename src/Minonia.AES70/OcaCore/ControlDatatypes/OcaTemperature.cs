/*
 * Temperature value that wraps a single OcaFloat32 and passes encoding, decoding and size straight
 * through to it.
 */
namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaTemperature : OcaValueTypeBase
    {
        private OcaFloat32 temperatureValue;

        public override int EncodedSize
        {
            get
            {
                // Only the size is guarded against a null inner value (possible via the OcaFloat32
                // constructor); Value, Encode and Decode would throw on it.
                if (this.temperatureValue == null)
                    return 0;
                return this.temperatureValue.EncodedSize;
            }
        }

        public float Value
        {
            get => temperatureValue.Value;
            set => temperatureValue.Value = value;
        }

        public OcaTemperature()
        {
            temperatureValue = new OcaFloat32();
        }

        /// <summary>
        /// The OcaFloat32 is kept by reference, so changing it later changes this temperature too.
        /// </summary>
        public OcaTemperature(OcaFloat32 value)
        {
            temperatureValue = value;
        }

        public OcaTemperature(float value)
        {
            temperatureValue = new OcaFloat32(value);
        }

        public override byte[] Encode()
        {
            return this.temperatureValue.Encode();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            this.temperatureValue.Decode(data, startIndex);
        }
    }
}
