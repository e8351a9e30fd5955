namespace Minonia.AES70.OcaCore
{
    using Minonia.AES70.Ocp1;
    using Minonia.AES70.OcaCore.ControlDatatypes;
    using System.Threading.Tasks;

    /// <summary>
    /// Transport used by control classes to reach one remote device; the parameterless sensor
    /// constructors pass null, so a gateway must be supplied before any call.
    /// </summary>
    public interface IOcpGateway
	{
		/// <summary>
		/// Sends an OCP1 command with no response requested from the remote OCA device
		/// </summary>
		/// <param name="targetONo">Target object ID</param>
		/// <param name="methodID">Method ID</param>
		/// <param name="parameters">Parameters to be sent in the command</param>
		void SendCommandNRAsync(OcaONo targetONo, OcaMethodID methodID,
			Ocp1OutboundParameters parameters);

		/// <summary>
		/// Sends an OCP1 command to the remote OCA device
		/// </summary>
		/// <param name="targetONo">Target object ID</param>
		/// <param name="methodID">Method ID</param>
		/// <param name="parameters">Parameters to be sent in the command</param>
		/// <returns>Response to the command sent</returns>
		Task<Ocp1Response> SendCommandAsync(OcaONo targetONo, OcaMethodID methodID,
			Ocp1OutboundParameters parameters);

		/// <summary>
		/// Observers are registered and removed in pairs; remove them when done, or the gateway
		/// keeps them reachable.
		/// </summary>
		void RegisterObserver(IOcpObserver observer);

		void RemoveObserver(IOcpObserver observer);

		/// <summary>
		/// Notification observers are separate from command observers and receive device event
		/// notifications.
		/// </summary>
		void RegisterNotificationObserver(IOcpNotificationObserver observer);

		void RemoveNotificationObserver(IOcpNotificationObserver observer);
    }
}
