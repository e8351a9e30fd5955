/*
 * Models one AES70 command as five fields written back to back: command size, handle, target
 * object number, method ID and parameters. EncodedSize sums the fields, and Encode concatenates
 * their bytes in that order. Decode reads them in the same order, moving its offset by each
 * field's size. Encode writes CommandSize as stored; it is not recomputed from EncodedSize.
 */
using System.Collections.Generic;

using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.Ocp1
{
    public class Ocp1Command : OcaDatatypesBase
    {
        private int commandSize;
        private int handle;
        private int targetONo;

        public override int EncodedSize
        {
            get
            {
                int encodedSize = CommandSize.EncodedSize;
                encodedSize += Handle.EncodedSize;
                encodedSize += TargetONo.EncodedSize;
                encodedSize += MethodID.EncodedSize;
                encodedSize += Parameters.EncodedSize;
                return encodedSize;
            }
        }
        public OcaUInt32 CommandSize { get; set; }
        public OcaUInt32 Handle { get; set; }
        public OcaONo TargetONo { get; set; }
        public OcaMethodID MethodID { get; set; }
        public Ocp1Parameters Parameters { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Ocp1Command()
        {
            this.CommandSize = new OcaUInt32();
            this.Handle = new OcaUInt32();
            this.TargetONo = new OcaONo();
            this.MethodID = new OcaMethodID();
            this.Parameters = new Ocp1Parameters();
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="commandSize"></param>
        /// <param name="handle"></param>
        /// <param name="targetONo"></param>
        /// <param name="methodID"></param>
        /// <param name="parameters"></param>
        public Ocp1Command(OcaUInt32 commandSize, OcaUInt32 handle, OcaONo targetONo, OcaMethodID methodID, Ocp1Parameters parameters)
        {
            // The arguments are kept by reference, not copied. Each must be non-null, because
            // EncodedSize, Encode and Decode dereference all five.
            this.CommandSize = commandSize;
            this.Handle = handle;
            this.TargetONo = targetONo;
            this.MethodID = methodID;
            this.Parameters = parameters;
        }

        public override byte[] Encode()
        {
            // EncodedSize only presizes the list's capacity; the result is whatever the fields
            // encode.
            List<byte> buf = new List<byte>(this.EncodedSize);

            buf.AddRange(this.CommandSize.Encode());
            buf.AddRange(this.Handle.Encode());
            buf.AddRange(this.TargetONo.Encode());
            buf.AddRange(this.MethodID.Encode());
            buf.AddRange(this.Parameters.Encode());

            return buf.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            int startIdx = startIndex;

            this.CommandSize.Decode(data, startIdx);
            startIdx += this.CommandSize.EncodedSize;

            this.Handle.Decode(data, startIdx);
            startIdx += this.Handle.EncodedSize;

            this.TargetONo.Decode(data, startIdx);
            startIdx += this.TargetONo.EncodedSize;

            this.MethodID.Decode(data, startIdx);
            startIdx += this.MethodID.EncodedSize;

            // Parameters is read last because Ocp1Parameters.Decode copies every remaining byte of
            // data, so data must end where this command ends. For example, with a 30-byte array
            // and parameters starting at 20, ParameterCount is read at 20 and every byte after it
            // becomes Parameters.
            this.Parameters.Decode(data, startIdx);
        }
    }
}
