using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;
using Minonia.AES70.Ocp1;
using System;
using System.Threading.Tasks;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Provides methods and properties for an OcaStringSensor object.
    /// </summary>
    [OcaControlClass]
    public class OcaStringSensor : OcaBasicSensor<OcaString>
    {
        /// <summary>
        /// The class identification for OcaStringSensor.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification("1.1.2.1.12", 2);

        /// <summary>
        /// The default level for OcaStringSensor-related protocol details.
        /// </summary>
        private const ushort DefLevel = 5;

        /// <summary>
        /// The reference for property MaxLen.
        /// </summary>
        private OcaPropertySync<OcaUInt16> maxLenProp;

        /// <summary>
        /// OcaStringSensor class constructors.
        /// </summary>
        public OcaStringSensor(): this(null, 0, null) { }

        /// <summary>
        /// OcaStringSensor class constructors.
        /// </summary>
        public OcaStringSensor(IOcpGateway gateway): this(gateway, 0, null) { }

        /// <summary>
        /// OcaStringSensor class constructors.
        /// </summary>
        public OcaStringSensor(
            IOcpGateway gateway,
            EventHandler handler = null)
        : this(gateway, 0, handler) { }

          /// <summary>
        /// OcaStringSensor class constructors.
        /// </summary>
        public OcaStringSensor(
            IOcpGateway gateway,
            uint oNo,
            EventHandler handler = null)
        : base(gateway)
        {
            // The base constructor has already run with only the gateway, so the class name and
            // object number are filled in here, before Init is called.
            ClassName = "OcaStringSensor";
            ObjectNumber.Value = oNo;
            Init(this, DefLevel, 1, 1);
            // The maximum length is tracked as a separate synchronized property next to the
            // reading, so it has its own cached value and change event.
            maxLenProp = new OcaPropertySync<OcaUInt16>(
                this, "MaxLen", DefLevel, 2, 2, 3);
            maxLenProp.ValueChanged += (s, e) => OnMaxLenChanged();
            // A null handler is skipped, so a caller can omit it without adding an empty
            // subscription.
            if (handler != null)
                ReadingChanged += handler;
        }

        /// <summary>
        /// See OcaStringSensor.String.
        /// </summary>
        public string String
            => readingProp.CurrentValue.Value;

        /// <summary>
        /// See OcaStringSensor.GetString.
        /// </summary>
        public async Task<(OcaStatus status, string value)
            > GetString()
        {
            // ConfigureAwait(false) lets the rest of the method resume on any thread, so nothing
            // after this await may rely on the caller's context.
            OcaStatus response = await readingProp.GetValueAsync()
                .ConfigureAwait(false);
            LogResponse(response, readingProp.ToString(), "GetString");

            // The returned string is whatever is cached after the request, so check the status
            // before trusting it.
            return (response, String);
        }

        /// <summary>
        /// See OcaStringSensor.MaxLen.
        /// </summary>
        public ushort MaxLen
            => maxLenProp.CurrentValue.Value;

        /// <summary>
        /// Event OcaStringSensor.MaxLenChanged.
        /// </summary>
        public event EventHandler MaxLenChanged;

        /// <summary>
        /// Raised when maxLenProp changes; derived classes may raise it too.
        /// </summary>
        protected virtual void OnMaxLenChanged()
        {
            // This null check only skips the lock in the common case with no subscribers; the copy
            // taken under the lock is what actually gets raised.
            if (MaxLenChanged != null)
            {
                EventHandler handler = null;
                lock (OcaRoot.eventLock)
                {
                    // The delegate is copied under the shared event lock, so a subscriber removed
                    // on another thread cannot leave a null delegate to be invoked.
                    handler = MaxLenChanged;
                }

                // The copy is raised outside the lock, so a handler that subscribes or
                // unsubscribes cannot deadlock on the lock.
                handler?.Marshall(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// See OcaStringSensor.GetMaxLen.
        /// </summary>
        public async Task<(OcaStatus status, ushort value)
            > GetMaxLen()
        {
            OcaStatus response = await maxLenProp.GetValueAsync()
                .ConfigureAwait(false);
            LogResponse(response, maxLenProp.ToString(), "GetMaxLen");
            return (response, MaxLen);
        }

        /// <summary>
        /// See OcaStringSensor.SetMaxLen.
        /// </summary>
        public async Task<(OcaStatus status, ushort value)
            > SetMaxLen(ushort value)
        {
            // The value is wrapped in the protocol's 16-bit type, so any length from 0 to 65535
            // can be sent.
            OcaStatus response = await maxLenProp.SetValueAsync(new OcaUInt16(value))
                .ConfigureAwait(false);
            LogResponse(response, maxLenProp.ToString(), "SetMaxLen");
            // The returned length is the cached value after the request; if the device rejected
            // it, this is still the old value, so check the status.
            return (response, MaxLen);
        }

        /// <summary>
        /// Checks for initialization specific to derived class.
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();

            // Only the string is fetched here; the maximum length is not requested at startup and
            // stays at its default until GetMaxLen is called.
            GetString().SafeFireAndForget(
                ex => LogException(ex.ToString()));
        }
    }
}
