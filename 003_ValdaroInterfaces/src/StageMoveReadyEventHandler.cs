/*
 * Callback for ISystemMessages.OnStageMoveReady, passing the DisplayMode that the stage-move Send
 * methods also carry.
 */
namespace Valdaro.Interfaces
{
	public delegate void StageMoveReadyEventHandler(DisplayMode mode);
}
