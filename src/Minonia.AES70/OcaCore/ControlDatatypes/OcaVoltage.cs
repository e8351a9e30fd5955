/*
 * Voltage value that wraps a single OcaFloat32 and passes encoding, decoding and size straight
 * through to it.
 */
namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaVoltage : OcaValueTypeBase
    {
        private OcaFloat32 voltageValue;

        public override int EncodedSize
        {
            get
            {
                // A null inner value (possible via the OcaFloat32 constructor) yields size 0 here,
                // but Value, Encode and Decode would throw on it.
                if (this.voltageValue == null)
                    return 0;
                return this.voltageValue.EncodedSize;
            }
        }

        public float Value
        {
            get => voltageValue.Value;
            set => voltageValue.Value = value;
        }

        public OcaVoltage()
        {
            voltageValue = new OcaFloat32();
        }

        /// <summary>
        /// The passed OcaFloat32 is shared rather than copied, so later edits to it show up in this
        /// voltage.
        /// </summary>
        public OcaVoltage(OcaFloat32 value)
        {
            voltageValue = value;
        }

        public OcaVoltage(float value)
        {
            voltageValue = new OcaFloat32(value);
        }

        public override byte[] Encode()
        {
            return this.voltageValue.Encode();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            this.voltageValue.Decode(data, startIndex);
        }
    }
}
