using System;
using System.Text;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// An 8-bit value held as an unsigned Byte, so it ranges from 0 to 255.
    /// </summary>
    public class OcaInt8 : OcaValueTypeBase
    {
        //--- Attributes ---//
        public Byte Value { get; set; }
        public override int EncodedSize { get { return 1; } }

        //------ Constructors ------//
        /// <summary>
        /// Constructor
        /// </summary>
        public OcaInt8() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value"></param>
        public OcaInt8(Byte value) { this.Value = value; }

        //------ Methods ------//
        public override byte[] Encode() => Codec.GetBytes(this.Value);

        public override void Decode(byte[] data, int startIndex)
        {
            // A single byte has no byte order, so no endianness flag is needed.
            this.Value = Codec.ToByte(data, startIndex);
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }
    }
}
