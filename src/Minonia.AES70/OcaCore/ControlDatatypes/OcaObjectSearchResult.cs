/*
 * Describes one object found by a search: its number, class identification, container path, role
 * and label, serialized in that fixed order. EncodedSize, Encode and Decode list the five fields
 * identically. Decode moves its offset by each field's size after reading it, so fields whose
 * length depends on content, such as the two strings, line up. A change in field order must be
 * made in all three.
 */
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaObjectSearchResult : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                // The sum uses the current field sizes, so it reflects the strings and path as
                // last set or decoded.
                var size = ONo.EncodedSize;
                size += ClassIdentification.EncodedSize;
                size += ContainerPath.EncodedSize;
                size += Role.EncodedSize;
                size += Label.EncodedSize;
                return size;
            }
        }

        public OcaONo ONo { get; set; }

        public OcaClassIdentification ClassIdentification { get; set; }

        public OcaONoPath ContainerPath { get; set; }

        public OcaString Role { get; set; }

        public OcaString Label { get; set; }

        public OcaObjectSearchResult()
        {
            ONo = new OcaONo();
            ClassIdentification = new OcaClassIdentification();
            ContainerPath = new OcaONoPath();
            Role = new OcaString();
            Label = new OcaString();
        }

        /// <summary>
        /// Without a path argument, the container path is a new, empty OcaONoPath, which is still
        /// encoded as part of the result.
        /// </summary>
        public OcaObjectSearchResult(OcaONo oNo, OcaClassIdentification classIdentification, OcaString role, OcaString label)
        {
            ONo = oNo;
            ClassIdentification = classIdentification;
            ContainerPath = new OcaONoPath();
            Role = role;
            Label = label;
        }

        public OcaObjectSearchResult(OcaONo oNo, OcaClassIdentification classIdentification, OcaONoPath containerPath, OcaString role, OcaString label)
        {
            ONo = oNo;
            ClassIdentification = classIdentification;
            ContainerPath = containerPath;
            Role = role;
            Label = label;
        }

        public override byte[] Encode()
        {
            var data = new List<byte>();
            data.AddRange(ONo.Encode());
            data.AddRange(ClassIdentification.Encode());
            data.AddRange(ContainerPath.Encode());
            data.AddRange(Role.Encode());
            data.AddRange(Label.Encode());
            return data.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            var index = startIndex;
            ONo.Decode(data, index);
            index += ONo.EncodedSize;
            ClassIdentification.Decode(data, index);
            index += ClassIdentification.EncodedSize;
            ContainerPath.Decode(data, index);
            index += ContainerPath.EncodedSize;
            Role.Decode(data, index);
            index += Role.EncodedSize;
            // Label comes last, so no offset is needed after it.
            Label.Decode(data, index);
        }
    }
}
