using System;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// A boolean encoded as a single byte.
    /// </summary>
    public class OcaBoolean : OcaValueTypeBase
    {
        public bool Value { get; set; }

        public override int EncodedSize { get { return 1; } }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public OcaBoolean()
            : base()
        {
        }

        /// <summary>
        /// Constuctor
        /// </summary>
        /// <param name="value">Value to contain (this is what you should
        /// call for the most part.)</param>
        public OcaBoolean(Boolean value)
            : base()
        {
            this.Value = value;
        }

        public override byte[] Encode()
        {
            // The byte values used for true and false are set by Codec.
            return Codec.GetBytes(this.Value);
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // The byte is converted by Codec and has no bounds check of its own here.
            this.Value = Codec.ToBoolean(data, startIndex);
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }
    }
}
