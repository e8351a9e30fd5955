/*
 * Holds a signed 64-bit integer for the AES70 wire format. Encode turns Value into bytes through
 * Codec.GetBytes, and Decode reads Value back from an offset the caller gives, through
 * Codec.ToInt64. EncodedSize tells an enclosing type how far to move its offset afterwards.
 */
using System;
using System.Text;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaInt64 : OcaValueTypeBase
    {
        //--- Attributes ---//
        public Int64 Value { get; set; }
        /// <summary>
        /// Constant 8, so a container can advance past this value without encoding it first.
        /// </summary>
        public override int EncodedSize { get { return 8; } }

        //------ Constructors ------//
        /// <summary>
        /// Constructor
        /// </summary>
        public OcaInt64() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value"></param>
        public OcaInt64(Int64 value) { this.Value = value; }

        //------ Methods ------//
        public override byte[] Encode() => Codec.GetBytes(this.Value);

        public override void Decode(byte[] data, int startIndex)
        {
            this.Value = Codec.ToInt64(data, startIndex, false); // AES70 is always big-endian (SMPTE order)
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }
    }

}
