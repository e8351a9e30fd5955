// Stand-in for the MXE5 mixer: OCP.1 wire helpers (big-endian), written for this stand-in.
using System.Buffers.Binary;
using System.Text;

namespace MixerStandIn
{
    /// <summary>Reads OCP.1 values from a byte array, advancing a position.</summary>
    internal sealed class WireReader
    {
        private readonly byte[] data;
        public int Position;

        public WireReader(byte[] data, int position = 0) { this.data = data; Position = position; }

        public int Remaining => data.Length - Position;
        public byte U8() => data[Position++];
        public ushort U16() { var v = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(Position)); Position += 2; return v; }
        public uint U32() { var v = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(Position)); Position += 4; return v; }
        public byte[] Bytes(int count) { var v = data.AsSpan(Position, count).ToArray(); Position += count; return v; }
        public byte[] Rest() => Bytes(Remaining);
        public string String() { int len = U16(); return Encoding.UTF8.GetString(Bytes(len)); }
    }

    /// <summary>Builds OCP.1 values into a byte list.</summary>
    internal sealed class WireWriter
    {
        public readonly List<byte> Data = new List<byte>();

        public WireWriter U8(byte v) { Data.Add(v); return this; }
        public WireWriter U16(ushort v) { Data.Add((byte)(v >> 8)); Data.Add((byte)v); return this; }
        public WireWriter U32(uint v) { U16((ushort)(v >> 16)); return U16((ushort)v); }
        public WireWriter F32(float v) => U32(BitConverter.SingleToUInt32Bits(v));
        public WireWriter Bytes(byte[] v) { Data.AddRange(v); return this; }
        public WireWriter String(string v) { var b = Encoding.UTF8.GetBytes(v); U16((ushort)v.Length); return Bytes(b); }
        public WireWriter Blob(byte[] v) { U16((ushort)v.Length); return Bytes(v); }
        public WireWriter ClassId(string classId, ushort version)
        {
            var fields = classId.Split('.');
            U16((ushort)fields.Length);
            foreach (var f in fields) U16(ushort.Parse(f));
            return U16(version);
        }
        public byte[] ToArray() => Data.ToArray();

        /// <summary>One OCP.1 message: sync byte, header (version 1, pdu size, type, count 1), body.</summary>
        public static byte[] Message(byte type, byte[] body)
            => new WireWriter().U8(0x3B).U16(1).U32((uint)(9 + body.Length)).U8(type).U16(1).Bytes(body).ToArray();
    }
}
