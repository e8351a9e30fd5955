/*
 * Models an AES70 notification in three nested layers. Ocp1Notification holds a size, target
 * object number, method ID and an Ocp1NtfParams. That holds a parameter count, a context blob and
 * an Ocp1EventData, which holds the event plus its raw parameter bytes. Each layer's EncodedSize
 * sums its parts, Encode concatenates them in declaration order, and Decode reads them in the same
 * order, moving by each part's size. Event parameters take every byte left in the array, so a
 * decoded notification must end at the end of data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.Ocp1
{
    /// <summary>
    /// Pairs an event with its parameter bytes, which are stored and sent as is without being
    /// parsed.
    /// </summary>
    public class Ocp1EventData : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                int encodedSize = Event.EncodedSize;
                // A null EventParameters counts as zero bytes, matching Encode, which then writes
                // only the event.
                encodedSize += EventParameters == null ? 0 : EventParameters.Length;
                return encodedSize;
            }
        }
        public OcaEvent Event { get; set; }
        public byte[] EventParameters { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public Ocp1EventData()
        {
            // The default leaves EventParameters null, so a fresh instance encodes as the event
            // alone.
            this.Event = new OcaEvent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ocaEvent"></param>
        /// <param name="eventParameters"></param>
        public Ocp1EventData(OcaEvent ocaEvent, byte[] eventParameters)
        {
            // Both arguments are kept by reference. A null eventParameters is allowed and encodes
            // as no bytes.
            this.Event = ocaEvent;
            this.EventParameters = eventParameters;
        }

        public override byte[] Encode()
        {
            List<byte> buf = new List<byte>();

            buf.AddRange(this.Event.Encode());
            if (this.EventParameters != null)
            {
                for (int i = 0; i < this.EventParameters.Length; i++)
                {
                    buf.Add(this.EventParameters[i]);
                }
            }

            return buf.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // Only the event is checked against the array length. For example, if Event needs 8
            // bytes and the array holds 16, startIndex 10 throws, while startIndex 8 succeeds with
            // no parameters.
            if (startIndex + this.Event.EncodedSize > data.Length)
            {
                string msg = String.Format("Data array is too small to read a {0}-byte value at offset {1}.",
                                           this.Event.EncodedSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            var idx = startIndex;

            this.Event.Decode(data, idx);
            idx += this.Event.EncodedSize;
            // Every byte after the event becomes a parameter byte. A 20-byte array with the event
            // ending at 12 gives 8 parameter bytes. When none are left, EventParameters is set to
            // null rather than to an empty array.
            var len = data.Length - idx;
            if (len > 0)
            {
                this.EventParameters = new byte[len];
                Array.Copy(data, idx, EventParameters, 0, len);
            }
            else
                this.EventParameters = null;
        }
    }

    public class Ocp1Notification : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                int encodedSize = NotificationSize.EncodedSize;
                encodedSize += TargetONo.EncodedSize;
                encodedSize += MethodID.EncodedSize;
                encodedSize += Parameters.EncodedSize;
                return encodedSize;
            }
        }
        public OcaUInt32 NotificationSize { get; set; }
        public OcaONo TargetONo { get; set; }
        public OcaMethodID MethodID { get; set; }
        public Ocp1NtfParams Parameters { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Ocp1Notification()
        {
            // Each part starts as an empty wire value so Decode can fill it in place.
            this.NotificationSize = new OcaUInt32();
            this.TargetONo = new OcaONo();
            this.MethodID = new OcaMethodID();
            this.Parameters = new Ocp1NtfParams();
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="notificationSize"></param>
        /// <param name="targetONo"></param>
        /// <param name="methodID"></param>
        /// <param name="parameters"></param>
        public Ocp1Notification(  OcaUInt32 notificationSize
                                , OcaONo targetONo
                                , OcaMethodID methodID
                                , Ocp1NtfParams parameters
                                )
        {
            this.NotificationSize = notificationSize;
            this.TargetONo = targetONo;
            this.MethodID = methodID;
            this.Parameters = parameters;
        }

        /// <summary>
        /// NotificationSize is written as stored and is not recomputed from EncodedSize.
        /// </summary>
        public override byte[] Encode()
        {
            List<byte> buf = new List<byte>(this.EncodedSize);

            buf.AddRange(this.NotificationSize.Encode());
            buf.AddRange(this.TargetONo.Encode());
            buf.AddRange(this.MethodID.Encode());
            buf.AddRange(this.Parameters.Encode());

            return buf.ToArray();
        }

        /// <summary>
        /// NotificationSize is read but not checked against the bytes that follow. Parameters is
        /// read last because it consumes the rest of the array.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            int startIdx = startIndex;

            this.NotificationSize.Decode(data, startIdx);
            startIdx += this.NotificationSize.EncodedSize;

            this.TargetONo.Decode(data, startIdx);
            startIdx += this.TargetONo.EncodedSize;

            this.MethodID.Decode(data, startIdx);
            startIdx += this.MethodID.EncodedSize;

            this.Parameters.Decode(data, startIdx);
        }
    }
    public class Ocp1NtfParams : OcaDatatypesBase
    {
        public override int EncodedSize
        {
            get
            {
                int encodedSize = ParameterCount.EncodedSize;
                encodedSize += Context.EncodedSize;
                encodedSize += EventData.EncodedSize;
                return encodedSize;
            }
        }
        public OcaUInt8 ParameterCount { get; set; }
        public OcaBlob Context { get; set; }
        public Ocp1EventData EventData { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Ocp1NtfParams()
        {
            this.ParameterCount = new OcaUInt8();
            this.Context = new OcaBlob();
            this.EventData = new Ocp1EventData();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameterCount"></param>
        /// <param name="context"></param>
        /// <param name="eventData"></param>
        public Ocp1NtfParams(OcaUInt8 parameterCount, OcaBlob context, Ocp1EventData eventData)
        {
            this.ParameterCount = parameterCount;
            // A null context is replaced by an empty OcaBlob, so EncodedSize, Encode and Decode
            // can dereference it.
            if (context == null)
                this.Context = new OcaBlob();
            else
                this.Context = context;
            this.EventData = eventData;
        }

        public override byte[] Encode()
        {
            List<byte> buf = new List<byte>();

            buf.AddRange(this.ParameterCount.Encode());
            buf.AddRange(this.Context.Encode());
            buf.AddRange(this.EventData.Encode());

            return buf.ToArray();
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // Only ParameterCount is checked up front. The event data is checked again inside
            // Ocp1EventData.Decode.
            if (startIndex + ParameterCount.EncodedSize > data.Length)
            {
                string msg = String.Format("Data array is too small to read a {0}-byte value at offset {1}.",
                                           this.ParameterCount.EncodedSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            var idx = startIndex;

            this.ParameterCount.Decode(data, idx);
            idx += this.ParameterCount.EncodedSize;

            this.Context.Decode(data, idx);
            // The offset moves by the blob's size as it stands after decoding, so the event data
            // starts right after however many bytes the blob took.
            idx += Context.EncodedSize;

            this.EventData.Decode(data, idx);
        }
    }
}
