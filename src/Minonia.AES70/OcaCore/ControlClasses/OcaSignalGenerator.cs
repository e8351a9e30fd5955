using System;
using System.Threading.Tasks;

using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Signal Generator class
    /// </summary>
    /// <remarks>
    /// This Class is used to produce an electrical signal having one of a given set of waveforms.
    /// 
    /// With appropriately-named 'SetMultiple', when the interface consists of named secifications of Mask and 
    /// Parameter values (individual or grouped together), as a set as above or by sending messages to successive 
    /// Component objects, then within 'SetMultiple' the Mask shall specify only actual parameters in specification 
    /// presentation order.
    /// </remarks>
    [OcaControlClass]
    public class OcaSignalGenerator : OcaActuator
    {
        /// <summary>
        /// OCA Class Identification.
        /// </summary>
        /// <remarks>
        /// The value of the class identifier of a class shall not change between versions of a class as long it is 
        /// backwards compatible to all devices of the same class with the same value of class version. If a class is 
        /// not backwards compatible it shall get a new class identifier.
        /// </remarks>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.17", 2);

        /// <summary>
        /// OCA default level.
        /// </summary>
        private const ushort DefLevel = 4;
        /// <summary>
        /// Method indices 16 to 18 follow the property getter and setter indices 1 to 15 used in
        /// the constructor, so the whole class shares one numbering at level 4; changing any of
        /// them addresses a different method on the device.
        /// </summary>
        private readonly OcaMethodID startMethodID = new OcaMethodID(DefLevel, 16);
        private readonly OcaMethodID stopMethodID = new OcaMethodID(DefLevel, 17);
        private readonly OcaMethodID setMultipleMethodID = new OcaMethodID(DefLevel, 18);

        /// <summary>
        /// Sets up the local properties of the OCA Device class object. This sets up all the property 
        /// lists for the component.
        /// </summary>
        public OcaSignalGenerator() : this(null, 0) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gateway">An instance of a OCP.1 gateway used to send command messages.</param>
        public OcaSignalGenerator(IOcpGateway gateway) : this(gateway, 0) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gateway">An instance of a OCP.1 gateway used to send command messages.</param>
        /// <param name="ONo">The object number assigned to this object.</param>
        public OcaSignalGenerator(IOcpGateway gateway, uint ONo) : base(gateway)
        {
            ClassName = "OcaSignalGenerator";
            ObjectNumber.Value = ONo;

            // The arguments after the level are the property index followed by the getter and
            // setter method indices, so each property's pair is two consecutive method numbers
            // starting at 1; reordering these lines is harmless, but changing a number is not.
            frequency1Prop = new OcaValuePropertySync<OcaFrequency>(this, "Frequency1", DefLevel, 1, 1, 2);
            frequency2Prop = new OcaValuePropertySync<OcaFrequency>(this, "Frequency2", DefLevel, 2, 3, 4);
            levelProp = new OcaValuePropertySync<OcaDBz>(this, "Level", DefLevel, 3, 5, 6);
            waveformProp = new OcaPropertySync<OcaEnumItem>(this, "Waveform", DefLevel, 4, 7, 8);
            sweepTypeProp = new OcaPropertySync<OcaEnumItem>(this, "SweepType", DefLevel, 5, 9, 10);
            sweepTimeProp = new OcaValuePropertySync<OcaTimeInterval>(this, "SweepTime", DefLevel, 6, 11, 12);
            sweepRepeatProp = new OcaPropertySync<OcaBoolean>(this, "SweepRepeat", DefLevel, 7, 13, 14);
            // Generating gets setter index 0 because it has no setter here; it can only be changed
            // through Start and Stop, which is why no SetGenerating method exists.
            generatingProp = new OcaPropertySync<OcaBoolean>(this, "Generating", DefLevel, 8, 15, 0);
        }

        #region Properties: ClassName, Frequency1, MinFrequency1, MaxFrequency1, Frequency2, MinFrequency2, MaxFrequency2,
        // Level, MinLevel, MaxLevel, Waveform, SweepType, SweepTime, MinSweepTime, MaxSweepTime, SweepRepeat, Generating

        #region Frequency1
        private OcaValuePropertySync<OcaFrequency> frequency1Prop;

        /// <summary>
        /// Actual setting of the first or only frequency
        /// </summary>
        public float Frequency1 => frequency1Prop.CurrentValue.Value;

        /// <summary>
        /// Minimum achievable setting of Frequency1
        /// </summary>
        public float MinFrequency1 => frequency1Prop.MinValue.Value;

        /// <summary>
        /// Maximum achievable setting of Frequency1
        /// </summary>
        public float MaxFrequency1 => frequency1Prop.MaxValue.Value;

        /// <summary>
        /// Event to fire when the OcaFrequency value changes.
        /// </summary>
        public event EventHandler Frequency1Changed
        {
            // Every event accessor takes the same eventLock, so subscribing and unsubscribing on
            // different properties from several threads is serialised through one lock.
            add { lock (eventLock) frequency1Prop.ValueChanged += value; }
            remove { lock (eventLock) frequency1Prop.ValueChanged -= value; }
        }

        /// <summary>
        /// Get method for the 'Frequency1' property.
        /// </summary>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, float)> GetFrequency1()
        {
            // ConfigureAwait(false) keeps the continuation off the caller's context, so these
            // calls can be awaited from a UI thread without deadlocking when the caller blocks.
            var response = await frequency1Prop.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, frequency1Prop.ToString(), nameof(GetFrequency1));
            // The value returned is read from the cached property after the request finishes, so
            // on a failed status it is the last known value rather than a fresh one.
            return (response, Frequency1);
        }

        /// <summary>
        /// Set method for the OcaFrequency value.
        /// </summary>
        /// <param name="value">Number to set</param>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, float)> SetFrequency1(float value)
        {
            // The value is sent unclamped here, unlike SetMultiple, so an out-of-range frequency
            // is left for the device to reject through the returned status.
            var response = await frequency1Prop.SetValueAsync(new OcaFrequency(value)).ConfigureAwait(false);
            LogResponse(response, frequency1Prop.ToString(), nameof(SetFrequency1));
            return (response, Frequency1);
        }
        #endregion Frequency1

        #region Frequency2
        private OcaValuePropertySync<OcaFrequency> frequency2Prop;

        /// <summary>
        /// Actual setting of the second frequency
        /// </summary>
        public float Frequency2 => frequency2Prop.CurrentValue.Value;

        /// <summary>
        /// Minimum achievable setting of Frequency2
        /// </summary>
        public float MinFrequency2 => frequency2Prop.MinValue.Value;

        /// <summary>
        /// Maximum achievable setting of Frequency2
        /// </summary>
        public float MaxFrequency2 => frequency2Prop.MaxValue.Value;

        /// <summary>
        /// Event to fire when the OcaFrequency value changes.
        /// </summary>
        public event EventHandler Frequency2Changed
        {
            add { lock (eventLock) frequency2Prop.ValueChanged += value; }
            remove { lock (eventLock) frequency2Prop.ValueChanged -= value; }
        }

        /// <summary>
        /// Get method for the 'Frequency2' property.
        /// </summary>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, float)> GetFrequency2()
        {
            var response = await frequency2Prop.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, frequency2Prop.ToString(), nameof(GetFrequency2));
            return (response, Frequency2);
        }

        /// <summary>
        /// Set method for the OcaFrequency value.
        /// </summary>
        /// <param name="value">Number to set</param>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, float)> SetFrequency2(float value)
        {
            var response = await frequency2Prop.SetValueAsync(new OcaFrequency(value)).ConfigureAwait(false);
            LogResponse(response, frequency2Prop.ToString(), nameof(SetFrequency2));
            return (response, Frequency2);
        }
        #endregion Frequency2

        #region Level
        private OcaValuePropertySync<OcaDBz> levelProp;

        /// <summary>
        /// Actual setting of the level
        /// </summary>
        public float Level => levelProp.CurrentValue.Value;

        /// <summary>
        /// Minimum achievable setting of Level
        /// </summary>
        public float MinLevel => levelProp.MinValue.Value;

        /// <summary>
        /// Maximum achievable setting of Level
        /// </summary>
        public float MaxLevel => levelProp.MaxValue.Value;

        /// <summary>
        /// Event to fire when the OcaDBz value changes.
        /// </summary>
        public event EventHandler LevelChanged
        {
            add { lock (eventLock) levelProp.ValueChanged += value; }
            remove { lock (eventLock) levelProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get method for the 'Level' property.
        /// </summary>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, float)> GetLevel()
        {
            var response = await levelProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, levelProp.ToString(), nameof(GetLevel));
            return (response, Level);
        }

        /// <summary>
        /// Set method for the OcaDBz value.
        /// </summary>
        /// <param name="value">Number to set</param>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, float)> SetLevel(float value)
        {
            var response = await levelProp.SetValueAsync(new OcaDBz(value)).ConfigureAwait(false);
            LogResponse(response, levelProp.ToString(), nameof(SetLevel));
            return (response, Level);
        }
        #endregion Level

        #region Waveform
        private OcaPropertySync<OcaEnumItem> waveformProp;

        /// <summary>
        /// Current setting of the Waveform as an OcaWaveformType
        /// </summary>
        public OcaWaveformType Waveform => (OcaWaveformType)waveformProp.CurrentValue.Value;

        /// <summary>
        /// Description of the CurrentValue for the OcaWaveform. This returns the [Description] of the
        /// OcaWaveformType enum.
        /// </summary>
        public string WaveformDescription => ((OcaWaveformType)waveformProp.CurrentValue.Value).GetDescription();

        /// <summary>
        /// Event to fire when the Waveform value changes.
        /// </summary>
        public event EventHandler WaveformChanged
        {
            add { lock (eventLock) waveformProp.ValueChanged += value; }
            remove { lock (eventLock) waveformProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get method for the 'Waveform' property.
        /// </summary>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, OcaWaveformType)> GetWaveform()
        {
            var response = await waveformProp.GetValueAsync().ConfigureAwait(false);
            // The description is used for logging instead of ToString so the log shows the enum's
            // Description text rather than a raw byte.
            LogResponse(response, WaveformDescription, nameof(GetWaveform));
            return (response, Waveform);
        }

        /// <summary>
        /// Set method for the OcaWaveformType value.
        /// </summary>
        /// <param name="value">Waveform type to set</param>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, OcaWaveformType)> SetWaveform(OcaWaveformType value)
        {
            // The enum is narrowed to a byte for the wire, so enum values must stay within 0 to
            // 255.
            var response = await waveformProp.SetValueAsync(new OcaEnumItem((byte)value)).ConfigureAwait(false);
            LogResponse(response, WaveformDescription, nameof(SetWaveform));
            return (response, Waveform);
        }
        #endregion Waveform

        #region SweepType
        private OcaPropertySync<OcaEnumItem> sweepTypeProp;

        /// <summary>
        /// Current setting of the SweepType as an OcaSweepType
        /// </summary>
        public OcaSweepType SweepType => (OcaSweepType)sweepTypeProp.CurrentValue.Value;

        /// <summary>
        /// Description of the CurrentValue for the OcaSweepType. This returns the [Description] of the
        /// OcaSweepType enum.
        /// </summary>
        public string SweepTypeDescription => ((OcaSweepType)sweepTypeProp.CurrentValue.Value).GetDescription();

        /// <summary>
        /// Event to fire when the SweepType value changes.
        /// </summary>
        public event EventHandler SweepTypeChanged
        {
            add { lock (eventLock) sweepTypeProp.ValueChanged += value; }
            remove { lock (eventLock) sweepTypeProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get method for the 'SweepType' property.
        /// </summary>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, OcaSweepType)> GetSweepType()
        {
            var response = await sweepTypeProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, SweepTypeDescription, nameof(GetSweepType));
            return (response, SweepType);
        }

        /// <summary>
        /// Set method for the OcaSweepType value.
        /// </summary>
        /// <param name="value">Sweep type to set</param>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, OcaSweepType)> SetSweepType(OcaSweepType value)
        {
            var response = await sweepTypeProp.SetValueAsync(new OcaEnumItem((byte)value)).ConfigureAwait(false);
            LogResponse(response, SweepTypeDescription, nameof(SetSweepType));
            return (response, SweepType);
        }
        #endregion SweepType

        #region SweepTime
        private OcaValuePropertySync<OcaTimeInterval> sweepTimeProp;

        /// <summary>
        /// Actual setting of the sweep time
        /// </summary>
        public float SweepTime => sweepTimeProp.CurrentValue.Value;

        /// <summary>
        /// Minimum achievable setting of SweepTime
        /// </summary>
        public float MinSweepTime => sweepTimeProp.MinValue.Value;

        /// <summary>
        /// Maximum achievable setting of SweepTime
        /// </summary>
        public float MaxSweepTime => sweepTimeProp.MaxValue.Value;

        /// <summary>
        /// Event to fire when the OcaTimeInterval value changes.
        /// </summary>
        public event EventHandler SweepTimeChanged
        {
            add { lock (eventLock) sweepTimeProp.ValueChanged += value; }
            remove { lock (eventLock) sweepTimeProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get method for the 'SweepTime' property.
        /// </summary>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, float)> GetSweepTime()
        {
            var response = await sweepTimeProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, sweepTimeProp.ToString(), nameof(GetSweepTime));
            return (response, SweepTime);
        }

        /// <summary>
        /// Set method for the OcaTimeInterval value.
        /// </summary>
        /// <param name="value">Number to set</param>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, float)> SetSweepTime(float value)
        {
            var response = await sweepTimeProp.SetValueAsync(new OcaTimeInterval(value)).ConfigureAwait(false);
            LogResponse(response, sweepTimeProp.ToString(), nameof(SetSweepTime));
            return (response, SweepTime);
        }
        #endregion SweepTime

        #region SweepRepeat
        private OcaPropertySync<OcaBoolean> sweepRepeatProp;

        /// <summary>
        /// Current setting of the SweepRepeat
        /// </summary>
        public bool SweepRepeat => sweepRepeatProp.CurrentValue.Value;

        /// <summary>
        /// Event to fire when the OcaBoolean value changes.
        /// </summary>
        public event EventHandler SweepRepeatChanged
        {
            add { lock (eventLock) sweepRepeatProp.ValueChanged += value; }
            remove { lock (eventLock) sweepRepeatProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get method for the 'SweepRepeat' property.
        /// </summary>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, bool)> GetSweepRepeat()
        {
            var response = await sweepRepeatProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, sweepRepeatProp.ToString(), nameof(GetSweepRepeat));
            return (response, SweepRepeat);
        }

        /// <summary>
        /// Set method for the OcaBoolean value.
        /// </summary>
        /// <param name="value">Boolean value to set</param>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, bool)> SetSweepRepeat(bool value)
        {
            var response = await sweepRepeatProp.SetValueAsync(new OcaBoolean(value)).ConfigureAwait(false);
            LogResponse(response, sweepRepeatProp.ToString(), nameof(SetSweepRepeat));
            return (response, SweepRepeat);
        }
        #endregion SweepRepeat

        #region Generating
        private OcaPropertySync<OcaBoolean> generatingProp;

        /// <summary>
        /// Current setting of the Generating
        /// </summary>
        public bool Generating => generatingProp.CurrentValue.Value;

        /// <summary>
        /// Event to fire when the OcaBoolean value changes.
        /// </summary>
        public event EventHandler GeneratingChanged
        {
            add { lock (eventLock) generatingProp.ValueChanged += value; }
            remove { lock (eventLock) generatingProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get method for the 'Generating' property.
        /// </summary>
        /// <returns>The status of the request and the current value.</returns>
        public async Task<(OcaStatus, bool)> GetGenerating()
        {
            var response = await generatingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, generatingProp.ToString(), nameof(GetGenerating));
            return (response, Generating);
        }
        #endregion Generating

        #region Start
        /// <summary>
        /// Async call to OcpGateway.Start to activate the signal.
        /// </summary>
        /// <returns>Indicates the success or failure of the method invocation.</returns>
        public async Task<OcaStatus> Start()
        {
            // Start and Stop go through generatingProp only to reach the shared command path; the
            // Generating value itself is updated only when the device reports the change or
            // GetGenerating is called.
            var response = await generatingProp.ExecuteCommand(startMethodID).ConfigureAwait(false);
            LogResponse(response, "", nameof(Start));
            return response;
        }
        #endregion Start

        #region Stop
        /// <summary>
        /// Async call to OcpGateway.Stop to cease the active signal.
        /// </summary>
        /// <returns>Indicates the success or failure of the method invocation.</returns>
        public async Task<OcaStatus> Stop()
        {
            var response = await generatingProp.ExecuteCommand(stopMethodID).ConfigureAwait(false);
            LogResponse(response, "", nameof(Stop));
            return response;
        }
        #endregion Stop

        #region SetMultiple
        /// <summary>
        /// Sets multiple parameters on the OcaSignalGenerator. The mask selects which of the parameters are sent.
        /// </summary>
        /// <param name="mask">The parameter mask</param>
        /// <param name="frequency1">The frequency; unused unless mask bit 0 is set</param>
        /// <param name="frequency2">The second frequency; unused unless mask bit 1 is set</param>
        /// <param name="level">The level to be set; unused unless mask bit 2 is set</param>
        /// <param name="waveformType">The OcaWaveformType to set; unused unless mask bit 3 is set</param>
        /// <param name="sweepType">The OcaSweepType to set; unused unless mask bit 4 is set</param>
        /// <param name="sweepTime">The sweep time to set; unused unless mask bit 5 is set</param>
        /// <param name="sweepRepeat">The sweep repeat to set; unused unless mask bit 6 is set</param>
        /// <returns>Indicates the success or failure of the method invokation.</returns>
        public async Task<OcaStatus> SetMultiple(
            OcaParameterMask mask, OcaFrequency frequency1, OcaFrequency frequency2, OcaDBz level,
            OcaWaveformType waveformType, OcaSweepType sweepType, OcaTimeInterval sweepTime, OcaBoolean sweepRepeat)
        {
            // A null mask is rejected before anything is built, so no partial parameter list is
            // ever sent.
            if (mask == null) throw new ArgumentNullException(nameof(mask));
            // A mask value of 0 would send only the mask with no fields, so at least one bit must
            // be set.
            if (mask.GetValue() < 1) throw new ArgumentOutOfRangeException(paramName: nameof(mask), message: "Mask must flag at least one parameter to be set.");

            // The count starts at 1 for the mask itself and is incremented for each field added
            // below, so ParameterCount always equals ParameterList.Count.
            Ocp1OutboundParameters p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(mask);

            // As per AES70-2018:6.7.2(c), ‘SetMultiple’ shall only send fields of a datastructure having a Mask bit 
            // value of '1'. Fields of a datastructure having a Mask bit value of '0' shall be omitted from the Method
            // Parameter list.
            //
            // These fields must be added to the packet in order of presentation in the Parameter Mask, 
            // starting at bit 0.

            // Frequency1
            if ((mask.Pars[0] == true))
            {
                if (frequency1 == null) throw new ArgumentNullException(nameof(frequency1));
                // Clamping is skipped when the limits are equal or unread, since both would be 0
                // before the first Get; for example with range 20 to 20000, a request of 5 becomes
                // 20 and 30000 becomes 20000. The caller's object is changed in place.
                if (MaxFrequency1 > MinFrequency1) frequency1.Value = Math.Min(MaxFrequency1, Math.Max(frequency1.Value, MinFrequency1));
                p.ParameterCount++;
                p.ParameterList.Add(frequency1);
            }
            else
            {
                // Frequency not required, do not add to Ocp1OutboundParameters
            }

            // Frequency2
            if (mask.Pars[1] == true)
            {
                if (frequency2 == null) throw new ArgumentNullException(nameof(frequency2));
                // Same clamp as Frequency1, using Frequency2's own limits.
                if (MaxFrequency2 > MinFrequency2) frequency2.Value = Math.Min(MaxFrequency2, Math.Max(frequency2.Value, MinFrequency2));
                p.ParameterCount++;
                p.ParameterList.Add(frequency2);
            }

            // Level
            if (mask.Pars[2] == true)
            {
                if (level == null) throw new ArgumentNullException(nameof(level));
                // Same clamp as the frequencies; with range -60 to 0, a level of 6 is sent as 0.
                if (MaxLevel > MinLevel) level.Value = Math.Min(MaxLevel, Math.Max(level.Value, MinLevel));
                p.ParameterCount++;
                p.ParameterList.Add(level);
            }

            // WaveformType
            if (mask.Pars[3] == true)
            {
                // Waveform and sweep type are value enums, so they need no null check and are sent
                // without range clamping.
                p.ParameterCount++;
                p.ParameterList.Add(new OcaEnumItem((byte)waveformType));
            }

            // SweepType
            if (mask.Pars[4] == true)
            {
                p.ParameterCount++;
                p.ParameterList.Add(new OcaEnumItem((byte)sweepType));
            }

            // SweepTime
            if (mask.Pars[5] == true)
            {
                if (sweepTime == null) throw new ArgumentNullException(nameof(sweepTime));
                // Clamped like the other numeric fields; with range 0.1 to 60, a sweep time of 120
                // is sent as 60.
                if (MaxSweepTime > MinSweepTime) sweepTime.Value = Math.Min(MaxSweepTime, Math.Max(sweepTime.Value, MinSweepTime));
                p.ParameterCount++;
                p.ParameterList.Add(sweepTime);
            }

            // SweepRepeat
            if (mask.Pars[6] == true)
            {
                // The boolean is not clamped; only its presence is checked because it is passed as
                // an object.
                if (sweepRepeat == null) throw new ArgumentNullException(nameof(sweepRepeat));
                p.ParameterCount++;
                p.ParameterList.Add(sweepRepeat);
            }

            // The device applies the fields in one call; on failure none of the cached values here
            // are updated by this method.
            var response = await generatingProp.ExecuteCommand(setMultipleMethodID, p).ConfigureAwait(false);
            LogResponse(response, "", nameof(SetMultiple));
            return response;
        }
        #endregion SetMultiple
        #endregion Methods

        /// <summary>
        /// This method is called to retrieve the initial values of all properties of the object from the
        /// remote device.
        /// </summary>
        protected override void GetInitialValue()
        {
            // The base class fetches its own properties first; the calls below then run
            // concurrently with no ordering between them.
            base.GetInitialValue();

            // Each Get is started without awaiting, so this method returns before values arrive;
            // failures are logged instead of thrown, and the cached values stay at their defaults
            // until each response lands.
            GetFrequency1().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetFrequency2().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetLevel().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetWaveform().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetSweepType().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetSweepTime().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetSweepRepeat().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetGenerating().SafeFireAndForget(ex => LogException(ex.ToString()));
        }
    }
}
