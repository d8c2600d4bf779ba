/*
 * Callback for ISystemMessages.OnOutputInfoChanged, naming the affected output device type.
 */
namespace Valdaro.Interfaces
{
	public delegate void OutputInfoChangedEventHandler(OutputDeviceType dev);
}
