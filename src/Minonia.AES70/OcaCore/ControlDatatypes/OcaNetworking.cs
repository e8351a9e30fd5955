using System;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Specifies an application network service.
    /// </summary>
    public class OcaApplicationNetworkServiceID : OcaDatatypesBase
    {
        /// <summary>
        /// The service ID is carried entirely by this blob, and its encoding is the encoding of the
        /// whole value.
        /// </summary>
        private OcaBlob blob;

        /// <summary>
        /// Number of bytes required to represent this instance OcaApplicationNetworkServiceID in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null blob counts as zero bytes, so size sums over containing types still work.
            get { return this.blob == null ? 0 : this.blob.EncodedSize; }
        }

        /// <summary>
        /// Specifies an application network service.
        /// </summary>
        public OcaBlob Value
        {
            get { return this.blob; }
            set { this.blob = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaApplicationNetworkServiceID class.
        /// </summary>
        public OcaApplicationNetworkServiceID()
        {
            this.Value = new OcaBlob();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaApplicationNetworkServiceID class.
        /// </summary>
        public OcaApplicationNetworkServiceID(OcaBlob serviceId)
        {
            // The given blob is stored as it is, not copied here.
            this.Value = serviceId;
        }

        /// <summary>
        /// Serializes this instance OcaApplicationNetworkServiceID to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            // The bytes are whatever the blob encodes; nothing is added around them.
            return this.blob.Encode();
        }

        /// <summary>
        /// De-serializes an instance OcaApplicationNetworkServiceID from binary data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        public override void Decode(byte[] data, int startIndex)
        {
            // The blob is decoded in place at startIndex.
            this.blob.Decode(data, startIndex);
        }
    }

    /// <summary>
    /// Specifies a location in a network service compliant with the IETF Session Description Protocol (SDP).
    /// </summary>
    public class OcaSDPString : OcaString
    {
        /// <summary>
        /// Instantiates an instance of OcaSDPString
        /// </summary>
        public OcaSDPString()
            : base()
        { }

        /// <summary>
        /// Instantiates an instance of OcaSDPString
        /// </summary>
        public OcaSDPString(string value)
            : base(value)
        { }
    }

    /// <summary>
    /// Specifies a network location in any form other than SDP.
    /// </summary>
    public class OcaNetworkAddress : OcaDatatypesBase
    {
        /// <summary>
        /// The address is carried entirely by this blob, just like the service ID type above.
        /// </summary>
        private OcaBlob blob;

        /// <summary>
        /// Number of bytes required to represent this instance OcaNetworkAddress in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null blob counts as zero bytes, so the descriptor that holds it can still ask for
            // the size.
            get { return (this.blob == null ? 0 : this.blob.EncodedSize); }
        }

        /// <summary>
        /// Specifies a network location in any form other than SDP.
        /// </summary>
        public OcaBlob Value
        {
            get { return this.blob; }
            set { this.blob = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaNetworkAddress class.
        /// </summary>
        public OcaNetworkAddress()
        {
            this.Value = new OcaBlob();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaNetworkAddress class.
        /// </summary>
        public OcaNetworkAddress(OcaBlob networkAddress)
        {
            // The given blob is stored as it is, not copied here.
            this.Value = networkAddress;
        }

        /// <summary>
        /// Serializes this instance OcaNetworkAddress to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            // The bytes are the blob's own encoding, with nothing added.
            return this.blob.Encode();
        }

        /// <summary>
        /// De-serializes an instance OcaNetworkAddress from binary data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        public override void Decode(byte[] data, int startIndex)
        {
            this.blob.Decode(data, startIndex);
        }
    }

    /// <summary>
    /// Data type for a single network interface on a device. Devices that have more than one network interface may access a network property value that has this data type more than once.
    /// </summary>
    public class OcaNetworkSystemInterfaceDescriptor : OcaDatatypesBase
    {
        /// <summary>
        /// Number of bytes required to represent this instance in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // The size is the address size plus the parameter blob size, in encoding order.
            get
            {
                int result = 0;

                result += this.MyNetworkAddress.EncodedSize;
                result += this.SystemInterfaceParameters.EncodedSize;

                return result;
            }
        }

        /// <summary>
        /// Network Address of this system interface.
        /// </summary>
        public OcaNetworkAddress MyNetworkAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Parameters suitable to the network address used.
        /// </summary>
        public OcaBlob SystemInterfaceParameters
        {
            get;
            set;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaNetworkSystemInterfaceDescriptor class.
        /// </summary>
        public OcaNetworkSystemInterfaceDescriptor()
        {
            this.MyNetworkAddress = new OcaNetworkAddress();
            this.SystemInterfaceParameters = new OcaBlob();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaNetworkSystemInterfaceDescriptor class.
        /// </summary>
        public OcaNetworkSystemInterfaceDescriptor(OcaNetworkAddress address, OcaBlob paramData)
        {
            // Both arguments are stored as they are, not copied here.
            this.MyNetworkAddress = address;
            this.SystemInterfaceParameters = paramData;
        }

        /// <summary>
        /// Serializes this instance OcaNetworkSystemInterfaceDescriptor to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            List<byte> buffer = new List<byte>();

            // The address comes first on the wire, followed by the parameter blob, and Decode
            // relies on this order.
            buffer.AddRange(this.MyNetworkAddress.Encode());
            buffer.AddRange(this.SystemInterfaceParameters.Encode());

            return buffer.ToArray();
        }

        /// <summary>
        /// De-serializes an instance OcaNetworkSystemInterfaceDescriptor from binary data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        public override void Decode(byte[] data, int startIndex)
        {
            // The length check uses the size of an empty descriptor, not that of the values held
            // before decoding.
            int minimumSize = new OcaNetworkSystemInterfaceDescriptor().EncodedSize;
            if (startIndex + minimumSize > data.Length)
            {
                string msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", minimumSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            int index = startIndex;

            // The index moves by the address size read back after decoding, so the parameters
            // start right after it.
            this.MyNetworkAddress.Decode(data, index);
            index += this.MyNetworkAddress.EncodedSize;

            this.SystemInterfaceParameters.Decode(data, index);
        }
    }
}
