using Minonia.AES70.OcaCore.ControlClasses;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using Minonia.Utilities;
using System;
using System.Threading.Tasks;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Standard OCA class for an 4-Byte Floating point sensor.
    /// </summary>
    [OcaControlClass]
    public class OcaFloat32Sensor : OcaBasicValueSensor<OcaFloat32>
    {
        /// <summary>
        /// Definition level of the class
        /// </summary>
        protected const ushort DefLevel = 5;

        /// <summary>
        /// Constructor for OcaFloat32Sensor
        /// </summary>
        public OcaFloat32Sensor() : this(null, 0, null)
        {
        }

        /// <summary>
        /// Constructor for OcaFloat32Sensor
        /// </summary>
        public OcaFloat32Sensor(IOcpGateway gateway) : this(gateway, 0, null)
        {
        }

        /// <summary>
        /// Constructor for OcaFloat32Sensor
        /// </summary>
        public OcaFloat32Sensor(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler)
        {
        }

        /// <summary>
        /// Constructor for OcaFloat32Sensor
        /// </summary>
        public OcaFloat32Sensor(IOcpGateway gateway, uint oNo, EventHandler handler = null) : base(gateway)
        {
            ClassName = "OcaFloat32Sensor";
            ObjectNumber.Value = oNo;
            // Definition level 5, with property index 1 and getter 1; no setter index is given
            // because a sensor's reading is only read.
            Init(this, 5, 1, 1);
            if (handler != null) ReadingChanged += handler;
        }

        /// <summary>
        /// Gets the class identification for this class.
        /// </summary>
        public static new readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.2.1.10", 2);

        /// <summary>
        /// Gets the current value of the OcaFloat32 Sensor Reading property.
        /// </summary>
        public float Reading
        {
            // Before the first successful read this is the default value of a new OcaFloat32.
            get { return readingProp.CurrentValue.Value; }
        }

        /// <summary>
        /// Gets the minimum allowed value of the OcaFloat32 Sensor Reading property.
        /// </summary>
        public float MinReading
        {
            get { return readingProp.MinValue.Value; }
        }

        /// <summary>
        /// Gets the maximum allowed value of the OcaFloat32 Sensor Reading property.
        /// </summary>
        public float MaxReading
        {
            get { return readingProp.MaxValue.Value; }
        }

        /// <summary>
        /// Gets the current value of Reading and the operation status
        /// </summary>
        /// <returns>Operation status and reading</returns>
        public async Task<(OcaStatus, float)> GetReading()
        {
            OcaStatus response = await readingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, readingProp.ToString(), "GetReading");
            // Returns the cached Reading even on error, so callers should check the status before
            // using it.
            return (response, Reading);
        }

        /// <summary>
        /// Populates the Reading property value and its MinValue and MaxValue attributes upon connecting to the device
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            // Runs without being awaited so connection setup is not blocked; failures are only
            // logged.
            GetReading().SafeFireAndForget(ex => LogException(ex.ToString()));
        }
    }
}
