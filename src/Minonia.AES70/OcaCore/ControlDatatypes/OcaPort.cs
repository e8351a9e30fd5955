/*
 * Describes a port by its owner's object number, a port ID and a name, serialized in that order.
 * Decode reads into the existing field objects and advances its offset by each field's size after
 * reading it, so the name starts where the ID ends.
 */
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaPort : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                // Name's size depends on its current text, so this total changes with the name.
                var size = 0;
                size += Owner.EncodedSize;
                size += ID.EncodedSize;
                size += Name.EncodedSize;
                return size;
            }
        }

        public OcaONo Owner { get; set; }


        public OcaPortID ID { get; set; }

        public OcaString Name { get; set; }

        public OcaPort()
        {
            Owner = new OcaONo();
            ID = new OcaPortID();
            Name = new OcaString();
        }

        public OcaPort(OcaONo owner, OcaPortID id, OcaString name)
        {
            Owner = owner;
            ID = id;
            Name = name;
        }

        public override byte[] Encode()
        {
            var data = new List<byte>();
            data.AddRange(Owner.Encode());
            data.AddRange(ID.Encode());
            data.AddRange(Name.Encode());
            return data.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // The check uses the size of a port with an empty name, not the current Name's size, so
            // it is only a rough guard against short buffers.
            var minimumSize = new OcaPort().EncodedSize;
            if (startIndex + minimumSize > data.Length)
            {
                var msg = $"Data array is too small to read a {minimumSize}-byte value at offset {startIndex}.";
                throw new System.ArgumentOutOfRangeException("startIndex", msg);
            }
            var index = startIndex;
            Owner.Decode(data, index);
            index += Owner.EncodedSize;
            ID.Decode(data, index);
            index += ID.EncodedSize;
            // Name is last, so no offset is kept after it.
            Name.Decode(data, index);
        }

        public override string ToString()
        {
            // Prints Owner, ID and Name inside brackets, each through its own ToString.
            return $"[Owner:{Owner}, ID:{ID} Name:{Name}]";
        }
    }
}
