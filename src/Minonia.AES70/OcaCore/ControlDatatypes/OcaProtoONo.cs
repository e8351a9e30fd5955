/*
 * An OcaONo with the same three constructors that adds no fields or encoding of its own.
 */
namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaProtoONo : OcaONo
    {
        public OcaProtoONo()
        {
        }

        public OcaProtoONo(OcaUInt32 oNo) : base(oNo)
        {
        }

        public OcaProtoONo(uint oNo) : base(oNo)
        {
        }
    }
}
