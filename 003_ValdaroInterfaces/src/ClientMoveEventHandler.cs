/*
 * Callback type for ISystemMessages.OnClientMove, carrying a direction as a uint.
 */
namespace Valdaro.Interfaces
{
	public delegate void ClientMoveEventHandler(uint direction);
}
