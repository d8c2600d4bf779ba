/*
 * Read-write display settings: layout mode, dissolve, preview suppression and audio loop.
 */
namespace Valdaro.Interfaces
{
	public interface IDisplayConfiguration
	{
		DisplayMode Mode { get; set; }

		bool Dissolve { get; set; }
		bool SuppressPreview { get; set; }
		AudioLoopMode AudioLoop { get; set; }
	}
}
