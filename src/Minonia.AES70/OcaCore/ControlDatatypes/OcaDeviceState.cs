using System.Collections;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Defines some common states for a device manager.
    /// </summary>
    public class OcaDeviceState : OcaDatatypesBase
    {
        /// <summary>
        /// The single 16-bit set holds every state flag. Encode, Decode and EncodedSize all pass
        /// straight through to it.
        /// </summary>
        private OcaBitSet16 bitSet;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null set counts as zero bytes, so a composite that sums sizes can still ask for
            // the size.
            get { return this.bitSet == null ? 0 : this.bitSet.EncodedSize; }
        }

        /// <summary>
        /// Defines some common states for a device manager.
        /// </summary>
        public BitArray Flags
        {
            get { return this.bitSet.Value; }
            set { this.bitSet.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDeviceState class.
        /// </summary>
        public OcaDeviceState()
        {
            this.bitSet = new OcaBitSet16();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDeviceState class.
        /// </summary>
        public OcaDeviceState(OcaBitSet16 flags)
        {
            // The passed set is kept as given, so Flags reads and writes go to that same object.
            this.bitSet = flags;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDeviceState class.
        /// </summary>
        public OcaDeviceState(BitArray flags)
        {
            this.bitSet = new OcaBitSet16(flags);
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDeviceState class.
        /// </summary>
        public OcaDeviceState(ushort flags)
        {
            this.bitSet = new OcaBitSet16(flags);
        }

        /// <summary>
        /// Serializes this instance of OcaDeviceState to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            return this.bitSet.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaDeviceState from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.bitSet.Decode(data, startIndex);
        }

        /// <summary>
        /// Returns the whole 16-bit word, and ToString switches on it.
        /// </summary>
        public ushort GetValue()
        {
            return this.bitSet.GetValue();
        }

        /// <summary>
        /// Returns a String that represents the current OcaDeviceState.
        /// </summary>
        /// <returns>A String that represents the current OcaDeviceState.</returns>
        public override string ToString()
        {
            // Only the low five bits have names: bit 0 Operational, bit 1 Disabled, bit 2 Error,
            // bit 3 Initializing, bit 4 Updating. Names are joined from the lowest bit up. For
            // example, 13 = 1 + 4 + 8 gives "Operational, Error, Initializing".
            switch (this.GetValue())
            {
                // No flag set prints as a dash rather than an empty string.
                case 0: return "-";
                case 1: return "Operational";
                case 2: return "Disabled";
                case 3: return "Operational, Disabled";
                case 4: return "Error";
                case 5: return "Operational, Error";
                case 6: return "Disabled, Error";
                case 7: return "Operational, Disabled, Error";
                case 8: return "Initializing";
                case 9: return "Operational, Initializing";
                case 10: return "Disabled, Initializing";
                case 11: return "Operational, Disabled, Initializing";
                case 12: return "Error, Initializing";
                case 13: return "Operational, Error, Initializing";
                case 14: return "Disabled, Error, Initializing";
                case 15: return "Operational, Disabled, Error, Initializing";
                case 16: return "Updating";
                case 17: return "Operational, Updating";
                case 18: return "Disabled, Updating";
                case 19: return "Operational, Disabled, Updating";
                case 20: return "Error, Updating";
                case 21: return "Operational, Error, Updating";
                case 22: return "Disabled, Error, Updating";
                case 23: return "Operational, Disabled, Error, Updating";
                case 24: return "Initializing, Updating";
                case 25: return "Operational, Initializing, Updating";
                case 26: return "Disabled, Initializing, Updating";
                case 27: return "Operational, Disabled, Initializing, Updating";
                case 28: return "Error, Initializing, Updating";
                case 29: return "Operational, Error, Initializing, Updating";
                case 30: return "Disabled, Error, Initializing, Updating";
                case 31: return "Operational, Disabled, Error, Initializing, Updating";
                // Any value above 31, meaning any bit from 5 upward is set, prints as an empty
                // string, even if low bits are also set.
                default: return "";
            }
        }
    }
}
