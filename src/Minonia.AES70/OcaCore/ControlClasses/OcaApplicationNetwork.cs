/*
 * Gives an application network object six synchronised properties and two remote methods, all
 * addressed at class level 2 of the class ID. Each property lives in an OcaPropertySync object
 * built in the constructor. Public getters read its cached CurrentValue, and the Get/Set methods
 * go to the device through it and then return the cache. The Changed events forward subscriptions
 * to its ValueChanged under the shared eventLock. Control and GetPath send method calls 10 and 11
 * through the same helper, and GetInitialValue starts every property read without waiting, so the
 * cached values fill in as replies arrive.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;


namespace Minonia.AES70.OcaCore.ControlClasses
{
	public abstract class OcaApplicationNetwork : OcaRoot
	{
		/// <summary>
		/// Every property and method ID below is paired with this level. OcaControlNetwork uses
		/// level 3, so its IDs stay apart from these.
		/// </summary>
		private const ushort DefLevel = 2;                                      // Level of this class in the ClassID
		
		/// <summary>
		/// Indices 10 and 11 follow on from the numbers 1 to 9 passed as the trailing arguments of
		/// the property definitions in the constructor.
		/// </summary>
		private readonly OcaMethodID
			controlMethodID =
				new OcaMethodID(DefLevel, 10),
			getPathMethodID = new OcaMethodID(DefLevel, 11);

		#region Constructors

		/// <summary>
		/// Property indices run 1 to 6 in declaration order. Label, ServiceID and SystemInterfaces
		/// take two trailing numbers and have both Get and Set methods here. Owner, State and
		/// ErrorCode take one and are only read.
		/// </summary>
		protected OcaApplicationNetwork(IOcpGateway gateway) : base(gateway)
		{

			// Define Properties
			labelProp = new OcaPropertySync<OcaString>(this,
				"Label",
				DefLevel,
				1,
				1, 2);

			ownerProp = new OcaPropertySync<OcaONo>(this,
				"Owner",
				DefLevel,
				2,
				3);

			serviceIdProp = new OcaPropertySync<OcaApplicationNetworkServiceID>(this,
				"ServiceID",
				DefLevel,
				3,
				4, 5);

			systemInterfacesProp =
				new OcaPropertySync<OcaList<OcaNetworkSystemInterfaceDescriptor>>(this,
					"SystemInterfaces",
					DefLevel,
					4,
					6, 7);

			stateProp = new OcaPropertySync<OcaEnumItem>(this,
				"State",
				DefLevel,
				5,
				8);

			errorCodeProp = new OcaPropertySync<OcaUInt16>(this,
				"ErrorCode",
				DefLevel,
				6,
				9);
		}

		#endregion Constructors

		#region Public Instance Methods

		#region Label

		private readonly OcaPropertySync<OcaString> labelProp;

		/// <summary>
		/// Reads the cache only. It reflects the device after a GetLabel or SetLabel reply or a
		/// value change, not a fresh query.
		/// </summary>
		public string Label => labelProp.CurrentValue.Value;
		public event EventHandler LabelChanged
		{
			add
			{
				// Locking on eventLock stops a concurrent add and remove from racing on the
				// delegate held by the property object.
				lock (eventLock)
				{
					this.labelProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (eventLock)
				{
					this.labelProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Awaits the device read, logs the status, then returns whatever is cached. On a non-OK
		/// status the string is the value held before the call.
		/// </summary>
		public async Task<(OcaStatus Status, string label)> GetLabel()
		{
			var response = await labelProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.labelProp.ToString(), nameof(GetLabel));
			
			return (response, this.Label);

		}

		/// <summary>
		/// The returned label is read from the cache after the call, so it equals the requested
		/// text only if the set updated the cache.
		/// </summary>
		public async Task<(OcaStatus Status, string label)> SetLabel(string label)
		{
			var response = await labelProp
				.SetValueAsync(new OcaString(label))
				.ConfigureAwait(false);
			LogResponse(response, this.labelProp.ToString(), nameof(SetLabel));
			return (response, this.Label);

		}

		#endregion Label

		#region Owner

		private readonly OcaPropertySync<OcaONo> ownerProp;
		public uint Owner => ownerProp.CurrentValue.Value;
		public event EventHandler OwnerChanged
		{
			add
			{
				lock (eventLock)
				{
					this.ownerProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (eventLock)
				{
					this.ownerProp.ValueChanged -= value;
				}
			}
		}

		public async Task<(OcaStatus Status, uint value)> GetOwner()
		{
			var response = await ownerProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.ownerProp.ToString(), nameof(GetOwner));
			
			return (response, this.Owner);

		}

		#endregion Owner

		#region ServiceID

		private readonly OcaPropertySync<OcaApplicationNetworkServiceID> serviceIdProp;

		public OcaApplicationNetworkServiceID ServiceID => serviceIdProp.CurrentValue;
		public event EventHandler ServiceIDChanged
		{
			add
			{
				lock (eventLock)
				{
					this.serviceIdProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (eventLock)
				{
					this.serviceIdProp.ValueChanged -= value;
				}
			}
		}

		public async Task<(OcaStatus Status, OcaApplicationNetworkServiceID value)> GetServiceID()
		{
			var response = await serviceIdProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.serviceIdProp.ToString(), nameof(GetServiceID));
			
			return (response, this.ServiceID);

		}

		public async Task<(OcaStatus Status, OcaApplicationNetworkServiceID value)> SetServiceID
			(OcaApplicationNetworkServiceID serviceId)
		{
			var response = await serviceIdProp
				.SetValueAsync(serviceId)
				.ConfigureAwait(false);
			
			LogResponse(response, this.serviceIdProp.ToString(), nameof(SetServiceID));
			
			return (response, this.ServiceID);
		}

		#endregion ServiceID

		#region SystemInterfaces

		private readonly
			OcaPropertySync<OcaList<OcaNetworkSystemInterfaceDescriptor>> systemInterfacesProp;

		public List<OcaNetworkSystemInterfaceDescriptor> SystemInterfaces =>
			systemInterfacesProp.CurrentValue.Items;

		public event EventHandler SystemInterfacesDChanged
		{
			add
			{
				lock (eventLock)
				{
					this.systemInterfacesProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (eventLock)
				{
					this.systemInterfacesProp.ValueChanged -= value;
				}
			}
		}

		public async Task<(
				OcaStatus Status,
				List<OcaNetworkSystemInterfaceDescriptor> value)>
			GetSystemInterfaces()
		{
			var response = await systemInterfacesProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.systemInterfacesProp.ToString(), nameof(GetSystemInterfaces));
			
			return (response, this.SystemInterfaces);
		}

		/// <summary>
		/// Takes an OcaList wrapper but returns the plain List read back from the cache.
		/// </summary>
		public async
			Task
			<(OcaStatus Status, List<OcaNetworkSystemInterfaceDescriptor> state)>
			SetSystemInterfaces(
				OcaList<OcaNetworkSystemInterfaceDescriptor>
					systemInterfaces)
		{
			var response = await systemInterfacesProp
				.SetValueAsync(systemInterfaces)
				.ConfigureAwait(false);
			LogResponse(response, this.systemInterfacesProp.ToString(), nameof(SetSystemInterfaces));
			
			return (response, this.SystemInterfaces);
		}

		#endregion SystemInterfaces

		#region State

		private readonly OcaPropertySync<OcaEnumItem> stateProp;

		/// <summary>
		/// The cast accepts any byte, so a value the enum does not name still comes through as an
		/// unnamed enum value.
		/// </summary>
		public OcaApplicationNetworkState State
			=> (OcaApplicationNetworkState)stateProp.CurrentValue.Value;

		public string StateDescription
			=> ((OcaApplicationNetworkState)stateProp.CurrentValue.Value).GetDescription();

		public event EventHandler StateChanged
		{
			add
			{
				lock (eventLock)
				{
					this.stateProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (eventLock)
				{
					this.stateProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Returns the description text rather than the enum. The log text is built after the
		/// await, so it shows the state just cached.
		/// </summary>
		public async Task<(OcaStatus Status, string state)> GetState()
		{
			var response = await stateProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, $"[State:{this.StateDescription}]", nameof(GetState));
			
			return (response, this.StateDescription);

		}

		#endregion State

		#region ErrorCode

		private readonly OcaPropertySync<OcaUInt16> errorCodeProp;

		public ushort ErrorCode => errorCodeProp.CurrentValue.Value;

		public event EventHandler ErrorCodeChanged
		{
			add
			{
				lock (eventLock)
				{
					this.errorCodeProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (eventLock)
				{
					this.errorCodeProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Like GetState, the log message embeds the value read after the reply rather than the
		/// property's ToString.
		/// </summary>
		public async Task<(OcaStatus Status, ushort value)> GetErrorCode()
		{
			var response = await errorCodeProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, $"[ErrorCode:{this.ErrorCode}]", nameof(this.GetErrorCode));
			
			return (response, this.ErrorCode);

		}

		#endregion ErrorCode

		/// <summary>
		/// Sends the command as a single enum parameter. Its numeric value is narrowed to a byte,
		/// so values above 255 lose their high bits. The call goes out through the owner property's
		/// sync object with method ID 10, and only the status comes back.
		/// </summary>
		public async Task<OcaStatus> Control(OcaApplicationNetworkCommand command)
		{
			var p = new Ocp1OutboundParameters(1);
			p.ParameterList.Add(new OcaEnumItem((byte)command));
			
			OcaStatus response = await ownerProp.ExecuteCommand(this.controlMethodID, p).ConfigureAwait(false);
			LogResponse(response, "", nameof(Control));
			
			return response;
		}

		/// <summary>
		/// Method 11 yields two results, a name path and an object-number path, decoded as the two
		/// type arguments in that order.
		/// </summary>
		public async Task<(OcaStatus Status, OcaNamePath path, OcaONoPath oNos)> GetPath()
		{
			var (status, path, oNos) = await ownerProp.ExecuteCommand<OcaNamePath, OcaONoPath>(getPathMethodID).ConfigureAwait(false);
			LogResponse(status, ":",
				nameof(GetPath));
			
			// The paths are walked for verbose logging only on OK. The tuple is returned unchanged
			// whatever the status.
			if (status == OcaStatus.OK)
			{
				foreach (var item in path.Value.Items)
					LogVerbose("\t " + item.Value);

				foreach (var item in oNos.Value.Items)
					LogVerbose(string.Format("\t {0}", item.Value));
			}
			
			return (status, path, oNos);
		}

		#endregion Public Instance Methods

		#region Protected Instance Methods

		/// <summary>
		/// Runs the base initialisation first, then starts all six reads without awaiting them.
		/// They may finish in any order, and each one's exception is passed to LogException on its
		/// own.
		/// </summary>
		protected override void GetInitialValue()
		{
			base.GetInitialValue();
			this.GetLabel().SafeFireAndForget(ex => this.LogException(ex.ToString()));
			this.GetOwner().SafeFireAndForget(ex => this.LogException(ex.ToString()));
			this.GetServiceID().SafeFireAndForget(ex => this.LogException(ex.ToString()));
			this.GetSystemInterfaces().SafeFireAndForget(ex => this.LogException(ex.ToString()));
			this.GetState().SafeFireAndForget(ex => this.LogException(ex.ToString()));
			this.GetErrorCode().SafeFireAndForget(ex => this.LogException(ex.ToString()));
		}

		#endregion Protected Instance Methods
	}
}
