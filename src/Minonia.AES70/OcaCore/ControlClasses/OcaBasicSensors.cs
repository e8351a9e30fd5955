/*
 * Defines typed AES70 sensor proxies for boolean, bitstring, 64-bit float and 16-bit and 32-bit
 * integer readings, over base classes that only pass the gateway up. Each concrete class sets its
 * ClassName and object number, calls Init with class level 5 and may attach a handler to
 * ReadingChanged. Its Reading properties return readingProp's current value. The Get methods await
 * readingProp, either a property read or ExecuteCommand with a method ID, log the status and
 * return it with the value. GetInitialValue starts one such read without awaiting it.
 */
using Minonia.AES70.Ocp1;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// <para>
    /// A sensor based on a primitive data type.
    /// </para>
    /// </summary>
    public abstract class OcaBasicSensor : OcaSensor
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the OcBasicSensor class.
        /// </summary>
        protected OcaBasicSensor(IOcpGateway gateway) : base(gateway)
        {
        }
        #endregion
    }

    /// <summary>
    /// A sensor based on a primitive data type.
    /// </summary>
    public abstract class OcaBasicSensor<T> : OcaSensor<T> where T : OcaDatatypesBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the OcBasicSensor class.
        /// </summary>
        protected OcaBasicSensor(IOcpGateway gateway) : base(gateway)
        {
        }
        #endregion
    }

    /// <summary>
    /// <para>
    /// A basic sensor with the respective min/max values, based on a OcValueBase.
    /// </para>
    /// </summary>
    public abstract class OcaBasicValueSensor<T> : OcaValueSensor<T> where T : OcaValueTypeBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the OcBasicValueSensor class.
        /// </summary>
        protected OcaBasicValueSensor(IOcpGateway gateway) : base(gateway)
        {
        }
        #endregion
    }

    /// <summary>
    /// OcaBitstringSensor - a sensor to return a bit field/bitmask/bitstring.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Each bit position of the bitstring may itself represent a specific value from some mapping table.
    /// </para>
    /// </remarks>
    [OcaControlClass]
    public class OcaBitstringSensor : OcaBasicSensor<OcaBitstring>
    {
        /// <summary>
        /// Class level of this sensor in the AES70 class tree: its class ID "1.1.2.1.13" has five
        /// fields, and both method IDs below use this level.
        /// </summary>
        private const ushort DefLevel = 5;
        public OcaBitstringSensor() : this(null, 0) { }
        /// <summary>
        /// A one-argument call binds here rather than to the next overload, since C# prefers the
        /// candidate that needs no default argument; both end with no handler.
        /// </summary>
        public OcaBitstringSensor(IOcpGateway gateway) : this(gateway, 0, null) { }
        public OcaBitstringSensor(IOcpGateway gateway, System.EventHandler handler = null) : this(gateway, 0, handler) { }

        // OcBitstringSensor methods
        private readonly OcaMethodID getNrBitsMthdId = new OcaMethodID(DefLevel, 1);
        /// <summary>
        /// With getNrBitsMthdId, these are the method IDs (level 5, index 1 and 2) that
        /// ExecuteCommand sends for GetNrBits and GetBit.
        /// </summary>
        private readonly OcaMethodID getBitMthdId = new OcaMethodID(DefLevel, 2);

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the OcBitstringSensor class.
        /// </summary>
        public OcaBitstringSensor(IOcpGateway gateway, uint ONo, System.EventHandler handler = null) : base(gateway)
        {
            ClassName = nameof(OcaBitstringSensor);
            // The shorter constructors pass 0, leaving the object number to be set later, as the
            // MXE5 controller does once it has found the object by role.
            ObjectNumber.Value = ONo;

            Init(this, DefLevel, 1, 3);
            if (handler != null)
                ReadingChanged += handler;
        }

        #endregion

        /// <summary>
        /// Taken from readingProp's current value, not from a method call, so it can differ from
        /// what GetNrBits returns.
        /// </summary>
        public ushort NrBits => readingProp.CurrentValue.NrBits.Value;

        public async Task<(OcaStatus, ushort)> GetNrBits()
        {
            // The count comes back as the method's OcaUInt16 result and is logged with the status
            // before both are returned.
            var response = await readingProp.ExecuteCommand<OcaUInt16>(getNrBitsMthdId).ConfigureAwait(false);
            LogResponse(response.Item1, $"[NrBits:{response.Item2.Value}]", nameof(GetNrBits));
            return (response.Item1, response.Item2.Value);
        }

        public byte[] Bitstring => readingProp.CurrentValue.Bitstring;

        /// <summary>
        /// Returns the status of the property read together with the Bitstring cached once the read
        /// has finished.
        /// </summary>
        public async Task<(OcaStatus, byte[])> GetBitstring()
        {
            var response = await readingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, readingProp.ToString(), nameof(GetBitstring));
            return (response, Bitstring);
        }

        public async Task<(OcaStatus, bool)> GetBit(ushort bitNr)
        {
            // The method takes one parameter, the bit number, sent as OcaUInt16.
            var parameters = new Ocp1OutboundParameters(1);
            parameters.ParameterList.Add(new OcaUInt16(bitNr));

            var response = await readingProp.ExecuteCommand<OcaBoolean>(this.getBitMthdId, parameters).ConfigureAwait(false);
            LogResponse(response.Item1, $"[Bit{bitNr}:{response.Item2.Value}]", nameof(GetBit));
            return (response.Item1, response.Item2.Value);
        }

        /// <summary>
        /// Runs the base setup, then starts one bitstring read without awaiting it; any exception
        /// from that read is passed to LogException.
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();

            // initial read
            GetBitstring().SafeFireAndForget(ex => LogException(ex.ToString()));
        }

        /// <summary>
        /// Its five fields match DefLevel 5, as do the other sensor IDs below, which differ only in
        /// the last field.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.2.1.13", 2);
    }

    /// <summary>
    /// OcaBooleanSensor.
    /// A sensor class for boolean readings.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This sensor-based class is intended for reporting boolean values. (E.g. as non-latching button.).
    /// </para>
    /// </remarks>
    [OcaControlClass]
    public class OcaBooleanSensor : OcaBasicSensor<OcaBoolean>
    {
        /// <summary>
        /// Protected here, unlike the bitstring sensor's private DefLevel, so subclasses can reuse
        /// the level.
        /// </summary>
        protected const ushort DefLevel = 5;

        /// <summary>
        /// Without arguments the sensor has no gateway and object number 0 until both are assigned,
        /// as the MXE5 controller does through Gateway and ObjectNumber.
        /// </summary>
        public OcaBooleanSensor() : this(null, 0, null) { }
        public OcaBooleanSensor(IOcpGateway gateway) : this(gateway, 0, null) { }
        public OcaBooleanSensor(IOcpGateway gateway, System.EventHandler handler = null) : this(gateway, 0, handler) { }

        public OcaBooleanSensor(IOcpGateway gateway, uint oNo, System.EventHandler handler = null) : base(gateway)
        {
            ClassName = nameof(OcaBooleanSensor);
            ObjectNumber.Value = oNo;

            Init(this, DefLevel, 1, 1);
            if (handler != null)
                ReadingChanged += handler;
        }

        /// <summary>
        /// The cached OcaBoolean's value; it is false after ResetState.
        /// </summary>
        public bool Reading => readingProp.CurrentValue.Value;

        public async Task<(OcaStatus, bool)> GetReading()
        {
            // Awaits the read of the reading property, logs the status with the property text and
            // method name, and returns it with Reading as it then stands.
            var response = await readingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, readingProp.ToString(), nameof(GetReading));
            return (response, Reading);
        }

        protected override void GetInitialValue()
        {
            // Same order as the bitstring sensor: the base setup first, then one read that is not
            // awaited.
            base.GetInitialValue();

            // initial read
            GetReading().SafeFireAndForget(ex => LogException(ex.ToString()));
        }

        /// <summary>
        /// Resets the reading to FALSE.
        /// </summary>
        public override void ResetState()
        {
            // The base reset runs first, and the reading is then assigned false, so Reading
            // returns false until a new value arrives, as after the MXE5 controller resets its
            // controls on a lost connection.
            base.ResetState();

            readingProp.AssignValue(new OcaBoolean(false));
        }

        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.2.1.1", 2);

    }

    /// <summary>
    /// OcaFloat64Sensor.
    /// A sensor based on 64-bit floating point value.
    /// </summary>
    [OcaControlClass]
    public class OcaFloat64Sensor : OcaBasicValueSensor<OcaFloat64>
    {
        protected const ushort DefLevel = 5;

        public OcaFloat64Sensor() : this(null, 0, null) { }
        public OcaFloat64Sensor(IOcpGateway gateway) : this(gateway, 0, null) { }
        public OcaFloat64Sensor(IOcpGateway gateway, System.EventHandler handler = null) : this(gateway, 0, handler) { }

        /// <summary>
        /// Same constructor chain as the boolean sensor: every overload ends here, with a null
        /// gateway and object number 0 when they are omitted.
        /// </summary>
        public OcaFloat64Sensor(IOcpGateway gateway, uint oNo, System.EventHandler handler = null) : base(gateway)
        {
            ClassName = nameof(OcaFloat64Sensor);
            ObjectNumber.Value = oNo;

            Init(this, DefLevel, 1, 1);
            if (handler != null)
                ReadingChanged += handler;
        }

        public double Reading => readingProp.CurrentValue.Value;
        /// <summary>
        /// MinReading and MaxReading come from the limits readingProp holds for this value sensor,
        /// not from a device call made here.
        /// </summary>
        public double MinReading => readingProp.MinValue.Value;
        public double MaxReading => readingProp.MaxValue.Value;

        public async Task<(OcaStatus, double)> GetReading()
        {
            var response = await readingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, readingProp.ToString(), nameof(GetReading));
            return (response, Reading);
        }

        protected override void GetInitialValue()
        {
            base.GetInitialValue();

            // initial read
            GetReading().SafeFireAndForget(ex => LogException(ex.ToString()));
        }

        /// <summary>
        /// Differs from the boolean sensor's ID only in its last field.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.2.1.11", 2);
    }

    /// <summary>
    /// A sensor based on a 16-bit OcInt16.
    /// </summary>
    [OcaControlClass]
    public class OcaInt16Sensor : OcaBasicValueSensor<OcaInt16>
    {

        protected const ushort DefLevel = 5;

        /// <summary>
        /// These two overloads are private, so outside code cannot build this sensor without
        /// arguments, and a call with one gateway binds to the next, public overload with no
        /// handler.
        /// </summary>
        private OcaInt16Sensor() : this(null, 0, null) { }
        private OcaInt16Sensor(IOcpGateway gateway) : this(gateway, 0, null) { }
        public OcaInt16Sensor(IOcpGateway gateway, System.EventHandler handler = null) : this(gateway, 0, handler) { }

        #region Constructors


        public OcaInt16Sensor(IOcpGateway gateway, uint oNo, System.EventHandler handler = null) : base(gateway)
        {
            ClassName = nameof(OcaInt16Sensor);
            ObjectNumber.Value = oNo;

            // Init gets the same level and trailing arguments as in the boolean and float sensors.
            Init(this, DefLevel, 1, 1);
            if (handler != null)
                ReadingChanged += handler;
        }

        #endregion
        /// <summary>
        /// Reading, MinReading and MaxReading are short values from the cached OcaInt16 property.
        /// </summary>
        public short Reading => readingProp.CurrentValue.Value;
        public short MinReading => readingProp.MinValue.Value;
        public short MaxReading => readingProp.MaxValue.Value;

        public async Task<(OcaStatus, short)> GetReading()
        {
            var response = await readingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, readingProp.ToString(), nameof(GetReading));
            return (response, Reading);
        }

        protected override void GetInitialValue()
        {
            // The initial read is started after the base setup and not awaited, as in the other
            // sensors.
            base.GetInitialValue();

            // initial read
            GetReading().SafeFireAndForget(ex => LogException(ex.ToString()));
        }

        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.2.1.3", 2);
    }

    /// <summary>
    /// OcaInt32Sensor.
    /// A sensor based on a 32-bit OcInt.
    /// </summary>
    [OcaControlClass]
    public class OcaInt32Sensor : OcaBasicValueSensor<OcaInt32>
    {
        protected const ushort DefLevel = 5;

        public OcaInt32Sensor() : this(null, 0, null) { }
        public OcaInt32Sensor(IOcpGateway gateway) : this(gateway, 0, null) { }
        public OcaInt32Sensor(IOcpGateway gateway, System.EventHandler handler = null) : this(gateway, 0, handler) { }

        /// <summary>
        /// Every shorter constructor chains here, with 0 as the object number and a null handler as
        /// their defaults.
        /// </summary>
        public OcaInt32Sensor(IOcpGateway gateway, uint oNo, System.EventHandler handler = null) : base(gateway)
        {
            ClassName = nameof(OcaInt32Sensor);
            ObjectNumber.Value = oNo;

            Init(this, DefLevel, 1, 1);
            if (handler != null)
                ReadingChanged += handler;
        }

        /// <summary>
        /// int counterparts of the Int16 sensor's properties, read from the cached OcaInt32
        /// property.
        /// </summary>
        public int Reading => readingProp.CurrentValue.Value;
        public int MinReading => readingProp.MinValue.Value;
        public int MaxReading => readingProp.MaxValue.Value;

        /// <summary>
        /// Same read pattern as the other sensors: await, log with the method name, then return the
        /// status with the cached value.
        /// </summary>
        public async Task<(OcaStatus, int)> GetReading()
        {
            var response = await readingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, readingProp.ToString(), nameof(GetReading));
            return (response, Reading);
        }

        protected override void GetInitialValue()
        {
            base.GetInitialValue();

            // initial read
            GetReading().SafeFireAndForget(ex => LogException(ex.ToString()));
        }

        /// <summary>
        /// Last field 4, against 3 for the Int16 sensor and 1 for the boolean one.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.2.1.4", 2);
    }
}
