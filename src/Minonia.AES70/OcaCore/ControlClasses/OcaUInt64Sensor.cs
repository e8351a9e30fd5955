using System;
using System.Threading.Tasks;

using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;
using Minonia.AES70.Ocp1;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Provides methods and properties for an OcaUInt64Sensor object.
    /// </summary>
    [OcaControlClass]
    public class OcaUInt64Sensor : OcaBasicValueSensor<OcaUInt64>
    {
        /// <summary>
        /// The class identification for OcaUInt64Sensor.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification("1.1.2.1.9", 2);

        /// <summary>
        /// The default level for OcaUInt64Sensor-related protocol details.
        /// </summary>
        protected const ushort DefLevel = 5;

        /// <summary>
        /// OcaUInt64Sensor class constructors.
        /// </summary>
        public OcaUInt64Sensor(): this(null, 0, null) { }

        /// <summary>
        /// OcaUInt64Sensor class constructors.
        /// </summary>
        public OcaUInt64Sensor(IOcpGateway gateway): this(gateway, 0, null) { }

        /// <summary>
        /// OcaUInt64Sensor class constructors.
        /// </summary>
        public OcaUInt64Sensor(
            IOcpGateway gateway,
            EventHandler handler = null)
        : this(gateway, 0, handler) { }

        /// <summary>
        /// OcaUInt64Sensor class constructors.
        /// </summary>
        public OcaUInt64Sensor(
            IOcpGateway gateway,
            uint oNo,
            EventHandler handler = null)
        : base(gateway)
        {
            // The base constructor has already run with only the gateway, so the class name and
            // object number are filled in here, before Init is called.
            ClassName = "OcaUInt64Sensor";
            // An object number of 0 is what every shorter constructor passes when none is given.
            ObjectNumber.Value = oNo;
            Init(this, DefLevel, 1, 1);
            // A null handler is skipped, so a caller can omit it without adding an empty
            // subscription.
            if (handler != null)
                ReadingChanged += handler;
        }

        /// <summary>
        /// See OcaValueSensor.Reading.
        /// </summary>
        public UInt64 Reading
            => readingProp.CurrentValue.Value;

        /// <summary>
        /// See OcaValueSensor.MinReading.
        /// </summary>
        public UInt64 MinReading
            => readingProp.MinValue.Value;

        /// <summary>
        /// See OcaValueSensor.MaxReading.
        /// </summary>
        public UInt64 MaxReading
            => readingProp.MaxValue.Value;

        /// <summary>
        /// See OcaValueSensor.GetReading.
        /// </summary>
        public async Task<(OcaStatus status, UInt64 value)
            > GetReading()
        {
            // ConfigureAwait(false) lets the rest of the method resume on any thread, so nothing
            // after this await may rely on the caller's context.
            OcaStatus response = await readingProp.GetValueAsync()
                .ConfigureAwait(false);
            LogResponse(response, readingProp.ToString(), "GetReading");
            // The returned value is whatever the cached reading holds after the request, so check
            // the status before trusting the value.
            return (response, Reading);
        }

        /// <summary>
        /// Checks for initialization specific to derived class.
        /// </summary>
        protected override void GetInitialValue()
        {
            // Base initialization runs first so that its own fetches start before this class's
            // reading fetch.
            base.GetInitialValue();

            // The fetch is not awaited, so initialization does not block on the network; a failure
            // is only logged and Reading keeps its previous cached value.
            GetReading().SafeFireAndForget(
                ex => LogException(ex.ToString()));
        }
    }
}
