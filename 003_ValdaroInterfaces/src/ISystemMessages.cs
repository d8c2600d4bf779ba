/*
 * Declares a messaging hub that hooks a WPF Window and pairs Send methods with events.
 * SendPlaylistRecordUpdate and OnPlaylistRecordUpdate both carry a cue id then a playlist id.
 * SendMediaRecordUpdate and OnMediaRecordUpdate carry a media id. SendPrepareForStageMove,
 * SendStageMoveComplete and OnStageMoveReady all carry a DisplayMode.
 */
using System;
using System.Windows;

namespace Valdaro.Interfaces
{
	public interface ISystemMessages
	{
		void HookWindow(Window window);

		void SendPlaylistRecordUpdate(uint cueID, uint playlistID);
		void SendCueAdvanced(uint cueID, uint playlistID);
		void SendCueReversed(uint cueID, uint playlistID);
		void SendCueTaken(uint cueID, uint playlistID);
		void SendSubcueTaken(uint cueID, uint playlistID, uint subcueID);
		void SendSubcueClose(uint cueID, uint playlistID);
		void SendSubCueMove(bool forward);
		void SendMediaRecordUpdate(uint mediaID);
		void SendWindowOpen(uint appID);
		/// <summary>
		/// This overload passes a native window handle along with the app id.
		/// </summary>
		void SendWindowOpen(uint appID, IntPtr hwnd);
		void SendActivateApp();
		void SendPrepareForStageMove(DisplayMode mode);
		void SendStageMoveComplete(DisplayMode mode);

		/// <summary>Signals a cue edit attribute change</summary>
		event PlaylistRecordUpdateEventHandler OnPlaylistRecordUpdate;
		/// <summary>Signals a media edit attribute change</summary>
		event MediaRecordUpdateEventHandler OnMediaRecordUpdate;
		event OutputInfoChangedEventHandler OnOutputInfoChanged;
		event NowShowingChangedEventHandler OnNowShowingChanged;
		event ActivateRunningAppEventHandler OnActivateRunningApp;
		event ClientMoveEventHandler OnClientMove;
		event StageMoveReadyEventHandler OnStageMoveReady;
		event DisplayTransitionStartingEventHandler OnDisplayTransitionStarting;
		event FeaturesChangedEventHandler OnFeaturesChanged;
	}
}
