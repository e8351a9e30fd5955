using System.Collections.Generic;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Specifies a difference between two physical signal level reference quantities measured in amperes.
    /// </summary>
    public class OcaCurrent : OcaValueTypeBase
    {
        /// <summary>
        /// The value is a single 32-bit float in amperes, and its encoding is the float's encoding.
        /// </summary>
        private OcaFloat32 currentValue;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null wrapper counts as zero bytes, so types that contain this one can still add up
            // their size.
            get { return this.currentValue == null ? 0 : this.currentValue.EncodedSize; }
        }

        /// <summary>
        /// Value of current in amperes.
        /// </summary>
        public float Value
        {
            get { return this.currentValue.Value; }
            set { this.currentValue.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaCurrent class.
        /// </summary>
        public OcaCurrent()
        {
            this.currentValue = new OcaFloat32();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaCurrent class.
        /// </summary>
        public OcaCurrent(OcaFloat32 value)
        {
            // The given OcaFloat32 is stored as it is, so changes through Value are visible to the
            // caller.
            this.currentValue = value;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaCurrent class.
        /// </summary>
        public OcaCurrent(float value)
        {
            this.currentValue = new OcaFloat32(value);
        }

        /// <summary>
        /// Serializes this instance of OcaCurrent to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            return this.currentValue.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaCurrent from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.currentValue.Decode(data, startIndex);
        }
    }

    /// <summary>
    /// A floating-point quantity giving the gain of a stage relative to unity gain. OcaDB is not a physical unit: like, for example, the Volt it is a reference, in this case a gain ratio of unity.
    /// </summary>
    public class OcaDB : OcaValueTypeBase
    {
        /// <summary>
        /// The value is a single 32-bit float in dB. OcaDBr and OcaFrequencyResponse both embed
        /// this type.
        /// </summary>
        private OcaFloat32 dbValue;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null wrapper counts as zero bytes, so OcaDBr and map sizes can still be added up.
            get { return this.dbValue == null ? 0 : this.dbValue.EncodedSize; }
        }

        /// <summary>
        /// Value of decibels.
        /// </summary>
        public float Value
        {
            get { return this.dbValue.Value; }
            set { this.dbValue.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDB class.
        /// </summary>
        public OcaDB()
        {
            this.dbValue = new OcaFloat32();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDB class.
        /// </summary>
        public OcaDB(OcaFloat32 value)
        {
            // The given OcaFloat32 is stored as it is, not copied here.
            this.dbValue = value;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDB class.
        /// </summary>
        public OcaDB(float value)
        {
            this.dbValue = new OcaFloat32(value);
        }

        /// <summary>
        /// Serializes this instance of OcaDB to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            return this.dbValue.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaDB from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.dbValue.Decode(data, startIndex);
        }

        /// <summary>
        /// Returns a String that represents the current OcaDB.
        /// </summary>
        /// <returns>A String that represents the current OcaDB.</returns>
        public override string ToString()
        {
            // The text is the wrapped float's ToString, with no unit added.
            return this.dbValue.ToString();
        }
    }

    /// <summary>
    /// A floating-point quantity giving the level in dB (that is, 10 × the logarithm to the base 10 of the ratio) for a physical signal level value relative to full-scale digital (FSD).
    /// </summary>
    public class OcaDBFS : OcaDatatypesBase
    {
        /// <summary>
        /// This is a single 32-bit float. It derives straight from OcaDatatypesBase and not from
        /// OcaValueTypeBase.
        /// </summary>
        private OcaFloat32 dbfsValue;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null wrapper counts as zero bytes.
            get { return this.dbfsValue == null ? 0 : this.dbfsValue.EncodedSize; }
        }

        /// <summary>
        /// Value of dbFS.
        /// </summary>
        public float Value
        {
            get { return this.dbfsValue.Value; }
            set { this.dbfsValue.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBFS class.
        /// </summary>
        public OcaDBFS()
        {
            this.dbfsValue = new OcaFloat32();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBFS class.
        /// </summary>
        public OcaDBFS(OcaFloat32 value)
        {
            // The given OcaFloat32 is stored as it is, not copied here.
            this.dbfsValue = value;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBFS class.
        /// </summary>
        public OcaDBFS(float value)
        {
            this.dbfsValue = new OcaFloat32(value);
        }

        /// <summary>
        /// Serializes this instance of OcaDBFS to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            return this.dbfsValue.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaDBFS from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.dbfsValue.Decode(data, startIndex);
        }
    }

    /// <summary>
    /// A floating-point quantity (usually a gain) specified with the dBr datatype is a pair of floating-point quantities: a value of class OcaDB as described above, which is the nominal gain, and an additional value which is the nominal zero reference. This datatype allows both the gain value and the gain reference to be altered independently. However the gain reference remains fixed as far as any AES70 device is concerned. The gain reference can be set, however this has no effect except to change the value of the corresponding Value member so as to keep the gain fixed. The idea is that the gain reference would be set to reflect an actual physical gain reference which is not represented anywhere in the device itself.For example, if the gain reference is set to -14dB then a nominal gain of zero dB would actually be -14 dB, and the Value member would be set to 14 to reflect that fact. Alternatively, if the gain reference is set to +8.24 dB then a nominal gain of zero dB would actually be +8.24 dB, and the Value member would be set to -8.24 to reflect that.
    /// </summary>
    public class OcaDBr : OcaValueTypeBase
    {
        /// <summary>
        /// The gain value comes first on the wire, then the reference. Decode reads them back in
        /// that order.
        /// </summary>
        private OcaDB absValue;
        private OcaDBz refValue;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // The size is the OcaDB part plus the OcaDBz part. Each is a single float wrapper.
            get
            {
                int size = 0;

                size += this.absValue.EncodedSize;
                size += this.refValue.EncodedSize;

                return size;
            }
        }

        /// <summary>
        /// Absolute value of decibel reference.
        /// </summary>
        public float Value
        {
            // Setting Value changes only the gain field. Nothing in this class changes Ref in
            // response.
            get { return this.absValue.Value; }
            set { this.absValue.Value = value; }
        }

        /// <summary>
        /// Value of decibels.
        /// </summary>
        public float Ref
        {
            // Setting Ref changes only the reference field. Value is not adjusted here when Ref
            // changes.
            get { return this.refValue.Value; }
            set { this.refValue.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBr class.
        /// </summary>
        public OcaDBr()
        {
            this.absValue = new OcaDB();
            this.refValue = new OcaDBz();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBr class.
        /// </summary>
        public OcaDBr(OcaDB absValue, OcaDBz refValue)
        {
            // Both parts are stored as they are, so changes through Value and Ref reach the
            // caller's objects.
            this.absValue = absValue;
            this.refValue = refValue;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBr class.
        /// </summary>
        public OcaDBr(float absValue, float refValue)
        {
            this.absValue = new OcaDB(absValue);
            this.refValue = new OcaDBz(refValue);
        }

        /// <summary>
        /// Serializes this instance of OcaDBr to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            List<byte> buffer = new List<byte>();

            // The gain value is written before the reference, and Decode depends on this order.
            buffer.AddRange(this.absValue.Encode());
            buffer.AddRange(this.refValue.Encode());

            return buffer.ToArray();
        }

        /// <summary>
        /// De-serializes this instance of OcaDBr from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            // The index moves by the gain value's size, so the reference is read right after it.
            int index = startIndex;

            this.absValue.Decode(data, index);
            index += this.absValue.EncodedSize;

            this.refValue.Decode(data, index);
        }

        /// <summary>
        /// Returns a String that represents the current OcaDBr.
        /// </summary>
        /// <returns>A String that represents the current OcaDBr.</returns>
        public override string ToString()
        {
            // The text shows the plain float values of both parts.
            return string.Format("[Value:{0}, Ref:{1}]", this.Value, this.Ref);
        }
    }

    /// <summary>
    /// A floating-point quantity giving the level in dB (that is, 20 × the logarithm to the base 10 of the ratio) for a physical signal level value measured in volts relative to the level of the unity-gain signal with an amplitude of 775 mV.
    /// </summary>
    public class OcaDBu : OcaDatatypesBase
    {
        /// <summary>
        /// The value is a single 32-bit float in dBu, and its encoding is the float's encoding.
        /// </summary>
        private OcaFloat32 dbuValue;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null wrapper counts as zero bytes.
            get { return this.dbuValue == null ? 0 : this.dbuValue.EncodedSize; }
        }

        /// <summary>
        /// Value of decibels.
        /// </summary>
        public float Value
        {
            get { return this.dbuValue.Value; }
            set { this.dbuValue.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBu class.
        /// </summary>
        public OcaDBu()
        {
            this.dbuValue = new OcaFloat32();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBu class.
        /// </summary>
        public OcaDBu(OcaFloat32 value)
        {
            // The given OcaFloat32 is stored as it is, not copied here.
            this.dbuValue = value;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBu class.
        /// </summary>
        public OcaDBu(float value)
        {
            this.dbuValue = new OcaFloat32(value);
        }

        /// <summary>
        /// Serializes this instance of OcaDBu to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            return this.dbuValue.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaDBu from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.dbuValue.Decode(data, startIndex);
        }
    }

    /// <summary>
    /// A floating-point quantity giving the level in dB (that is, 20 × the logarithm to the base 10 of the ratio) for a physical signal level value measured in volts relative to a level of 1.0 volt.
    /// </summary>
    public class OcaDBV : OcaDatatypesBase
    {
        /// <summary>
        /// The value is a single 32-bit float in dBV, and its encoding is the float's encoding.
        /// </summary>
        private OcaFloat32 dbvValue;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null wrapper counts as zero bytes.
            get { return this.dbvValue == null ? 0 : this.dbvValue.EncodedSize; }
        }

        /// <summary>
        /// Value of dbV.
        /// </summary>
        public float Value
        {
            get { return this.dbvValue.Value; }
            set { this.dbvValue.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBV class.
        /// </summary>
        public OcaDBV()
        {
            this.dbvValue = new OcaFloat32();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBV class.
        /// </summary>
        public OcaDBV(OcaFloat32 value)
        {
            // The given OcaFloat32 is stored as it is, not copied here.
            this.dbvValue = value;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBV class.
        /// </summary>
        public OcaDBV(float value)
        {
            this.dbvValue = new OcaFloat32(value);
        }

        /// <summary>
        /// Serializes this instance of OcaDBV to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            return this.dbvValue.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaDBV from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.dbvValue.Decode(data, startIndex);
        }
    }

    /// <summary>
    /// A floating-point, dimensionless quantity giving the amount of gain in dB to be added to a starting point reference gain to give the actual gain.For example, if the gain reference is set to -14dB then an OcaDBr gain of zero dB would actually be -14 dB, and an OcaDBr gain of 12 dB would actually be -2dB. Alternatively, if the gain reference is set to +8.24 dB then an OcaDBr gain of zero dB would actually be +8.24 dB, and an OcaDBr gain of 12 dB would actually be 20.24 dB.
    /// </summary>
    public class OcaDBz : OcaValueTypeBase
    {
        /// <summary>
        /// The value is a single 32-bit float. OcaDBr uses it as the reference part.
        /// </summary>
        private OcaFloat32 dbzValue;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null wrapper counts as zero bytes, so OcaDBr can still add up its size.
            get { return this.dbzValue == null ? 0 : this.dbzValue.EncodedSize; }
        }

        /// <summary>
        /// Value of dbZ
        /// </summary>
        public float Value
        {
            get { return this.dbzValue.Value; }
            set { this.dbzValue.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBz class.
        /// </summary>
        public OcaDBz()
        {
            this.dbzValue = new OcaFloat32();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBz class.
        /// </summary>
        public OcaDBz(OcaFloat32 value)
        {
            // The given OcaFloat32 is stored as it is, not copied here.
            this.dbzValue = value;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDBz class.
        /// </summary>
        public OcaDBz(float value)
        {
            this.dbzValue = new OcaFloat32(value);
        }

        /// <summary>
        /// Serializes this instance of OcaDBz to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            return this.dbzValue.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaDBz from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.dbzValue.Decode(data, startIndex);
        }
    }

    /// <summary>
    /// Specifies an interval of time as measured by an integral number of physical units, typically used to specify an extra delay in a device.
    /// </summary>
    public class OcaDelayValue : OcaValueTypeBase
    {
        /// <summary>
        /// The amount is a float, and the unit is a one-byte enum item. On the wire the amount
        /// comes first, then the unit.
        /// </summary>
        private OcaFloat32 delayValue;
        private OcaEnumItem delayUnit;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            get
            {
                // Neither part is checked for null here, so both must be set before the size is
                // read.
                int result = this.delayValue.EncodedSize;
                result += this.delayUnit.EncodedSize;

                return result;
            }
        }

        /// <summary>
        /// Value of a specified delay.
        /// </summary>
        public float DelayValue
        {
            get { return this.delayValue.Value; }
            set { this.delayValue.Value = value; }
        }

        /// <summary>
        /// The physical unit being represented by this value.
        /// </summary>
        public OcaDelayUnit DelayUnit
        {
            // The stored byte is cast straight to OcaDelayUnit. A byte with no matching member
            // still comes back as that numeric enum value.
            get { return (OcaDelayUnit)this.delayUnit.Value; }
            // The cast to byte keeps only the low 8 bits of the enum value, so units must fit in
            // one byte to survive the trip over the wire.
            set { this.delayUnit.Value = (byte)value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDelayValue class.
        /// </summary>
        public OcaDelayValue()
        {
            this.delayValue = new OcaFloat32();
            this.delayUnit = new OcaEnumItem();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDelayValue class.
        /// </summary>
        public OcaDelayValue(OcaFloat32 value, OcaDelayUnit unit)
        {
            // The value wrapper is kept as given, but the unit is always stored in a new enum
            // item.
            this.delayValue = value;
            this.delayUnit = new OcaEnumItem((byte)unit);
        }

        /// <summary>
        /// Instantiates a new instance of the OcaDelayValue class.
        /// </summary>
        public OcaDelayValue(float value, OcaDelayUnit unit)
        {
            this.delayValue = new OcaFloat32(value);
            this.delayUnit = new OcaEnumItem((byte)unit);
        }

        /// <summary>
        /// Serializes this instance of OcaDelayValue to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            List<byte> buffer = new List<byte>();

            // The amount is written first, then the unit, and Decode reads them back in the same
            // order.
            buffer.AddRange(this.delayValue.Encode());
            buffer.AddRange(this.delayUnit.Encode());

            return buffer.ToArray();
        }

        /// <summary>
        /// De-serializes this instance of OcaDelayValue from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            int index = startIndex;

            // The index moves by the float's size, so the unit byte is read right after it.
            this.delayValue.Decode(data, index);
            index += this.delayValue.EncodedSize;

            this.delayUnit.Decode(data, index);
        }

        /// <summary>
        /// Returns a String that represents the current OcaDelayValue.
        /// </summary>
        /// <returns>A String that represents the current OcaDelayValue.</returns>
        public override string ToString()
        {
            // The unit is shown through its GetDescription text, not its numeric value.
            return string.Format("[DelayValue:{0}, DelayUnit:{1}]", this.DelayValue, this.DelayUnit.GetDescription());
        }
    }

    /// <summary>
    /// A floating-point quantity giving a frequency value in Hertz (cycles per second).
    /// </summary>
    public class OcaFrequency : OcaValueTypeBase
    {
        /// <summary>
        /// The value is a single 32-bit float in hertz. OcaMediaClockRate and OcaFrequencyResponse
        /// both embed this type.
        /// </summary>
        private OcaFloat32 frequencyValue;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null wrapper counts as zero bytes, so map and clock-rate sizes can still be added
            // up.
            get { return this.frequencyValue == null ? 0 : this.frequencyValue.EncodedSize; }
        }

        /// <summary>
        /// Value of a specified frequency.
        /// </summary>
        public float Value
        {
            get { return this.frequencyValue.Value; }
            set { this.frequencyValue.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaFrequency class.
        /// </summary>
        public OcaFrequency()
        {
            this.frequencyValue = new OcaFloat32();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaFrequency class.
        /// </summary>
        public OcaFrequency(OcaFloat32 value)
        {
            // The given OcaFloat32 is stored as it is, not copied here.
            this.frequencyValue = value;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaFrequency class.
        /// </summary>
        public OcaFrequency(float value)
        {
            this.frequencyValue = new OcaFloat32(value);
        }

        /// <summary>
        /// Serializes this instance of OcaFrequency to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            return this.frequencyValue.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaFrequency from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.frequencyValue.Decode(data, startIndex);
        }
    }

    /// <summary>
    /// A set of associations between a floating-point frequency value and a floating-point amplitude response in Decibels.
    /// </summary>
    public class OcaFrequencyResponse : OcaDatatypesBase
    {
        /// <summary>
        /// The response is held entirely in this frequency-to-dB map. Size, encoding and decoding
        /// all pass straight to the map.
        /// </summary>
        private OcaMap<OcaFrequency, OcaDB> characteristics;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // Unlike the single-float types, there is no null check here, so the map must be set
            // before the size is read.
            get { return this.characteristics.EncodedSize; }
        }

        /// <summary>
        /// A set of associations between a floating-point frequency value and a floating-point amplitude response in Decibels.
        /// </summary>
        public OcaMap<OcaFrequency, OcaDB> Characteristics
        {
            get { return this.characteristics; }
            set { this.characteristics = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaFrequencyResponse class.
        /// </summary>
        public OcaFrequencyResponse()
        {
            this.characteristics = new OcaMap<OcaFrequency, OcaDB>();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaFrequencyResponse class.
        /// </summary>
        public OcaFrequencyResponse(OcaMap<OcaFrequency, OcaDB> characteristics)
        {
            // The given map is stored as it is, so entries the caller adds later are included when
            // encoding.
            this.characteristics = characteristics;
        }

        /// <summary>
        /// Serializes this instance of OcaFrequencyResponse to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            return this.characteristics.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaFrequencyResponse from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            // The map decodes in place from startIndex.
            this.characteristics.Decode(data, startIndex);
        }
    }

    /// <summary>
    /// Specifies a difference between two electrical impedance values.
    /// </summary>
    public class OcaImpedance : OcaValueTypeBase
    {
        /// <summary>
        /// Magnitude and phase are separate 32-bit floats. On the wire the magnitude comes first,
        /// then the phase.
        /// </summary>
        private OcaFloat32 magnitude;
        private OcaFloat32 phase;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // The size is magnitude plus phase, in encoding order.
            get
            {
                int result = 0;

                result += this.magnitude.EncodedSize;
                result += this.phase.EncodedSize;

                return result;
            }
        }

        /// <summary>
        /// Value of impedance magnitude.
        /// </summary>
        public float Magnitude
        {
            get { return this.magnitude.Value; }
            set { this.magnitude.Value = value; }
        }

        /// <summary>
        /// Value of impedance phase.
        /// </summary>
        public float Phase
        {
            get { return this.phase.Value; }
            set { this.phase.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaImpedance class.
        /// </summary>
        public OcaImpedance()
        {
            this.magnitude = new OcaFloat32();
            this.phase = new OcaFloat32();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaImpedance class.
        /// </summary>
        public OcaImpedance(OcaFloat32 magnitude, OcaFloat32 phase)
        {
            // The given wrappers are stored as they are, so the properties write through to the
            // caller's objects.
            this.magnitude = magnitude;
            this.phase = phase;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaImpedance class.
        /// </summary>
        public OcaImpedance(float magnitude, float phase)
        {
            this.magnitude = new OcaFloat32(magnitude);
            this.phase = new OcaFloat32(phase);
        }

        /// <summary>
        /// Serializes this instance of OcaImpedance to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            List<byte> buffer = new List<byte>();

            // The magnitude is written before the phase, and Decode depends on this order.
            buffer.AddRange(this.magnitude.Encode());
            buffer.AddRange(this.phase.Encode());

            return buffer.ToArray();
        }

        /// <summary>
        /// De-serializes this instance of OcaImpedance from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            // If both floats do not fit from startIndex, the method throws before either field is
            // changed.
            if (startIndex + this.EncodedSize > data.Length)
            {
                string msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", this.EncodedSize, startIndex);
                throw new System.ArgumentOutOfRangeException("startIndex", msg);
            }

            // The index moves by the magnitude's size, so the phase is read right after it.
            int index = startIndex;

            this.magnitude.Decode(data, index);
            index += this.magnitude.EncodedSize;

            this.phase.Decode(data, index);
        }

        /// <summary>
        /// Returns a String that represents the current OcaImpedance.
        /// </summary>
        /// <returns>A String that represents the current OcaImpedance.</returns>
        public override string ToString()
        {
            return string.Format("[Magnitude:{0}, Phase:{1}]", this.Magnitude, this.Phase);
        }
    }

    /// <summary>
    /// The period between occurrences of an event.
    /// </summary>
    public class OcaPeriod : OcaDatatypesBase
    {
        /// <summary>
        /// The period is an unsigned 32-bit integer, not a float like the other quantities here.
        /// </summary>
        private OcaUInt32 period;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null wrapper counts as zero bytes.
            get { return this.period == null ? 0 : this.period.EncodedSize; }
        }

        /// <summary>
        /// Value of a specified period.
        /// </summary>
        public uint Period
        {
            get { return this.period.Value; }
            set { this.period.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaPeriod class.
        /// </summary>
        public OcaPeriod()
        {
            this.period = new OcaUInt32();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaPeriod class.
        /// </summary>
        public OcaPeriod(OcaUInt32 period)
        {
            // The given OcaUInt32 is stored as it is, not copied here.
            this.period = period;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaPeriod class.
        /// </summary>
        public OcaPeriod(uint period)
        {
            this.period = new OcaUInt32(period);
        }

        /// <summary>
        /// Serializes this instance of OcaPeriod to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            // There is no framing of its own; the bytes are the unsigned 32-bit encoding.
            return this.period.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaPeriod from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.period.Decode(data, startIndex);
        }
    }
}
