/*
 * Extends the application network object with a read-only control Protocol property defined at
 * class level 3. The constructor names the class, stores the object number and adds the property.
 * GetInitialValue chains to the base reads and then starts the Protocol read, whose reply fills
 * the cache behind Protocol and ProtocolDescription.
 */
using System;
using System.Threading.Tasks;

using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;


namespace Minonia.AES70.OcaCore.ControlClasses
{

	[OcaControlClass()]
	public class OcaControlNetwork : OcaApplicationNetwork
	{

		private const ushort DefLevel = 3; // Level of this class in the ClassID

		public static readonly OcaClassIdentification ClassIdentification =
			new OcaClassIdentification("1.4.1", 1);

		/// <summary>
		/// Object number 0 is used when none is given.
		/// </summary>
		public OcaControlNetwork(IOcpGateway gateway) : this(gateway, 0)
		{

		}

		/// <summary>
		/// Protocol is property 1 at level 3 and gets a single method number, so it is only read.
		/// Level 3 keeps its ID apart from the level-2 properties defined by the base.
		/// </summary>
		public OcaControlNetwork(IOcpGateway gateway, uint oNo) : base(gateway)
		{
			ClassName = "OcaControlNetwork";
			ObjectNumber.Value = oNo;

			// Define Properties
			this.protocolProp = new OcaPropertySync<OcaEnumItem>(this,
				"Protocol",
				DefLevel,
				1,
				1);

		}
		#region Public Instance Methods

		#region Protocol

		private readonly OcaPropertySync<OcaEnumItem> protocolProp;

		public OcaNetworkControlProtocol Protocol =>
			(OcaNetworkControlProtocol)protocolProp.CurrentValue.Value;

		public string ProtocolDescription
			=> ((OcaNetworkControlProtocol)protocolProp.CurrentValue.Value).GetDescription();

		public event EventHandler ProtocolChanged
		{
			add
			{
				lock (eventLock)
				{
					this.protocolProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (eventLock)
				{
					this.protocolProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Returns the description text, taken from the cache once the reply has been logged.
		/// </summary>
		public async Task<(OcaStatus Status, string state)> GetControlProtocol()
		{
			var response = await protocolProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, "[Protocol:" + ProtocolDescription + "]",
				nameof(GetControlProtocol));
			
			return (response, ProtocolDescription);

		}

		#endregion Protocol

		#endregion Public Instance Methods

		#region Protected Instance Methods

		/// <summary>
		/// The base reads are started first, then the Protocol read. None is awaited, so they may
		/// complete in any order.
		/// </summary>
		protected override void GetInitialValue()
		{
			base.GetInitialValue();

			this.GetControlProtocol().SafeFireAndForget(ex => this.LogException(ex.ToString()));
		}

		#endregion Protected Instance Methods
	}
}
