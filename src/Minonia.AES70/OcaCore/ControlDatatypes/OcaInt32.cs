/*
 * Holds a signed 32-bit integer for the AES70 wire format. Encode turns Value into bytes through
 * Codec.GetBytes, and Decode reads Value back from an offset the caller gives, through
 * Codec.ToInt32. EncodedSize tells an enclosing type how far to move its offset afterwards.
 */
using System;
using System.Text;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaInt32 : OcaValueTypeBase
    {
        //--- Attirbutes ---//
        public Int32 Value { get; set; }
        /// <summary>
        /// Constant 4, so a container can advance past this value without encoding it first.
        /// </summary>
        public override int EncodedSize { get { return 4; } }

        //------ Constructors ------//
        /// <summary>
        /// Constructor
        /// </summary>
        public OcaInt32() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value"></param>
        public OcaInt32(Int32 value) { this.Value = value; }

        //------ Methods ------//
        public override byte[] Encode() => Codec.GetBytes(this.Value);

        public override void Decode(byte[] data, int startIndex)
        {
            this.Value = Codec.ToInt32(data, startIndex, false); // AES70 is always big-endian (SMPTE order)
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }
    }
}
