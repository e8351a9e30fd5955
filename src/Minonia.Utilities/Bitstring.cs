using System;

namespace Minonia.Utilities
{
    /// <summary>
    /// 
    /// https://stackoverflow.com/questions/10301828/check-bit-value-in-a-specific-position-from-byte-array
    /// 
    /// 
    /// 
    /// 
    /// </summary>
    public sealed class Bitstring
    {
        /// <summary>
        /// Largest bit count accepted, so a buffer holds at most 8192 bytes.
        /// </summary>
        const int MAX_BITS = 65536;
        const int BITS_PER_BYTE = 8;

        byte[] bitstring;
        int length;

        /// <summary>
        /// Gets the bitstring.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public byte[] Value
        {
            get { return bitstring; }
            private set { bitstring = value; }
        }

        /// <summary>
        /// Gets the length of the bitstring. This length might be larger than the one passed to the constructor.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        public int Length
        {
            get { return length; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Bitstring is reversed. (forward->backward) to fit formatting methods.
        /// As for now - the default value in this object <b>assumes</b> that it will not be needed to be reversed most of the time.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is reversed; otherwise, <c>false</c>.
        /// </value>
        public bool IsReversed
        {
            get; set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bitstring" /> class.
        /// </summary>
        /// <param name="nrBits">The nr bits.</param>
        /// <param name="isReversed">if set to <c>true</c> [is reversed].</param>
        /// <exception cref="System.ArgumentOutOfRangeException">nrBits - must be between 1 and 65536</exception>
        public Bitstring(int nrBits, bool isReversed = false)
        {
            if (nrBits < 1 || nrBits > MAX_BITS)
                throw new ArgumentOutOfRangeException("nrBits", "must be between 1 and 65536");

            // Rounds up to whole bytes: 10 bits need 2 bytes.
            bitstring = new byte[(int)Math.Ceiling((double)nrBits / BITS_PER_BYTE)];

            if (isReversed)
                IsReversed = true;

            // Length counts whole bytes, so 10 requested bits give a length of 16.
            length = bitstring.Length * BITS_PER_BYTE;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bitstring" /> class.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="isReversed">if set to <c>true</c> [is reversed].</param>
        /// <param name="littleEndian">if set to <c>true</c> [is little endian] - the bitstring will be reversed.</param>
        public Bitstring(byte[] bytes, bool isReversed = false, bool littleEndian = false)
        {
            // The byte array is copied, so IsReversed only changes how Get reads the copy.
            CreateBitstring(bytes, littleEndian);

            if (isReversed)
                IsReversed = true;
        }

        /// <summary>
        /// Creates the bitstring.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="littleEndian">if set to <c>true</c> [little endian].</param>
        /// <exception cref="System.ArgumentNullException">bytes - cannot be null.</exception>
        /// <exception cref="System.ArgumentException">array is too big. - bytes</exception>
        void CreateBitstring(byte[] bytes, bool littleEndian)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes", "cannot be null.");

            // An empty array passes and gives length 0, after which Get, Or and And always throw.
            if (bytes.Length * BITS_PER_BYTE > MAX_BITS)
                throw new ArgumentException("array is too big.", "bytes");

            bitstring = new byte[bytes.Length];

            // Later changes to the caller's array do not reach this buffer.
            Array.Copy(bytes, bitstring, bytes.Length);

            // Reverses byte order only, not bits within a byte, and does it in the copy, so the
            // caller's array is left as it was.
            if (littleEndian)
                Array.Reverse(bitstring);
            length = bitstring.Length * BITS_PER_BYTE;
        }

        /// <summary>
        /// Gets the bit at the position in the Bitstring. This is <b>assumed</b> to be <i>forward</i>, i.e. left-to-right, consult <i>IsReversed</i>.
        /// All conversions of the underlying data should be done to be natural-readable and not need intermediate form conversion.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">index cannot be negative.
        /// or
        /// index is greter than the bitstring length.</exception>
        public bool Get(int index)
        {
            if (index < 0 || index >= length)
                throw new ArgumentOutOfRangeException("index");

            // Reversed reads from the end: index 0 is the lowest bit of the last byte. Index 9
            // uses byte Length-2 with mask 0x02, where forward uses byte 1 with mask 0x40.
            if (IsReversed)
                return (bitstring[bitstring.Length - 1 - index / BITS_PER_BYTE] & (1 << index % BITS_PER_BYTE)) != 0;
            else
                return (bitstring[index / BITS_PER_BYTE] & (1 << 7 - index % BITS_PER_BYTE)) != 0;
        }

        /// <summary>
        /// Sets the bits value in the bitstring.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="littleEndian">if set to <c>true</c> [little endian].</param>
        public void Set(byte[] bytes, bool littleEndian = false)
        {
            // Replaces the buffer and length, keeping IsReversed as it was.
            CreateBitstring(bytes, littleEndian);
        }

        /// <summary>
        /// Returns <c>true</c> if one or more of the bits in the bitstring are true (=1).
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// startIndex - cannot be negative or bigger than bitstring.
        /// or
        /// length - is bigger than bitstring.
        /// </exception>
        public bool Or(int startIndex, int length)
        {
            // The start must lie inside the bitstring even when the range is empty.
            if (startIndex < 0 || startIndex >= this.length)
                throw new ArgumentOutOfRangeException("startIndex");

            // A zero or negative length passes this check, runs no iterations and gives false.
            if (startIndex + length > this.length)
                throw new ArgumentOutOfRangeException("length");

            for (int i = startIndex; i < startIndex + length; i++)
                if (Get(i))
                    return true;

            return false;
        }

        /// <summary>
        /// Returns <c>true</c> if all of the bits in the bitstring are true (=1).
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// startIndex - cannot be negative or bigger than bitstring.
        /// or
        /// length - is bigger than bitstring.
        /// </exception>
        public bool And(int startIndex, int length)
        {
            if (startIndex < 0 || startIndex >= this.length)
                throw new ArgumentOutOfRangeException("startIndex");

            // A zero or negative length passes this check, runs no iterations and gives true.
            if (startIndex + length > this.length)
                throw new ArgumentOutOfRangeException("length");

            for (int i = startIndex; i < startIndex + length; i++)
                if (!Get(i))
                    return false;

            return true;
        }
    }
}
