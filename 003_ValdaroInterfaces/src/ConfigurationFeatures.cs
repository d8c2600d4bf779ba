namespace Valdaro.Interfaces
{
	/// <summary>
	/// Values are implicit and sequential from None, so inserting a member shifts every later
	/// number; append new features at the end.
	/// </summary>
	public enum ConfigurationFeatures
	{
		/// <summary>Used to model uninitialized inputs in the UI</summary>
		None = 0,

		/// <summary>Licensed to use Valdaro Desktop</summary>
		License,

		/// <summary>Enables playlist autoplay feature</summary>
		AutoPlay,

		/// <summary>Allows advertising to be removed from preview window</summary>
		NoWatermark,

		/// <summary>Enables the optional media source ads</summary>
		OptionalAds,

		/// <summary>Enables the media source trial ads</summary>
		TrialAds,

		/// <summary>Enables the online gallery</summary>
		MyValdaro,

		/// <summary>Allows help to define preview window size, disable display</summary>
		SuppressPreview,

		/// <summary>Show native Valdaro branding on endframe</summary>
		Branding,

		/// <summary>Show a view-only endframe</summary>
		CustomBlank,

		/// <summary>Show a custom created endframe</summary>
		CustomBranding,

		/// <summary>Enables image style selection</summary>
		StyleTest,

		/// <summary>Show a video on the first run</summary>
		FirstRunVideo,

		/// <summary>Enables a trial 3-sec watermark at the end of broadcasts</summary>
		OptionalTrialBroadcast,

		/// <summary>Enables a full watermark at the end of broadcasts</summary>
		RequiredTrialBroadcast,

		/// <summary>Allows kill switch of a watermark at the end of broadcasts</summary>
		OptionalBroadcast,

		/// <summary>Used to verify compliance with product watermark at the end of broadcasts</summary>
		RequiredBroadcast,

		/// <summary>Shows Twitter list and group adding features</summary>
		Twitter,

		/// <summary>Shows Speaker notes view</summary>
		SpeakerNotes,

		/// <summary>Allows the main window to open (with OnlineSupport, either one)</summary>
		PlanningEnabled,

		/// <summary>Allows the main window to open and shows the online help</summary>
		OnlineSupport,

		/// <summary>Marks an active subscription while the licence is checked</summary>
		ActiveUser,

		/// <summary>Marks a valid purchase while the licence is checked</summary>
		ValidPurchaser,

		/// <summary>Hides the licence expired cover</summary>
		FullMode,

		/// <summary>Hides the licence expired cover</summary>
		SimpleMode,

		/// <summary>With ViewerToPersonal, offers the licence available cover</summary>
		Disabled,

		/// <summary>With Disabled, offers the licence available cover</summary>
		ViewerToPersonal,

		/// <summary>Keeps the stage cover controls visible</summary>
		NoControlArea,

		/// <summary>Runs the program as the Viewer</summary>
		Viewer,

		/// <summary>Licensed for the full program; a viewer may convert to it</summary>
		Full,

		/// <summary>Shows the broadcast channel frame on the first run</summary>
		NoAdvertising,

		/// <summary>Shows the broadcast channel frame</summary>
		AdvertisingNews,

		/// <summary>Shows the broadcast channel frame</summary>
		AdvertisingAudiences,

		/// <summary>Shows the broadcast channel frame</summary>
		AdvertisingCommunities,

		/// <summary>Shows the broadcast channel frame when the user asks for it</summary>
		Community,

		/// <summary>Turns off dropping playlists on the playlist list</summary>
		NoPlaylistDrop
	}

}
