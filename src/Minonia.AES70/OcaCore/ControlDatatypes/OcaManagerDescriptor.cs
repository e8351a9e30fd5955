using System;
using System.Collections.Generic;
using System.Text;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Specifies the parameters of a manager that can be invoked by a remote device.
    /// </summary>
    public class OcaManagerDescriptor : OcaDatatypesBase
    {
        /// <summary>
        /// Number of bytes required to represent this instance OcaManagerDescriptor in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // Only the four encoded fields are counted. ClassIdentification is not sent; it is
            // built from ClassID and ClassVersion.
            get
            {
                int size = 0;

                // This sum must list the same fields as Encode, or callers that advance by
                // EncodedSize will land on the wrong byte.
                size += this.ObjectNumber.EncodedSize;
                size += this.Name.EncodedSize;
                size += this.ClassID.EncodedSize;
                size += this.ClassVersion.EncodedSize;

                return size;
            }
        }

        /// <summary>
        /// Object ID of the instance being described.
        /// </summary>
        public OcaONo ObjectNumber
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the Manager.
        /// </summary>
        public OcaString Name
        {
            get;
            set;
        }

        /// <summary>
        /// Class ID of the object being described.
        /// </summary>
        public OcaClassID ClassID
        {
            get;
            set;
        }

        /// <summary>
        /// Version number of the class that defines this object.
        /// </summary>
        public OcaClassVersionNumber ClassVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Class Identification of the object being described.
        /// </summary>
        public OcaClassIdentification ClassIdentification
        {
            get;
            set;
        }

        /// <summary>
        /// Instantiates an instance of OcaManagerDescriptor
        /// </summary>
        public OcaManagerDescriptor()
        {
            this.ObjectNumber = new OcaONo();
            this.Name = new OcaString();
            this.ClassID = new OcaClassID();
            this.ClassVersion = new OcaClassVersionNumber();
            // ClassIdentification is given the same ClassID and ClassVersion instances, so the two
            // views share their data.
            this.ClassIdentification = new OcaClassIdentification(this.ClassID, this.ClassVersion);
        }

        /// <summary>
        /// Instantiates an instance of OcaManagerDescriptor
        /// </summary>
        public OcaManagerDescriptor(OcaONo objectNumber, OcaString name, OcaClassID classID, OcaClassVersionNumber classVersion)
        {
            this.ObjectNumber = objectNumber;
            this.Name = name;
            this.ClassID = classID;
            this.ClassVersion = classVersion;
            // The identification wraps the caller's classID and classVersion objects rather than
            // new ones.
            this.ClassIdentification = new OcaClassIdentification(this.ClassID, this.ClassVersion);
        }

        /// <summary>
        /// Serializes this OcaManagerDescriptor to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            // The append order (object number, name, class ID, class version) is the wire order,
            // and Decode reads the fields back in exactly this order.
            List<byte> buffer = new List<byte>();

            buffer.AddRange(this.ObjectNumber.Encode());
            buffer.AddRange(this.Name.Encode());
            buffer.AddRange(this.ClassID.Encode());
            buffer.AddRange(this.ClassVersion.Encode());

            return buffer.ToArray();
        }

        /// <summary>
        /// De-serializes an instance of OcaManagerDescriptor from binary data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        public override void Decode(byte[] data, int startIndex)
        {
            // Each field is decoded in place, and its EncodedSize is read only after decoding.
            // This way a field whose size depends on its content, such as Name, moves the index by
            // the length just read.
            int index = startIndex;

            this.ObjectNumber.Decode(data, index);
            index += this.ObjectNumber.EncodedSize;

            this.Name.Decode(data, index);
            index += this.Name.EncodedSize;

            this.ClassID.Decode(data, index);
            index += this.ClassID.EncodedSize;

            // ClassVersion is the last field, so the index is not advanced past it.
            this.ClassVersion.Decode(data, index);

            // These lines point ClassIdentification at the current ClassID and ClassVersion
            // objects again, in case the setters replaced them after construction.
            this.ClassIdentification.ClassID = this.ClassID;
            this.ClassIdentification.ClassVersion = this.ClassVersion;
        }

        /// <summary>
        /// Returns a String that represents the current OcaManagerDescriptor.
        /// </summary>
        /// <returns>A String that represents the current OcaManagerDescriptor.</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("[ONo:");
            // ObjectNumber and ClassVersion print their raw Value, while ClassID uses its own
            // ToString.
            builder.Append(this.ObjectNumber.Value);
            builder.Append(", Name:");
            builder.Append(this.Name.Value);
            builder.Append(", ClassID:");
            builder.Append(this.ClassID.ToString());
            builder.Append(", ClassVersion:");
            builder.Append(this.ClassVersion.Value);
            builder.Append("]");

            return builder.ToString();
        }
    }
}
