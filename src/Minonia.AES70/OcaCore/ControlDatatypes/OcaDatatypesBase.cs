using Minonia.AES70.Ocp1;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Base class for all OCP.1 datatypes.
    /// </summary>
    public abstract class OcaDatatypesBase : IOcp1Parameter
    {
        /// <summary>
        /// Implements Ocp1Parameter.EncodedSize
        /// </summary>
        public abstract int EncodedSize { get; }

        /// <summary>
        /// Implements Ocp1Parameter.Encode()
        /// </summary>
        public abstract byte[] Encode();

        /// <summary>
        /// Implements Ocp1Parameter.Decode()
        /// </summary>
        public abstract void Decode(byte[] data, int startIndex);

        /// <summary>
        /// Gets a value indicating whether the local system uses Little Endian notation.
        /// </summary>
        protected static bool IsLittleEndian => Codec.IsLittleEndian;
    }
}
