/*
 * Contract for a handler that receives command messages with their Ocp1CmdEventArgs.
 */
namespace Minonia.AES70.Ocp1
{
	public interface IOcpCommandObserver
	{
		void HandleCommandMessage(object sender, Ocp1CmdEventArgs e);
	}
}
