/*
 * Client-side proxy for a device's device-manager object, reached through the IOcpGateway passed
 * to the constructor. The constructor binds every remote property to an OcaPropertySync, and that
 * sync object holds the cached value, runs the remote get and set, and exposes ValueChanged. The
 * public read-only properties only read that cache. The async Get and Set methods await a round
 * trip through the sync object, log the status via LogResponse, and return the status together
 * with the cached value. The model GUID and model description are copied into local structs only
 * after a successful read, so they keep the last good values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	#region Class OcaDeviceManager
	/// <summary>
	/// Derived from OcaManager, so every Get and Set here logs through OcaManager.LogResponse: a
	/// success is logged at verbose level with the property's text, and a failure is logged as a
	/// warning naming the status.
	/// </summary>
	[OcaControlClass]
	public class OcaDeviceManager : OcaManager
	{
		public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification ( "1.3.1", 2 );

		private const UInt16 DefLevel = 3;  // The OCA compliance level corresponding to the items in this class

		#region Construction

		/// <summary>
		/// Each sync object is built from this instance, a property name, the class compliance
		/// level and three numbers. The first of the three numbers runs 1 to 14 in line order. The
		/// second is zero only for Busy, which alone has no Get method here. The third is nonzero
		/// only for DeviceName, DeviceRole, UserInventoryCode, Enabled and Message, which are
		/// exactly the properties with a Set method.
		/// </summary>
		public OcaDeviceManager ( IOcpGateway gateway ) 
			: base ( gateway )
		{
			// Sets this instance's log threshold to Verbose; OcaFirmwareManager leaves its
			// threshold as inherited, so the two classes can log differently.
			LogLevelThreshold = Minonia.Utilities.LogLevel.Verbose ;
			ClassName = "OcaDeviceManager";
			// Uses the shared default object number for the device manager, so this proxy always
			// targets that object number.
			ObjectNumber = OcaManagerDefaultObjectNumbers.DeviceManager;

			//  Process Properties 
			modelGUIDProp = new OcaPropertySync<OcaModelGUID> ( this, "ModelGUID", DefLevel, 1, 2,  0 );
			serialNumberProp = new OcaPropertySync<OcaString> ( this, "SerialNumber", DefLevel, 2, 3,  0 );
			modelDescriptionProp = new OcaPropertySync<OcaModelDescription> ( this, "ModelDescription", DefLevel, 3, 6,  0 );
			deviceNameProp = new OcaPropertySync<OcaString> ( this, "DeviceName", DefLevel, 4, 4,  5 );
			ocaVersionProp = new OcaPropertySync<OcaUInt16> ( this, "OcaVersion", DefLevel, 5, 1,  0 );
			deviceRoleProp = new OcaPropertySync<OcaString> ( this, "DeviceRole", DefLevel, 6, 7, 8 );
			userInventoryCodeProp = new OcaPropertySync<OcaString> ( this, "UserInventoryCode", DefLevel, 7, 9, 10 );
			enabledProp = new OcaPropertySync<OcaBoolean> ( this, "Enabled", DefLevel, 8, 11, 12 );
			stateProp = new OcaPropertySync<OcaDeviceState>( this, "State", DefLevel, 9, 13, 0 );
			// Busy has neither a Get nor a Set wrapper; it can only be seen through the cached
			// Busy property and the BusyChanged event.
			busyProp = new OcaPropertySync<OcaBoolean> ( this, "Busy", DefLevel, 10, 0, 0 );
			resetCauseProp = new OcaPropertySync<OcaEnumItem> ( this, "ResetCause", DefLevel, 11, 15, 0 );
			messageProp = new OcaPropertySync<OcaString> ( this, "Message", DefLevel, 12, 17, 18 );
			managersProp = new OcaPropertySync<OcaList<OcaManagerDescriptor>> ( this, "Managers", DefLevel, 13, 19,  0 );
			deviceRevisionIdProp = new OcaPropertySync<OcaString> ( this, "DeviceRevision", DefLevel, 14, 20,  0 );
		}

		#endregion Construction

		#region Properties

		#region Property OcaVersion
		private OcaPropertySync<OcaUInt16> ocaVersionProp;

		/// <summary>
		/// Reads the sync object's cached value with no network round trip; call GetOcaVersion
		/// first to refresh it.
		/// </summary>
		public UInt16 OcaVersion => ocaVersionProp.CurrentValue.Value;

		public event EventHandler OcaVersionChanged
		{
			// Subscriptions are stored on the sync object's ValueChanged rather than on this
			// class. OcaRoot.eventLock is reached through the type, so it is static, and one lock
			// serialises add and remove for every OCA object. Every change event in this class
			// follows this same pattern.
			add { lock ( OcaRoot.eventLock )
				{
					ocaVersionProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					ocaVersionProp.ValueChanged -= value;
				}}
		}

		/// <summary>
		/// Awaits the remote read, then logs and returns the status with the cached value;
		/// ConfigureAwait(false) lets the rest of the method run off the caller's synchronisation
		/// context. If the status is not OK, the returned value is whatever the cache holds, so
		/// check Status before trusting Value.
		/// </summary>
		public async Task<( OcaStatus Status, UInt16 Value )> GetOcaVersion ( )
		{
			OcaStatus response = await ocaVersionProp.GetValueAsync().ConfigureAwait(false);
			LogResponse ( response, ocaVersionProp.ToString(), nameof(GetOcaVersion) );
			return ( response, OcaVersion );
		}
		#endregion Property OcaVersion
		#region Property ModelGUID
		private OcaPropertySync<OcaModelGUID> modelGUIDProp;

		/// <summary>
		/// Holds the string forms of the three GUID parts, filled by GetModelGUID; ToString shows
		/// MfrCode and ModelCode but leaves out Reserved.
		/// </summary>
		public struct ModelGUIDStruct
		{
			public string Reserved { get; set; }
			public string MfrCode { get; set; }
			public string ModelCode { get; set; }

            #region Utilities
			public override string ToString ()
			{
            	return "[MfrCode:" + MfrCode + ", ModelCode:" + ModelCode + "]";
			}
            #endregion Utilities
		}
		private ModelGUIDStruct modelGUIDStruct = new ModelGUIDStruct ();

		/// <summary>
		/// ModelGUIDStruct is a value type, so this returns a copy, and changing that copy does not
		/// alter the stored values. Until GetModelGUID first succeeds, the struct is default and
		/// all three strings are null.
		/// </summary>
		public ModelGUIDStruct ModelGUID => modelGUIDStruct;

		public event EventHandler ModelGUIDChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					modelGUIDProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					modelGUIDProp.ValueChanged -= value;
				}}
		}

		public async Task<( OcaStatus Status, ModelGUIDStruct Value )> GetModelGUID ()
		{
			OcaStatus response = await modelGUIDProp.GetValueAsync().ConfigureAwait(false);
			// Only a successful read overwrites the struct, so after a failure the caller gets the
			// last good GUID, or the default if none has been read yet.
			if ( response == OcaStatus.OK )
			{
				modelGUIDStruct.Reserved = modelGUIDProp.CurrentValue.Reserved.ToString();
				modelGUIDStruct.MfrCode = modelGUIDProp.CurrentValue.MfrCode.ToString();
				modelGUIDStruct.ModelCode = modelGUIDProp.CurrentValue.ModelCode.ToString();
			}
			// LogResponse uses the message only on success, so the struct's text is logged only
			// when it has just been refreshed.
			LogResponse ( response, modelGUIDStruct.ToString(), nameof(GetModelGUID) );
			return ( response, ModelGUID );
		}
		#endregion Property ModelGUID
		#region Property SerialNumber
		private OcaPropertySync<OcaString> serialNumberProp;

		public String SerialNumber => serialNumberProp.CurrentValue.Value;

		public event EventHandler SerialNumberChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					serialNumberProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					serialNumberProp.ValueChanged -= value;
				}}
		}

		public async Task<( OcaStatus Status, string Value )> GetSerialNumber ()
		{
			OcaStatus response = await serialNumberProp.GetValueAsync().ConfigureAwait(false);
			LogResponse ( response, serialNumberProp.ToString(), nameof(GetSerialNumber) );
			return ( response, SerialNumber );
		}
		#endregion Property SerialNumber
		#region Property DeviceName
		private OcaPropertySync<OcaString> deviceNameProp;

		public String DeviceName => deviceNameProp.CurrentValue.Value;

		public event EventHandler DeviceNameChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					deviceNameProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					deviceNameProp.ValueChanged -= value;
				}}
		}

		public async Task<( OcaStatus Status, string Value )> GetDeviceName ()
		{
			OcaStatus response = await deviceNameProp.GetValueAsync().ConfigureAwait(false);
			LogResponse ( response, deviceNameProp.ToString(), nameof(GetDeviceName) );
			return ( response, DeviceName );
		}

		/// <summary>
		/// Validates the name before any network traffic: an invalid name throws ArgumentException
		/// and nothing is sent. The returned value is DeviceName, read from the cache after the set
		/// completes.
		/// </summary>
		public async Task<( OcaStatus Status, string Value )> SetDeviceName ( string deviceName )
		{
			if ( ! ValidateDeviceName ( deviceName ) )
				throw new ArgumentException ( deviceName + " is not a valid Device Name." );
			OcaStatus response = await deviceNameProp.SetValueAsync ( new OcaString ( deviceName ) ).ConfigureAwait(false);
			LogResponse ( response, deviceNameProp.ToString(), nameof(SetDeviceName) );
			return ( response, DeviceName );
		}

		/// <summary>
		/// Accepts 1 to 31 characters of ASCII letters, digits and hyphens, with no hyphen at
		/// either end. For example, "Amp-01" passes; "-Amp" and "Amp-" fail the hyphen check;
		/// "Amp_1" fails on the underscore; a 32-character name fails the length check; null or ""
		/// returns false rather than throwing.
		/// </summary>
		public bool ValidateDeviceName ( string deviceName )
		{
			if ( String.IsNullOrEmpty ( deviceName ) )
				return false;
			if ( deviceName.Length < 1 || deviceName.Length > 31 )
				return false;
			if ( deviceName.StartsWith ( "-" ) || deviceName.EndsWith ( "-" ) )
				return false;
			foreach ( char ch in deviceName )
			{
				// The character ranges are compared directly, so only ASCII passes; letters such
				// as 'é' and full-width digits are rejected.
				if ( ( ch < 'A' || ch > 'Z' ) && ( ch < 'a' || ch > 'z' ) && ( ch < '0' || ch > '9' ) && ch != '-' )
					return false;
			}
			return true;
		}
		#endregion Property DeviceName
		#region Property ModelDescription
		private OcaPropertySync<OcaModelDescription> modelDescriptionProp;

		public struct ModelDescriptionStruct
		{
			public string Manufacturer { get; set; }
			public string Name { get; set; }
			public string Version { get; set; }

            #region Utilities
			public override string ToString ()
			{
            	return "[Manufacturer:" + Manufacturer + ", Name:" + Name + ", Version:" + Version + "]";
			}
            #endregion Utilities
		}
		private ModelDescriptionStruct modelDescription = new ModelDescriptionStruct ();

		public ModelDescriptionStruct ModelDescription => modelDescription;

		public event EventHandler ModelDescriptionChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					modelDescriptionProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					modelDescriptionProp.ValueChanged -= value;
				}}
		}

		public async Task<( OcaStatus Status, ModelDescriptionStruct Value )> GetModelDescription ()
		{
			OcaStatus response = await modelDescriptionProp.GetValueAsync().ConfigureAwait(false);
			if ( response == OcaStatus.OK )
			{
				modelDescription.Manufacturer = modelDescriptionProp.CurrentValue.Manufacturer.Value;
				modelDescription.Name = modelDescriptionProp.CurrentValue.Name.Value;
				modelDescription.Version = modelDescriptionProp.CurrentValue.Version.Value;
			}
			LogResponse ( response, modelDescription.ToString(), nameof(GetModelDescription) );
			return ( response, ModelDescription );
		}
		#endregion Property ModelDescription
		#region Property DeviceRole
		private OcaPropertySync<OcaString> deviceRoleProp;

		public String DeviceRole => deviceRoleProp.CurrentValue.Value;

		public event EventHandler DeviceRoleChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					deviceRoleProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					deviceRoleProp.ValueChanged -= value;
				}}
		}

		public async Task<( OcaStatus Status, string Value )> GetDeviceRole ()
		{
			OcaStatus response = await deviceRoleProp.GetValueAsync().ConfigureAwait(false);
			LogResponse ( response, deviceRoleProp.ToString(), nameof(GetDeviceRole) );
			return ( response, DeviceRole );
		}

		/// <summary>
		/// Unlike SetDeviceName, this makes no local check, and neither do SetUserInventoryCode and
		/// SetMessage; the string is sent as given, and any rejection can only come back in the
		/// returned status.
		/// </summary>
		public async Task<( OcaStatus Status, string Value )> SetDeviceRole ( string role )
		{
			OcaStatus response = await deviceRoleProp.SetValueAsync ( new OcaString ( role ) ).ConfigureAwait(false);
			LogResponse ( response, deviceRoleProp.ToString(), nameof(SetDeviceRole) );
			return ( response, DeviceRole );
		}
		#endregion Property DeviceRole
		#region Property UserInventoryCode
		private OcaPropertySync<OcaString> userInventoryCodeProp;

		public String UserInventoryCode => userInventoryCodeProp.CurrentValue.Value;

		public event EventHandler UserInventoryCodeChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					userInventoryCodeProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					userInventoryCodeProp.ValueChanged -= value;
				}}
		}

		public async Task<( OcaStatus Status, string Value )> GetUserInventoryCode ()
		{
			OcaStatus response = await userInventoryCodeProp.GetValueAsync().ConfigureAwait(false);
			LogResponse ( response, userInventoryCodeProp.ToString(), nameof(GetUserInventoryCode) );
			return ( response, UserInventoryCode );
		}

		public async Task<( OcaStatus Status, string Value )> SetUserInventoryCode ( string code )
		{
			OcaStatus response = await userInventoryCodeProp.SetValueAsync ( new OcaString ( code ) ).ConfigureAwait(false);
			LogResponse ( response, userInventoryCodeProp.ToString(), nameof(SetUserInventoryCode) );
			return ( response, UserInventoryCode );
		}
		#endregion Property UserInventoryCode
		#region Property Enabled
		private OcaPropertySync<OcaBoolean> enabledProp;

		public Boolean Enabled => enabledProp.CurrentValue.Value;

		public event EventHandler EnabledChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					enabledProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					enabledProp.ValueChanged -= value;
				}}
		}

		public async Task<( OcaStatus Status, bool Value )> GetEnabled ()
		{
			OcaStatus response = await enabledProp.GetValueAsync().ConfigureAwait(false);
			LogResponse ( response, enabledProp.ToString(), nameof(GetEnabled) );
			return ( response, Enabled );
		}

		public async Task<( OcaStatus Status, bool Value )> SetEnabled ( Boolean enabled )
		{
			OcaStatus response = await enabledProp.SetValueAsync ( new OcaBoolean ( enabled ) ).ConfigureAwait(false);
			LogResponse ( response, enabledProp.ToString(), nameof(SetEnabled) );
			return ( response, Enabled );
		}
		#endregion Property Enabled
		#region Property State
		private OcaPropertySync<OcaDeviceState> stateProp;

		/// <summary>
		/// DeviceState exposes the raw OcaDeviceState, while State and GetState give its ToString
		/// text instead.
		/// </summary>
		public OcaDeviceState DeviceState => stateProp.CurrentValue;

		public String State => stateProp.CurrentValue.ToString();

		public event EventHandler StateChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					stateProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					stateProp.ValueChanged -= value;
				}}
		}

		public async Task<( OcaStatus Status, string Value )> GetState ()
		{
			OcaStatus response = await stateProp.GetValueAsync().ConfigureAwait(false);
			LogResponse ( response, stateProp.ToString(), nameof(GetState) );
			return ( response, State );
		}
		#endregion Property State
		#region Property Busy
		private OcaPropertySync<OcaBoolean> busyProp;

		public bool Busy => busyProp.CurrentValue.Value;

		public event EventHandler BusyChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					busyProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					busyProp.ValueChanged -= value;
				}}
		}
		#endregion Property Busy
		#region Method SetResetKey

		private readonly OcaMethodID setResetKeyMthdId = new OcaMethodID ( 3, 14 );

		#endregion Method SetResetKey
		#region Property ResetCause
		private OcaPropertySync<OcaEnumItem> resetCauseProp;

		private readonly OcaMethodID clearResetCauseMthdId = new OcaMethodID ( 3, 16 );

		/// <summary>
		/// Sends method (3,16) through the ResetCause sync object and returns only the status; call
		/// GetResetCause afterwards to read the cause the device now reports. Because the log
		/// message is empty, a success line names only the method.
		/// </summary>
		public async Task <OcaStatus> ClearResetCause ()
		{
			OcaStatus response = await resetCauseProp.ExecuteCommand ( clearResetCauseMthdId ).ConfigureAwait(false);
			LogResponse ( response, "", nameof(ClearResetCause) );
			return response;
		}

		/// <summary>
		/// The enum item's numeric value is cast straight to OcaResetCause; ResetCause turns the
		/// same value into its description text via GetDescription.
		/// </summary>
		public OcaResetCause DeviceResetCause => (OcaResetCause)resetCauseProp.CurrentValue.Value;

		public string ResetCause =>
		( (OcaResetCause)resetCauseProp.CurrentValue.Value ).GetDescription();

		public event EventHandler ResetCauseChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					resetCauseProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					resetCauseProp.ValueChanged -= value;
				}}
		}

		public async Task<( OcaStatus Status, string Value )> GetResetCause ()
		{
			OcaStatus response = await resetCauseProp.GetValueAsync().ConfigureAwait(false);
			// Logs the readable description inside "[Cause:...]" instead of the sync object's
			// ToString.
			LogResponse ( response, "[Cause:" + ResetCause + "]", nameof(GetResetCause) );
			return ( response, ResetCause );
		}
		#endregion Property ResetCause
		#region Property Message
		private OcaPropertySync<OcaString> messageProp;

		public String Message => messageProp.CurrentValue.Value;

		public event EventHandler MessageChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					messageProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					messageProp.ValueChanged -= value;
				}}
		}

		public async Task<( OcaStatus Status, string Value )> GetMessage ()
		{
			OcaStatus response = await messageProp.GetValueAsync().ConfigureAwait(false);
			LogResponse ( response, messageProp.ToString(), nameof(GetMessage) );
			return ( response, Message );
		}

		public async Task<( OcaStatus Status, string Value )> SetMessage ( string message )
		{
			OcaStatus response = await messageProp.SetValueAsync ( new OcaString ( message ) ).ConfigureAwait(false);
			LogResponse ( response, messageProp.ToString(), nameof(SetMessage) );
			return ( response, Message );
		}
		#endregion Property Message
		#region Property Managers
		private OcaPropertySync<OcaList<OcaManagerDescriptor>> managersProp;

		/// <summary>
		/// Exposes the Items of the cached OcaList, read without a round trip; GetManagers
		/// refreshes it.
		/// </summary>
		public List<OcaManagerDescriptor> Managers => managersProp.CurrentValue.Items;

		public event EventHandler ManagersChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					managersProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					managersProp.ValueChanged -= value;
				}}
		}
		public async Task<( OcaStatus Status, List<OcaManagerDescriptor> Value )> GetManagers ()
		{
			OcaStatus response = await managersProp.GetValueAsync().ConfigureAwait(false);
			LogResponse ( response, ":", nameof(GetManagers) );
			// On success, each descriptor gets its own tab-indented verbose line after the
			// "succeeded :" line. On failure, only the warning is logged and the cached list is
			// returned as it stands.
			if ( response == OcaStatus.OK )
				foreach ( OcaManagerDescriptor manager in Managers )
					LogVerbose ( string.Format ( "\t  {0}", manager ) );
			return ( response, Managers );
		}
		#endregion Property Managers
		#region Property DeviceRevisionID
		private OcaPropertySync<OcaString> deviceRevisionIdProp;

		public String DeviceRevisionID => deviceRevisionIdProp.CurrentValue.Value;

		public event EventHandler DeviceRevisionIDChanged
		{
			add { lock ( OcaRoot.eventLock )
				{
					deviceRevisionIdProp.ValueChanged += value;
				}}
			remove  { lock ( OcaRoot.eventLock )
				{
					deviceRevisionIdProp.ValueChanged -= value;
				}}
		}

		public async Task<( OcaStatus Status, string Value )> GetDeviceRevisionID ()
		{
			OcaStatus response = await deviceRevisionIdProp.GetValueAsync().ConfigureAwait(false);
			LogResponse ( response, deviceRevisionIdProp.ToString(), nameof(GetDeviceRevisionID) );
			return ( response, DeviceRevisionID );
		}
		#endregion Property DeviceRevisionID
		#endregion Properties

		#region Methods

		protected override void GetInitialValue()
		{
			base.GetInitialValue();
		}
		#endregion Methods
	}
	#endregion Class OcaDeviceManager
}
