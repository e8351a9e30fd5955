/*
 * Holds a signed byte for the AES70 wire format by reusing Codec's unsigned byte routines and
 * casting at both ends.
 */
using System;
using System.Text;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// A signed 8-bit value, from -128 to 127.
    /// </summary>
    public class OcaInt8 : OcaValueTypeBase
    {
        //--- Attributes ---//
        public SByte Value { get; set; }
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
        public OcaInt8(SByte value) { this.Value = value; }

        //------ Methods ------//
        public override byte[] Encode() => Codec.GetBytes((byte)this.Value);

        /// <summary>
        /// This cast undoes the one in Encode. Encode reinterprets the bits as a byte, so -1 is
        /// written as 0xFF, and the sbyte cast here turns 0xFF back into -1.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.Value = (sbyte)Codec.ToByte(data, startIndex);
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }
    }
}
