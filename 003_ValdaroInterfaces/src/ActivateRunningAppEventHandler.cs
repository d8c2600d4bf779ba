/*
 * Parameterless callback type for the ISystemMessages.OnActivateRunningApp event.
 */
namespace Valdaro.Interfaces
{
	public delegate void ActivateRunningAppEventHandler();
}
