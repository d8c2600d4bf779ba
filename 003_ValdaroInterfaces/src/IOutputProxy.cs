/*
 * Declares control of one output: showing it in a native window, reading OutputDTO state,
 * transport, marks, thumbnails, opening and closing cues, and browser-style navigation.
 */
using System;
using Valdaro.DTO;

namespace Valdaro.Interfaces
{
	public interface IOutputProxy
	{
		/// <summary>
		/// Declared directly rather than through IDisposable, so a using block cannot take an
		/// IOutputProxy-typed value.
		/// </summary>
		void Dispose();

		void Show(IntPtr hWnd);

		OutputDTO GetInfo();
		void SetVolume(int newVolume);

		void SetPosition(int newPosition);
		void SetPosition(int newPosition, bool forceMediaScope);

		void Jump(int increment);
		void Jump(int increment, bool forceMediaScope);

		void SetLoop(bool newLoopValue);
		int SetMarkIn(bool clear);
		int SetMarkOut(bool clear);

		string GetThumbpath(int thumbLoc);
		string GetThumbpath();
		int SetThumbnail();

		void OpenCue(uint CueID, uint PlaylistID);
		void CloseCue(bool commit);

		void Play();
		void Play(bool forceMediaScope);
		void Pause();

		void NavigateBackward();
		void Navigate(string url);
		void NavigateForward();
		void Refresh();
	}
}
