/*
 * Holds method parameters as a count followed by raw bytes, without parsing the bytes into typed
 * values. ParameterCount is not checked against the contents. Encode writes the count and then the
 * bytes. Decode reads the count and copies everything after it, up to the end of the array.
 */
using System;
using System.Collections.Generic;

using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.Ocp1
{
    public class Ocp1Parameters : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                int encodedSize = ParameterCount.EncodedSize;
                encodedSize += Parameters == null ? 0 : Parameters.Length;
                return encodedSize;
            }
        }
        public OcaUInt8 ParameterCount { get; set; }
        public byte[] Parameters { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Ocp1Parameters()
        {
            // Parameters stays null, which EncodedSize and Encode treat as zero bytes.
            this.ParameterCount = new OcaUInt8();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameterCount"></param>
        /// <param name="parameters"></param>
        public Ocp1Parameters(OcaUInt8 parameterCount, byte[] parameters)
        {
            this.ParameterCount = parameterCount;
            // The array is kept by reference, so later changes to it show up in Encode.
            this.Parameters = parameters;
        }

        public override byte[] Encode()
        {
            List<byte> buf = new List<byte>();

            buf.AddRange(this.ParameterCount.Encode());
            if (this.Parameters != null)
            {
                for (int i = 0; i < this.Parameters.Length; i++)
                {
                    buf.Add(this.Parameters[i]);
                }
            }

            return buf.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            if (startIndex + ParameterCount.EncodedSize > data.Length)
            {
                string msg = String.Format("Data array is too small to read a {0}-byte value at offset {1}.",
                                           this.ParameterCount.EncodedSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            var idx = startIndex;

            this.ParameterCount.Decode(data, idx);
            idx += this.ParameterCount.EncodedSize;

            // Every remaining byte is taken: with a 10-byte array and the count ending at index 5,
            // bytes 5 to 9 are copied. If nothing follows the count, Parameters becomes null
            // rather than an empty array.
            var len = data.Length - idx;
            if (len > 0)
            {
                this.Parameters = new byte[len];
                Array.Copy(data, idx, Parameters, 0, len);
            }
            else
                this.Parameters = null;
        }
    }
}
