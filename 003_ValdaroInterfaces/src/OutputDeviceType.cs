/*
 * Names the output that an OutputInfoChangedEventHandler call refers to; Main is zero.
 */
namespace Valdaro.Interfaces
{
	public enum OutputDeviceType
	{
		Main = 0,
		Audio = 1,
		VideoPrep = 2,
	}
}
