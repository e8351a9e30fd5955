using System;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Describes resource information unique to a device model.
    /// </summary>
    public class OcaModelDescription : OcaDatatypesBase
    {

        /// <summary>
        /// Number of bytes required to represent this instance OcaModelDescription in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // The size is the sum of the three strings in the order they are encoded. It changes
            // whenever any string's content changes.
            get
            {
                int size = 0;

                // This sum must stay in step with the fields Encode writes.
                size += this.Manufacturer.EncodedSize;
                size += this.Name.EncodedSize;
                size += this.Version.EncodedSize;

                return size;
            }
        }

        /// <summary>
        /// Name of the company that produced this model of the device.
        /// </summary>
        public OcaString Manufacturer
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the model of the device.
        /// </summary>
        public OcaString Name
        {
            get;
            set;
        }

        /// <summary>
        /// The product version of this model, set by the manufacturer.
        /// </summary>
        public OcaString Version
        {
            get;
            set;
        }

        /// <summary>
        /// Instantiates an instance of OcaModelDescription
        /// </summary>
        public OcaModelDescription()
        {
            this.Manufacturer = new OcaString();
            this.Name = new OcaString();
            this.Version = new OcaString();
        }


        /// <summary>
        /// Instantiates an instance of OcaModelDescription
        /// </summary>
        public OcaModelDescription(OcaString manufacturer, OcaString name, OcaString version)
        {
            // The given OcaString objects are stored as they are, so changes made through the
            // caller's references show up here.
            this.Manufacturer = manufacturer;
            this.Name = name;
            this.Version = version;
        }

        /// <summary>
        /// Instantiates an instance of OcaModelDescription
        /// </summary>
        public OcaModelDescription(string manufacturer, string name, string version)
        {
            // Plain .NET strings are wrapped in new OcaString objects.
            this.Manufacturer = new OcaString(manufacturer);
            this.Name = new OcaString(name);
            this.Version = new OcaString(version);
        }

        /// <summary>
        /// Serializes this OcaModelDescription to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            // The order manufacturer, name, version is the wire order, and Decode must read the
            // same order.
            List<byte> buffer = new List<byte>();

            buffer.AddRange(this.Manufacturer.Encode());
            buffer.AddRange(this.Name.Encode());
            buffer.AddRange(this.Version.Encode());

            return buffer.ToArray();
        }

        /// <summary>
        /// De-serializes an instance of OcaModelDescription from binary data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        public override void Decode(byte[] data, int startIndex)
        {
            // The index moves by each string's size after that string is decoded, so each one
            // starts where the one before it ended.
            int index = startIndex;

            this.Manufacturer.Decode(data, index);
            index += this.Manufacturer.EncodedSize;

            this.Name.Decode(data, index);
            index += this.Name.EncodedSize;

            // Version is the last field, so the index is not advanced past it.
            this.Version.Decode(data, index);
        }
        /// <summary>
        /// Returns a String that represents the current OcaModelDescription.
        /// </summary>
        /// <returns>A String that represents the current OcaModelDescription.</returns>
        public override string ToString()
        {
            // The nested OcaString objects are formatted through their own ToString.
            return string.Format("[Manufacturer:{0}, Name:{1}, Version{2}]", this.Manufacturer, this.Name, this.Version);
        }
    }
}
