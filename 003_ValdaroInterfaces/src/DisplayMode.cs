/*
 * Three display layouts numbered from zero; Prep is also the converters' fallback.
 */
namespace Valdaro.Interfaces
{
	public enum DisplayMode
	{
		Prep = 0,
		FullScreen = 1,
		DualScreen = 2,
	}
}
