using System;
using System.Threading.Tasks;

using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;
using Minonia.AES70.Ocp1;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Provides methods and properties for an OcaFrequencySensor object.
    /// </summary>
    [OcaControlClass]
    public class OcaFrequencySensor : OcaValueSensor<OcaFrequency>
    {
        /// <summary>
        /// The class identification for OcaFrequencySensor.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification("1.1.2.4", 2);

        /// <summary>
        /// The default level for OcaFrequencySensor-related protocol details.
        /// </summary>
        private const ushort DefLevel = 4;

        /// <summary>
        /// OcaFrequencySensor class constructors.
        /// </summary>
        public OcaFrequencySensor(): this(null, 0, null) { }

        /// <summary>
        /// OcaFrequencySensor class constructors.
        /// </summary>
        public OcaFrequencySensor(IOcpGateway gateway): this(gateway, 0, null) { }

        /// <summary>
        /// OcaFrequencySensor class constructors.
        /// </summary>
        public OcaFrequencySensor(
            IOcpGateway gateway,
            EventHandler handler = null)
        : this(gateway, 0, handler) { }

        /// <summary>
        /// OcaFrequencySensor class constructors.
        /// </summary>
        public OcaFrequencySensor(
            IOcpGateway gateway,
            uint oNo,
            EventHandler handler = null)
        : base(gateway)
        {
            // The base constructor has already run with only the gateway, so the class name and
            // object number are filled in here, before Init is called.
            ClassName = "OcaFrequencySensor";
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
        public float Reading
            => readingProp.CurrentValue.Value;

        /// <summary>
        /// See OcaValueSensor.MinReading.
        /// </summary>
        public float MinReading
            => readingProp.MinValue.Value;

        /// <summary>
        /// See OcaValueSensor.MaxReading.
        /// </summary>
        public float MaxReading
            => readingProp.MaxValue.Value;

        /// <summary>
        /// See OcaValueSensor.GetReading.
        /// </summary>
        public async Task<(OcaStatus status, float value)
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
