using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	/// <summary>
	/// The MediaClockManager Class (OCA 1.3.7) creates and manages objects that provide clocks to be used in media streaming applications.
	/// </summary>
	[OcaControlClass(IsSealed = true, PublicName = "MediaClockManager")]
	public class OcaMediaClockManager : OcaManager
	{
		/// <summary>
		/// Passed as the first numeric argument to every property sync below, so all properties of
		/// this class share this one level value.
		/// </summary>
		private const ushort DefLevel = 3;

		/// <summary>
		/// The class identification of this class.
		/// </summary>
		public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.3.7", 2);

		#region PROPERTIES

		#region ClockSourceTypesSupported

		/// <summary>
		/// Assigned only in the constructor, so the property, event and getter below throw
		/// NullReferenceException if used before construction completes.
		/// </summary>
		private OcaPropertySync<OcaList<OcaEnumItem>> clockSourceTypesSupportedProp = null;
		/// <summary>
		/// Gets the value of the OcaProperty_ClockSourceTypesSupported on the device.
		/// </summary>
		[Obsolete("Use new OcpClockManager class instead")]
		public List<OcaEnumItem> ClockSourceTypesSupported => clockSourceTypesSupportedProp.CurrentValue.Items;
		/// <summary>
		/// Triggered when the device sends back a new value of OcaProperty_ClockSourceTypesSupported.
		/// </summary>
		[Obsolete("Use new OcpClockManager class instead")]
		public event EventHandler ClockSourceTypesSupportedChanged
		{
			// Handlers go straight onto the sync object's event, so they are invoked by it and
			// unsubscribing needs the same delegate instance.
			add { lock (eventLock) { clockSourceTypesSupportedProp.ValueChanged += value; } }
			remove { lock (eventLock) { clockSourceTypesSupportedProp.ValueChanged -= value; } }
		}

        /// <summary>
        /// Gets the value of the OcaProperty_ClockSourceTypesSupported property on the device.
        /// </summary>
        /// <returns>The asynchronous task.</returns>
        [Obsolete("Use new OcpClockManager class instead")]
        public async Task<(OcaStatus status, List<OcaEnumItem> clockSourceTypesSupported)> GetMediaClockTypesSupported()
		{
			// Get property value
			var response = await clockSourceTypesSupportedProp.GetValueAsync().ConfigureAwait(false);
			// Log GetMediaClockTypesSupported() return status and value (if successful)
			LogResponse(response, ":", nameof(GetMediaClockTypesSupported));
			// The list is logged only on success, but the return below still hands back whatever
			// CurrentValue holds, which may be stale after a failure.
			if (response == OcaStatus.OK)
				foreach (OcaEnumItem clockSourceType in ClockSourceTypesSupported)
					LogVerbose("\t  " + ((OcaMediaClockType)clockSourceType.Value).GetDescription());
			// Return raw data
			return (response, ClockSourceTypesSupported);
		}

		#endregion

		#region Clocks

		/// <summary>
		/// Constructed with numeric arguments 2 and 1, while ClockSourceTypesSupported uses 1 and
		/// 2, so the two identifier pairs are not in the same order.
		/// </summary>
		private OcaPropertySync<OcaList<OcaONo>> clocksProp = null;
		/// <summary>
		/// Gets the value of the OcaProperty_Clocks on the device.
		/// </summary>
		[Obsolete("Use new OcpClockManager class instead")]
		public List<OcaONo> Clocks => clocksProp.CurrentValue.Items;
		/// <summary>
		/// Triggered when the device sends back a new value of OcaProperty_Clocks.
		/// </summary>
		[Obsolete("Use new OcpClockManager class instead")]
		public event EventHandler ClocksChanged
		{
			add { lock (eventLock) { clocksProp.ValueChanged += value; } }
			remove { lock (eventLock) { clocksProp.ValueChanged -= value; } }
		}

		/// <summary>
		/// Gets the value of the OcaProperty_Clocks property on the device.
		/// </summary>
		/// <returns>The asynchronous task.</returns>
		[Obsolete("Use new OcpClockManager class instead")]
		public async Task<(OcaStatus status, List<OcaONo> clocks)> GetClocks()
		{
			// Get property value
			var response = await clocksProp.GetValueAsync().ConfigureAwait(false);
			// Log GetClocks() return status and value (if successful)
			LogResponse(response, ":", nameof(GetClocks));
			// Clocks is re-read from CurrentValue after the await, so a change pushed in between
			// is what gets logged and returned.
			if (response == OcaStatus.OK)
				foreach (OcaONo clock in Clocks)
					LogVerbose($"\t  {clock}");
			// Return raw data
			return (response, Clocks);
		}

		#endregion

		#region Clock3s

		/// <summary>
		/// This is the only list in this class without the Obsolete attribute, and the only one
		/// fetched in GetInitialValue.
		/// </summary>
		private OcaPropertySync<OcaList<OcaONo>> clock3sProp = null;
		/// <summary>
		/// Gets the value of the OcaProperty_Clock3s on the device.
		/// </summary>
		public List<OcaONo> Clock3s => clock3sProp.CurrentValue.Items;
		/// <summary>
		/// Triggered when the device sends back a new value of OcaProperty_Clock3s.
		/// </summary>
		public event EventHandler Clock3sChanged
		{
			add { lock (eventLock) { clock3sProp.ValueChanged += value; } }
			remove { lock (eventLock) { clock3sProp.ValueChanged -= value; } }
		}

		/// <summary>
		/// Gets the value of the OcaProperty_Clock3s property on the device.
		/// </summary>
		/// <returns>The asynchronous task.</returns>
		public async Task<(OcaStatus status, List<OcaONo> clock3s)> GetClock3s()
		{
			// Get property value
			var response = await clock3sProp.GetValueAsync().ConfigureAwait(false);
			// Log GetClock3s() return status and value (if successful)
			LogResponse(response, ":", nameof(GetClock3s));
			// Logs one line per object number; an empty list on success logs only the status line.
			if (response == OcaStatus.OK)
				foreach (OcaONo clock3 in Clock3s)
					LogVerbose($"\t  {clock3}");
			// Return raw data
			return (response, Clock3s);
		}

		#endregion

		#endregion

		/// <summary>
		/// Initializes the class.
		/// </summary>
		public OcaMediaClockManager(IOcpGateway gateway) : base(gateway)
		{
			// Initialize values
			ClassName = nameof(OcaMediaClockManager);
			// Fixed default number, so every instance of this class addresses the same manager
			// object on the gateway.
			ObjectNumber = OcaManagerDefaultObjectNumbers.MediaClockManager;
			clockSourceTypesSupportedProp = new OcaPropertySync<OcaList<OcaEnumItem>>(this, nameof(ClockSourceTypesSupported), DefLevel, 1, 2, 0);
			clocksProp = new OcaPropertySync<OcaList<OcaONo>>(this, nameof(Clocks), DefLevel, 2, 1, 0);
			// The three numeric arguments here are all 3, unlike the mixed values on the two lines
			// above.
			clock3sProp = new OcaPropertySync<OcaList<OcaONo>>(this, nameof(Clock3s), DefLevel, 3, 3, 0);
		}

		/// <summary>
		/// Gets the initial values for the object.
		/// </summary>
		protected override void GetInitialValue()
		{
			// Base initialisation runs first; the fetch below is fire-and-forget, so this method
			// returns before Clock3s has a device value.
			base.GetInitialValue();
			// Get property values
			GetClock3s().SafeFireAndForget(ex => LogException(ex.ToString()));
		}
	}
}
