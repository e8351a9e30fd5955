/*
 * Wraps an OcaBitSet16 and renders its low five bits as a comma-separated list of
 * OcaObjectSearchResult field names. Encoding, decoding and the numeric value all go through the
 * wrapped bit set, so the wire form is a single 16-bit number.
 */
using System;
using System.Collections;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaObjectSearchResultFlags : OcaDatatypesBase
    {
        private OcaBitSet16 bitSet;
        
        public override int EncodedSize
        {
            // The size is the wrapped bit set's: 2 bytes while it holds a BitArray.
            get { return bitSet == null ? 0 : bitSet.EncodedSize; }
        }

        /// <summary>
        /// Reads and writes the wrapped bit set's BitArray itself, not a copy.
        /// </summary>
        public BitArray Flags { get => bitSet.Value; set => bitSet.Value = value; }

        public OcaObjectSearchResultFlags()
        {
            bitSet = new OcaBitSet16();
        }

        public OcaObjectSearchResultFlags(OcaBitSet16 flags)
        {
            bitSet = flags;
        }

        /// <summary>
        /// OcaBitSet16's constructor throws ArgumentOutOfRangeException when the array has more
        /// than 16 bits.
        /// </summary>
        public OcaObjectSearchResultFlags(BitArray flags)
        {
            bitSet = new OcaBitSet16(flags);
        }

        public OcaObjectSearchResultFlags(ushort flags)
        {
            // The number is stored through OcaBitSet16, so GetValue returns it unchanged.
            bitSet = new OcaBitSet16(flags);
        }

        public override byte[] Encode()
        {
            return bitSet.Encode();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            bitSet.Decode(data, startIndex);
        }

        public ushort GetValue()
        {
            return bitSet.GetValue();
        }

        public override string ToString()
        {
            var value = GetValue();
            // Bit 0 stands for ONo, bit 1 for ClassIdentification, bit 2 for ContainerPath, bit 3
            // for Role and bit 4 for Label, and names are listed from the lowest set bit up. For
            // example, 0b1_0101, which is 21, has bits 0, 2 and 4 set and gives "ONo,
            // ContainerPath, Label".
            switch (value)
            {
                // A value with no flags set gives "-" rather than an empty string.
                case 0b0000:
                    return "-";
                case 0b0001:
                    return "ONo";
                case 0b0010:
                    return "ClassIdentification";
                case 0b0011:
                    return "ONo, ClassIdentification";
                case 0b0100:
                    return "ContainerPath";
                case 0b0101:
                    return "ONo, ContainerPath";
                case 0b0110:
                    return "ClassIdentification, ContainerPath";
                case 0b0111:
                    return "ONo, ClassIdentification, ContainerPath";

                case 0b1000:
                    return "Role";
                case 0b1001:
                    return "ONo, Role";
                case 0b1010:
                    return "ClassIdentification, Role";
                case 0b1011:
                    return "ONo, ClassIdentification, Role";
                case 0b1100:
                    return "ContainerPath, Role";
                case 0b1101:
                    return "ONo, ContainerPath, Role";
                case 0b1110:
                    return "ClassIdentification, ContainerPath, Role";
                case 0b1111:
                    return "ONo, ClassIdentification, ContainerPath, Role";

                case 0b1_0000:
                    return "Label";
                case 0b1_0001:
                    return "ONo, Label";
                case 0b1_0010:
                    return "ClassIdentification, Label";
                case 0b1_0011:
                    return "ONo, ClassIdentification, Label";
                case 0b1_0100:
                    return "ContainerPath, Label";
                case 0b1_0101:
                    return "ONo, ContainerPath, Label";
                case 0b1_0110:
                    return "ClassIdentification, ContainerPath, Label";
                case 0b1_0111:
                    return "ONo, ClassIdentification, ContainerPath, Label";

                case 0b1_1000:
                    return "Role, Label";
                case 0b1_1001:
                    return "ONo, Role, Label";
                case 0b1_1010:
                    return "ClassIdentification, Role, Label";
                case 0b1_1011:
                    return "ONo, ClassIdentification, Role, Label";
                case 0b1_1100:
                    return "ContainerPath, Role, Label";
                case 0b1_1101:
                    return "ONo, ContainerPath, Role, Label";
                case 0b1_1110:
                    return "ClassIdentification, ContainerPath, Role, Label";
                case 0b1_1111:
                    return "ONo, ClassIdentification, ContainerPath, Role, Label";

                // Any value with a bit above bit 4 set, such as 0b10_0000 (32), matches no case
                // and gives an empty string.
                default:
                    return "";
            }
        }
    }
}
