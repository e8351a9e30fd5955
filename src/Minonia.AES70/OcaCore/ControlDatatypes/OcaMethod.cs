/*
 * Names a method by the object number it belongs to and its method ID, encoded in that order.
 * Decode checks bounds against the fields' current sizes and then fills ONo and MethodID in place.
 */
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaMethod : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                var size = 0;
                size += ONo.EncodedSize;
                size += MethodID.EncodedSize;
                return size;
            }
        }
        public OcaONo ONo { get; set; }

        public OcaMethodID MethodID { get; set; }

        public OcaMethod()
        {
            ONo = new OcaONo();
            MethodID = new OcaMethodID();
        }

        public OcaMethod(OcaONo oNo, OcaMethodID methodID)
        {
            ONo = oNo;
            MethodID = methodID;
        }

        public override byte[] Encode()
        {
            var data = new List<byte>();
            data.AddRange(ONo.Encode());
            data.AddRange(MethodID.Encode());
            return data.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            if (startIndex + EncodedSize > data.Length)
            {
                var msg = $"Data array is too small to read a {EncodedSize}-byte value at offset {startIndex}.";
                throw new System.ArgumentOutOfRangeException("startIndex", msg);
            }
            var index = startIndex;
            ONo.Decode(data, index);
            // MethodID starts right after the bytes ONo just consumed.
            index += ONo.EncodedSize;
            MethodID.Decode(data, index);
        }

        public override string ToString()
        {
            // Prints ONo's raw Value in brackets beside MethodID's own ToString.
            return $"[ONo:{ONo.Value}, MethodID:{MethodID}]";
        }
    }
}
