using System;
using System.Collections.Generic;
using System.Text;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    #region OcaClassID

    /// <summary>
    /// AES70-2015: ClassID Datatype (§5.4.8.3).
    /// </summary>
    public class OcaClassID : OcaDatatypesBase
    {
        #region Private Constants

        /// <summary>
        /// AES70-2015: ClassID Sentinel (§5.4.8.3).
        /// </summary>
        public const ushort Sentinel = ushort.MaxValue; 

        /// <summary>
        /// AES70-2015: Reserved ClassID byte (§5.4.8.3).
        /// </summary>
        public const byte Reserved = 0;

        /// <summary>
        /// AES70-2015: Proprietary ClassID Field mask (§5.4.8.3).
        /// </summary>
        private const ushort ProprietaryMask = 0x8000; 

        #endregion

        #region Public Properties

        /// <summary>
        /// AES70-2015: ClassID Field Count (§5.4.8.3).
        /// </summary>
        public OcaUInt16 FieldCount
        {
            get
            {
                // The count is always recomputed from Fields, so it cannot drift from the array; a
                // null Fields reads as 0 and {1,1,3} reads as 3.
                fieldCount.Value = this.Fields == null ? (ushort)0 : (ushort)this.Fields.Length;
                return fieldCount;
            }
            private set { fieldCount = value; }
        }

        /// <summary>
        /// AES70-2015: ClassID Field (§5.4.8.3).
        /// </summary>
        public OcaUInt16[] Fields { get; private set; }

        /// <summary>
        /// AES70-2015: ClassID Proprietary indicator (§5.4.8.3).
        /// </summary>
        public bool IsProprietary { get; private set; }

        /// <summary>
        /// OcaClassID Encoded size (OCA Datatype).
        /// </summary>
        public override int EncodedSize
        {
            get
            {
                // Each field counts as 2 bytes. With a 2-byte count, {1,2,3} gives 2 + 6 = 8.
                int result = this.FieldCount.EncodedSize;
                result += this.Fields == null ? 0 : this.Fields.Length * 2;

                return result;
            }
        }

        /// <summary>
        /// AES70-2015: CN Organization ID (§5.3.4.1).
        /// </summary>
        public byte[] OrganizationID { get; set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// AES70-2015: ClassID Field Count (§5.4.8.3).
        /// </summary>
        private OcaUInt16 fieldCount;

        #endregion

        private object funcLock = new Object();

        #region Constructor

        /// <summary>
        /// OBJ class constructor
        /// </summary>
        public OcaClassID()
        {
            this.OrganizationID = new byte[3];
            this.FieldCount = new OcaUInt16();
            this.Fields = null;
        }

        /// <summary>
        /// OBJ class constructor
        /// </summary>
        public OcaClassID(ushort[] fields) : this()
        {
            // Invalid input leaves Fields null and does not throw.
            Set(fields);
        }

        /// <summary>
        /// OBJ class constructor
        /// </summary>
        public OcaClassID(string fields) : this()
        {
            Set(fields);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the classID to the supplied fields. The supplied optionsal must specify at least {1}.
        /// </summary>
        /// <param name="fields">The fields that complete the classID.</param>
        public virtual void Set(ushort[] fields)
        {
            // Only a non-empty array that starts with the root value 1 is accepted. Anything else,
            // including null or empty, leaves Fields null and does not throw.
            if ((fields != null) && (fields.Length >= 1) && (fields[0] == 1))
            {
                // Values are copied into new OcaUInt16 objects, so later changes to the caller's
                // array do not reach this ID.
                Fields = new OcaUInt16[fields.Length];

                for (int i = 0; i < fields.Length; i++)
                {
                    Fields[i] = new OcaUInt16(fields[i]);
                }

                // Runs after Fields is assigned because it reads Fields.
                GetProprietary();
            }
            else
            {
                Fields = null;
            }
        }

        /// <summary>
        /// Sets the classID to the supplied fields. The supplied string must specify at least {1}.
        /// </summary>
        /// <param name="fields">The fields that complete the classID.</param>
        public void Set(string fields)
        {
            // A null or empty string clears the ID instead of throwing.
            if (string.IsNullOrEmpty(fields))
            {
                Fields = null;
            }
            else
            {
                // Parse returns null for any input it rejects, and GetProprietary only runs when
                // Fields is non-null.
                Fields = Parse(fields);

                if (Fields != null)
                    GetProprietary();
            }
        }

        /// <summary>
        /// Add a class id number.
        /// </summary>
        /// <param name="id">The id to add.</param>
        public virtual void Add(ushort id)
        {
            if (Fields != null)
            {
                // The array is replaced by a copy one element longer, and existing elements carry
                // over in order.
                OcaUInt16[] tmp = new OcaUInt16[Fields.Length + 1];
                Array.Copy(Fields, tmp, Fields.Length);
                OcaUInt16 f = new OcaUInt16(id);
                tmp[Fields.Length] = f;

                Fields = tmp;
            }
            else
            {
                // An empty ID can only be started with the root value 1. Appending to an existing
                // ID does not check the value.
                if (id != 1)
                {
                    throw new ArgumentOutOfRangeException("The root classID must be 1.");
                }

                Fields = new OcaUInt16[1];
                Fields[0] = new OcaUInt16(id);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// AES70-2015: Determine whether the class ID is 'proprietary' (§5.4.8.3).
        /// </summary>
        private void GetProprietary()
        {
            if (this.Fields == null || this.Fields.Length < 2)
                this.IsProprietary = false;

            // A single field with bit 15 set marks the whole ID proprietary; e.g. 32769 (0x8001)
            // has it set, but 32767 (0x7FFF) does not.
            this.IsProprietary = false;
            for (int i = 0; i < this.Fields.Length; i++)
            {
                if ((this.Fields[i].Value & ProprietaryMask) != 0)
                {
                    this.IsProprietary = true;
                    break;
                }
            }
        }

        #region Parse string to field IDs

        private static OcaUInt16[] Parse(string fields)
        {
            if (string.IsNullOrEmpty(fields))
                return null;

            // Any character other than a digit or a dot rejects the whole string. This includes
            // the braces from ToString, so ToString output cannot be passed back to Set(string).
            foreach (char c in fields.ToCharArray())
            {
                if (!(Char.IsNumber(c) || c == '.'))
                    return null;
            }

            // Only one leading dot is stripped, so ".1.2" parses like "1.2".
            if (fields[0] == '.')
            {
                fields = fields.Remove(0, 1);
            }

            string[] idfields = fields.Split('.');

            if (idfields.Length == 0)
                return null;

            List<OcaUInt16> tmp = new List<OcaUInt16>();

            for (int i = 0; i < idfields.Length; i++)
            {
                // An empty segment, as in "1..2" or "1.", or a value above 65535 makes
                // Convert.ToUInt16 throw rather than return null.
                OcaUInt16 id = new OcaUInt16(Convert.ToUInt16(idfields[i]));

                // When parsing the ID we need to check if we're looking at the OcaRoot ID, which
                // defined by AES70 to be '1'. We check the first run through this loop to see if
                // it's a '1'. If not, it's not a valid ID.
                if (i == 0 && id.Value != 1)
                    return null;

                // Zero is rejected at every position, so "1.0" yields null.
                if (id.Value < 1)
                    return null;

                tmp.Add(id);
            }

            return tmp.ToArray();
        }

        #endregion

        #endregion

        #region Serialization

        /// <summary>
        /// Encode OcaClassID into an array of bytes.
        /// </summary>
        /// <returns>Encoded array of bytes.</returns>
        public override byte[] Encode()
        {
            // Wire order is the count, then each field in order. With null Fields, only a zero
            // count is written.
            List<Byte> data = new List<Byte>();

            // Encode the size of the classID field list.
            data.AddRange(FieldCount.Encode());
            // Encode ClassID fields...
            for (int i = 0; i < FieldCount.Value; i++)
            {
                data.AddRange(Fields[i].Encode());
            }

            return data.ToArray();
        }

        /// <summary>
        /// Extract data to the correct variables in the class.
        /// </summary>
        /// <param name="data">Array containing the encoded data.</param>
        /// <param name="startIndex">WhereInTheDataBuffer to start extracting the data.</param>
        public override void Decode(byte[] data, int startIndex)
        {
            // Sanity Check
            if (startIndex + 2 > data.Length)
            {
                throw new ArgumentOutOfRangeException("startIndex", "Data array is too small to read a 2-byte value at offset " + startIndex + ".");
            }

            // Decode starts here...
            int index = startIndex;

            // Decode the field count.
            OcaUInt16 classIDFieldsCount = new OcaUInt16();
            // Reading the count needs the 2 bytes checked above. The field block is checked
            // separately once its size is known.
            classIDFieldsCount.Decode(data, index);
            index += classIDFieldsCount.EncodedSize;

            // Check to see if we have any fields
            if (classIDFieldsCount.Value > 0)
            {
                // Each field uses the same OcaUInt16 encoding as the count, so the count's size
                // serves as the per-field size; e.g. a count of 3 at 2 bytes each needs 6 more
                // bytes.
                int classIDSize = classIDFieldsCount.Value * classIDFieldsCount.EncodedSize;

                // Sanity Check
                if (index + classIDSize > data.Length)
                {
                    string message = String.Format("Data array is too small to read a {0}-byte value at offset {1}.", classIDSize, startIndex);
                    throw new ArgumentOutOfRangeException("startIndex", message);
                }

                // Create the list
                List<OcaUInt16> tmpFields = new List<OcaUInt16>(classIDFieldsCount.Value);

                // Decode the ClassID fields...
                for (int i = 0; i < classIDFieldsCount.Value; i++)
                {
                    // Decode the field.
                    OcaUInt16 field = new OcaUInt16();
                    field.Decode(data, index);
                    index += field.EncodedSize;

                    tmpFields.Add(field);
                }

                // Store the decoded values
                this.Fields = tmpFields.ToArray();
                GetProprietary();
            }
            else
            {
                this.Fields = null;
                this.IsProprietary = false;
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Produces dotted text in braces, e.g. {1.2.3}. An empty ID gives {}.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            for (int i = 0; i < FieldCount.Value; i++)
            {
                sb.Append(Fields[i].Value);
                // fieldCount is current here because the loop condition reads FieldCount, which
                // refreshes it from Fields on every read.
                if (i < fieldCount.Value - 1)
                    sb.Append(".");
            }
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Checks for equality among <see cref="OcaClassID">OcaClassID</see> objects.
        /// Supports the == operator.
        /// </summary>
        /// <param name="obj">There is no specification for the effect of a null argument to the Equals method, so the behavior of this method for a null argument depends on the implementation.</param>
        /// <returns>True if the object parameter is an instance of the OcaClassID class and has the same value as the instance on which the method is invoked; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // The null test below goes through the overloaded ==, which returns early on reference
            // equality, so a null objSrc never reaches Equals; a non-null one calls Equals once
            // more with null and stops there.
            OcaClassID objSrc = obj as OcaClassID;

            // Check for null
            if (objSrc == null)
                return false;

            // Comparing counts first keeps the indexing below inside both arrays, and two IDs with
            // null Fields compare equal because both counts are 0.
            if (this.FieldCount.Value != objSrc.FieldCount.Value)
                return false;

            for (int i = 0; i < this.FieldCount.Value;i++)
            {
                if (this.Fields[i].Value != objSrc.Fields[i].Value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks for equality among <see cref="OcaClassID">OcaClassID</see> objects.
        /// </summary>
        /// <param name="a">OcaClassID object.</param>
        /// <param name="b">OcaClassID object.</param>
        /// <returns>Equality condition.</returns>
        public static bool operator ==(OcaClassID a, OcaClassID b)
        {
            // The reference check makes two nulls, or the same instance, equal without calling
            // Equals.
            if ((object)a == (object)b)
                return true;

            return (object)a != null && a.Equals(b);
        }

        /// <summary>
        /// Checks for inequality among <see cref="OcaClassID">OcaClassID</see> objects.
        /// </summary>
        /// <param name="a">OcaClassID object.</param>
        /// <param name="b">OcaClassID object.</param>
        /// <returns>InEquality condition.</returns>
        public static bool operator !=(OcaClassID a, OcaClassID b)
        {
            // Defined through == so the two operators always agree.
            return !(a == b);
        }

        /// <summary>
        /// Serves as a hash function for <see cref="OcaClassID">OcaClassID</see> class.
        /// </summary>
        /// <returns>An Int32 hash value.</returns>
        public override int GetHashCode()
        {
            // Only Fields are hashed, the same data Equals compares, so equal IDs hash equal. The
            // mix depends on order: {1} gives 17*23+1 = 392, {1,2} gives 392*23+2 = 9018, and a
            // null Fields gives 17.
            int hash = 17;

            for (int i = 0; this.Fields != null && i < this.Fields.Length; i++)
            {
                hash = hash * 23 + this.Fields[i].Value.GetHashCode();
            }

            return hash;
        }

        #endregion
    }

    #endregion

    #region OcaClassIdentification

    /// <summary>
    /// AES70-2015: ClassIdentification Datatype (§5.4.8.2).
    /// </summary>
    public class OcaClassIdentification : OcaDatatypesBase
    {
        #region Public Properties

        /// <summary>
        /// OcaClassIdentification Encoded size (OCA Datatype).
        /// </summary>
        public override int EncodedSize { get { return ClassID.EncodedSize + ClassVersion.EncodedSize; } }

        /// <summary>
        /// AES70-2015: ClassID portion of the ClassIdentification Datatype (§5.4.8.2).
        /// </summary>
        public OcaClassID ClassID { get; set; }
        public OcaClassVersionNumber ClassVersion { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// OcaClassIdentification constructor
        /// </summary>
        public OcaClassIdentification()
        {
            // Both parts start non-null, so Encode, Decode and ToString can run on a default
            // instance.
            ClassID = new OcaClassID();
            ClassVersion = new OcaClassVersionNumber();
        }

        /// <summary>
        /// OcaClassIdentification constructor
        /// </summary>
        /// <param name="classID">Class ID</param>
        /// <param name="classVersion">Version</param>
        public OcaClassIdentification(ushort[] classID, ushort classVersion)
        {
            // The OcaClassID rules apply, so a classID not rooted at 1 yields an empty ID rather
            // than an exception.
            ClassID = new OcaClassID(classID);
            ClassVersion = new OcaClassVersionNumber(classVersion);
        }

        /// <summary>
        /// OcaClassIdentification constructor
        /// </summary>
        /// <param name="classID">Class ID</param>
        /// <param name="classVersion">Version</param>
        public OcaClassIdentification(string classID, ushort classVersion)
        {
            ClassID = new OcaClassID(classID);
            ClassVersion = new OcaClassVersionNumber(classVersion);
        }

        /// <summary>
        /// OcaClassIdentification constructor
        /// </summary>
        /// <param name="classID">Class ID</param>
        /// <param name="classVersion">Version</param>
        public OcaClassIdentification(OcaClassID classID, OcaClassVersionNumber classVersion)
        {
            // The given instances are stored as they are, not copied, so changes made to them
            // elsewhere show here.
            ClassID = classID;
            ClassVersion = classVersion;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Encode OcaClassIdentification into an array of bytes.
        /// </summary>
        /// <returns>Encoded array of bytes.</returns>
        public override byte[] Encode()
        {
            // ClassID comes before ClassVersion, and Decode reads them in the same order.
            List<Byte> data = new List<Byte>();

            // ClassID
            data.AddRange(this.ClassID.Encode());
            // ClassVersion
            data.AddRange(this.ClassVersion.Encode());

            return data.ToArray();
        }

        /// <summary>
        /// Extract data to the correct variables in the class.
        /// </summary>
        /// <param name="data">Array containing the encoded data.</param>
        /// <param name="startIndex">WhereInTheDataBuffer to start extracting the data.</param>
        public override void Decode(byte[] data, int startIndex)
        {
            // Sanity Check: the smallest identification (no fields), not the size held before
            int minimumSize = new OcaClassIdentification().EncodedSize;
            if (startIndex + minimumSize > data.Length)
            {
                string message = String.Format("Data array is too small to read a {0}-byte value at offset {1}.", minimumSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", message);
            }

            // Decode starts here...
            int index = startIndex;

            // Decode the ClassID data.
            this.ClassID.Decode(data, index);
            // Read ClassID.EncodedSize only after ClassID.Decode, so the offset reflects the field
            // count just decoded; e.g. three fields with 2-byte values put the version at
            // startIndex + 8.
            index += ClassID.EncodedSize;
            this.ClassVersion.Decode(data, index);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Example output: ClassID:{1.2}, ClassVersion:3.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ClassID:");
            sb.Append(this.ClassID.ToString());
            sb.Append(", ClassVersion:");
            sb.Append(this.ClassVersion.Value);
            return sb.ToString();
        }

        /// <summary>
        /// Checks for equality among <see cref="OcaClassIdentification">OcaClassIdentification</see> objects.
        /// Supports the == operator.
        /// </summary>
        /// <param name="obj">There is no specification for the effect of a null argument to the Equals method, so the behavior of this method for a null argument depends on the implementation.</param>
        /// <returns>True if the object parameter is an instance of the OcaClassIdentification class and has the same value as the instance on which the method is invoked; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            OcaClassIdentification objSrc = obj as OcaClassIdentification;

            // Check for null
            if (objSrc == null)
                return false;

            if (objSrc.ClassVersion.Value != this.ClassVersion.Value)   return false;
            // OcaClassID's != compares the IDs field by field.
            if (objSrc.ClassID != this.ClassID)             return false;

            return true;
        }

        /// <summary>
        /// Checks for equality among <see cref="OcaClassIdentification">OcaClassIdentification</see> objects.
        /// </summary>
        /// <param name="a">OcaClassIdentification object.</param>
        /// <param name="b">OcaClassIdentification object.</param>
        /// <returns>Equality condition.</returns>
        public static bool operator ==(OcaClassIdentification a, OcaClassIdentification b)
        {
            if ((object)a == (object)b)
                return true;

            return (object)a != null && a.Equals(b);
        }

        /// <summary>
        /// Checks for inequality among <see cref="OcaClassIdentification">OcaClassIdentification</see> objects.
        /// </summary>
        /// <param name="a">OcaClassIdentification object.</param>
        /// <param name="b">OcaClassIdentification object.</param>
        /// <returns>InEquality condition.</returns>
        public static bool operator !=(OcaClassIdentification a, OcaClassIdentification b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Serves as a hash function for <see cref="OcaClassIdentification">OcaClassIdentification</see> class.
        /// </summary>
        /// <returns>An Int32 hash value.</returns>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + this.ClassID.GetHashCode();
            hash = hash * 23 + this.ClassVersion.GetHashCode();

            return hash;
        }

        #endregion
    }

    #endregion
}
