/*
 * Carries a list of object numbers as event data. Size, Encode and Decode all pass straight to the
 * wrapped OcaList<OcaONo>, so the wire form is that list's.
 */
namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaObjectListEventData : OcaDatatypesBase
    {
        private OcaList<OcaONo> objectList;

        public override int EncodedSize
        {
            get { return objectList.EncodedSize; }
        }

        public OcaList<OcaONo> ObjectList { get => objectList; set => objectList = value; }

        public OcaObjectListEventData()
        {
            objectList = new OcaList<OcaONo>();
        }

        public OcaObjectListEventData(OcaList<OcaONo> objectList)
        {
            this.objectList = objectList;
        }

        public override byte[] Encode()
        {
            return objectList.Encode();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // Refills the current list object starting at startIndex.
            objectList.Decode(data, startIndex);
        }
    }
}
