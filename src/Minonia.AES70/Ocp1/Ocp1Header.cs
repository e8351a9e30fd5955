/*
 * Builds and parses the AES70 message header. The four fields are held as wire datatypes and
 * exposed as plain integers or an enum, with a cast on each access. Encode writes a sync byte and
 * then the fields. Decode starts at the protocol version, so callers pass the offset just past the
 * sync byte.
 */
using System.Collections.Generic;

using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.Ocp1
{
    public class Ocp1Header : OcaDatatypesBase
    {
        public const int OCP1_HEADER_SIZE = 9;

        private OcaUInt16 protocolVersion;
        private OcaUInt32 messageSize;
        private OcaUInt8 messageType;
        private OcaUInt16 messageCount;

        /// <summary>
        /// Counts the four fields only. The sync byte that Encode prepends is not included, so
        /// Encode returns SYNC_VAL's size more than this.
        /// </summary>
        public override int EncodedSize
        {
            get
            {
                int encodedSize = protocolVersion.EncodedSize;
                encodedSize += messageSize.EncodedSize;
                encodedSize += messageType.EncodedSize;
                encodedSize += messageCount.EncodedSize;
                return encodedSize;
            }
        }
        public int ProtocolVersion
        {
            get => protocolVersion.Value;
            // The cast keeps only the low 16 bits, so setting 70000 stores 4464.
            set => protocolVersion.Value = (ushort)value;
        }
        public int MessageSize
        {
            get => (int)messageSize.Value;
            set => messageSize.Value = (uint)value;
        }
        public OcpMessageType MessageType
        {
            get => (OcpMessageType)messageType.Value;
            set => messageType.Value = (byte)value;
        }
        public int MessageCount
        {
            get => messageCount.Value;
            set => messageCount.Value = (ushort)value;
        }
        /// <summary>
        /// Sync value written ahead of every header; Decode does not read it back.
        /// </summary>
        private OcaUInt8 SYNC_VAL = new OcaUInt8(0x3B);

        public Ocp1Header()
        {
            this.protocolVersion = new OcaUInt16();
            this.messageSize = new OcaUInt32();
            this.messageType = new OcaUInt8();
            this.messageCount = new OcaUInt16();
        }

        public override byte[] Encode()
        {
            List<byte> buf = new List<byte>(this.EncodedSize);

            buf.AddRange(this.SYNC_VAL.Encode());
            buf.AddRange(this.protocolVersion.Encode());
            buf.AddRange(this.messageSize.Encode());
            buf.AddRange(this.messageType.Encode());
            buf.AddRange(this.messageCount.Encode());

            return buf.ToArray();
        }
        /// <summary>
        /// Reads the fields in the same order Encode writes them, without the sync byte.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            int startIdx = startIndex;

            this.protocolVersion.Decode(data, startIdx);
            startIdx += this.protocolVersion.EncodedSize;

            this.messageSize.Decode(data, startIdx);
            startIdx += this.messageSize.EncodedSize;

            this.messageType.Decode(data, startIdx);
            startIdx += this.messageType.EncodedSize;

            this.messageCount.Decode(data, startIdx);
        }
    }
}
