/*
 * Links a source port to a sink port and serializes them back to back, source first. Decode fills
 * the existing port objects in place and starts the sink at the offset where the source's bytes
 * ended.
 */
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaSignalPath : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                var size = 0;
                // Each port's size includes its name, so this total depends on both names.
                size += SourcePort.EncodedSize;
                size += SinkPort.EncodedSize;
                return size;
            }
        }

        public OcaPort SourcePort { get; set; }
        public OcaPort SinkPort { get; set; }

        public OcaSignalPath()
        {
            SourcePort = new OcaPort();
            SinkPort = new OcaPort();
        }

        public OcaSignalPath(OcaPort sourcePort, OcaPort sinkPort)
        {
            SourcePort = sourcePort;
            SinkPort = sinkPort;
        }

        public override byte[] Encode()
        {
            var data = new List<byte>();
            data.AddRange(SourcePort.Encode());
            data.AddRange(SinkPort.Encode());
            return data.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // The check uses the size of an empty path, not the name lengths of the previous
            // contents.
            var minimumSize = new OcaSignalPath().EncodedSize;
            if (startIndex + minimumSize > data.Length)
            {
                var msg = $"Data array is too small to read a {minimumSize}-byte value at offset {startIndex}.";
                throw new System.ArgumentOutOfRangeException("startIndex", msg);
            }
            var index = startIndex;
            SourcePort.Decode(data, index);
            // The sink's offset is taken after the source is decoded, so it uses the length of the
            // name just read.
            index += SourcePort.EncodedSize;
            SinkPort.Decode(data, index);
        }
    }
}
