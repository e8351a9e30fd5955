using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// This class provides the root object for all OCA control classes and datatypes
    /// </summary>
    public class OcaRoot : Minonia.Utilities.LoggingRoot
    {
        #region Constants
        /// <summary>
        /// Definition level of the root class; the method, event and property IDs built from it are
        /// paired with the level number as (level, index), so they address members defined at this
        /// level rather than in a subclass.
        /// </summary>
        private const ushort DefLevel = 1;
        #endregion Constants

        #region Declarations
        /// <summary>
        /// Shared by every instance because it is static, so adding or removing a handler on any
        /// object serialises with all other objects' subscription changes.
        /// </summary>
        protected static readonly object eventLock = new object();

        /// <summary>
        /// Reference back to Gateway
        /// </summary>
        public IOcpGateway Gateway { get; set; }

        /// <summary>
        /// OCA Class name for this class
        /// </summary>
        public string ClassName { get; protected set; }

        /// <summary>
        /// Indicates whether subscriptions are active for this object
        /// </summary>
        public bool IsSubscribed { get; set; }

        /// <summary>
        /// The handler method ID and event ID are sent with the object number when a subscription
        /// is added or removed; both calls must build the same pair or the removal will not match
        /// the stored subscription.
        /// </summary>
        protected readonly OcaMethodID handlePropertyChangedMethodId = new OcaMethodID(DefLevel, 1);
        protected readonly OcaEventID propertyChangedEventId = new OcaEventID(DefLevel, 1);

        /// <summary>
        /// Keyed by the value that Utilities.GetPropertyKey derives from a property ID;
        /// HandlePropertyChanged routes incoming change events through this map, so a property
        /// missing here never sees its events.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1", 2);

        internal ConcurrentDictionary<int, IOcaPropertySubscriber> Properties = new ConcurrentDictionary<int, IOcaPropertySubscriber>();
        private OcaPropertySync<OcaClassIdentification> classIdentificationProp;

        private readonly OcaMethodID lockTotalMethodId = new OcaMethodID(DefLevel, 3);
        private readonly OcaMethodID unlockMethodId = new OcaMethodID(DefLevel, 4);
        private readonly OcaMethodID lockReadonlyMethodId = new OcaMethodID(DefLevel, 6);
        private OcaPropertySync<OcaBoolean> lockableProp;
        private OcaPropertySync<OcaString> roleProp;

        protected OcaPropertyID changedPropertyId = new OcaPropertyID();
        #endregion Declarations

        #region Constructors
        /// <summary>
        /// Constructor for OcaRoot
        /// </summary>
        /// <param name="gateway">Reference back to Gateway</param>
        protected OcaRoot(IOcpGateway gateway)
        {
            // Verbose threshold makes every successful call in LogResponse reach the log, not only
            // failures.
            LogLevelThreshold = Minonia.Utilities.LogLevel.Verbose;

            //Keep reference back to Gateway
            Gateway = gateway;
            // Starts as a fresh object number; subclass constructors overwrite its Value, so it
            // must exist before they run.
            ObjectNumber = new OcaONo();

            // Arguments after the level are passed through unchanged to OcaPropertySync; the level
            // matches DefLevel so these properties resolve to the root class.
            classIdentificationProp = new OcaPropertySync<OcaClassIdentification>(this, "ClassIdentification", DefLevel, 1, 1, 0);
            lockableProp = new OcaPropertySync<OcaBoolean>(this, "Lockable", DefLevel, 4, 2, 0);
            roleProp = new OcaPropertySync<OcaString>(this, "Role", DefLevel, 5, 5, 0);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// A unique number identifying the remote OCC instance, which maps to its runtime address.
        /// </summary>
        public OcaONo ObjectNumber { get; set; }

        #region ClassIdentification Properties
        /// <summary>
        /// A unique ordered sequence of one or greater integers uniquely identifying the particular class
        /// </summary>
        public OcaClassID ClassID { get { return classIdentificationProp.CurrentValue.ClassID; } }
        /// <summary>
        /// A positive integer indicating the general version of the specific class
        /// </summary>
        public OcaClassVersionNumber ClassVersion { get { return classIdentificationProp.CurrentValue.ClassVersion; } }

        /// <summary>
        /// Returns the status together with the cached identification as text; on failure the text
        /// is whatever value was cached before.
        /// </summary>
        public async Task<(OcaStatus, string)> GetClassIdentification()
        {
            var response = await classIdentificationProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, $"[{classIdentificationProp.CurrentValue}]");
            return (response, classIdentificationProp.CurrentValue.ToString());
        }
        #endregion ClassIdentification Properties

        #region Lockable Properties
        /// <summary>
        /// Indicates whether the object is “lockable”, i.e., supports the ExecuteCommand method with methods LockTotal, LockReadonly, and Unlock.
        /// </summary>
        public bool Lockable { get { return lockableProp.CurrentValue.Value; } }

        /// <summary>
        /// Handlers are attached to the property sync object, not stored here, so removal must go
        /// through the same property to take effect.
        /// </summary>
        public event EventHandler LockableChanged
        {
            add { lock (eventLock) { lockableProp.ValueChanged += value; } }
            remove { lock (eventLock) { lockableProp.ValueChanged -= value; } }
        }

        public async Task<(OcaStatus, bool)> GetLockable()
        {
            var response = await lockableProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, $"{lockableProp}");
            return (response, Lockable);
        }

        /// <summary>
        /// Locks the object, preventing any other client from executing methods on the object. 
        /// </summary>
        /// <returns>Status code returned from remote device</returns>
        public async Task<OcaStatus> LockTotal()
        {
            var response = await lockableProp.ExecuteCommand(lockTotalMethodId).ConfigureAwait(false);
            LogResponse(response);
            return response;
        }

        /// <summary>
        /// Locks the object allowing any other client to execute GetProperty once, preventing any other methods.
        /// </summary>
        /// <returns>Status code returned from remote device</returns>
        public async Task<OcaStatus> LockReadonly()
        {
            var response = await lockableProp.ExecuteCommand(lockReadonlyMethodId).ConfigureAwait(false);
            LogResponse(response);
            return response;
        }

        /// <summary>
        /// Unlocks the object allowing any other client to execute methods on the object.
        /// </summary>
        /// <returns>Status code returned from remote device</returns>
        public async Task<OcaStatus> Unlock()
        {
            var response = await lockableProp.ExecuteCommand(unlockMethodId).ConfigureAwait(false);
            LogResponse(response);
            return response;
        }
        #endregion Lockable Properties

        #region Role Properties
        /// <summary>
        /// An established string identifier for the object.
        /// </summary>
        public string Role
        {
            get { return roleProp.CurrentValue.Value; }
            // Only updates the local cached value through AssignValue; it does not send a set
            // command to the device.
            set { roleProp.AssignValue(new OcaString(value), false); }
        }

        public event EventHandler RoleChanged
        {
            add { lock(eventLock) { roleProp.ValueChanged += value; } }
            remove { lock (eventLock) { roleProp.ValueChanged -= value; } }
        }

        public async Task<(OcaStatus, string)> GetRole()
        {
            var response = await roleProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, $"{roleProp}");
            return (response, Role);
        }
        #endregion Role Properties

        #endregion Properties

        #region Methods
        /// <summary>
        /// The first bytes of the raw event data hold the ID of the changed property, so it is
        /// decoded at offset 0 before routing. Events for properties not present in the map are
        /// ignored.
        /// </summary>
        protected virtual void HandlePropertyChanged(OcaEventData eventData)
        {
            //Figure out which Property corresponds with ChangeType
            changedPropertyId.Decode(eventData.RawData, 0);
            var propertyKey = Utilities.GetPropertyKey(changedPropertyId);

            if (Properties.TryGetValue(propertyKey, out var changedProperty))
                changedProperty.HandlePropertyChanged(eventData);
        }

        /// <summary>
        /// Adds a subscription for this object to receive changes to property values.
        /// </summary>
        /// <param name="subscriptionManager">The SubscriptionManager that will be used to store the subscription.</param>
        /// <returns></returns>
        public virtual async Task<OcaStatus> AddPropertyChangedSubscription(OcaSubscriptionManager subscriptionManager)
        {
            var ocaEvent = new OcaEvent(ObjectNumber, propertyChangedEventId);
            var ocaMethod = new OcaMethod(ObjectNumber, handlePropertyChangedMethodId);

            // HandlePropertyChanged is registered as the callback, so change events arrive there
            // once the subscription is active.
            var response = await subscriptionManager.AddSubscription(ocaEvent, ocaMethod, HandlePropertyChanged).ConfigureAwait(false);
            if (response == OcaStatus.OK)
            {
                IsSubscribed = true;

                //Now subscribe to properties
                foreach (var prop in Properties.Values) { prop.IsSubscribed = true; }
            }

            // Runs whatever the status, so initial values are still fetched when the subscription
            // fails.
            GetInitialValue();

            return response;
        }

        /// <summary>
        /// Removes a subscription for this object to receive events when property values change
        /// </summary>
        /// <returns></returns>
        public virtual async Task<OcaStatus> RemovePropertyChangedSubscription(OcaSubscriptionManager subscriptionManager)
        {
            var ocaEvent = new OcaEvent(ObjectNumber, propertyChangedEventId);
            var ocaMethod = new OcaMethod(ObjectNumber, handlePropertyChangedMethodId);

            // Properties are flagged unsubscribed only when the device accepts the removal; on
            // failure the flags stay set.
            var response = await subscriptionManager.RemoveSubscription(ocaEvent, ocaMethod);
            if (response == OcaStatus.OK)
            {
                IsSubscribed = false;

                //Now unsubscribe from properties
                foreach (var prop in Properties.Values) { prop.IsSubscribed = false; }
            }

            return response;
        }

        /// <summary>
        /// Called on initial subscription
        /// </summary>
        protected virtual void GetInitialValue()
        {
            //Update role, if it hasn't been initialized yet
            if (string.IsNullOrEmpty(Role))
            {
                // Not awaited; any exception is logged instead of thrown, and the value fills in
                // once the reply arrives.
                GetRole().SafeFireAndForget(ex => LogException(ex.ToString()));
            }
        }

        /// <summary>
        /// Resets the state of all properties
        /// </summary>
        public virtual void ResetState()
        {
            // Only the object flag is cleared; per-property subscription flags are left as they
            // are.
            IsSubscribed = false;
        }

        /// <summary>
        /// The method name comes from the caller, so each log line names the public operation
        /// without passing it in. Failures log the status description instead of the message.
        /// </summary>
        protected virtual void LogResponse(OcaStatus statusCode, string message = "", [CallerMemberName] string methodName = "")
        {
            if (statusCode == OcaStatus.OK)
                LogVerbose($"ONo:{ObjectNumber.Value}, Role:{Role}, {ClassName}.{methodName} succeeded {message}");
            else
                LogWarning($"ONo:{ObjectNumber.Value}, Role:{Role}, {ClassName}.{methodName} failed [Reason:{statusCode.GetDescription()}]");
        }
        #endregion Methods


    }
}
