using System.Drawing;

namespace Valdaro.Output
{
	/// <summary>
	/// A window that can hold the display host the engine draws into.
	/// </summary>
	public interface IHookedWindow
	{
		/// <summary>
		/// Gives up the display host it holds, keeping the transition container (the preview) in
		/// its place when asked.
		/// </summary>
		DisplayHost UnhookChild(bool keepTransitionContainer);

		void HookChild(DisplayHost newChild);
	}

	/// <summary>
	/// The window that shows the display full screen, on the given screen area.
	/// </summary>
	public interface IStageWindow
	{
		void MakeActive(Rectangle bounds);
		void MakeInactive();
		void SetInteractiveMode(bool interactive);
	}
}
