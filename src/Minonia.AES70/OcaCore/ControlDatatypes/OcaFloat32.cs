using System;
using System.Text;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// A 4-byte IEEE single-precision float.
    /// </summary>
    public class OcaFloat32 : OcaValueTypeBase
    {
        //--- Attributes ---//
        public Single Value { get; set; }

        public override int EncodedSize { get { return 4; } }

        //------ Constructors ------//
        /// <summary>
        /// Default Constructor
        /// </summary>
        public OcaFloat32()
            : base()
        {
        }

        /// <summary>
        /// OcaFloat32 constructor.
        /// </summary>
        /// <param name="value">Value to contain (this is what you should
        /// call for the most part.)</param>
        public OcaFloat32(Single value)
            : base()
        {
            this.Value = value;
        }

        /// <summary>
        /// Encode must write in the same big-endian order that Decode reads, or values will not
        /// round-trip.
        /// </summary>
        public override byte[] Encode() => Codec.GetBytes(this.Value);

        public override void Decode(byte[] data, int startIndex)
        {
            // The false argument selects big-endian reading, so the byte order is not taken from
            // the host machine.
            this.Value = Codec.ToFloat32(data, startIndex, false); // AES70 is always big-endian (SMPTE order)
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }

    }
}
