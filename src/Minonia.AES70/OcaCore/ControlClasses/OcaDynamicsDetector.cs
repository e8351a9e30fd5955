using Minonia.AES70.Ocp1;
using Minonia.Utilities;
using System;
using System.Linq;
using System.Threading.Tasks;
using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Dynamics processor detector
    /// <remarks>Represents a dynamics processor detector that detects the level of a signal according to a selectable level detection algorithm and with selectable attack time, release time and hold time parameters.
    /// The dynamics processor detector processes audio signals, sound pressure signals or acceleration signals.</remarks>
    /// </summary>    
    [OcaControlClass]
    public class OcaDynamicsDetector : OcaActuator
    {
        /// <summary>
        /// Class definition level. Every property and method ID in this class uses it as its first
        /// part.
        /// </summary>
        private const ushort DefLevel = 4;
        /// <summary>
        /// Method 9 of this level is issued by SetMulitple. Indexes 1 to 8 are taken by the get and
        /// set methods of the four properties below.
        /// </summary>
        private readonly OcaMethodID setMultipleMethodID = new OcaMethodID(DefLevel, 9);

        #region Construction

        /// <summary>
        /// Default constructor
        /// </summary>
        public OcaDynamicsDetector() : this(null, 0) { }

        /// <summary>
        /// Constructor with gateway
        /// </summary>
        /// <param name="gateway"></param>
        public OcaDynamicsDetector(IOcpGateway gateway) : this(gateway, 0) { }

        /// <summary>
        /// Constructor with gateway and object number
        /// </summary>
        /// <param name="gateway"></param>
        /// <param name="ONo"></param>
        public OcaDynamicsDetector(IOcpGateway gateway, uint ONo) : base(gateway)
        {
            ClassName = "OcaDynamicsDetector";
            ObjectNumber.Value = ONo;

            // The three trailing numbers follow the pattern property index, get method index, set
            // method index. Law is property 1 with methods 1 and 2, and each later property steps
            // the method indexes by two.
            lawProp = new OcaPropertySync<OcaEnumItem>(this, "Law", DefLevel, 1, 1, 2);
            attackTimeProp = new OcaValuePropertySync<OcaTimeInterval>(this, "AttackTime", DefLevel, 2, 3, 4);
            releaseTimeProp = new OcaValuePropertySync<OcaTimeInterval>(this, "ReleaseTime", DefLevel, 3, 5, 6);
            holdTimeProp = new OcaValuePropertySync<OcaTimeInterval>(this, "HoldTime", DefLevel, 4, 7, 8);
        }

        #endregion

        #region OPC Properties

        #region Law
        /// <summary>
        /// The level detection law
        /// </summary>
        public OcaLevelDetectionLaw Law => (OcaLevelDetectionLaw)lawProp.CurrentValue.Value;

        /// <summary>
        /// The level detection law description
        /// </summary>
        public string LawDescription => ((OcaLevelDetectionLaw)lawProp.CurrentValue.Value).GetDescription();

        /// <summary>
        /// Caches the law as a raw enum item. Law and LawDescription cast it back on every read.
        /// </summary>
        private OcaPropertySync<OcaEnumItem> lawProp;

        /// <summary>
        /// Law changed event
        /// </summary>
        public event EventHandler LawChanged
        {
            // Handlers attach to the property sync object itself, under the lock from OcaRoot, so
            // adding and removing are serialized with other event wiring.
            add { lock (OcaRoot.eventLock) lawProp.ValueChanged += value; }
            remove { lock (OcaRoot.eventLock) lawProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get the law
        /// </summary>
        /// <returns></returns>
        public async Task<(OcaStatus status, OcaLevelDetectionLaw value)> GetLaw()
        {
            OcaStatus response = await lawProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, LawDescription, "GetLaw");
            // The returned value is read from the cache after the call, not taken from the
            // response. Check status before relying on it.
            return (response, Law);
        }

        /// <summary>
        /// Set the law
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<(OcaStatus status, OcaLevelDetectionLaw value)> SetLaw(OcaLevelDetectionLaw value)
        {
            // The enum is narrowed to a byte for the enum item, so its values must fit in 0 to
            // 255.
            OcaStatus response = await lawProp.SetValueAsync(new OcaEnumItem((byte)value)).ConfigureAwait(false);
            LogResponse(response, LawDescription, "SetLaw");
            return (response, Law);
        }
        #endregion

        #region Attack Time
        /// <summary>
        /// The attack time
        /// </summary>
        public float AttackTime => attackTimeProp.CurrentValue.Value;

        /// <summary>
        /// The minimum possible AttackTime
        /// </summary>
        public float MinAttackTime => attackTimeProp.MinValue.Value;

        /// <summary>
        /// The maximum possible AttackTime
        /// </summary>
        public float MaxAttackTime => attackTimeProp.MaxValue.Value;

        /// <summary>
        /// Besides the current value, this sync object carries the minimum and maximum the device
        /// reports, and SetMulitple clamps against them.
        /// </summary>
        private OcaValuePropertySync<OcaTimeInterval> attackTimeProp;

        /// <summary>
        /// AttackTime changed event
        /// </summary>
        public event EventHandler AttackTimeChanged
        {
            add { lock (OcaRoot.eventLock) attackTimeProp.ValueChanged += value; }
            remove { lock (OcaRoot.eventLock) attackTimeProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get the AttackTime
        /// </summary>
        /// <returns></returns>
        public async Task<(OcaStatus status, float value)> GetAttackTime()
        {
            OcaStatus response = await attackTimeProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, attackTimeProp.ToString(), "GetAttackTime");
            return (response, AttackTime);
        }

        /// <summary>
        /// Set the AttackTime
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<(OcaStatus status, float value)> SetAttackTime(float value)
        {
            // No clamping happens here, unlike SetMulitple. The value is sent as given.
            OcaStatus response = await attackTimeProp.SetValueAsync(new OcaTimeInterval(value)).ConfigureAwait(false);
            LogResponse(response, attackTimeProp.ToString(), "SetAttackTime");
            return (response, AttackTime);
        }
        #endregion

        #region ReleaseTime
        /// <summary>
        /// The release time
        /// </summary>
        public float ReleaseTime => releaseTimeProp.CurrentValue.Value;

        /// <summary>
        /// The minimum possible ReleaseTime
        /// </summary>
        public float MinReleaseTime => releaseTimeProp.MinValue.Value;

        /// <summary>
        /// The maximum possible ReleaseTime
        /// </summary>
        public float MaxReleaseTime => releaseTimeProp.MaxValue.Value;

        private OcaValuePropertySync<OcaTimeInterval> releaseTimeProp;

        /// <summary>
        /// ReleaseTime changed event
        /// </summary>
        public event EventHandler ReleaseTimeChanged
        {
            add { lock (OcaRoot.eventLock) releaseTimeProp.ValueChanged += value; }
            remove { lock (OcaRoot.eventLock) releaseTimeProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get the ReleaseTime
        /// </summary>
        /// <returns></returns>
        public async Task<(OcaStatus status, float value)> GetReleaseTime()
        {
            OcaStatus response = await releaseTimeProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, releaseTimeProp.ToString(), "GetReleaseTime");
            return (response, ReleaseTime);
        }

        /// <summary>
        /// Set the ReleaseTime
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<(OcaStatus status, float value)> SetReleaseTime(float value)
        {
            OcaStatus response = await releaseTimeProp.SetValueAsync(new OcaTimeInterval(value)).ConfigureAwait(false);
            LogResponse(response, releaseTimeProp.ToString(), "SetReleaseTime");
            return (response, ReleaseTime);
        }
        #endregion

        #region HoldTime
        /// <summary>
        /// The hold time
        /// </summary>
        public float HoldTime => holdTimeProp.CurrentValue.Value;

        /// <summary>
        /// The minimum possible HoldTime
        /// </summary>
        public float MinHoldTime => holdTimeProp.MinValue.Value;

        /// <summary>
        /// The maximum possible HoldTime
        /// </summary>
        public float MaxHoldTime => holdTimeProp.MaxValue.Value;

        private OcaValuePropertySync<OcaTimeInterval> holdTimeProp;

        /// <summary>
        /// HoldTime changed event
        /// </summary>
        public event EventHandler HoldTimeChanged
        {
            add { lock (OcaRoot.eventLock) holdTimeProp.ValueChanged += value; }
            remove { lock (OcaRoot.eventLock) holdTimeProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get the HoldTime
        /// </summary>
        /// <returns></returns>
        public async Task<(OcaStatus status, float value)> GetHoldTime()
        {
            OcaStatus response = await holdTimeProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, holdTimeProp.ToString(), "GetHoldTime");
            return (response, HoldTime);
        }

        /// <summary>
        /// Set the HoldTime
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<(OcaStatus status, float value)> SetHoldTime(float value)
        {
            OcaStatus response = await holdTimeProp.SetValueAsync(new OcaTimeInterval(value)).ConfigureAwait(false);
            LogResponse(response, holdTimeProp.ToString(), "SetHoldTime");
            return (response, HoldTime);
        }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// SetMulitple settings
        /// </summary>
        /// <param name="mask"></param>
        /// <param name="law"></param>
        /// <param name="attackTime"></param>
        /// <param name="releaseTime"></param>
        /// <param name="holdTime"></param>
        /// <returns></returns>
        public async Task<OcaStatus> SetMulitple(OcaParameterMask mask, OcaLevelDetectionLaw law,
                                  OcaTimeInterval attackTime, OcaTimeInterval releaseTime,
                  OcaTimeInterval holdTime)
        {
            if (mask is null)
                throw new ArgumentNullException(nameof(mask));

            // A mask with no bits set would send only the mask, so it is rejected before any
            // parameters are built.
            if (mask.GetValue() < 1)
                throw new ArgumentOutOfRangeException(nameof(mask), "Mask must flag at least one parameter to the set.");

            // The count starts at 1 for the mask itself and grows by one per flagged setting, so
            // it always equals the length of the parameter list.
            Ocp1OutboundParameters p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(mask);
            // Bits 0 to 3 select law, attack, release and hold, and values are appended in that
            // same order. Arguments whose bit is clear are ignored and may be null.
            if (mask.Pars.Get(0))
            {
                p.ParameterCount++;
                // The law is not range-checked.
                p.ParameterList.Add(new OcaEnumItem((byte)law));
            }
            if (mask.Pars.Get(1))
            {
                // Checked only when its bit is set, so a null is accepted for an unflagged time.
                if (attackTime == null)
                    throw new ArgumentNullException(nameof(attackTime));

                // Clamping runs only when a usable range is known. If the max does not exceed the
                // min, for example both still 0, the value is sent unchanged. With a range of
                // 0.001 to 0.5 and 2 given, 0.5 is sent. The assignment writes into the caller's
                // object, so the caller sees the clamped value afterwards.
                if (MaxAttackTime > MinAttackTime)
                    attackTime.Value = Math.Min(MaxAttackTime, Math.Max(attackTime.Value, MinAttackTime));
                p.ParameterCount++;
                p.ParameterList.Add(attackTime);
            }
            if (mask.Pars.Get(2))
            {

                if (releaseTime == null)
                    throw new ArgumentNullException(nameof(releaseTime));

                // Same clamping rule as the attack time, against the release range.
                if (MaxReleaseTime > MinReleaseTime)
                    releaseTime.Value = Math.Min(MaxReleaseTime, Math.Max(releaseTime.Value, MinReleaseTime));
                p.ParameterCount++;
                p.ParameterList.Add(releaseTime);
            }
            if (mask.Pars.Get(3))
            {
                if (holdTime == null)
                    throw new ArgumentNullException(nameof(holdTime));

                // Same clamping rule as the attack time, against the hold range.
                if (MaxHoldTime > MinHoldTime)
                    holdTime.Value = Math.Min(MaxHoldTime, Math.Max(holdTime.Value, MinHoldTime));
                p.ParameterCount++;
                p.ParameterList.Add(holdTime);
            }

            // lawProp serves only as the route for the command. The method ID, not the property,
            // selects the operation.
            OcaStatus response = await lawProp.ExecuteCommand(setMultipleMethodID, p).ConfigureAwait(false);
            LogResponse(response, "", "SetMulitple");
            return response;
        }

        #endregion

        /// <summary>
        /// Starts the four reads without awaiting them, so they may finish in any order. Failures
        /// are logged instead of thrown to the caller.
        /// </summary>
        protected override void GetInitialValue()
        {
            // Base class values are requested before this class's own.
            base.GetInitialValue();
            GetLaw().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetAttackTime().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetReleaseTime().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetHoldTime().SafeFireAndForget(ex => LogException(ex.ToString()));
        }
        
        /// <summary>
        /// Overrides ClassIdentification
        /// </summary>
        public new static readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification("1.1.1.15", 2);
    }
}
