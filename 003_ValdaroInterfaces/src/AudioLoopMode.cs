/*
 * Loop setting with LoopOff at zero, which the converters also use as their fallback.
 */
namespace Valdaro.Interfaces
{
	public enum AudioLoopMode
	{
		LoopOff = 0,
		LoopOn,
		LoopAll,
	}
}
