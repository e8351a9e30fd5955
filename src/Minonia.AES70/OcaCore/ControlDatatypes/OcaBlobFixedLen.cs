using Minonia.Utilities;
using System;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// A blob whose length is fixed when it is constructed; the encoded form has no length prefix.
    /// </summary>
    public class OcaBlobFixedLen : OcaDatatypesBase
    {
        /// <summary>
        ///  The actual data in the sequence.   The first element is the index 0.
        /// </summary>
        public byte[] Value { get; set; }
        /// <summary>
        /// The size is the array length, so it throws if Value has been set to null.
        /// </summary>
        public override int EncodedSize { get { return Value.Length; } }


        //---- Constructors ----//
        /// <summary>
        /// OCABlobFixedLen constructor
        /// </summary>
        /// <param name="len">Length of the array.</param>
        public OcaBlobFixedLen(int len)
        {
            if (len < 1)
                throw new ArgumentOutOfRangeException("len", "must be at least 1 byte.");

            this.Value = new byte[len];
        }
        /// <summary>
        /// OcaBlobFixedLen constructor.
        /// </summary>
        /// <param name="value">Value to contain (this is what you should
        /// call for the most part.)</param>
        public OcaBlobFixedLen(byte[] value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "array cannot be null.");

            // Value is still null inside a constructor, so this length check never runs and any
            // array length is accepted.
            if (Value != null && value.Length != Value.Length)
                throw new ArgumentOutOfRangeException("value", "must have length of " + Value.Length.ToString() + " bytes.");

            this.Value = value;
        }

        //---- Methods ----//
        public override byte[] Encode()
        {
            // The internal array itself is returned, so writing to the result changes this blob.
            return this.Value;
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // Decode reads exactly the current length, so the object must be built with the
            // expected size before decoding.
            if (this.Value.Length > 0)
                this.Value = Codec.ToByteArray(data, startIndex, Value.Length);
        }

        /// <summary>
        /// Formats the array of bytes as a string of hex
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return BitConverter.ToString(Value).Replace("-", "");
        }
    }
}
