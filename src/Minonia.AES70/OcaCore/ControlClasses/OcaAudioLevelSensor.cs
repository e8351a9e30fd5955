using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;
using Minonia.AES70.Ocp1;
using System;
using System.Threading.Tasks;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Provides methods and properties for an OcaAudioLevelSensor object.
    /// </summary>
    [OcaControlClass]
    public class OcaAudioLevelSensor : OcaLevelSensor
    {
        /// <summary>
        /// The class identification for OcaAudioLevelSensor.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification("1.1.2.2.1", 2);

        /// <summary>
        /// The default level for OcaAudioLevelSensor-related protocol details.
        /// </summary>
        private const ushort DefLevel = 5;

        /// <summary>
        /// The reference for property Law.
        /// </summary>
        private OcaPropertySync<OcaEnumItem> lawProp;

        /// <summary>
        /// OcaAudioLevelSensor class constructors.
        /// </summary>
        public OcaAudioLevelSensor(
            IOcpGateway gateway)
        : this(gateway, 0, null) { }

        /// <summary>
        /// OcaAudioLevelSensor class constructors.
        /// </summary>
        public OcaAudioLevelSensor(): this(null, 0, null) { }

        /// <summary>
        /// OcaAudioLevelSensor class constructors.
        /// </summary>
        public OcaAudioLevelSensor(
            IOcpGateway gateway,
            EventHandler handler = null)
        : this(gateway, 0, handler) { }

        /// <summary>
        /// OcaAudioLevelSensor class constructors.
        /// </summary>
        public OcaAudioLevelSensor(
            IOcpGateway gateway,
            uint oNo,
            EventHandler handler = null)
        : base(gateway)
        {
            ClassName = "OcaAudioLevelSensor";
            ObjectNumber.Value = oNo;
            // The metering law is kept as a raw enum item and converted to OcaLevelMeterLaw on
            // every read of Law.
            lawProp = new OcaPropertySync<OcaEnumItem>(
                this, "Law", DefLevel, 1, 1, 2);
            // A null handler is skipped, so a caller can omit it without adding an empty
            // subscription.
            if (handler != null)
                ReadingChanged += handler;
        }

        /// <summary>
        /// See OcaAudioLevelSensor.Law.
        /// </summary>
        public OcaLevelMeterLaw Law
            => (OcaLevelMeterLaw)lawProp.CurrentValue.Value;

        /// <summary>
        /// Event OcaAudioLevelSensor.LawChanged.
        /// </summary>
        public event EventHandler LawChanged;

        /// <summary>
        /// Derived classes must handle this method. Otherwise the compiler
        /// will issue warning CS0067.
        /// </summary>
        protected virtual void OnLawChanged()
        {
            // This null check only skips the lock in the common case with no subscribers; the copy
            // taken under the lock is what actually gets raised.
            if (LawChanged != null)
            {
                EventHandler handler = null;
                lock (OcaRoot.eventLock)
                {
                    // The delegate is copied under the shared event lock, so a subscriber removed
                    // on another thread cannot leave a null delegate to be invoked.
                    handler = LawChanged;
                }

                // The copy is raised outside the lock, so a handler that subscribes or
                // unsubscribes cannot deadlock on the lock.
                handler?.Marshall(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// See OcaAudioLevelSensor.GetLaw.
        /// </summary>
        public async Task<(OcaStatus status, OcaLevelMeterLaw value)
            > GetLaw()
        {
            OcaStatus response = await lawProp.GetValueAsync()
                .ConfigureAwait(false);
            LogResponse(response, lawProp.ToString(), "GetLaw");
            return (response, Law);
        }

        /// <summary>
        /// See OcaAudioLevelSensor.SetLaw.
        /// </summary>
        public async Task<(OcaStatus status, OcaLevelMeterLaw value)
            > SetLaw(OcaLevelMeterLaw law)
        {
            // The law is narrowed to a byte for the wire, so only enum values from 0 to 255 are
            // sent intact.
            OcaStatus response = await lawProp.SetValueAsync(new OcaEnumItem((byte)law))
                .ConfigureAwait(false);
            LogResponse(response, lawProp.ToString(), "SetLaw");
            // The returned law is the cached value after the request; if the device rejected the
            // change, this is still the old law, so check the status.
            return (response, Law);
        }

        /// <summary>
        /// Checks for initialization specific to derived class.
        /// </summary>
        protected override void GetInitialValue()
        {
            // Base initialization runs first so that the level reading is requested before the
            // law.
            base.GetInitialValue();

            // The fetch is not awaited; a failure is only logged and Law keeps its previous cached
            // value.
            GetLaw().SafeFireAndForget(
                ex => LogException(ex.ToString()));
        }
    }
}
