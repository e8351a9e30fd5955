/*
 * Client-side proxy for a device's firmware-manager object, addressed by the default
 * firmware-manager object number. Its one synchronised property, ComponentVersions, is cached in
 * an OcaPropertySync. GetComponentVersions awaits a remote read, logs the status through
 * OcaManager.LogResponse, and returns the status with the cached list.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	#region OcaFirmwareManager
	[OcaControlClass]
	public class OcaFirmwareManager : OcaManager
	{
		public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification ( "1.3.3", 2 );

		private const UInt16 DefLevel = 3;  // The OCA compliance level corresponding to the items in this class

		#region Construction

		public OcaFirmwareManager ( IOcpGateway gateway ) 
			: base ( gateway )
		{
			ClassName = "OcaFirmwareManager";
			ObjectNumber = OcaManagerDefaultObjectNumbers.FirmwareManager;

			//  Process Properties 
			componentVersionsProp = new OcaPropertySync<OcaList<OcaVersion>> ( this, "ComponentVersions", DefLevel, 1, 1,  0 );
		}
		#endregion Construction

		#region Properties

		#region Property ComponentVersions
		private OcaPropertySync<OcaList<OcaVersion>> componentVersionsProp;

		/// <summary>
		/// Returns the whole cached OcaList, not just its Items as OcaDeviceManager.Managers does,
		/// and makes no round trip.
		/// </summary>
		public OcaList<OcaVersion> ComponentVersions => componentVersionsProp.CurrentValue;

		public async Task<( OcaStatus Status, OcaList<OcaVersion> Value )> GetComponentVersions ()
		{
			OcaStatus response = await componentVersionsProp.GetValueAsync().ConfigureAwait(false);
			LogResponse ( response, ":", nameof(GetComponentVersions) );
			// Each version is logged on its own verbose line, but only when the read succeeded;
			// after a failure, whatever list the cache holds is returned.
			if ( response == OcaStatus.OK )
				foreach ( OcaVersion version in ComponentVersions.Items )
					LogVerbose ( string.Format ( "\t {0}", version ) );
			return ( response, ComponentVersions );
		}
		#endregion Property ComponentVersions
		#endregion Properties

		#region Methods
		private OcaMethodID startUpdateProcessMethodID = new OcaMethodID ( 3, 2 );

		private OcaMethodID beginActiveImageDataMethodID = new OcaMethodID ( 3, 3 );

		private OcaMethodID addImageDataMethodID = new OcaMethodID ( 3, 4 );

		private OcaMethodID verifyImageMethodID = new OcaMethodID ( 3, 5 );

		private OcaMethodID endActiveImageMethodID = new OcaMethodID ( 3, 6 );

		private OcaMethodID beginPassiveComponentUpdateMethodID = new OcaMethodID ( 3, 7 );

		private OcaMethodID endUpdateProcessMethodID = new OcaMethodID ( 3, 8 );
		#endregion Methods
	}
	#endregion OcaFirmwareManager
}
