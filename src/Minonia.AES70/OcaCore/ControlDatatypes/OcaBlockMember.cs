/*
 * Pairs an object identification with a container object number and serializes them back to back,
 * identification first. Encode, Decode and EncodedSize all walk the two fields in that same order,
 * so a change to one of them must be matched in the others.
 */
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaBlockMember : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                // The total is the sum of both parts, so it follows whatever size the current
                // MemberObjectIdentification reports.
                var size = 0;
                size += MemberObjectIdentification.EncodedSize;
                size += ContainerObjectNumber.EncodedSize;
                return size;
            }
        }

        public OcaObjectIdentification MemberObjectIdentification { get; set; }
        public OcaONo ContainerObjectNumber { get; set; }

        public OcaBlockMember()
        {
            // These defaults give Decode objects to fill in place; Decode never replaces them.
            MemberObjectIdentification = new OcaObjectIdentification();
            ContainerObjectNumber = new OcaONo();
        }

        public OcaBlockMember(OcaObjectIdentification memberObjectIdentification, OcaONo containerObjectNumber)
        {
            MemberObjectIdentification = memberObjectIdentification;
            ContainerObjectNumber = containerObjectNumber;
        }

        public override byte[] Encode()
        {
            var data = new List<byte>();
            data.AddRange(MemberObjectIdentification.Encode());
            data.AddRange(ContainerObjectNumber.Encode());
            return data.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // The size check uses the size of an empty member, not that of the previous contents.
            var minimumSize = new OcaBlockMember().EncodedSize;
            if (startIndex + minimumSize > data.Length)
            {
                var msg = $"Data array is too small to read a {minimumSize}-byte value at offset {startIndex}.";
                throw new System.ArgumentOutOfRangeException("startIndex", msg);
            }
            var index = startIndex;
            MemberObjectIdentification.Decode(data, index);
            // The offset is advanced only after decoding, so it uses the size of the
            // identification just read.
            index += MemberObjectIdentification.EncodedSize;
            ContainerObjectNumber.Decode(data, index);
        }
    }
}
