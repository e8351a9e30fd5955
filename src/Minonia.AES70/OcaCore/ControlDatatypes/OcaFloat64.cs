/*
 * Holds a double for the AES70 wire format. Encode turns Value into bytes through Codec.GetBytes,
 * and Decode reads Value back from an offset the caller gives, through Codec.ToFloat64.
 * EncodedSize tells an enclosing type how far to move its offset afterwards.
 */
using System.Text;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaFloat64 : OcaValueTypeBase
    {
        //--- Attributes ---//
        public double Value { get; set; }
        /// <summary>
        /// Constant 8, so a container can advance past this value without encoding it first.
        /// </summary>
        public override int EncodedSize { get { return 8; } }

        //------ Constructors ------//
        /// <summary>
        /// Default Constructor
        /// </summary>
        public OcaFloat64() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value"></param>
        public OcaFloat64(double value) { this.Value = value; }

        //------ Methods ------//
        public override byte[] Encode() => Codec.GetBytes(this.Value);

        public override void Decode(byte[] data, int startIndex)
        {
            this.Value = Codec.ToFloat64(data, startIndex, false); // AES70 is always big-endian (SMPTE order)
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }
    }
}
