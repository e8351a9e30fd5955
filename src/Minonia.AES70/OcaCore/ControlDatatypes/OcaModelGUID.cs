using System;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Describes the manufacturing origin and type of device.
    /// </summary>
    public class OcaModelGUID : OcaDatatypesBase
    {
        /// <summary>
        /// Number of bytes required to represent this instance OcaModelGUID in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // The fixed blob lengths set in the constructor give 1 + 3 + 4 = 8 bytes, as long as
            // the blobs are not replaced.
            get
            {
                int size = 0;

                size += this.Reserved.EncodedSize;
                size += this.MfrCode.EncodedSize;
                size += this.ModelCode.EncodedSize;

                return size;
            }
        }

        /// <summary>
        /// Reserved for future use.
        /// </summary>
        public OcaBlobFixedLen Reserved
        {
            get;
            set;
        }

        /// <summary>
        /// Three-byte manufacturer ID, as defined by IEEE.
        /// </summary>
        public OcaBlobFixedLen MfrCode
        {
            get;
            set;
        }

        /// <summary>
        /// Four-byte value identifying the model of the device, as defined by its manufacturer.
        /// </summary>
        public OcaBlobFixedLen ModelCode
        {
            get;
            set;
        }

        /// <summary>
        /// Instantiates an instance of OcaModelGUID
        /// </summary>
        public OcaModelGUID()
        {
            // These lengths set the layout: one reserved byte, three bytes of manufacturer code,
            // then four bytes of model code.
            this.Reserved = new OcaBlobFixedLen(1);
            this.MfrCode = new OcaBlobFixedLen(3);
            this.ModelCode = new OcaBlobFixedLen(4);
        }

        /// <summary>
        /// Serializes this OcaModelGUID to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            // The reserved byte is written first, so MfrCode starts at offset 1 and ModelCode at
            // offset 4.
            List<byte> buffer = new List<byte>();

            buffer.AddRange(this.Reserved.Encode());
            buffer.AddRange(this.MfrCode.Encode());
            buffer.AddRange(this.ModelCode.Encode());

            return buffer.ToArray();
        }

        /// <summary>
        /// De-serializes an instance of OcaModelGUID from binary data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        public override void Decode(byte[] data, int startIndex)
        {
            // The index is advanced by the fixed size of each blob, so the three reads cover 8
            // consecutive bytes.
            int index = startIndex;

            this.Reserved.Decode(data, index);
            index += this.Reserved.EncodedSize;

            this.MfrCode.Decode(data, index);
            index += this.MfrCode.EncodedSize;

            this.ModelCode.Decode(data, index);
        }

        /// <summary>
        /// Returns a String that represents the current OcaModelGUID.
        /// </summary>
        /// <returns>A String that represents the current OcaModelGUID.</returns>
        public override string ToString()
        {
            // The reserved byte is left out of the text form.
            return string.Format("[MfrCode:{0}, ModelCode:{1}]", this.MfrCode, this.ModelCode);
        }
    }
}
