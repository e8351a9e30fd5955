/*
 * Pairs an object number with a blob of parameter data and serializes them in that order. Decode
 * first checks the buffer against an empty parameter set, then reads the object number and reads
 * the blob starting right after it.
 */
using Minonia.Utilities;
using System;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaLibVolData_ParamSet : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                int lvpSize = 0;
                lvpSize += TargetBlockType.EncodedSize; 
                lvpSize += ParData.EncodedSize; 
                return lvpSize;
            }
        }

        /// <summary>
        /// Encoded first, so its size fixes where ParData starts.
        /// </summary>
        public OcaONo TargetBlockType { get; set; }
        public OcaBlob ParData { get; set; }

        public OcaLibVolData_ParamSet()
        {
            TargetBlockType = new OcaONo();
            ParData = new OcaBlob();
        }

        public OcaLibVolData_ParamSet(OcaONo targetBlockType, OcaBlob parData)
        {
            TargetBlockType = targetBlockType;
            ParData = parData;
        }

        public override Byte[] Encode()
        {
            var bytes = new List<Byte>();
            bytes.AddRange(TargetBlockType.Encode());
            bytes.AddRange(ParData.Encode());
            return bytes.ToArray();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // The check uses the size of an empty parameter set, not the current blob size; the blob
            // checks its own length when it is decoded.
            var minimumSize = new OcaLibVolData_ParamSet().EncodedSize;
            // Throws when fewer bytes remain after startIndex than an empty parameter set needs.
            if (startIndex + minimumSize > data.Length)
            {
                var msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", minimumSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            int index = startIndex;
            TargetBlockType.Decode(data, index);
            // ParData starts immediately after the decoded object number; how many bytes it
            // consumes is decided by OcaBlob's own Decode.
            index += TargetBlockType.EncodedSize;
            ParData.Decode(data, index);
        }
    }
}
