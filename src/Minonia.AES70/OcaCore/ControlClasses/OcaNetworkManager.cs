using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	/// <summary>
	/// The NetworkManager Class (OCA 1.3.6) provides object numbers of network objects that adhere to this standard.
	/// </summary>
	[OcaControlClass(IsSealed = true, PublicName = "NetworkManager")]
	public class OcaNetworkManager : OcaManager
	{
		/// <summary>
		/// Shared by all four property syncs in this class as their first numeric argument.
		/// </summary>
		private const ushort DefLevel = 3;

		/// <summary>
		/// The class identification of this class.
		/// </summary>
		public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.3.6", 2);

		#region PROPERTIES

		#region Networks

		/// <summary>
		/// Each list property here has its own sync object, and their event accessors take the same
		/// eventLock.
		/// </summary>
		private OcaPropertySync<OcaList<OcaONo>> networksProp = null;
		/// <summary>
		/// Gets the value of the OcaProperty_Networks on the device.
		/// </summary>
		public List<OcaONo> Networks => networksProp.CurrentValue.Items;
		/// <summary>
		/// Triggered when the device sends back a new value of OcaProperty_Networks.
		/// </summary>
		public event EventHandler Networkshanged
		{
			// Subscribing takes eventLock so concurrent add and remove calls on the sync object's
			// event are serialised.
			add { lock (eventLock) { networksProp.ValueChanged += value; } }
			remove { lock (eventLock) { networksProp.ValueChanged -= value; } }
		}

		/// <summary>
		/// Gets the value of the OcaProperty_Networks property on the device.
		/// </summary>
		/// <returns>The asynchronous task.</returns>
		public async Task<(OcaStatus status, List<OcaONo> networks)> GetNetworks()
		{
			// Get property value
			var response = await networksProp.GetValueAsync().ConfigureAwait(false);
			// Log GetNetworks() return status and value (if successful)
			LogResponse(response, ":", nameof(GetNetworks));
			// On a failure status nothing but the status is logged, yet the cached Networks list
			// is still returned.
			if (response == OcaStatus.OK)
				foreach (OcaONo network in Networks)
					LogVerbose($"\t  {network}");
			// Return raw data
			return (response, Networks);
		}

		#endregion

		#region StreamNetworks

		/// <summary>
		/// Stream, control and media transport lists are kept separately from Networks, each with
		/// its own change event.
		/// </summary>
		private OcaPropertySync<OcaList<OcaONo>> streamNetworksProp = null;
		/// <summary>
		/// Gets the value of the OcaProperty_StreamNetworks on the device.
		/// </summary>
		public List<OcaONo> StreamNetworks => streamNetworksProp.CurrentValue.Items;
		/// <summary>
		/// Triggered when the device sends back a new value of OcaProperty_StreamNetworks.
		/// </summary>
		public event EventHandler StreamNetworkshanged
		{
			// Removing a handler that was never added does nothing, following normal delegate
			// removal.
			add { lock (eventLock) { streamNetworksProp.ValueChanged += value; } }
			remove { lock (eventLock) { streamNetworksProp.ValueChanged -= value; } }
		}

		/// <summary>
		/// Gets the value of the OcaProperty_StreamNetworks property on the device.
		/// </summary>
		/// <returns>The asynchronous task.</returns>
		public async Task<(OcaStatus status, List<OcaONo> streamNetworks)> GetStreamNetworks()
		{
			// Get property value
			var response = await streamNetworksProp.GetValueAsync().ConfigureAwait(false);
			// Log GetStreamNetworks() return status and value (if successful)
			LogResponse(response, ":", nameof(GetStreamNetworks));
			// Iterates the cached list after the await; an empty list logs no entries.
			if (response == OcaStatus.OK)
				foreach (OcaONo streamNetwork in StreamNetworks)
					LogVerbose($"\t  {streamNetwork}");
			// Return raw data
			return (response, StreamNetworks);
		}

		#endregion

		#region ControlNetworks

		/// <summary>
		/// ControlNetworks is fetched at start-up along with MediaTransportNetworks.
		/// </summary>
		private OcaPropertySync<OcaList<OcaONo>> controlNetworksProp = null;
		/// <summary>
		/// Gets the value of the OcaProperty_ControlNetworks on the device.
		/// </summary>
		public List<OcaONo> ControlNetworks => controlNetworksProp.CurrentValue.Items;
		/// <summary>
		/// Triggered when the device sends back a new value of OcaProperty_ControlNetworks.
		/// </summary>
		public event EventHandler ControlNetworksChanged
		{
			// Same lock pattern as the other accessors, so all subscriptions on this object
			// contend on one lock.
			add { lock (eventLock) { controlNetworksProp.ValueChanged += value; } }
			remove { lock (eventLock) { controlNetworksProp.ValueChanged -= value; } }
		}

		/// <summary>
		/// Gets the value of the OcaProperty_ControlNetworks property on the device.
		/// </summary>
		/// <returns>The asynchronous task.</returns>
		public async Task<(OcaStatus status, List<OcaONo> controlNetworks)> GetControlNetworks()
		{
			// Get property value
			var response = await controlNetworksProp.GetValueAsync().ConfigureAwait(false);
			// Log GetControlNetworks() return status and value (if successful)
			LogResponse(response, ":", nameof(GetControlNetworks));
			// Log lines are tab-indented to sit under the status line written by LogResponse.
			if (response == OcaStatus.OK)
				foreach (OcaONo controlNetwork in ControlNetworks)
					LogVerbose($"\t  {controlNetwork}");
			// Return raw data
			return (response, ControlNetworks);
		}

		#endregion

		#region MediaTransportNetworks

		/// <summary>
		/// Holds the media transport network object numbers; also fetched during GetInitialValue.
		/// </summary>
		private OcaPropertySync<OcaList<OcaONo>> mediaTransportNetworksProp = null;
		/// <summary>
		/// Gets the value of the OcaProperty_MediaTransportNetworks on the device.
		/// </summary>
		public List<OcaONo> MediaTransportNetworks => mediaTransportNetworksProp.CurrentValue.Items;
		/// <summary>
		/// Triggered when the device sends back a new value of OcaProperty_MediaTransportNetworks.
		/// </summary>
		public event EventHandler MediaTransportNetworksChanged
		{
			// The handler fires when the device sends back a new value, including the reply to the
			// start-up fetch.
			add { lock (eventLock) { mediaTransportNetworksProp.ValueChanged += value; } }
			remove { lock (eventLock) { mediaTransportNetworksProp.ValueChanged -= value; } }
		}

		/// <summary>
		/// Gets the value of the OcaProperty_MediaTransportNetworks property on the device.
		/// </summary>
		/// <returns>The asynchronous task.</returns>
		public async Task<(OcaStatus status, List<OcaONo> mediaTransportNetworks)> GetMediaTransportNetworks()
		{
			// Get property value
			var response = await mediaTransportNetworksProp.GetValueAsync().ConfigureAwait(false);
			// Log GetMediaTransportNetworks() return status and value (if successful)
			LogResponse(response, ":", nameof(GetMediaTransportNetworks));
			// Success is judged only by OcaStatus.OK; any other status skips the per-item logging.
			if (response == OcaStatus.OK)
				foreach (OcaONo mediaTransportNetwork in MediaTransportNetworks)
					LogVerbose($"\t  {mediaTransportNetwork}");
			// Return raw data
			return (response, MediaTransportNetworks);
		}

		#endregion

		#endregion

		/// <summary>
		/// Initializes the class.
		/// </summary>
		public OcaNetworkManager(IOcpGateway gateway) : base(gateway)
		{
			// Initialize values
			ClassName = nameof(OcaNetworkManager);
			// Fixed default object number, so all instances target the same network manager on the
			// device.
			ObjectNumber = OcaManagerDefaultObjectNumbers.NetworkManager;
			// Numeric arguments run 1 to 4 across these four lines, each property having its own
			// index.
			networksProp = new OcaPropertySync<OcaList<OcaONo>>(this, nameof(Networks), DefLevel, 1, 1, 0);
			streamNetworksProp = new OcaPropertySync<OcaList<OcaONo>>(this, nameof(StreamNetworks), DefLevel, 2, 2, 0);
			controlNetworksProp = new OcaPropertySync<OcaList<OcaONo>>(this, nameof(ControlNetworks), DefLevel, 3, 3, 0);
			mediaTransportNetworksProp = new OcaPropertySync<OcaList<OcaONo>>(this, nameof(MediaTransportNetworks), DefLevel, 4, 4, 0);
		}

		/// <summary>
		/// Gets the initial values for the object.
		/// </summary>
		protected override void GetInitialValue()
		{
			// Base initial values are requested before this class's own fetches begin.
			base.GetInitialValue();
			// Get property values
			GetControlNetworks().SafeFireAndForget(ex => LogException(ex.ToString()));
			// Started without awaiting the control networks fetch, so the two requests may finish
			// in either order; exceptions go only to LogException.
			GetMediaTransportNetworks().SafeFireAndForget(ex => LogException(ex.ToString()));
		}
	}
}
