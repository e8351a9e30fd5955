/*
 * Holds a version as three 32-bit numbers, Major, Minor and Build, plus a 16-bit component code,
 * and serializes them in that order. Decode checks the buffer against the sum of all four sizes,
 * then reads each field at an offset advanced by the previous field's size. ToString renders the
 * component's description followed by the dotted number, so Major 2, Minor 1, Build 15 give the
 * description then " [2.1.15]".
 */
using Minonia.Utilities;
using System;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaVersion : OcaDatatypesBase
    {
        #region inherited Properties

        public override int EncodedSize
        {
            get
            {
                // With three 4-byte numbers and a 2-byte component this comes to 14.
                var versionSize = 0;
                versionSize += Major.EncodedSize;
                versionSize += Minor.EncodedSize;
                versionSize += Build.EncodedSize;
                versionSize += Component.EncodedSize;
                return versionSize;
            }
        }
        #endregion
        #region Public Properties

        public OcaUInt32 Major { get; set; }

        public OcaUInt32 Minor { get; set; }

        public OcaUInt32 Build { get; set; }

        public OcaEnumItem16 Component { get; set; }
        #endregion
        #region Constructors
        public OcaVersion()
        {
            Major = new OcaUInt32();
            Minor = new OcaUInt32();
            Build = new OcaUInt32();
            Component = new OcaEnumItem16();
        }

        /// <summary>
        /// The second argument becomes Minor; all four instances are stored as given.
        /// </summary>
        public OcaVersion(OcaUInt32 major, OcaUInt32 name,OcaUInt32 build, OcaEnumItem16 component)
        {
            Major = major;
            Minor = name;
            Build = build;
            Component = component;
        }

        public OcaVersion(UInt32 major, UInt32 minor, UInt32 build, UInt16 component)
        {
            Major = new OcaUInt32(major);
            Minor = new OcaUInt32(minor);
            Build = new OcaUInt32(build);
            Component = new OcaEnumItem16(component);
        }
        #endregion
        #region inherited Methods

        public override Byte[] Encode()
        {
            var bytes = new List<Byte>();
            bytes.AddRange(Major.Encode());
            bytes.AddRange(Minor.Encode());
            bytes.AddRange(Build.Encode());
            bytes.AddRange(Component.Encode());
            return bytes.ToArray();
        }

        public override void Decode(Byte[] data, Int32 startIndex)
        {
            // With a 14-byte total and startIndex 0, data shorter than 14 bytes throws before any
            // field is changed.
            if (startIndex + this.EncodedSize > data.Length)
            {
                var msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", this.EncodedSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            int index = startIndex;
            Major.Decode(data, index);
            index += Major.EncodedSize;
            Minor.Decode(data, index);
            index += Minor.EncodedSize;
            Build.Decode(data, index);
            // Component is read last, right after Build, matching the order in Encode.
            index += Build.EncodedSize;
            Component.Decode(data, index);
        }
        public override string ToString()
        {
            System.Text.StringBuilder str = new System.Text.StringBuilder();
            // Treats the component code as an OcaComponent value and prints its description; the
            // numbers follow in brackets.
            str.Append(((OcaComponent)Component.Value).GetDescription());
            str.Append(" [");
            str.Append(Major.Value);
            str.Append(".");
            str.Append(Minor.Value);
            str.Append(".");
            str.Append(Build.Value);
            str.Append("]");

            return str.ToString();
        }
        #endregion
    }
}
