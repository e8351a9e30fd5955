using System;
using System.Linq;
using System.Resources;
using System.Collections.Generic;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Defines the rates available at one clock input.
    /// </summary>
    public class OcaMediaClockRate : OcaDatatypesBase
    {
        /// <summary>
        /// The fields are listed in wire order: nominal rate, pull range, accuracy, jitter. Encode
        /// and Decode both follow this order.
        /// </summary>
        private OcaFrequency nominalRate;
        private OcaFrequency pullRange;
        private OcaFloat32 accuracy;
        private OcaFloat32 jitterMax;

        /// <summary>
        /// Number of bytes required to represent this instance OcaMediaClockRate in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // The size is the sum of the four float-based fields, in encoding order.
            get
            {
                int size = 0;

                size += this.nominalRate.EncodedSize;
                size += this.pullRange.EncodedSize;
                size += this.accuracy.EncodedSize;
                size += this.jitterMax.EncodedSize;

                return size;
            }
        }

        /// <summary>
        /// A non-negative floating-point value quantity in Hz (cycles per second) giving the clock rate(s) available from this signal.
        /// </summary>
        public float NominalRate
        {
            // The float properties read and write the wrapped objects, so a wrapper passed to the
            // constructor is changed too.
            get { return this.nominalRate.Value; }
            set { this.nominalRate.Value = value; }
        }

        /// <summary>
        /// The maximum supported deviation of the actual clock rate from the identified NominalRate. A value of zero specifies no pull-up or pull-down capability. Self-clocked or word-clocked signals will typically have a zero PullRange value.
        /// </summary>
        public float PullRange
        {
            get { return this.pullRange.Value; }
            set { this.pullRange.Value = value; }
        }

        /// <summary>
        /// A non-negative floating-point quantity in ppm that gives the maximum deviation of the actual clock rate from the specified NominalRate and PullRange for source signals, or specifies the minimum accuracy limit that this input will tolerate for sink signals.
        /// </summary>
        public float Accuracy
        {
            get { return this.accuracy.Value; }
            set { this.accuracy.Value = value; }
        }

        /// <summary>
        /// A non-negative floating-point quantity in ns giving the maximum cycle-to-cycle incremental jitter of the clock. For signals that encode a clock (such as S/PDIF and AES3), this is measured at the point where the clock is extracted (which is not necessarily the zero-crossing of the physical signal). A value of zero indicates no jitter guarantee.
        /// </summary>
        public float JitterMax
        {
            get { return this.jitterMax.Value; }
            set { this.jitterMax.Value = value; }
        }

        /// <summary>
        /// Instantiates an instance of OcaMediaClockRate
        /// </summary>
        public OcaMediaClockRate()
        {
            this.nominalRate = new OcaFrequency();
            this.pullRange = new OcaFrequency();
            this.accuracy = new OcaFloat32();
            this.jitterMax = new OcaFloat32();
        }

        /// <summary>
        /// Instantiates an instance of OcaMediaClockRate
        /// </summary>
        public OcaMediaClockRate(OcaFrequency nominalRate, OcaFrequency pullRange, OcaFloat32 accuracy, OcaFloat32 jitterMax)
        {
            // The given wrappers are stored as they are, not copied here.
            this.nominalRate = nominalRate;
            this.pullRange = pullRange;
            this.accuracy = accuracy;
            this.jitterMax = jitterMax;
        }

        /// <summary>
        /// Instantiates an instance of OcaMediaClockRate
        /// </summary>
        public OcaMediaClockRate(float nominalRate, float pullRange, float accuracy, float jitterMax)
        {
            this.nominalRate = new OcaFrequency(nominalRate);
            this.pullRange = new OcaFrequency(pullRange);
            this.accuracy = new OcaFloat32(accuracy);
            this.jitterMax = new OcaFloat32(jitterMax);
        }

        /// <summary>
        /// Serializes this OcaMediaClockRate to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            List<byte> buffer = new List<byte>();

            // The order nominal rate, pull range, accuracy, jitter is the wire layout, and Decode
            // must match it.
            buffer.AddRange(this.nominalRate.Encode());
            buffer.AddRange(this.pullRange.Encode());
            buffer.AddRange(this.accuracy.Encode());
            buffer.AddRange(this.jitterMax.Encode());

            return buffer.ToArray();
        }

        /// <summary>
        /// De-serializes an instance of OcaMediaClockRate from binary data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        public override void Decode(byte[] data, int startIndex)
        {
            // If the whole record does not fit from startIndex, the method throws before any field
            // is changed. This means a short buffer leaves the old values in place.
            if (startIndex + this.EncodedSize > data.Length)
            {
                string msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", this.EncodedSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            // The index moves by each field's size, so the four values are read back to back.
            int index = startIndex;

            this.nominalRate.Decode(data, index);
            index += this.nominalRate.EncodedSize;

            this.pullRange.Decode(data, index);
            index += this.pullRange.EncodedSize;

            this.accuracy.Decode(data, index);
            index += this.accuracy.EncodedSize;

            this.jitterMax.Decode(data, index);
        }

        /// <summary>
        /// Returns a String that represents the current OcaMediaClockRate.
        /// </summary>
        /// <returns>A String that represents the current OcaMediaClockRate.</returns>
        public override string ToString()
        {
            // The text shows the plain float values, not the wrapper objects.
            return string.Format("[NominalRate:{0}, PullRange:{1} Accuracy:{2}, JitterMax:{3}]", this.NominalRate, this.PullRange, this.Accuracy, this.JitterMax);
        }
    }
    /// <summary>
    /// The seconds portion of a time quantity in PTP time format. When used stand-alone as a datatype, it has only this one field as its value.
    /// </summary>
    public class OcaPTPSeconds : OcaDatatypesBase
    {
        /// <summary>
        /// All 64 bits hold the seconds count, so this type encodes exactly as OcaUInt64 does.
        /// </summary>
        private OcaUInt64 ptpValue;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null wrapper counts as zero bytes, so OcaTimePTP can still add up its size.
            get { return this.ptpValue == null ? 0 : this.ptpValue.EncodedSize; }
        }

        /// <summary>
        /// Seconds value.
        /// </summary>
        public ulong Value
        {
            get { return this.ptpValue.Value; }
            set { this.ptpValue.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaPTPSeconds class.
        /// </summary>
        public OcaPTPSeconds()
        {
            this.ptpValue = new OcaUInt64();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaPTPSeconds class.
        /// </summary>
        public OcaPTPSeconds(OcaUInt64 value)
        {
            // The given OcaUInt64 is stored as it is, not copied here.
            this.ptpValue = value;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaPTPSeconds class.
        /// </summary>
        public OcaPTPSeconds(UInt64 value)
        {
            this.ptpValue = new OcaUInt64(value);
        }

        /// <summary>
        /// Serializes this instance of OcaPTPSeconds to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            // There is no framing of its own; the bytes are the unsigned 64-bit encoding.
            return this.ptpValue.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaPTPSeconds from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.ptpValue.Decode(data, startIndex);
        }
    }
    /// <summary>
    /// Specifies a difference between two instants in the time domain. The quantity is timing-format neutral, but in practice applies to IEEE 1588 precision time protocol (PTP) time if derived from an instant value that is PTP time.
    /// </summary>
    public class OcaTimeInterval : OcaValueTypeBase
    {
        /// <summary>
        /// A single 32-bit float holds the interval, and ToString shows it in seconds.
        /// </summary>
        private OcaFloat32 timeValue;

        /// <summary>
        /// Number of bytes required to represent this value in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // A null wrapper counts as zero bytes.
            get { return this.timeValue == null ? 0 : this.timeValue.EncodedSize; }
        }

        /// <summary>
        /// Time value.
        /// </summary>
        public float Value
        {
            get { return this.timeValue.Value; }
            set { this.timeValue.Value = value; }
        }

        /// <summary>
        /// Instantiates a new instance of the OcaTimeInterval class.
        /// </summary>
        public OcaTimeInterval()
        {
            this.timeValue = new OcaFloat32();
        }

        /// <summary>
        /// Instantiates a new instance of the OcaTimeInterval class.
        /// </summary>
        public OcaTimeInterval(OcaFloat32 value)
        {
            // The given OcaFloat32 is stored as it is, not copied here.
            this.timeValue = value;
        }

        /// <summary>
        /// Instantiates a new instance of the OcaTimeInterval class.
        /// </summary>
        public OcaTimeInterval(float value)
        {
            this.timeValue = new OcaFloat32(value);
        }

        /// <summary>
        /// Serializes this instance of OcaTimeInterval to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            return this.timeValue.Encode();
        }

        /// <summary>
        /// De-serializes this instance of OcaTimeInterval from binary data.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            this.timeValue.Decode(data, startIndex);
        }

        /// <summary>
        /// Returns a String that represents the current OcaTimeInterval.
        /// </summary>
        /// <returns>A String that represents the current OcaTimeInterval.</returns>
        public override string ToString()
        {
            // The wrapped object's own ToString supplies the number, and "s" is added after it.
            return string.Format("{0}s", this.timeValue);
        }
    }

    /// <summary>
    /// Specifies a PTP time, including sign bit.
    /// </summary>
    public class OcaTimePTP : OcaDatatypesBase
    {
        /// <summary>
        /// The sign is a separate boolean and is not folded into the seconds. So the seconds and
        /// nanoseconds always hold the magnitude, and Negative applies to both.
        /// </summary>
        private OcaBoolean negative;
        private OcaPTPSeconds seconds;
        private OcaUInt32 nanoseconds;

        /// <summary>
        /// Number of bytes required to represent this instance OcaTimePTP in binary form.
        /// </summary>
        public override int EncodedSize
        {
            // The size is sign plus seconds plus nanoseconds, in encoding order.
            get
            {
                int size = 0;

                size += this.negative.EncodedSize;
                size += this.seconds.EncodedSize;
                size += this.nanoseconds.EncodedSize;

                return size;
            }
        }

        /// <summary>
        /// The sign of the time quantity is negative if True and is positive otherwise.
        /// </summary>
        public bool Negative
        {
            get { return this.negative.Value; }
            set { this.negative.Value = value; }
        }

        /// <summary>
        /// The seconds portion of a time quantity in PTP time format.
        /// </summary>
        public ulong Seconds
        {
            get { return this.seconds.Value; }
            set { this.seconds.Value = value; }
        }

        /// <summary>
        /// The nanoseconds portion of a time quantity in PTP and AES67 time format. If a time interval is expressed as Seconds = 3 and Nanoseconds = 0xC4653600 then the value of the time interval is 3.3 seconds (that is, 3.3 = 3 + 0.3 = 3 + 0xC4653600/0x100000000). This format is standardized in IEEE 1588 and AES67.
        /// </summary>
        public uint Nanoseconds
        {
            get { return this.nanoseconds.Value; }
            set { this.nanoseconds.Value = value; }
        }

        /// <summary>
        /// Instantiates an instance of OcaTimePTP
        /// </summary>
        public OcaTimePTP()
        {
            this.negative = new OcaBoolean();
            this.seconds = new OcaPTPSeconds();
            this.nanoseconds = new OcaUInt32();
        }

        /// <summary>
        /// Instantiates an instance of OcaTimePTP
        /// </summary>
        public OcaTimePTP(OcaBoolean negative, OcaPTPSeconds seconds, OcaUInt32 nanoseconds)
        {
            // The given parts are stored as they are, not copied here.
            this.negative = negative;
            this.seconds = seconds;
            this.nanoseconds = nanoseconds;
        }

        /// <summary>
        /// Instantiates an instance of OcaTimePTP
        /// </summary>
        public OcaTimePTP(bool negative, ulong seconds, uint nanoseconds)
        {
            this.negative = new OcaBoolean(negative);
            this.seconds = new OcaPTPSeconds(seconds);
            this.nanoseconds = new OcaUInt32(nanoseconds);
        }

        /// <summary>
        /// Serializes this OcaTimePTP to binary form.
        /// </summary>
        public override byte[] Encode()
        {
            List<byte> buffer = new List<byte>();

            // The sign goes first on the wire, then the 64-bit seconds, then the 32-bit
            // nanoseconds, and Decode reads them in the same order.
            buffer.AddRange(this.negative.Encode());
            buffer.AddRange(this.seconds.Encode());
            buffer.AddRange(this.nanoseconds.Encode());

            return buffer.ToArray();
        }

        /// <summary>
        /// De-serializes an instance of OcaTimePTP from binary data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        public override void Decode(byte[] data, int startIndex)
        {
            // If the whole record does not fit from startIndex, the method throws before anything
            // is decoded.
            if (startIndex + this.EncodedSize > data.Length)
            {
                string msg = string.Format("Data array is too small to read a {0}-byte value at offset {1}.", this.EncodedSize, startIndex);
                throw new ArgumentOutOfRangeException("startIndex", msg);
            }

            int index = startIndex;

            // The index moves by each part's size, so the three parts are read back to back.
            this.negative.Decode(data, index);
            index += this.negative.EncodedSize;

            this.seconds.Decode(data, index);
            index += this.seconds.EncodedSize;

            this.nanoseconds.Decode(data, index);
        }

        /// <summary>
        /// Returns a String that represents the current OcaTimePTP.
        /// </summary>
        /// <returns>A String that represents the current OcaTimePTP.</returns>
        public override string ToString()
        {
            // The nanoseconds are printed as the raw 32-bit field, without conversion to a
            // fraction.
            return string.Format("[Negative:{0}, Seconds:{1} Nanoseconds:{2}]", this.Negative, this.Seconds, this.Nanoseconds);
        }
    }
}
