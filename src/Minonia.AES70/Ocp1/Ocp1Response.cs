/*
 * Models an AES70 response as response size, handle, status code and parameters, laid out back to
 * back. StatusCode is held as a plain OcaStatus and wrapped in an OcaEnumItem only while encoding
 * or decoding. Decode reads the fields in Encode's order and leaves the parameters for last,
 * because they take every remaining byte of the array.
 */
using System.Collections.Generic;

using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.Ocp1
{
    public class Ocp1Response : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                int encodedSize = ResponseSize.EncodedSize;
                encodedSize += Handle.EncodedSize;
                encodedSize += 1; // StatusCode is an OcaEnumItem, which always adds 1 extra byte
                encodedSize += Parameters.EncodedSize;
                return encodedSize;
            }
        }
        public OcaUInt32 ResponseSize { get; set; }
        public OcaUInt32 Handle { get; set; }
        public OcaStatus StatusCode { get; set; }
        public Ocp1Parameters Parameters { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Ocp1Response()
        {
            this.ResponseSize = new OcaUInt32();
            this.Handle = new OcaUInt32();
            // A new response defaults to OK until a decoded or assigned status replaces it.
            this.StatusCode = OcaStatus.OK;
            this.Parameters = new Ocp1Parameters();
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="reponseSize"></param>
        /// <param name="handle"></param>
        /// <param name="statusCode"></param>
        /// <param name="parameters"></param>
        public Ocp1Response(OcaUInt32 reponseSize, OcaUInt32 handle, OcaStatus statusCode, Ocp1Parameters parameters)
        {
            // The arguments are kept by reference. ResponseSize is written as given, not
            // recomputed from EncodedSize.
            this.ResponseSize = reponseSize;
            this.Handle = handle;
            this.StatusCode = statusCode;
            this.Parameters = parameters;
        }

        public override byte[] Encode()
        {
            List<byte> buf = new List<byte>(this.EncodedSize);

            buf.AddRange(this.ResponseSize.Encode());
            buf.AddRange(this.Handle.Encode());
            // The status goes on the wire as one enum item holding its byte value.
            buf.AddRange(new OcaEnumItem((byte)this.StatusCode).Encode());
            buf.AddRange(this.Parameters.Encode());

            return buf.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            int startIdx = startIndex;

            this.ResponseSize.Decode(data, startIdx);
            startIdx += this.ResponseSize.EncodedSize;

            this.Handle.Decode(data, startIdx);
            startIdx += this.Handle.EncodedSize;

            var ocaStatusCode = new OcaEnumItem();

            ocaStatusCode.Decode(data, startIdx);
            startIdx += ocaStatusCode.EncodedSize;
            // Converts back from the decoded item's value. A value not named in OcaStatus is still
            // stored, because enum casts in C# do not validate.
            this.StatusCode = (OcaStatus)ocaStatusCode.Value;

            this.Parameters.Decode(data, startIdx);
        }
    }
}
