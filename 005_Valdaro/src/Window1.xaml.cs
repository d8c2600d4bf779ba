/*
 * Main application window. The constructor hooks global exception handling, license processing and
 * a large set of command bindings. Window1_Loaded then builds the cue list catalog, display
 * controller, outputs, stage and feature flags in a fixed order before it processes the command
 * line. Picking a playlist populates it on a background worker, and the result is applied on the
 * UI thread only if that playlist is still selected. Drag and drop, key handling and command
 * handlers act on cues through the shared fields thisCatalog and myDisplay, and edits take the
 * catalog database lock. The registration, support and login forms share the single InputCover:
 * each subscribes its handlers before showing it and removes them when the input event fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.ComponentModel;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Collections;

using WPF.JoshSmith.ServiceProviders.UI;

using Valdaro.Utils;
using Valdaro.Controls;
using Valdaro.Output;
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;

using Valdaro.MyValdaro;
using Path = System.IO.Path;
using DisplayMode = Valdaro.Interfaces.DisplayMode;
using DalsaZo.Licensing;

namespace Valdaro
{
    public partial class Window1 : ValdaroBaseWindow, IApplicationErrorHandler, IHookedWindow, INotifyPropertyChanged
    {
		/// <summary>
		/// Catalog of cue lists, assigned in SetupCatalog during Loaded and null before that. The
		/// blank and silence command handlers test it for null, while most other handlers use it
		/// directly.
		/// </summary>
		private Valdaro.CuesNew.ICuelistCatalog thisCatalog;
		/// <summary>
		/// Backing field for the lazily created MyValdaro property; null until that property is
		/// first read.
		/// </summary>
		private MyValdaRo myValdaro;
		/// <summary>
		/// Created in SetupDragDropManager for CueListView. Its internal drops go to MoveCue and
		/// its foreign drops go to ImportForeignDroppedObject.
		/// </summary>
		private ListViewDragDropManager<Valdaro.CuesNew.ICue> dragMgr;
		/// <summary>
		/// Display controller created in SetupMenu. ProcessFeatures writes myDisplay.Dissolve and
		/// SetupStage sets its window references, so SetupMenu has to run before both, which
		/// Window1_Loaded does.
		/// </summary>
		private Display myDisplay;
        /// <summary>
        /// Obtained in the constructor before the Activated handler is attached, and later used to
        /// subscribe to client-move, activation and transition messages.
        /// </summary>
        private ISystemMessages SystemMessages;
        /// <summary>
        /// Assigned in Window1_Loaded just before ProcessFeatures first runs. Drag-over checks and
        /// the convert-from-viewer command read features through it.
        /// </summary>
        private ISystemConfigurator _configurator;

        /// <summary>
        /// Preview host created in SetupStage and kept out of the visual tree until UnhookChild is
        /// asked to show a preview.
        /// </summary>
        private DisplayHost PreviewPane = null;

        /// <summary>
        /// Set only by the constructor that takes arguments. It is read once by HandleCommandLine
        /// during Loaded.
        /// </summary>
        private string[] commandLineArgs;

        private ILicenseManager _LicenseManager = null;
        private StageWindow myStageWindow;
        /// <summary>
        /// Gates every write of window geometry to the local configuration store. It stays false
        /// until SetWindowSize applies saved geometry or SizeWindow has run, so size and location
        /// events raised during early layout do not overwrite the stored values.
        /// </summary>
        private bool saveWindowSizeChanges = false;
        /// <summary>
        /// Backing field for TransitionInProgress, which raises PropertyChanged only when the value
        /// really changes.
        /// </summary>
        private bool _TransitionInProgress;
        /// <summary>
        /// Lock object used only for the one-time creation of the Commands dictionary.
        /// </summary>
        private object SyncObject = new object();

        /// <summary>
        /// Playlist currently shown. CueCatalog_connect sets it after a successful populate, and
        /// DisplayCuelist(null) clears it.
        /// </summary>
        public static readonly DependencyProperty CurrentCueListProperty = DependencyProperty.Register("CurrentCueList", typeof(Valdaro.CuesNew.ICuelist), typeof(Window1), new UIPropertyMetadata(null));
        /// <summary>
        /// The default value is read from the local configuration store once, when the static field
        /// is initialized. Later changes go back to the store through OnClickToUnlockChanged.
        /// </summary>
        public static readonly DependencyProperty ClickToUnlockProperty = DependencyProperty.Register("ClickToUnlock", typeof(bool), typeof(Window1), new PropertyMetadata(ApplicationFramework.ObjectFactory.LocalConfigurationStore().ClickToUnlock, OnClickToUnlockChanged));
        /// <summary>
        /// Defaults to the stored ScreenLockDefault. OnNowShowingChanged reads it to decide whether
        /// the display accepts interaction.
        /// </summary>
        public static readonly DependencyProperty IsLockedByDefaultProperty = DependencyProperty.Register("IsLockedByDefault", typeof(bool), typeof(Window1), new PropertyMetadata(ApplicationFramework.ObjectFactory.LocalConfigurationStore().ScreenLockDefault, OnScreenLockDefaultChanged));

        /// <summary>
        /// The licensing flags below are filled in by ProcessFeatures from the system configurator;
        /// until then they keep these defaults.
        /// </summary>
        public static readonly DependencyProperty IsViewerProperty = DependencyProperty.Register("IsViewer", typeof(bool), typeof(Window1), new UIPropertyMetadata(false));
        public static readonly DependencyProperty HasLicenseProperty = DependencyProperty.Register("HasLicense", typeof(bool), typeof(Window1), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsUnlicensedViewerProperty = DependencyProperty.Register("IsUnlicensedViewer", typeof(bool), typeof(Window1), new UIPropertyMetadata(false));
        /// <summary>
        /// Defaults to true, so trial-dependent UI behaves as trial until ProcessFeatures reads the
        /// real value.
        /// </summary>
        public static readonly DependencyProperty IsTrialProperty = DependencyProperty.Register("IsTrial", typeof(bool), typeof(Window1), new UIPropertyMetadata(true));

        /// <summary>
        /// Lets AdvertisingFrame_LoadCompleted tell the completion of the local loading page, when
        /// it is true, from the completion of the web page that follows.
        /// </summary>
        private bool _tryURL = true;
        /// <summary>
        /// Makes sure LoadFailedPage navigates to the failure page at most once per reload, so a
        /// failing failure page cannot start a loop.
        /// </summary>
        private bool _FailPageLoaded = false;

        /// <summary>
        /// The change callback stores the value as ShowBroadcastChannel, and
        /// SetAdvertisingFrameShowing reads that stored value again on the next feature update.
        /// </summary>
        public static readonly DependencyProperty AdvertisingFrameShowingProperty = DependencyProperty.Register("AdvertisingFrameShowing", typeof(bool), typeof(Window1), new PropertyMetadata(false, OnAdvertisingFrameShowingChanged));
        public static readonly DependencyProperty TwitterFrameShowingProperty = DependencyProperty.Register("TwitterFrameShowing", typeof(bool), typeof(Window1), new PropertyMetadata(false, OnTwitterFrameShowingChanged));
        public static readonly DependencyProperty IsTwitterFrameEmbeddedProperty = DependencyProperty.Register("IsTwitterFrameEmbedded", typeof(bool), typeof(Window1), new UIPropertyMetadata(true));
        /// <summary>
        /// Like the other showing flags, this one is computed in ProcessFeatures and stored back to
        /// configuration whenever it changes.
        /// </summary>
        public static readonly DependencyProperty SpeakerNotesShowingProperty = DependencyProperty.Register("SpeakerNotesShowing", typeof(bool), typeof(Window1), new PropertyMetadata(false, OnSpeakerNotesShowingChanged));
        public static readonly DependencyProperty IsSpeakerNotesEmbeddedProperty = DependencyProperty.Register("IsSpeakerNotesEmbedded", typeof(bool), typeof(Window1), new UIPropertyMetadata(true));
        /// <summary>
        /// Signature used to post CheckDisplaySettings to the dispatcher from the display settings
        /// event.
        /// </summary>
        public delegate void CheckDisplaySettingsDelegate();

        /// <summary>
        /// Fetched from ObjectFactory on every read; nothing is cached here.
        /// </summary>
        public IVersionChecker VersionChecker { get { return ObjectFactory.VersionChecker(); } }

		/// <summary>
		/// Chains to the parameterless constructor first, so the arguments are stored only after
		/// all setup there is done. Nothing reads them until Window1_Loaded.
		/// </summary>
		public Window1(string[] args)
			: this()
		{
			commandLineArgs = args;
		}

		/// <summary>
		/// Registers handlers and command bindings only. Catalog, display and output objects are
		/// built later in Window1_Loaded, once the visual tree exists.
		/// </summary>
		public Window1 ()
        {
            // Hooked before InitializeComponent, so an exception during construction is still
            // logged. At that point ErrorCover is null and the handler falls back to a message
            // box.
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
            this.Closing += new CancelEventHandler(Window1_Closing);

			InitializeComponent ();
			// Window-level bindings resolve against this window's own properties. UpdateTooltip is
			// given the same context explicitly.
			DataContext = this;
			UpdateTooltip.DataContext = this;

            CheckForUpgrade();

			_LicenseManager = ObjectFactory.LicenseManager();
			// Every license change re-runs ProcessLicenseInfo. The direct call below handles the
			// current information once, queued at Background priority, so it runs after the
			// constructor returns.
			_LicenseManager.LicenseInformationChanged += new EventHandler((object sender, EventArgs e) => ProcessLicenseInfo());
			ProcessLicenseInfo();

			SystemMessages = ObjectFactory.SystemMessages();

			Application.Current.Activated += new EventHandler(Current_Activated);

			// Restores the saved geometry before the window is first shown, so it does not open at
			// a default position and then jump.
			SetWindowSize();

            // Most setup is deferred to Window1_Loaded, where the layout and named elements are
            // available.
            this.Loaded += new RoutedEventHandler(Window1_Loaded);
            this.Closed += new EventHandler(Window1_Closed);
            this.LocationChanged += new EventHandler(Window1_LocationChanged);
            this.SizeChanged += new SizeChangedEventHandler(Window1_SizeChanged);
            this.StateChanged += new EventHandler(Window1_StateChanged);

            // Blank and silence commands have CanExecute handlers that read the catalog's
            // NowShowing and NowPlaying state. thisCatalog_ShowPlayChanged requeries them.
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.BlankDisplayCmd, new ExecutedRoutedEventHandler(BlankDisplayExecuted), new CanExecuteRoutedEventHandler(BlankDisplayCanExecute)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.SilenceCmd, new ExecutedRoutedEventHandler(SilenceExecuted), new CanExecuteRoutedEventHandler(SilenceCanExecute)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.SetBlankDefaultCmd, new ExecutedRoutedEventHandler(SetBlankDefaultExecuted), new CanExecuteRoutedEventHandler(SetBlankDefaultCanExecute)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.SetBlankBrowseCmd, new ExecutedRoutedEventHandler(SetBlankBrowseExecuted)));

			// The MyValdaro bindings have no CanExecute handler, so WPF treats these commands as
			// executable whenever the binding is reached.
			this.CommandBindings.Add(new CommandBinding(ValdaroCommands.MyValdaroCredentialsCmd, new ExecutedRoutedEventHandler(MyValdaroCredentialsExecuted)));
			this.CommandBindings.Add(new CommandBinding(ValdaroCommands.MyValdaroLogoutCmd, new ExecutedRoutedEventHandler(MyValdaroLogoutExecuted)));
			this.CommandBindings.Add(new CommandBinding(ValdaroCommands.MyValdaroGoFilesCmd, new ExecutedRoutedEventHandler(MyValdaroGoFilesExecuted)));
			this.CommandBindings.Add(new CommandBinding(ValdaroCommands.MyValdaroGroupsCmd, new ExecutedRoutedEventHandler(MyValdaroGroupsExecuted)));
			this.CommandBindings.Add(new CommandBinding(ValdaroCommands.MyValdaroContactsCmd, new ExecutedRoutedEventHandler(MyValdaroContactsExecuted)));
			this.CommandBindings.Add(new CommandBinding(ValdaroCommands.MyValdaroProfileCmd, new ExecutedRoutedEventHandler(MyValdaroProfileExecuted)));

			this.CommandBindings.Add(new CommandBinding(ValdaroCommands.DownloadGofileCmd, new ExecutedRoutedEventHandler(DownloadGofileExecuted)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.MFPPlaylistInformationCmd, new ExecutedRoutedEventHandler(MFPPlaylistInformationExecuted)));
			this.CommandBindings.Add(new CommandBinding(ValdaroCommands.RefreshLibraryCmd, new ExecutedRoutedEventHandler(RefreshMyValdaroExecuted)));

			this.CommandBindings.Add(new CommandBinding(ValdaroCommands.AboutCmd, new ExecutedRoutedEventHandler(AboutExecuted)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.WhatsNewCmd, new ExecutedRoutedEventHandler(WhatsNewExecuted)));
			this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, new ExecutedRoutedEventHandler(HelpCommandExecuted)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.HelpSupportCmd, new ExecutedRoutedEventHandler(HelpSupportExecuted)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.HelpTutorialCmd, new ExecutedRoutedEventHandler(HelpTutorialExecuted)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.ValdaroExitCmd, new ExecutedRoutedEventHandler(ValdaroExitExecuted)));

            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.RegisterUserCmd, new ExecutedRoutedEventHandler(RegisterUserExecuted), new CanExecuteRoutedEventHandler(RegisterUserCanExecute)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.BuyNowCmd, new ExecutedRoutedEventHandler(BuyNowExecuted), new CanExecuteRoutedEventHandler(BuyNowCanExecute)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.ConvertFromViewerCmd, new ExecutedRoutedEventHandler(ConvertFromViewerExecuted), new CanExecuteRoutedEventHandler(ConvertFromViewerCanExecute)));
            // StartTrialCmd reuses the convert-from-viewer handler but has no CanExecute check,
            // unlike ConvertFromViewerCmd.
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.StartTrialCmd, new ExecutedRoutedEventHandler(ConvertFromViewerExecuted)));

            // Mode commands ask myDisplay which modes are valid. CheckDisplaySettings requeries
            // them after the display configuration changes.
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.SoloModeCmd, new ExecutedRoutedEventHandler(SoloModeExecuted), new CanExecuteRoutedEventHandler(SoloModeCanExecute)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.DualDisplayModeCmd, new ExecutedRoutedEventHandler(DualDisplayModeExecuted), new CanExecuteRoutedEventHandler(DualDisplayModeCanExecute)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.PrepModeCmd, new ExecutedRoutedEventHandler(PrepModeExecuted), new CanExecuteRoutedEventHandler(PrepModeCanExecute)));
            // ExitSoloModeCmd runs PrepModeExecuted but is enabled only while the display is in
            // FullScreen mode.
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.ExitSoloModeCmd, new ExecutedRoutedEventHandler(PrepModeExecuted), new CanExecuteRoutedEventHandler(SoloModeActive)));

            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.CustomBrandingCmd, new ExecutedRoutedEventHandler(CustomBrandingExecuted)));

            // The web navigation commands work on the main output as IMainOutput. Their CanExecute
            // handlers catch any exception and report false.
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.NavigateBackwardCmd, new ExecutedRoutedEventHandler(NavigateBackwardExecuted), new CanExecuteRoutedEventHandler(NavigateBackwardCanExecute)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.NavigateForwardCmd, new ExecutedRoutedEventHandler(NavigateForwardExecuted), new CanExecuteRoutedEventHandler(NavigateForwardCanExecute)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.NavigateCmd, new ExecutedRoutedEventHandler(NavigateExecuted), new CanExecuteRoutedEventHandler(NavigateCanExecute)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.WebRefreshCmd, new ExecutedRoutedEventHandler(WebRefreshExecuted), new CanExecuteRoutedEventHandler(WebRefreshCanExecute)));
            this.CommandBindings.Add(new CommandBinding(ValdaroCommands.WebSaveFavoriteCmd, new ExecutedRoutedEventHandler(WebSaveFavoriteExecuted), new CanExecuteRoutedEventHandler(WebSaveFavoriteCanExecute)));

			ObjectFactory.Trace().TraceInfo("End of constructor");
        }

        /// <summary>
        /// Returns true at once when the user is authenticated. Otherwise it shows a yes/no prompt
        /// and returns false without waiting, so the caller does not go on. A "yes" answer starts
        /// registration later through MFP_CheckRegistered_ResponseClick, and the user then has to
        /// invoke the command again.
        /// </summary>
        internal bool MFP_CheckRegistered()
        {
            if (CredentialStore.IsAuthenticated)
                return true;
            else
            {
                // The handler is attached just before the prompt and removed in the click handler,
                // so each prompt reacts to exactly one answer.
                this.ResponseCover.ResponseClick += new ResponseCover.ResponseClickEventHandler(MFP_CheckRegistered_ResponseClick);
                this.ResponseCover.ShowDialog(String.Format("{0}\n{1}", ObjectFactory.AppResources.GetString("MyValdaro_Register_Question1"), ObjectFactory.AppResources.GetString("MyValdaro_Register_Question2"))
                    , new List<ResponseCover.ButtonSpec>() {
                        new ResponseCover.ButtonSpec(ObjectFactory.AppResources.GetString("Yes"), "yes", ObjectFactory.AppResources.GetString("MyValdaro_Register_YesTooltip"), true)
                        , new ResponseCover.ButtonSpec(ObjectFactory.AppResources.GetString("No"), "no", ObjectFactory.AppResources.GetString("MyValdaro_Register_NoTooltip"), false)
                    });
                return false;
            }
        }

        private void MFP_CheckRegistered_ResponseClick(object sender, ResponseClickEventArgs e)
        {
            // Unsubscribing with a new delegate instance works because delegates to the same
            // method on the same instance compare equal. Doing it first keeps later prompts from
            // stacking handlers.
            this.ResponseCover.ResponseClick -= new ResponseCover.ResponseClickEventHandler(MFP_CheckRegistered_ResponseClick);
            if (e.ButtonName == "yes")
            {
                RegisterClient();
            }
        }

        private void Current_Activated(object sender, EventArgs e)
        {
            // Forwards application activation as a message through SystemMessages.
            if (SystemMessages != null)
                SystemMessages.SendActivateApp();
        }

        /// <summary>
        /// Runs before the window closes. It cleans up VideoPrep and blanks the current cue.
        /// </summary>
        void Window1_Closing(object sender, CancelEventArgs e)
        {
            VideoPrep.Cleanup();

            BlankCurrentCue();

            // SystemEvents is static, so the subscription made in Window1_Loaded would keep
            // referencing this window if it were not removed here.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        /// <summary>
        /// Every unhandled dispatcher exception is logged first. If ErrorCover does not exist yet
        /// or is already showing, a message box appears and Handled stays false. Otherwise a
        /// generic error is shown in ErrorCover and the exception is marked handled, so the
        /// application keeps running.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ObjectFactory.Trace().TraceCritical(e.Exception.Message + ":" + e.Exception.StackTrace);
            if (ErrorCover == null || ErrorCover.IsActive())
            {
                // We are either before our main Window has finished loading OR there
                // is already an error cover showing.
                MessageBox.Show(e.Exception.ToString(), "Fatal Error" + e.Exception.Message);
            }
            else
            {
                // Only the resource message is shown to the user; the exception text goes only to
                // the trace log above.
                ErrorCover.ShowError(ObjectFactory.AppResources.GetString("Window_NearFatalError"));
                e.Handled = true;
            }
        }

        private void CheckForUpgrade()
        {
        }

        public string GetResourceString(string name)
        {
            return "";
        }

		/// <summary>
		/// IDisplay view of myDisplay; null until SetupMenu has run in Window1_Loaded.
		/// </summary>
		internal IDisplay DisplayController
		{
			get { return myDisplay; }
		}

        /// <summary>
        /// Order matters: SetupCatalog must precede SetupOutput, which assigns outputs on
        /// thisCatalog. SetupMenu must precede SetupStage and ProcessFeatures, which use myDisplay.
        /// HandleCommandLine needs both the catalog and the feature flags.
        /// </summary>
        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
			ObjectFactory.Trace().TraceInfo ("Loaded");

            // Runs here because SizeWindow reads ActualWidth and ActualHeight of layout parts,
            // which are only meaningful after layout.
            SizeWindow();
			// Status from background tasks goes to StatusBar, so this is set before anything can
			// schedule a task.
			BackgroundTaskManager.SetStatusReporter (StatusBar);

			// The cue list starts in tile view; ChangeView swaps the ListView's View resource.
			ChangeView("TileView");
			SetupDragDropManager();
			SetupCatalog();
			SetupMenu();
			SetupOutput();
			SetupStage();
			SetupTransitionMonitoring();

			StatusBar.DefaultStatus = ObjectFactory.AppResources.GetString ("Window_StatusBar_Ready");
			StatusBar.DefaultDelay = 30;
			StatusBar.ShowDefault();

            // Paired with the removal in Window1_Closing.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

			_configurator = ObjectFactory.SystemConfigurator();
			// Subscribes for later feature changes, then applies the current features once right
			// away.
			_configurator.FeaturesChanged += new EventHandler(_configurator_FeaturesChanged);
			ProcessFeatures();

			// Runs after ProcessFeatures because the default-playlist rule reads IsViewer.
			HandleCommandLine();

            // Both web frames load their content only now, after the feature flags have decided
            // whether they are shown.
            AdvertisingFrame_Reload();
            TwitterFrame.Reload();

			ObjectFactory.Trace().TraceInfo ("Load completed");
        }

		void _configurator_FeaturesChanged(object sender, EventArgs e)
		{
			// Defers ProcessFeatures to this window's dispatcher at Background priority, so the
			// dependency properties are set on the UI thread that owns them.
			Dispatcher.BeginInvoke (DispatcherPriority.Background, (SendOrPostCallback)(d => ProcessFeatures ()), null);
		}

		/// <summary>
		/// Copies the configurator's state into the dependency properties. IsUnlicensedViewer is
		/// derived from the other two: with the Viewer feature and without Full it is true, and in
		/// every other combination false.
		/// </summary>
		private void ProcessFeatures()
		{
			IsTrial = _configurator.IsTrial;
			IsViewer = _configurator.HasFeature (ConfigurationFeatures.Viewer);
			HasLicense = _configurator.HasFeature (ConfigurationFeatures.Full);
			IsUnlicensedViewer = IsViewer && !HasLicense;

			// In viewer mode the screen lock default is forced on and click-to-unlock off. Their
			// change callbacks write these values to the local configuration store, replacing the
			// stored preferences.
			if (this.IsViewer) {
				IsLockedByDefault = true;
				ClickToUnlock = false;
				myDisplay.Dissolve = false;
			}

			// These three setters each combine a feature flag with stored preferences. When a
			// result differs from the current value, the change callbacks store it again.
			SetAdvertisingFrameShowing ();
			SetTwitterFrameShowing ();
			SetSpeakerNotesShowing ();
		}

		private void SetAdvertisingFrameShowing()
		{
			// && binds tighter than ||, so this is true for NoAdvertising on a first run, for any
			// of the three advertising features, or for a stored ShowBroadcastChannel together
			// with the Community feature. For example, with Community present, no advertising
			// features and ShowBroadcastChannel true, the result is true.
			AdvertisingFrameShowing =
				(this._configurator.HasFeature (ConfigurationFeatures.NoAdvertising)
				&& ApplicationFramework.ObjectFactory.LocalConfigurationStore ().FirstTime)
                || _configurator.HasFeature (ConfigurationFeatures.AdvertisingNews) ||
                    _configurator.HasFeature (ConfigurationFeatures.AdvertisingAudiences) ||
				    _configurator.HasFeature (ConfigurationFeatures.AdvertisingCommunities)
				|| (ApplicationFramework.ObjectFactory.LocalConfigurationStore ().ShowBroadcastChannel && _configurator.HasFeature (ConfigurationFeatures.Community));
		}

		private void SetTwitterFrameShowing()
		{
			// Requires both the feature and the stored ShowTwitter preference. If a change makes
			// it false, the callback stores false.
			TwitterFrameShowing = _configurator.HasFeature (ConfigurationFeatures.Twitter) && ApplicationFramework.ObjectFactory.LocalConfigurationStore ().ShowTwitter;
		}

		private void SetSpeakerNotesShowing()
		{
			// Same pattern as the other frame flags; if a change makes it false, ShowSpeakerNotes
			// is stored as false.
			SpeakerNotesShowing = _configurator.HasFeature (ConfigurationFeatures.SpeakerNotes) && ApplicationFramework.ObjectFactory.LocalConfigurationStore().ShowSpeakerNotes;
		}


        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Posts to this window's dispatcher, so CheckDisplaySettings runs on the UI thread
            // whichever thread raised the system event.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new CheckDisplaySettingsDelegate(CheckDisplaySettings));
        }

        public void CheckDisplaySettings()
        {
            // If the current mode no longer passes IsModeValid, the display falls back to Prep.
            // The requery then refreshes the mode commands, whose CanExecute handlers read the
            // same validity flags.
            if (!myDisplay.IsModeValid(myDisplay.Mode))
                myDisplay.Mode = DisplayMode.Prep;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Only when no saved geometry was applied, it grows or shrinks the window so that grid
        /// column 2 becomes 454 wide and row 1 becomes 555 high. For example, a column 400 wide
        /// adds 54 to Width, and a row 600 high takes 45 from Height.
        /// </summary>
        private void SizeWindow()
        {
            if (!saveWindowSizeChanges)
            {
                this.Width += 454 - LayoutRoot.ColumnDefinitions[2].ActualWidth;
                this.Height += 555 - LayoutRoot.RowDefinitions[1].ActualHeight;
            }

            // From here on, size, location and state changes are written to the configuration
            // store.
            saveWindowSizeChanges = true;
        }

        private void SetWindowSize()
        {
            // Saved geometry is applied only when a rectangle was stored or the window was saved
            // maximized.
            Rect rWindow = ApplicationFramework.ObjectFactory.LocalConfigurationStore().WindowSize;
            bool isMaximized = ApplicationFramework.ObjectFactory.LocalConfigurationStore().Maximized;

            if (!rWindow.IsEmpty || isMaximized)
            {
                try
                {
                    if (isMaximized)
                        this.WindowState = WindowState.Maximized;
                    else
                        this.WindowState = WindowState.Normal;
                    // A saved position is clamped to the virtual screen on all sides, so a window
                    // saved on a monitor that has since been removed still opens on a visible
                    // desktop. The width and height are then cut so the window does not extend
                    // past the right and bottom edges.
                    this.Top = Math.Max(SystemParameters.VirtualScreenTop, Math.Min(rWindow.Top, SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - rWindow.Height));
                    // Worked example with a virtual screen from 0 to 1920 wide: a saved Left of
                    // 2000 and Width of 800 gives Min(2000, 1120) = 1120, then Max(0, 1120) =
                    // 1120, and the width stays Min(1920 - 1120, 800) = 800.
                    this.Left = Math.Max(SystemParameters.VirtualScreenLeft, Math.Min(rWindow.Left, SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - rWindow.Width));
                    this.Width = Math.Min(SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - this.Left, rWindow.Width);
                    this.Height = Math.Min(SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - this.Top, rWindow.Height);
                    // Manual start location makes WPF keep the Top and Left set above instead of
                    // placing the window itself.
                    this.WindowStartupLocation = WindowStartupLocation.Manual;
                }
                catch (Exception ex)
                {
					// A failure while applying geometry is only logged; the values already set are
					// kept.
					ObjectFactory.Trace().TraceError (ex.Message + ":" + ex.StackTrace);
                }

                // With the flag set here, SizeWindow in Loaded leaves the restored size alone, and
                // later moves and resizes are stored.
                saveWindowSizeChanges = true;  // reset to false by default
            }
        }

        /// <summary>
        /// Size and location changes are both stored by StoreNewWindowSize.
        /// </summary>
        void Window1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            StoreNewWindowSize();
        }

        void Window1_LocationChanged(object sender, EventArgs e)
        {
            StoreNewWindowSize();
        }

        void Window1_StateChanged(object sender, EventArgs e)
        {
            // Minimizing is ignored, so a window that was maximized before it was minimized is
            // still remembered as maximized.
            if (saveWindowSizeChanges && this.WindowState != WindowState.Minimized)
                ApplicationFramework.ObjectFactory.LocalConfigurationStore().Maximized =
                    (this.WindowState == WindowState.Maximized);
        }

        private void StoreNewWindowSize()
        {
            // Only the Normal state is stored, so the saved rectangle holds restore bounds and
            // never maximized or minimized geometry.
            if (saveWindowSizeChanges && this.WindowState == WindowState.Normal)
            {
                ApplicationFramework.ObjectFactory.LocalConfigurationStore().WindowSize =
                    new Rect(this.Left,
                            this.Top,
                            this.ActualWidth,
                            this.ActualHeight);
            }
        }


        /// <summary>
        /// If no file was imported, the catalog is empty and the user is not a viewer, a default
        /// playlist is created, so a first start shows something to work with.
        /// </summary>
        void HandleCommandLine()
        {
            string[] args = this.commandLineArgs;
            if (ProcessArguments(args) == 0
                && this.thisCatalog.Count == 0
				&& !IsViewer
				)
            {
                try
                {
                    // The created list is not used further here. The catalog holds it and the
                    // bound CueCatalog shows it.
                    Valdaro.CuesNew.ICuelist pl = thisCatalog.NewCuelist(ObjectFactory.AppResources.GetString("Valdaro_DefaultPlaylistName"));
                }
                catch (Valdaro.CuesNew.PlaylistCreationFailedException)
                {
                    ShowError(ObjectFactory.AppResources.GetString("Catalog_Errors_CreateInitialPlaylist"));
                }
            }

			// Later activation requests run ProcessArguments again with the argument string read
			// from ValdaroRegistry.LastArgList.
			SystemMessages.OnActivateRunningApp += new ActivateRunningAppEventHandler(HandleActivation);
        }

		void HandleActivation()
		{
			// The stored argument string is split into arguments by RegexTester.ParseCommandLine
			// before processing.
			string[] args = RegexTester.ParseCommandLine (ValdaroRegistry.LastArgList);
			ProcessArguments (args);
		}

        /// <summary>
        /// Scans for /f or /fd, in any letter case, each followed by a path. /fd passes delete as
        /// true to ImportPlaylist. For example, ["/fd", "a.x", "/f"] imports a.x with delete and
        /// returns 1, because the trailing /f has no path. A missing file shows an error and is not
        /// counted. Any other argument is skipped.
        /// </summary>
        int ProcessArguments(string[] args)
        {
            int filesImported = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToLower().Equals("/f") || args[i].ToLower().Equals("/fd"))
                {
                    bool delete = args[i].ToLower().Equals("/fd");
                    // Moving past the path keeps it from being tested as a switch itself.
                    i++;       // next arg contains filename
                    if (i < args.Length)
                    {
                        FileInfo f = new FileInfo(args[i]);
                        if (f.Exists)
                        {
                            // The return value counts only imports that reached ImportPlaylist,
                            // and HandleCommandLine relies on that count.
                            CueCatalog.ImportPlaylist(thisCatalog.Collection, f.FullName, delete);
                            filesImported++;
                        }
                        else
                        {
							ShowError(String.Format(ObjectFactory.AppResources.GetString("Valdaro_Error_FileDoesNotExist"), f.FullName));
                        }
                    }

                }
            }
            return filesImported;
        }


        /// <summary>
        /// Outputs are attached to the catalog, so SetupCatalog must already have run. Each output
        /// gets its own SystemMessages instance from the factory.
        /// </summary>
        private void SetupOutput()
        {
            // Setup Audio and Main outputs
            AudioControlPanel.DataContext = thisCatalog;
            thisCatalog.AudioOutput =  new AudioOutput(ObjectFactory.SystemMessages());
            thisCatalog.MainOutput = new MainOutput(ObjectFactory.SystemMessages());
            thisCatalog.MainOutput.PlayStatusChanged += new EventHandler(MainOutput_PlayStatusChanged);
        }

        /// <summary>
        /// When the main output stops playing, the cue list is asked to move one step forward if
        /// looping is on.
        /// </summary>
        void MainOutput_PlayStatusChanged(object sender, EventArgs e)
        {
            // Moves play cursor on if have finished playing and looping is enabled
            if (sender is MainOutput)
            {
                MainOutput mainOutput = (MainOutput)sender;
                if (!mainOutput.Playing)
                    this.CueListView.ClientMoveIfLooping(1);
            }
        }


        /// <summary>
        /// Creates the display controller and the cue list's auto-play settings from stored
        /// configuration. The display starts in Prep mode.
        /// </summary>
        private void SetupMenu()
        {
			myDisplay = new Display(ObjectFactory.SystemMessages());
			myDisplay.Dissolve = ObjectFactory.LocalConfigurationStore().Dissolve;
			myDisplay.SuppressPreview = ObjectFactory.LocalConfigurationStore().SuppressPreview;
            CueListView.LoopMode = ObjectFactory.LocalConfigurationStore().AutoPlay;
            CueListView.LoopTime = ObjectFactory.LocalConfigurationStore().AutoPlayInterval;
            myDisplay.Mode = DisplayMode.Prep;
            this.CurrentCueBorder.DataContext = myDisplay;
            this.ShareMenu.DataContext = myDisplay;
            this.ViewControlBorder.DataContext = myDisplay;

            // Subscribed after the initial values are assigned, so the assignments above do not
            // trigger a write-back of Dissolve.
            myDisplay.PropertyChanged += new PropertyChangedEventHandler(myDisplay_PropertyChanged);
        }

        void myDisplay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			// Only Dissolve is persisted; the name is compared without regard to letter case.
			if (e.PropertyName.ToLowerInvariant () == "dissolve")
				ObjectFactory.LocalConfigurationStore().Dissolve = myDisplay.Dissolve;
        }

        /// <summary>
        /// Creates the preview and audience display hosts. Only the audience host is placed in
        /// DisplayPane; the preview waits for UnhookChild. The stage window and the main window are
        /// then linked to myDisplay.
        /// </summary>
        private void SetupStage()
        {
            PreviewPane = new DisplayHost("ValdaroPreview");
            PreviewPane.Loaded += new RoutedEventHandler(PreviewPane_Loaded);

            DisplayHost audienceScreen = new DisplayHost("ValdaroAudienceScreen");
            audienceScreen.Loaded += new RoutedEventHandler(audienceScreen_Loaded);

            DisplayPane.Child = audienceScreen;

			myStageWindow = new StageWindow(this);

			myDisplay.MainWindow = this;
			myDisplay.StageWindow = myStageWindow;
			Show();
			SystemMessages.SendWindowOpen(24);
        }

        void PreviewPane_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void audienceScreen_Loaded(object sender, RoutedEventArgs e)
        {
            // Once the audience host is loaded, its size changes are routed to
            // audienceScreen_SizeChanged.
            DisplayHost host = sender as DisplayHost;

            if (host != null)
                host.SizeChanged += new SizeChangedEventHandler(audienceScreen_SizeChanged);
        }

        void audienceScreen_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        void stage_StageReadyEvent(object sender, EventArgs e)
        {
            SystemMessages.SendWindowOpen(24);
        }

		/// <summary>
		/// InterpolateItems is turned on. Foreign drops are limited to files, plain text and the
		/// "UniformResourceLocator" format, and drops from other sources are refused by the
		/// manager.
		/// </summary>
		private void SetupDragDropManager()
		{
			dragMgr = new ListViewDragDropManager<Valdaro.CuesNew.ICue>(this.CueListView);
			dragMgr.InterpolateItems = true;

			dragMgr.AddPermittedForeignDrop(DataFormats.FileDrop);
			dragMgr.AddPermittedForeignDrop(DataFormats.Text);
			dragMgr.AddPermittedForeignDrop("UniformResourceLocator");

			dragMgr.ProcessForeignDrop += new EventHandler<ProcessForeignDropEventArgs<Valdaro.CuesNew.ICue>>(ImportForeignDroppedObject);
			dragMgr.ProcessDrop += new EventHandler<ProcessDropEventArgs<Valdaro.CuesNew.ICue>>(MoveCue);
		}

        /// <summary>
        /// Loads the catalog, looks up the last open playlist by its stored name and binds the
        /// catalog list sorted by Name. The selection is set before SelectionChanged is subscribed,
        /// so DisplayCuelist is called explicitly at the end instead.
        /// </summary>
        private void SetupCatalog()
        {
            thisCatalog = Valdaro.CuesNew.GRCuelistCatalog.List(ObjectFactory.PlaylistCollectionConnector(), SystemMessages);
            Valdaro.CuesNew.ICuelist lastOpen = null;

            if (!String.IsNullOrEmpty(ObjectFactory.LocalConfigurationStore().LastOpenPlaylist))
            {
                // The lookup is by name, the same value that CueCatalog_connect stores in
                // LastOpenPlaylist.
                lastOpen = thisCatalog.FindCuelist(ObjectFactory.LocalConfigurationStore().LastOpenPlaylist);
            }

            this.CueCatalog.ItemsSource = thisCatalog.Collection;
            this.CueCatalog.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            if (lastOpen != null)
            {
                this.CueCatalog.SelectedItem = lastOpen;
            }
            else
            {
                // Clearing both the item and the index leaves the list with no selection when the
                // stored playlist is not found.
                this.CueCatalog.SelectedItem = null;
                this.CueCatalog.SelectedIndex = -1;
            }

            this.CueCatalog.SelectionChanged += new SelectionChangedEventHandler(CueCatalog_SelectionChanged);
            (thisCatalog as Valdaro.CuesNew.CuelistCatalog).NowShowingChanged += new Valdaro.CuesNew.CuelistCatalog.NowOperatingChangedEventHandler(OnNowShowingChanged);
            (thisCatalog as Valdaro.CuesNew.GRCuelistCatalog).ShowCueEvent += new Valdaro.CuesNew.GRCuelistCatalog.ShowCueEventHandler(OnShowCueEvent);
            // Client-move messages are forwarded to the cue list as a direction.
            SystemMessages.OnClientMove += new ClientMoveEventHandler(SystemMessages_OnClientMove);
            (thisCatalog as Valdaro.CuesNew.CuelistCatalog).ShowPlayChanged += new EventHandler(thisCatalog_ShowPlayChanged);

            // Needed because the handler above was attached after the selection was set and so did
            // not fire for it.
            if (lastOpen != null)
                DisplayCuelist(lastOpen);
        }

        void SystemMessages_OnClientMove(uint direction)
        {
            this.CueListView.ClientMove(direction);
        }

        /// <summary>
        /// Opens a SubCueWindow only for a cue that has sub cues and asks to be shown in a separate
        /// window; other cues are ignored here.
        /// </summary>
        void OnShowCueEvent(Valdaro.CuesNew.ICue cue)
        {
            if (cue != null && cue.HasSubCues)
            {
                if (cue.ShowInSeparateWindow)
                {
                    SubCueWindow.OpenWindow(this, cue);
                }
            }
        }

        void thisCatalog_ShowPlayChanged(object sender, EventArgs e)
        {
            // Invoke marshals synchronously onto the UI thread, so the caller waits until the
            // blank and silence commands have been requeried.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (RequeryCommandDelegate)RequeryCommand);
        }

        private delegate void RequeryCommandDelegate();

        void RequeryCommand()
        {
            CommandManager.InvalidateRequerySuggested();
        }

		/// <summary>
		/// Every user-facing error from this window that is not a message box goes through
		/// ErrorCover.
		/// </summary>
		public void ShowError(string text)
		{
			this.ErrorCover.ShowError(text);
		}

        /// <summary>
        /// An empty selection clears the shown playlist. A new playlist is loaded only when exactly
        /// one item was added and exactly one is selected. For example, a second item added by
        /// ctrl-click makes two selected and is ignored.
        /// </summary>
        void CueCatalog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox l = sender as ListBox;
            if (l.SelectedItems.Count == 0)
            {
                DisplayCuelist(null);
                return;
            }

            if (e.AddedItems.Count == 1 && l.SelectedItems.Count == 1)
            {
                Valdaro.CuesNew.ICuelist playlist = l.SelectedItem as Valdaro.CuesNew.ICuelist;
                DisplayCuelist(playlist);
            }
        }

        /// <summary>
        /// A null request clears the shown list and the stored last playlist. A request for the
        /// list already bound to CueListPanel does nothing; any other starts a background populate.
        /// </summary>
        private void DisplayCuelist(Valdaro.CuesNew.ICuelist requestedCuelist)
        {
            if (requestedCuelist != null)
            {
                if (requestedCuelist != this.CueListPanel.DataContext)
                {
                    // The overlay is shown before the worker starts and hidden only in
                    // CueCatalog_connect. Each request starts its own worker, so rapid selection
                    // changes can have several populates in flight, and only the one for the
                    // playlist still selected is applied.
                    this.CueListLoading.Opacity = 0.3;
                    this.CueListLoading.Visibility = Visibility.Visible;

                    // A new worker per request. Its completion handler checks whether the result
                    // is still the selected playlist.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += new DoWorkEventHandler(CueCatalog_populateChange);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CueCatalog_connect);
                    bw.RunWorkerAsync(requestedCuelist);
                }
            }
            else
            {
                this.CurrentCueList = null;
                ObjectFactory.LocalConfigurationStore().LastOpenPlaylist = null;
            }
        }

        void CueCatalog_connect(object sender, RunWorkerCompletedEventArgs e)
        {
            // The playlist is applied only if population finished without error, the result is
            // the concrete Cuelist type and it is still the selected playlist. In every case the
            // loading overlay is hidden below, including on error, so the list never stays covered.
            if (!e.Cancelled && e.Error == null && e.Result is Valdaro.CuesNew.Cuelist && e.Result == this.CueCatalog.SelectedItem)
            {
                // IsIncomplete is reset before the message, so the incomplete warning for a
                // playlist appears only once.
                Valdaro.CuesNew.Cuelist pl = e.Result as Valdaro.CuesNew.Cuelist;
                if (pl.IsIncomplete)
                {
                    pl.IsIncomplete = false;
                    ShowError(String.Format (ObjectFactory.AppResources.GetString("Catalog_Errors_IncompletePlaylist"), pl.Name));
                }
                this.CurrentCueList = pl;
                // Clears the cue selection inside the newly shown list.
                this.CueListView.SelectedIndex = -1;
                // Commands that depend on the current playlist are requeried on the main window's
                // dispatcher.
                Application.Current.MainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, (RequeryCommandDelegate)RequeryCommand);
                // Stored by name, so SetupCatalog can find the same playlist at the next start.
                ObjectFactory.LocalConfigurationStore().LastOpenPlaylist = pl.Name;
            }

            if (e.Error != null)
            {
				ObjectFactory.Trace().TraceError (e.Error.Message);
				ObjectFactory.Trace().TraceError (e.Error.StackTrace);
            }

            this.CueListLoading.Opacity = 0;
            this.CueListLoading.Visibility = Visibility.Hidden;
        }

        void CueCatalog_populateChange(object sender, DoWorkEventArgs e)
        {
            Valdaro.CuesNew.ICuelist playlist = e.Argument as Valdaro.CuesNew.ICuelist;
            try
            {
                // Runs on the worker thread. Any exception becomes e.Error in CueCatalog_connect,
                // whose condition tests Error before reading Result, because reading Result of a
                // failed worker throws.
                playlist.Populate();
            }
            finally 
            {
                e.Result = playlist;
            }
        }

        public Valdaro.CuesNew.ICuelist CurrentCueList
        {
            get { return (Valdaro.CuesNew.ICuelist)GetValue(CurrentCueListProperty); }
            set { SetValue(CurrentCueListProperty, value); }
        }

        #region Drag/Drop

        /// <summary>
        /// Marks the event handled with no effect, so the drag manager does not accept the drop,
        /// when the panel holds no Cuelist or the Viewer feature is present.
        /// </summary>
        private void CueListPanel_PreviewDragOver(object sender, DragEventArgs e)
        {
			// If it's a read-only playlist, forbid drag/drop
			Valdaro.CuesNew.Cuelist l = (sender as Grid).DataContext as Valdaro.CuesNew.Cuelist;

			if (l == null || _configurator.HasFeature (ConfigurationFeatures.Viewer))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        private void MoveCue(object sender, ProcessDropEventArgs<Valdaro.CuesNew.ICue> e)
        {
            // Starts as None, so each early return below reports that nothing was dropped.
            e.Effects = DragDropEffects.None;
            Valdaro.CuesNew.CueCollection cl = e.ItemsSource as Valdaro.CuesNew.CueCollection;
            Valdaro.CuesNew.ICue targetCue = null;
            // targetCue stays null when the drop index is at or past the end. For example, with 5
            // cues and NewIndex 5, null is passed on as the target.
            if (e.NewIndex < cl.Count)
                targetCue = cl[e.NewIndex];

            // Dropping the selection onto one of its own cues has no effect
            if (e.DataItem.IndexOf(targetCue) >= 0)
            {
                        return;
            }

			bool locked = false;
			try
			{
				// The catalog database lock guards edits against concurrent work such as imports.
				// If it cannot be taken, the drop is refused with a busy message. UnlockDatabase
				// runs in finally only when the lock was taken, so not after that early return.
				if (!thisCatalog.LockDatabase())
				{
					ApplicationErrorHandler.ShowError (ObjectFactory.AppResources.GetString("Application_Busy"));
					return;
				}
				locked = true;

				// The allowed effects decide between copy and move: Copy pastes each dragged cue
				// at the target, and anything else moves it. The cues are handled in the dragged
				// order.
				e.Effects = e.AllowedEffects;
				foreach (Valdaro.CuesNew.ICue cue in e.DataItem)
				{
					try
					{
						if (e.Effects == DragDropEffects.Copy)
						{
							cl.Cuelist.PasteCue(targetCue, cue);
						}
						else
							cl.Cuelist.MoveCue(cue, targetCue);
					}
					catch (Valdaro.CuesNew.PlaylistCueMoveFailedException)
					{
						// The first failure stops the remaining cues and reports no effect; cues
						// already handled stay where they are.
						ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_MoveCueFailed"));
						e.Effects = DragDropEffects.None;
						break;
					}
				}
			}
			finally
			{
				if (locked)
					thisCatalog.UnlockDatabase();
			}
        }

        private void ImportForeignDroppedObject(object sender, ProcessForeignDropEventArgs<Valdaro.CuesNew.ICue> e)
        {
            // Same locking pattern as MoveCue; Effects stays None if the lock cannot be taken or
            // the cue list is missing.
            e.Effects = DragDropEffects.None;
            Valdaro.CuesNew.ICuelist cuelist = (e.ItemsSource as Valdaro.CuesNew.CueCollection).Cuelist;

            if (cuelist == null)
                return;

			bool locked = false;
			try
			{
				if (!thisCatalog.LockDatabase())
				{
					ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Application_Busy"));
					return;
				}
				locked = true;

				if (e.DataObject.GetDataPresent(DataFormats.FileDrop, true))
				{
					string[] droppedFilePaths = e.DataObject.GetData(DataFormats.FileDrop, true) as string[];
					// Out-of-range indexes append. For example, with 3 cues an index of 3 or -1
					// appends, and an index of 1 inserts at the cue currently at position 1.
					bool append = (e.Index < 0) || (e.Index >= cuelist.Collection.Count);
					Valdaro.CuesNew.ICue cue = null;
					if (!append)
						cue = cuelist.Collection[e.Index];

					// Every dropped file is inserted relative to the same cue taken above. The
					// first failing file stops the rest and shows a message naming the cause.
					foreach (string filePath in droppedFilePaths)
					{
						try
						{
							if (append)
								cuelist.AppendFileCue(filePath);
							else
							{
								cuelist.InsertFileCue(cue, filePath);
							}
						}
						catch (FileNotFoundException ex)
						{
							ApplicationErrorHandler.ShowError(String.Format(ObjectFactory.AppResources.GetString("Playlist_Errors_FileNotFound"), ex.FileName));
							break;
						}
						catch (Valdaro.CuesNew.PlaylistCueInsertAppendInvalidFileTypeException ex)
						{
							ApplicationErrorHandler.ShowError(String.Format(ObjectFactory.AppResources.GetString("Playlist_Errors_UnsupportedFileType"), ex.FileName));
							break;
						}
						catch (Valdaro.CuesNew.PlaylistCueInsertAppendFailedException)
						{
							ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_InsertCueFailed"));
							break;
						}
					}
					// Copy is reported once the file branch has run.
					e.Effects = DragDropEffects.Copy;
				}
				else if (e.DataObject.GetDataPresent("UniformResourceLocator", true) || e.DataObject.GetDataPresent(DataFormats.Text, true))
				{
					// Both URL and text drops are read through the Text format. A URL-only data
					// object without a Text form leaves the value empty here, refused as a bad link.
					string uri = (e.DataObject.GetData (DataFormats.Text) as string ?? "").Trim ();
					// Empty text and text that RegexTester does not accept as a URI both get the
					// bad-link message.
					if (uri.Length > 0 && RegexTester.IsValidURI(uri))
					{
						try
						{
							// The same index rule as for files: an out-of-range index appends and
							// any other inserts at that cue.
							if (e.Index < 0 || e.Index >= cuelist.Collection.Count)
								cuelist.AppendURLCue(uri);
							else
								cuelist.InsertURLCue(cuelist.Collection[e.Index], uri);
						}
						catch (UriFormatException)
						{
							ApplicationErrorHandler.ShowError (ObjectFactory.AppResources.GetString("Playlist_Errors_BadURI"));
						}
						catch (Valdaro.CuesNew.PlaylistCueInsertAppendFailedException)
						{
							ApplicationErrorHandler.ShowError(ObjectFactory.AppResources.GetString("Playlist_Errors_InsertCueFailed"));
						}
					}
					else
					{
						ShowError (ObjectFactory.AppResources.GetString("Playlist_Errors_BadURI"));
					}
				}
				else
				{
					// A drop that is neither a file list nor text or URL gets this message.
					ShowError (ObjectFactory.AppResources.GetString("Playlist_Errors_DragDropNotPossible"));
				}
			}
			finally
			{
				if (locked)
					thisCatalog.UnlockDatabase();
			}
        }

        #endregion

        /// <summary>
        /// Wraps ClickToUnlockProperty; ProcessFeatures forces it to false in viewer mode.
        /// </summary>
        public bool ClickToUnlock
        {
            get { return (bool)GetValue(ClickToUnlockProperty); }
            set { SetValue(ClickToUnlockProperty, value); }
        }
        /// <summary>
        /// Persists every change, and turning the option on also shows an explanation message
        /// through ErrorCover.
        /// </summary>
        private static void OnClickToUnlockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObjectFactory.LocalConfigurationStore().ClickToUnlock = (bool)e.NewValue;
            if ((bool)e.NewValue)
                (d as Window1).ShowError(ObjectFactory.AppResources.GetString("TopMenu_Show_ClickToUnlock_Msg"));
        }

        public bool IsLockedByDefault
        {
            get { return (bool)GetValue(IsLockedByDefaultProperty); }
            set { SetValue(IsLockedByDefaultProperty, value); }
        }
        private static void OnScreenLockDefaultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Persists the lock default; OnNowShowingChanged reads it each time a new cue is
            // shown.
            ObjectFactory.LocalConfigurationStore().ScreenLockDefault = (bool)e.NewValue;
        }

        #region NowShowingChanged Delegates

        /// <summary>
        /// Raised again from OnNowShowingChanged, after the control panels have been updated for
        /// the new cue.
        /// </summary>
        public event Valdaro.CuesNew.CuelistCatalog.NowOperatingChangedEventHandler NowShowingChanged;

        void OnNowShowingChanged(object sender, Valdaro.CuesNew.NowOperatingChangedEventArgs e)
        {
            // Interaction with the shown content is allowed only when the screen is not locked by
            // default.
            this.myDisplay.IsInteractionEnabled = !this.IsLockedByDefault;

            if (e.NewCue != null)
            {
                // A Movie cue enables the video panel bound to it, and a URL cue enables the web
                // panel bound to it. Blank, every other type and a null cue disable and unbind
                // both panels.
                switch (e.NewCue.CueType)
                {
                    case Valdaro.CuesNew.CueType.Movie:
                        this.VideoControlPanel.IsEnabled = true;
                        this.VideoControlPanel.DataContext = e.NewCue;
                        this.WebControlPanel.IsEnabled = false;
                        this.WebControlPanel.DataContext = null;
                        break;
                    case Valdaro.CuesNew.CueType.URL:
                        this.VideoControlPanel.IsEnabled = false;
                        this.VideoControlPanel.DataContext = null;
                        this.WebControlPanel.IsEnabled = true;
                        this.WebControlPanel.DataContext = e.NewCue;
                        break;
                    case Valdaro.CuesNew.CueType.Blank:
                        this.VideoControlPanel.IsEnabled = false;
                        this.VideoControlPanel.DataContext = null;
                        this.WebControlPanel.IsEnabled = false;
                        this.WebControlPanel.DataContext = null;
                        break;
                    default:
                        this.VideoControlPanel.IsEnabled = false;
                        this.VideoControlPanel.DataContext = null;
                        this.WebControlPanel.IsEnabled = false;
                        this.WebControlPanel.DataContext = null;
                        break;
                }
            }
            else
            {
                this.VideoControlPanel.IsEnabled = false;
                this.VideoControlPanel.DataContext = null;
                this.WebControlPanel.IsEnabled = false;
                this.WebControlPanel.DataContext = null;
            }

            // The original sender and arguments are passed on unchanged.
            if (NowShowingChanged != null)
                NowShowingChanged(sender, e);
        }

        #endregion

        private void OnSystemDisplayPropertiesClick(object sender, RoutedEventArgs e)
        {
            // Opens the Windows display settings applet through rundll32.
            Process.Start("rundll32.exe", "shell32.dll,Control_RunDLL Desk.cpl,,3");
        }

        #region Command Handlers
		private void HelpCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Viewers are sent to the web support page for viewers. Otherwise a ValdaroHelp.chm
			// found by the relative path, which resolves against the current directory, is opened;
			// without it the general web support page opens.
			if (this.IsViewer)
				Process.Start(FPConfiguration.ValdaroInsecureStoreURL() + "/support/viewer");
			else if (File.Exists("ValdaroHelp.chm"))
				Process.Start("ValdaroHelp.chm");
			else
				Process.Start(FPConfiguration.ValdaroInsecureStoreURL() + "/support");
		}

        private void HelpTutorialExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The tutorial opens as a modeless window owned by this one and kept on top.
            WelcomeScreen newWindow = new WelcomeScreen();
            newWindow.Owner = this;
            newWindow.Topmost = true;
            newWindow.Show();
        }

		private void AboutExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// The About window is shown modally.
			About p = new About();
			p.ShowDialog ();
		}

        private void WhatsNewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The version is added to the path, and "Unknown" is used when Configurator.GetVersion
            // returns null.
            Process.Start(FPConfiguration.ValdaroInsecureStoreURL() + "/support/whatsnew/" + (Configurator.GetVersion() ?? "Unknown"));
        }

        public void BlankCurrentCue()
        {
            // Asks the current playlist to show no cue; nothing happens when no playlist is shown.
            // Both Closing and Closed call this.
            if (CurrentCueList != null)
                CurrentCueList.ShowCue(null, true, Valdaro.CuesNew.CueMoveDirection.Advance);
        }

        private void Window1_Closed(object sender, EventArgs e)
        {
            BlankCurrentCue();
            // The closing time is written as text in the stop trace.
            ObjectFactory.Trace().TraceStop ("Window closed - " + DateTime.Now.ToString());
        }

        private void ValdaroExitExecuted(object sender, ExecutedRoutedEventArgs e)
        {
			ObjectFactory.Trace().TraceStop ("Exit called - " + DateTime.Now.ToString());
            // Traces the exit, then shuts down the whole application rather than only this window.
            Application.Current.Shutdown();
        }

        #region Command Handlers #2

        /// <summary>
        /// The mode handlers only set myDisplay.Mode; which modes are offered depends on its
        /// IsSoloModeValid, IsDualModeValid and IsPrepModeValid flags.
        /// </summary>
        internal void SoloModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            myDisplay.Mode = DisplayMode.FullScreen;
        }

        internal void SoloModeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = myDisplay.IsSoloModeValid;
        }

        internal void DualDisplayModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            myDisplay.Mode = DisplayMode.DualScreen;
        }

        internal void DualDisplayModeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Dual display is never offered to viewers.
            e.CanExecute = !IsViewer && myDisplay.IsDualModeValid;
        }

        internal void PrepModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
			// Viewers stay in their current mode. ExitSoloModeCmd, which shares this handler,
			// therefore does nothing for a viewer.
			if (!IsViewer)
				myDisplay.Mode = DisplayMode.Prep;
        }

        internal void PrepModeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = myDisplay.IsPrepModeValid;
        }

        private void SoloModeActive(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enables ExitSoloModeCmd only while the display is in FullScreen mode.
            e.CanExecute = (myDisplay.Mode == DisplayMode.FullScreen);
        }
        #endregion

        /// <summary>
        /// Only "GridView" and "TileView" are recognized; any other string leaves the view as it
        /// is.
        /// </summary>
        private void ChangeView(string str)
        {
            if (str == "GridView")
            {
                this.CueListView.View = this.CueListView.FindResource("gridView") as ViewBase;
            }
            else if (str == "TileView")
            {
                this.CueListView.View = this.CueListView.FindResource("tileView") as ViewBase;
            }
        }

        #endregion

		#region Configuration Dependency Properties

		/// <summary>
		/// The configuration properties below are plain dependency properties with no callbacks;
		/// ProcessFeatures sets them all.
		/// </summary>
		public bool IsViewer
		{
			get { return (bool)GetValue(IsViewerProperty); }
			set { SetValue(IsViewerProperty, value); }
		}

		public bool HasLicense
		{
			get { return (bool)GetValue(HasLicenseProperty); }
			set { SetValue(HasLicenseProperty, value); }
		}

		public bool IsUnlicensedViewer
		{
			get { return (bool)GetValue(IsUnlicensedViewerProperty); }
			set { SetValue(IsUnlicensedViewerProperty, value); }
		}

		public bool IsTrial
		{
			get { return (bool)GetValue(IsTrialProperty); }
			set { SetValue(IsTrialProperty, value); }
		}


		private void BuyNowCanExecute (object sender, CanExecuteRoutedEventArgs e)
		{
			// Buying is always offered, whatever the license state.
			e.CanExecute = true;
		}

		private void BuyNowExecuted (object sender, ExecutedRoutedEventArgs e)
		{
			BuyRegister.Buy ();
		}

		private void ConvertFromViewerCanExecute (object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only for a viewer install whose configuration already includes the Full
			// feature.
			e.CanExecute = this.IsViewer && _configurator.HasFeature (ConfigurationFeatures.Full);
		}

		private void ConvertFromViewerExecuted (object sender, ExecutedRoutedEventArgs e)
		{
			// Only a failed conversion gives feedback here, through ShowError; a successful
			// conversion shows nothing from this method.
			LicenseHandler.ConvertFromViewer
				(result => { if (!result.IsConversionSuccessful) ShowError (result.Message); });
		}

		private void RegisterUserCanExecute (object sender, CanExecuteRoutedEventArgs e)
		{
			// Registration is offered only while the credential store is not authenticated.
			e.CanExecute = !CredentialStore.IsAuthenticated;
		}

		private void RegisterUserExecuted (object sender, ExecutedRoutedEventArgs e)
		{
			BuyRegister.Register ();
		}

		/// <summary>
		/// Subscribes both handlers, rebuilds the form and shows it. The field keys "Email",
		/// "Password", "PasswordAgain" and "Name" must match those read in the validation and input
		/// handlers. The email field is prefilled with the permanent user name.
		/// </summary>
		private void RegisterClient()
		{
			this.InputCover.InputCoverEvent += new InputCover.InputCoverEventHandler(RegisterClient_InputEvent);
			this.InputCover.InputCoverValidationEvent += new InputCover.InputCoverValidationEventHandler(RegisterClient_ValidationEventHandler);
			this.InputCover.Reset();
			this.InputCover.Add("Email", new StringInputDescriptor("Email address", CredentialStore.Username_Permanent));
			this.InputCover.Add("Password", new PasswordInputDescriptor("Choose a password"));
			this.InputCover.Add("PasswordAgain", new PasswordInputDescriptor("Repeat password"));
			this.InputCover.Add("Name", new StringInputDescriptor("Your name"));
			this.InputCover.Show("Register your client");
		}

		/// <summary>
		/// Each field is checked on its own, so all errors can appear at once. IsValid is only ever
		/// set to false here, so a form that passes keeps the value it came in with. For the
		/// password, emptiness is checked first, then the match and then
		/// RegexTester.IsValidPassword. For example, "abc" and "abd" report a mismatch on the
		/// second field before length is tested.
		/// </summary>
		void RegisterClient_ValidationEventHandler(object sender, InputCoverValidationEventArgs e)
		{
			InputCover cover = sender as InputCover;
			if (cover != null)
			{
				StringInputDescriptor email;
				if ((email = cover.Get("Email") as StringInputDescriptor) != null)
				{
					if (String.IsNullOrEmpty(email.Value))
					{
						email.ErrorText = "Email address required";
						e.IsValid = false;
					}
					else if (!RegexTester.IsValidEMail(email.Value))
					{
						email.ErrorText = "Email address is not valid";
						e.IsValid = false;
					}
				}
				else
				{
					e.IsValid = false;
					e.ValidationErrorText = "???";
				}

				StringInputDescriptor name;
				if ((name = cover.Get("Name") as StringInputDescriptor) != null)
				{
					if (String.IsNullOrEmpty(name.Value))
					{
						name.ErrorText = "Please enter your name";
						e.IsValid = false;
					}
					else if (!RegexTester.IsValidRealName(name.Value))
					{
						name.ErrorText = "Name is not valid";
						e.IsValid = false;
					}
				}
				else
				{
					e.IsValid = false;
					e.ValidationErrorText = "???";
				}

				PasswordInputDescriptor pwd;
				PasswordInputDescriptor pwd2;
				if ( ( (pwd = cover.Get("Password") as PasswordInputDescriptor) != null )
					&& ( (pwd2 = cover.Get("PasswordAgain") as PasswordInputDescriptor) != null ) )
				{
					if (String.IsNullOrEmpty(pwd.Value))
					{
						pwd.ErrorText = "Please enter a password";
						e.IsValid = false;
					}
					else if (pwd.Value != pwd2.Value)
					{
						pwd2.ErrorText = "Passwords do not match";
						e.IsValid = false;
					}
					else if (!RegexTester.IsValidPassword(pwd.Value))
					{
						pwd.ErrorText = "Password is too short";
						e.IsValid = false;
					}
				}
				else
				{
					e.IsValid = false;
					e.ValidationErrorText = "???";
				}
			}
		}

		/// <summary>
		/// Both handlers are removed whether the form was confirmed or cancelled, so the next use
		/// of InputCover starts clean. Cancel ends here.
		/// </summary>
		void RegisterClient_InputEvent(object sender, InputCoverEventArgs e)
		{
			InputCover cover = sender as InputCover;
			if (cover != null)
			{
				cover.InputCoverEvent -= new InputCover.InputCoverEventHandler(RegisterClient_InputEvent);
				cover.InputCoverValidationEvent -= new InputCover.InputCoverValidationEventHandler(RegisterClient_ValidationEventHandler);
			}

			if (e.OKClicked)
			{
				RegisterRequest r = new RegisterRequest();
				r.email = (cover.Get("Email") as StringInputDescriptor).Value;
				r.password = (cover.Get("Password") as StringInputDescriptor).Value;
				r.name = (cover.Get("Name") as StringInputDescriptor).Value;
				// Registration runs in the background, and ProcessRegisterResult receives the
				// outcome on the UI thread.
				AsyncRegisterClient(r, new Action<RegisterResult>(ProcessRegisterResult));
			}
		}

		/// <summary>
		/// On success the credentials are stored together with the machine ID returned by the
		/// store. A failure is reported with a message chosen by its exception type.
		/// </summary>
		private void ProcessRegisterResult(RegisterResult r)
		{
			if (r.ex == null)
			{
				ObjectFactory.CredentialStore().SetCredentials (r.email, r.password, r.machineID);
				MessageBox.Show("Registration completed", "Registration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			 try
            {
                // The stored exception is rethrown only so the catch clauses below can pick a
                // message by its type. The more specific store exceptions must stay ahead of
                // ValdaroStoreException, or they would never be reached. An exception of any
                // other type leaves this method unhandled.
                throw r.ex;
            }
            catch (ValdaroStoreNoLicenseException )
            {
                MessageBox.Show("Your license has expired", "Registration", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (ValdaroStoreTooManyClientsException )
            {
                MessageBox.Show("You have exceeded the permitted number of clients", "Registration", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (ValdaroStoreException ex)
            {
                MessageBox.Show(ex.Message, "Registration", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
		}

		/// <summary>
		/// Carries the form values to the worker thread.
		/// </summary>
		private class RegisterRequest
		{
			public string email;
			public string password;
			public string name;
		}

		/// <summary>
		/// On success email, password, features and machineID are filled in. On failure only ex is
		/// set.
		/// </summary>
		private class RegisterResult
		{
			public string email;
			public string password;
			public Exception ex = null;
            public IList<ConfigurationFeatures> features;
            public string machineID;
		}

		/// <summary>
		/// DoWork calls the store connector on a worker thread with the unique machine ID and gets
		/// a new machine ID back. Completion runs on the thread that started the worker and turns
		/// any error into a RegisterResult, so the callback is called exactly once either way.
		/// </summary>
		private void AsyncRegisterClient(RegisterRequest request, Action<RegisterResult> callback)
		{
			BackgroundWorker bw = new BackgroundWorker(  );
			bw.DoWork += new DoWorkEventHandler(
				(object sender, DoWorkEventArgs e) =>
				{
					RegisterRequest r = e.Argument as RegisterRequest;
                    string newMachineID;
                    IList<ConfigurationFeatures> f = ObjectFactory.ValdaroStoreConnector().RegisterClient(r.email, r.password, r.name, CredentialStore.UniqueMachineID, out newMachineID);
					e.Result = new RegisterResult()
					{
						email = r.email,
						password = r.password,
                        features = f,
                        machineID = newMachineID,
					};
				}
			);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
				(object sender, RunWorkerCompletedEventArgs e) =>
				{
					if (e.Error == null)
						callback (e.Result as RegisterResult);
					else
						callback (new RegisterResult() { ex = e.Error });
				}
			);
			bw.RunWorkerAsync (request);
		}


		/// <summary>
		/// The support form shows the current user name read-only and asks for a subject and a
		/// description. Handlers are attached before Reset and removed again in
		/// InputCover_InputCoverEvent.
		/// </summary>
		private void HelpSupportExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.InputCover.InputCoverEvent += new InputCover.InputCoverEventHandler(InputCover_InputCoverEvent);
			this.InputCover.InputCoverValidationEvent += new InputCover.InputCoverValidationEventHandler(InputCover_InputCoverValidationEvent);
			this.InputCover.Reset();
			this.InputCover.Add("Username", new FixedStringDescriptor(ObjectFactory.AppResources.GetString("Support_Username"), ObjectFactory.CredentialStore().Username));
			this.InputCover.Add("Subject", new StringInputDescriptor(ObjectFactory.AppResources.GetString("Support_Subject"), "", 128));
			this.InputCover.Add("Description", new MultilineStringInputDescriptor(ObjectFactory.AppResources.GetString("Support_Description")));

			this.InputCover.Show(ObjectFactory.AppResources.GetString("Support_Title"));
		}

		void InputCover_InputCoverValidationEvent(object sender, InputCoverValidationEventArgs e)
		{
			InputCover cover = sender as InputCover;
			// An unregistered user gets a form-level error and cannot send; the subject check
			// below still runs and can mark its own field.
			if (cover != null && !ObjectFactory.CredentialStore().IsValid)
            {
				e.ValidationErrorText = ObjectFactory.AppResources.GetString("Support_NotRegistered");
                e.IsValid = false;
            }

			if (cover != null)
			{
				StringInputDescriptor subject;
				if ((subject = cover.Get("Subject") as StringInputDescriptor) != null)
				{
					if (String.IsNullOrEmpty(subject.Value))
					{
						subject.ErrorText = ObjectFactory.AppResources.GetString("Support_SubjectRequired");
						e.IsValid = false;
					}
				}
				else
				{
					e.IsValid = false;
					e.ValidationErrorText = "???";
				}
			}
		}

		/// <summary>
		/// Background task that posts the support request as form fields: permanent email and
		/// password, subject and description. BackgroundTaskManager calls its cancel, fail and
		/// complete methods, which each report the outcome in a message box.
		/// </summary>
		private class UploadSupportRequestTask : IBackgroundTask
		{
			private string _subject;
			private string _description;

			internal UploadSupportRequestTask(string subject, string description)
			{
				_subject = subject;
				_description = description;
			}

			public void DoTask(IBackgroundTaskProgress progress)
			{
				WebUploader u = new WebUploader();
				Dictionary<string, string> formItems = new Dictionary<string, string>();

				ICredentialStore cs = ObjectFactory.CredentialStore();
				formItems.Add("email", cs.Username_Permanent);
				formItems.Add("password", cs.Password_Permanent);
				formItems.Add("subject", _subject);
				formItems.Add("description", _description);

				try
				{
					// The endpoint is built from the store base URL plus a fixed path.
					Uri u2 = new Uri(FPConfiguration.ValdaroStoreURL() + @"/Support/SendClientRequest");
					u.UploadPostAsync(u2, formItems, progress);
				}
				catch (Exception)
				{
					throw;
				}
			}

			public void TaskCancelled(IStatusReporter reporter)
			{
				MessageBox.Show("Support request canceled", "Support Request", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}

			public void TaskFailed(Exception ex, IStatusReporter reporter)
			{
				MessageBox.Show("Unable to send your support request", "Support Request", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			public void TaskComplete(IStatusReporter reporter)
			{
				MessageBox.Show("Your support request has been sent", "Support Request", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		void InputCover_InputCoverEvent(object sender, InputCoverEventArgs e)
		{
			InputCover cover = sender as InputCover;
			if (cover != null)
			{
				// Handlers are removed before the result is acted on, as in the other InputCover
				// flows.
				cover.InputCoverEvent -= new InputCover.InputCoverEventHandler(InputCover_InputCoverEvent);
				cover.InputCoverValidationEvent -= new InputCover.InputCoverValidationEventHandler(InputCover_InputCoverValidationEvent);
			}

			if (e.OKClicked)
			{
                // Subject and description are read from the form now and handed to the task, which
                // then no longer depends on the cover.
                BackgroundTaskManager.ScheduleTask(new UploadSupportRequestTask((cover.Get("Subject") as StringInputDescriptor).Value, (cover.Get("Description") as MultilineStringInputDescriptor).Value));
			}
		}

		// True while a display transition is in progress
		public bool TransitionInProgress
		{
			get { return _TransitionInProgress; }
			// PropertyChanged is raised only when the value actually changes.
			set
			{
				if (_TransitionInProgress != value)
				{
					_TransitionInProgress = value;
					OnPropertyChanged("TransitionInProgress");
				}
			}
		}

		/// <summary>
		/// A transition-starting message sets TransitionInProgress and shows a wait cursor; the
		/// next now-showing message clears both. Cursor is a dependency property and is set through
		/// the dispatcher, while TransitionInProgress is a plain field set on whichever thread
		/// raises the message.
		/// </summary>
		private void SetupTransitionMonitoring()
		{
			SystemMessages.OnDisplayTransitionStarting += new DisplayTransitionStartingEventHandler(
				(uint cueID, uint playlistID) =>
				{
					TransitionInProgress = true;

                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)(
                        d => { Cursor = System.Windows.Input.Cursors.Wait; } ), null);
				}
			);

            SystemMessages.OnNowShowingChanged += new NowShowingChangedEventHandler(
                (uint cueID, uint playlistID) =>
                {
					TransitionInProgress = false;

					Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)(
						d => { Cursor = null; } ), null);
                }
            );
		}

		#endregion

        #region Advertising Frame

        private void AdvertisingFrame_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// With a visible frame the flags are reset and the local LoadingPage resource is shown
        /// first; its LoadCompleted then starts the web navigation. A frame with no height is
        /// cleared instead.
        /// </summary>
        private void AdvertisingFrame_Reload()
        {
            if (this.AdvertisingFrame.ActualHeight > 0)
            {
                _tryURL = true;
                _FailPageLoaded = false;
                this.AdvertisingFrame.Navigate(this.AdvertisingFrame.FindResource ("LoadingPage") as Page);
            }
            else
                this.AdvertisingFrame.Navigate((Uri)null);
        }

        private void AdvertisingFrame_Clear()
        {
            this.AdvertisingFrame.Navigate((Uri)null);
        }

        private void AdvertisingFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            LoadFailedPage();
            // Marking the failure handled stops WPF from raising it as an unhandled navigation
            // exception.
            e.Handled = true;
        }

        private void LoadFailedPage()
        {
            // The flag is reset only by AdvertisingFrame_Reload, so each reload shows the failure
            // page at most once.
            if (!_FailPageLoaded)
            {
                _FailPageLoaded = true;
                this.AdvertisingFrame.Navigate(this.AdvertisingFrame.FindResource("LoadFailedPage") as Page);
            }
        }

        /// <summary>
        /// AdServerUrl is used as a format string whose placeholder becomes Viewer, Splash, Trial
        /// or Purchase, tested in that order. For example, a trial user on a first run gets Splash,
        /// because FirstTime is tested before IsTrial.
        /// </summary>
        private void AdvertisingFrame_NavigateWeb()
        {
            UriBuilder u = null;
            if (IsViewer)
                u = new UriBuilder(String.Format(FPConfiguration.AdServerUrl(), "Viewer"));
            else if (ObjectFactory.LocalConfigurationStore().FirstTime)
                u = new UriBuilder(String.Format(FPConfiguration.AdServerUrl(), "Splash"));
            else if (IsTrial)
                u = new UriBuilder(String.Format(FPConfiguration.AdServerUrl(), "Trial"));
            else
                u = new UriBuilder(String.Format(FPConfiguration.AdServerUrl(), "Purchase"));

            // UriBuilder.Query returns a leading "?" and adds one on assignment, so the existing
            // query is stripped of it before the machine ID is added. For example, "?a=1" becomes
            // "a=1&machineID=...". A bare "?" counts as empty.
            if (u.Query != null && u.Query.Length > 1)
                u.Query = u.Query.Substring(1)
                    + "&machineID=" + Valdaro.Utils.HttpUtility.UrlEncode(CredentialStore.UniqueMachineID);
            else
                u.Query = "machineID=" + Valdaro.Utils.HttpUtility.UrlEncode(CredentialStore.UniqueMachineID);
            // A navigation that throws at once shows the failure page instead.
            try
            {
                this.AdvertisingFrame.Navigate(u.Uri);
            }
            catch
            {
                LoadFailedPage();
            }
        }

        private void AdvertisingFrame_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // The first completion belongs to the loading page and starts the web navigation. Any
            // later completion, whether the web page or the failure page, clears FirstTime, which
            // stops later Splash requests and the first-run advertising rule.
            if (_tryURL)
            {
                _tryURL = false;
                AdvertisingFrame_NavigateWeb();
            }
            else
                ObjectFactory.LocalConfigurationStore().FirstTime = false;
        }

        private void AdvertisingFrame_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Collapsing the frame to zero height unloads its content, and making it visible again
            // starts a fresh reload.
            if (e.NewSize.Height > 0)
                AdvertisingFrame_Reload();
            else
                AdvertisingFrame_Clear();
        }

		public bool AdvertisingFrameShowing
		{
			get { return (bool)GetValue(AdvertisingFrameShowingProperty); }
			set { SetValue(AdvertisingFrameShowingProperty, value); }
		}

		private static void OnAdvertisingFrameShowingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Persisted as ShowBroadcastChannel, which SetAdvertisingFrameShowing reads on the
			// next feature change.
			ObjectFactory.LocalConfigurationStore().ShowBroadcastChannel = (bool)e.NewValue;
		}

		#endregion

		#region Twitter Frame
		public bool TwitterFrameShowing
		{
			get { return (bool)GetValue(TwitterFrameShowingProperty); }
			set { SetValue(TwitterFrameShowingProperty, value); }
		}

		private static void OnTwitterFrameShowingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Persisted as ShowTwitter, which SetTwitterFrameShowing combines with the feature
			// flag.
			ObjectFactory.LocalConfigurationStore().ShowTwitter = (bool)e.NewValue;
		}

		public bool IsTwitterFrameEmbedded
		{
			get { return (bool)GetValue(IsTwitterFrameEmbeddedProperty); }
			set { SetValue(IsTwitterFrameEmbeddedProperty, value); }
		}

		/// <summary>
		/// Expanding moves the frame into its own TwitterWindow and marks it not embedded;
		/// contracting closes that window and embeds it again. Any other state is ignored.
		/// </summary>
		public void Twitter_ChangeWindowState(object sender, WindowRequestedStateChangedEventArgs e)
		{
			switch (e.State)
			{
				case WindowRequestedState.Expanded:
					this.IsTwitterFrameEmbedded = false;
					TwitterWindow.OpenWindow(this);
					break;
				case WindowRequestedState.Contracted:
					this.IsTwitterFrameEmbedded = true;
					TwitterWindow.CloseWindow(this);
					break;
			}
		}
		#endregion

		#region Speaker Notes

		public bool SpeakerNotesShowing
		{
			get { return (bool)GetValue(SpeakerNotesShowingProperty); }
			set { SetValue(SpeakerNotesShowingProperty, value); }
		}

		private static void OnSpeakerNotesShowingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Persisted as ShowSpeakerNotes, which SetSpeakerNotesShowing combines with the
			// feature flag.
			ObjectFactory.LocalConfigurationStore().ShowSpeakerNotes = (bool)e.NewValue;
		}

		public bool IsSpeakerNotesEmbedded
		{
			get { return (bool)GetValue(IsSpeakerNotesEmbeddedProperty); }
			set { SetValue(IsSpeakerNotesEmbeddedProperty, value); }
		}

		/// <summary>
		/// The same expand and contract handling as the TwitterFrame, using SpeakerNotesWindow.
		/// </summary>
		public void SpeakerNotes_ChangeWindowState(object sender, WindowRequestedStateChangedEventArgs e)
		{
			switch (e.State)
			{
				case WindowRequestedState.Expanded:
					this.IsSpeakerNotesEmbedded = false;
					SpeakerNotesWindow.OpenWindow(this);
					break;
				case WindowRequestedState.Contracted:
					this.IsSpeakerNotesEmbedded = true;
					SpeakerNotesWindow.CloseWindow(this);
					break;
			}
		}
		#endregion

        #region Key Handling

        /// <summary>
        /// Maps each keyboard-dispatched command to the element it is executed on; filled once by
        /// the Commands property.
        /// </summary>
        private Dictionary<RoutedCommand, IInputElement> _commands;
        /// <summary>
        /// Shift with the up or down arrow switches the selected playlist in Window_PreviewKeyDown.
        /// </summary>
        private KeyGesture gestShiftDownArrow = new KeyGesture(Key.Down, ModifierKeys.Shift);
        private KeyGesture gestShiftUpArrow = new KeyGesture(Key.Up, ModifierKeys.Shift);

        private Dictionary<RoutedCommand, IInputElement> Commands
        {
            get
            {
                // Checked again inside the lock, so only one dictionary is ever built even if two
                // callers arrive together.
                if (_commands == null)
                {
                    lock (this.SyncObject)
                    {
                        if (_commands == null)
                        {
                            _commands = new Dictionary<RoutedCommand, IInputElement>();
                            _commands.Add(ValdaroCommands.NewCmd, this.CueCatalog);
                            _commands.Add(ValdaroCommands.ShowNextCmd, this.CueListView);
                            _commands.Add(ValdaroCommands.ShowPreviousCmd, this.CueListView);
                            _commands.Add(ApplicationCommands.Cut, this.CueListView);
                            _commands.Add(ApplicationCommands.Copy, this.CueListView);
                            _commands.Add(ApplicationCommands.Paste, this.CueListView);
                            _commands.Add(ApplicationCommands.SelectAll, this.CueListView);
                            _commands.Add(ApplicationCommands.Delete, this.CueListView);
                            _commands.Add(ApplicationCommands.Stop, this.CueListView);
                            _commands.Add(ValdaroCommands.MoveHomeCmd, this.CueListView);
                            _commands.Add(ValdaroCommands.MoveEndCmd, this.CueListView);
                            _commands.Add(ValdaroCommands.SelectLeftCmd, this.CueListView);
                            _commands.Add(ValdaroCommands.SelectRightCmd, this.CueListView);
                            _commands.Add(ValdaroCommands.ValdaroExitCmd, this);
                            _commands.Add(ValdaroCommands.SoloModeCmd, this);
                            _commands.Add(ValdaroCommands.DualDisplayModeCmd, this);
                            _commands.Add(ValdaroCommands.PrepModeCmd, this);
                            _commands.Add(ValdaroCommands.ExitSoloModeCmd, this);
                        }
                    }
                }
                return _commands;
            }

        }

        /// <summary>
        /// Keys are ignored while any cover, the license-expired view, catalog editing or a
        /// text-taking area has focus. Otherwise the first command with a matching gesture that can
        /// execute on its mapped element runs, and the search stops. After that come shift-arrow
        /// playlist switching and the B, S and Return shortcuts.
        /// </summary>
        internal void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (    ErrorCover.IsActive()
                ||  InputCover.IsActive()
                ||  ResponseCover.IsActive()
                ||  LicenseExpired.IsActive
                ||  this.CueCatalog.IsEditing()
                ||  TopMenu.IsKeyboardFocusWithin
                ||  this.WebLocation.IsKeyboardFocused
                ||  this.SpeakerNotesFrame.IsKeyboardFocusWithin
                ||  this.TwitterFrame.IsKeyboardFocusWithin)
                return;

            InputGestureCollection gestures;
            IInputElement el;
            foreach (RoutedCommand cmd in this.Commands.Keys)
            {
                // For FPRoutedCommand the gestures are read through that type rather than through
                // the base RoutedCommand.
                if (cmd is FPRoutedCommand)
                    gestures = (cmd as FPRoutedCommand).InputGestures;
                else
                    gestures = cmd.InputGestures;
                foreach (KeyGesture gest in gestures)
                {
                    if (gest.Matches(null, e))
                    {
                        el = this.Commands[cmd];
                        if (cmd.CanExecute(null, el))
                        {
                            // The key event arguments are passed as the command parameter.
                            cmd.Execute(e, el);
                            e.Handled = true;
                        }
                    }
                }
				if (e.Handled)
				{
					break;
				}
            }
			if (e.Handled)
				return;

            // Shift-arrow switching applies only while a Cuelist is shown in the panel.
            Valdaro.CuesNew.Cuelist p = this.CueListPanel.DataContext as Valdaro.CuesNew.Cuelist;
            if (p != null)
            {
                if (gestShiftUpArrow.Matches(null, e))
                {
                    this.CueCatalog.SelectPrevious();
                    e.Handled = true;
                }
                else if (gestShiftDownArrow.Matches(null, e))
                {
                    this.CueCatalog.SelectNext();
                    e.Handled = true;
                }
            }

            // Only e.Key is tested, so B and S act with any modifier. B blanks the display and
            // stops playback; S only stops playback.
            if (e.Key == Key.B)
            {
                thisCatalog.ShowCue(null, true, Valdaro.CuesNew.CueMoveDirection.Advance);
                thisCatalog.PlayCue(null, true);
                e.Handled = true;
            }
            else if (e.Key == Key.S)
            {
                thisCatalog.PlayCue(null, true);
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
				// Return shows the selected cue with the Requested direction; it is marked handled
				// even when nothing is selected.
				ListView l = CueListView;
				if (l != null && l.SelectedItem != null)
					((l.SelectedItem as Valdaro.CuesNew.ICue)).ShowCue(true, Valdaro.CuesNew.CueMoveDirection.Requested);
                e.Handled = true;
            }
        }

        #endregion

        #region Blank Image Commands and Methods

        private DefaultImageManager _imageManager = null;
        /// <summary>
        /// Created on first access without locking; this property is only used from UI-thread
        /// command handlers here.
        /// </summary>
        public DefaultImageManager DefaultImageManager
        {
            get
            {
                if (_imageManager == null)
                    _imageManager = new DefaultImageManager();
                return _imageManager;
            }
        }

        /// <summary>
        /// The binding is on this window, so sender is the window. The command is enabled while
        /// anything is showing or playing.
        /// </summary>
        private void BlankDisplayCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Window1 w = sender as Window1;
            if (w != null && w.thisCatalog != null)
            {
                e.CanExecute = w.thisCatalog.NowShowing != null || w.thisCatalog.NowPlaying != null;
            }
            else
                e.CanExecute = false;
        }

        private void BlankDisplayExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Window1 w = sender as Window1;
            if (w != null && w.thisCatalog != null)
            {
                // Blanking clears both what is shown and what is playing, the same as the B key.
                w.thisCatalog.ShowCue(null, true, Valdaro.CuesNew.CueMoveDirection.Advance);
                w.thisCatalog.PlayCue(null, true);
            }
        }

        private void SetBlankDefaultCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Resetting to the default blank image is possible only when the manager reports a
            // blank image.
            e.CanExecute = this.DefaultImageManager.HasBlank;
        }

        private void SetBlankDefaultExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.DefaultImageManager.SetBlankDefault();
        }

        private void SetBlankBrowseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Select image file";
            dlg.FileName = "";
            dlg.DefaultExt = "*";
            dlg.Filter =
                "Images|*.jpg;*.bmp;*.gif;*.jpeg;*.pct;*.pic;*.pict;*.png;*.psd;*.tif;*.tiff;*.qif;*.qti;*.qtif;*.wmf";
            dlg.Multiselect = false;

            // ShowDialog returns a nullable bool that is true only when the user confirmed a file.
            bool? ok = dlg.ShowDialog();
            if (ok.HasValue && ok.Value)
            {
                try
                {
                    // The image is rejected with a message box when the manager throws
                    // ImageManagerException.
                    this.DefaultImageManager.SetBlankImage(dlg.FileName);
                }
                catch (ImageManagerException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void SilenceCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Window1 w = sender as Window1;
            if (w != null && w.thisCatalog != null)
            {
                // Silencing is enabled only while something is playing; it stops playback without
                // changing what is shown.
                e.CanExecute = w.thisCatalog.NowPlaying != null;
            }
            else
                e.CanExecute = false;
        }

        private void SilenceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Window1 w = sender as Window1;
            if (w != null && w.thisCatalog != null)
            {
                w.thisCatalog.PlayCue(null, true);
            }
        }



        #endregion

        #region MyValdaro

        /// <summary>
        /// Gets the instance from MyValdaRo.Instance on first read, gives it the credential store
        /// and subscribes once to RefreshSuggested. Refresh requests are marshalled with Invoke at
        /// Background priority, so Refresh runs on the UI thread and the raising thread waits for
        /// it.
        /// </summary>
        public MyValdaro.MyValdaRo MyValdaro
        {
            get
            {
                if ( myValdaro == null ) 
                {
                    myValdaro = (MyValdaRo.Instance() as MyValdaRo);
                    myValdaro.SetCredentialStore(this.CredentialStore);
                    myValdaro.RefreshSuggested += new EventHandler((object sender, EventArgs e) => 
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Background, (SendOrPostCallback)
                            (d => { this.MyValdaro.Refresh(); }), this);
                    });

                }
                return myValdaro;
            }
        }

        public ICredentialStore CredentialStore
        {
            // Fetched from ObjectFactory on every access, as are the other factory services here.
            get { return ObjectFactory.CredentialStore(); }
        }

		private void RefreshMyValdaroExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// A manual refresh also reloads the advertising frame.
			this.MyValdaro.Refresh();
            AdvertisingFrame_Reload();
		}

		private void MyValdaroCredentialsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			InputCover cover = this.InputCover;
			// Login form with the keys "Username" and "Pwd"; the handlers below read them by the
			// same keys.
			cover.InputCoverEvent += new InputCover.InputCoverEventHandler(cover_UserPassInputEvent);
			cover.InputCoverValidationEvent += new InputCover.InputCoverValidationEventHandler(cover_UserPassValidationEvent);
			cover.Reset();
			cover.Add("Username", new StringInputDescriptor(ObjectFactory.AppResources.GetString("MyValdaro_Login_Username")));
			cover.Add("Pwd", new PasswordInputDescriptor(ObjectFactory.AppResources.GetString("MyValdaro_Login_Password")));

			cover.Show(ObjectFactory.AppResources.GetString("MyValdaro_Login_Title"));
		}

		/// <summary>
		/// Missing fields or a user name or password that is only whitespace are rejected before
		/// any call to MyValdaro is made.
		/// </summary>
		private void cover_UserPassValidationEvent(object sender, InputCoverValidationEventArgs e)
		{
			InputCover cover = sender as InputCover;
			if (cover != null)
			{
				StringInputDescriptor username = cover.Get("Username") as StringInputDescriptor;
				PasswordInputDescriptor password = cover.Get("Pwd") as PasswordInputDescriptor;

				if (username == null || password == null)
				{
					e.IsValid = false;
					e.ValidationErrorText = "??";
				}
				else if (username.Value.Trim().Length == 0 || password.Value.Trim().Length == 0)
				{
					e.ValidationErrorText = ObjectFactory.AppResources.GetString("MyValdaro_Error_UnknownUserPass");
					e.IsValid = false;
				}
				else
				{
					try
					{
						// The login form stays open until the credentials are confirmed. An
						// unknown user or a connection failure keeps it open with a message. Any
						// other MyValdaro error accepts the input as it stands.
						e.IsValid = this.MyValdaro.CheckCredentials (username.Value, password.Value);
					}
					catch (InvalidMyValdaroCredentialsException)
					{
						e.ValidationErrorText = ObjectFactory.AppResources.GetString ("MyValdaro_Error_UnknownUserPass");
						e.IsValid = false;
					}
					catch (MyValdaroConnectionException)
					{
						e.ValidationErrorText = ObjectFactory.AppResources.GetString ("MyValdaro_Error_UnableToConnect");
						e.IsValid = false;
					}
					catch (MyValdaroException)
					{
						e.IsValid = true;
					}

				}
			}
		}

		/// <summary>
		/// Handlers are always removed first. On OK the values are used as they are, because the
		/// validation step has already checked them with MyValdaro.
		/// </summary>
		private void cover_UserPassInputEvent(object sender, InputCoverEventArgs e)
		{
			InputCover cover = sender as InputCover;
			if (cover != null)
			{
				// Remove event handlers
				cover.InputCoverEvent -= new InputCover.InputCoverEventHandler(cover_UserPassInputEvent);
				cover.InputCoverValidationEvent -= new InputCover.InputCoverValidationEventHandler(cover_UserPassValidationEvent);

				StringInputDescriptor username = cover.Get("Username") as StringInputDescriptor;
				PasswordInputDescriptor password = cover.Get("Pwd") as PasswordInputDescriptor;
				if (e.OKClicked)
				{
					MyValdaroLoginUser (username.Value, password.Value);
				}
			}
		}

		private void MyValdaroLogoutExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Logout clears only the temporary credentials; the permanent ones stay.
			CredentialStore.ClearTemporaryCredentials();
		}

		/// <summary>
		/// Login stores the credentials as temporary only.
		/// </summary>
		internal void MyValdaroLoginUser(string username, string password)
		{
			CredentialStore.SetTemporaryCredentials(username, password);
		}

		private void MyValdaroGoFilesExecuted(object sender, ExecutedRoutedEventArgs e)
		{
            // The MyValdaro page commands all go through MFP_CheckRegistered first and differ only
            // in the path they open.
            if (MFP_CheckRegistered())
        	    MyValdaroGoToWeb("/files");
		}

		private void MyValdaroGroupsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
            if (MFP_CheckRegistered())
        	    MyValdaroGoToWeb("/communities/owned");
		}

		private void MyValdaroContactsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
            if (MFP_CheckRegistered())
        	    MyValdaroGoToWeb("/friends");
		}

		private void MyValdaroProfileExecuted(object sender, ExecutedRoutedEventArgs e)
		{
            if (MFP_CheckRegistered())
        	    MyValdaroGoToWeb("/profile");
		}

		/// <summary>
		/// The private URL is fetched on a worker thread, and the result is handled in
		/// MyValdaro_GotoPrivateURL on the thread that started the worker.
		/// </summary>
		private void MyValdaroGoToWeb(string subURL)
		{
			BackgroundWorker bw = new BackgroundWorker(  );
			bw.DoWork += new DoWorkEventHandler(MyValdaro_GetPrivateURL);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MyValdaro_GotoPrivateURL);
			bw.RunWorkerAsync(subURL);
		}

		private void MyValdaro_GotoPrivateURL (object sender, RunWorkerCompletedEventArgs e)
		{
			// A valid URI is handed to the shell through Process.Start; an invalid one is reported
			// as a connection problem. A worker cancelled without error does nothing.
			if (!e.Cancelled && e.Error == null)
			{
				string uri = (string)e.Result;
				if (RegexTester.IsValidURI(uri))
					Process.Start ((string)e.Result);
                else
                    ShowError(ObjectFactory.AppResources.GetString("MyValdaro_Error_UnableToConnect"));
			}
			else if (e.Error != null)
			{
				// InvalidMyValdaroCredentialsException and its subclasses get the user-or-password
				// message; any other error reads as a connection failure.
				if (typeof(InvalidMyValdaroCredentialsException).IsInstanceOfType(e.Error))
				{
					ShowError (ObjectFactory.AppResources.GetString ("MyValdaro_Error_UnknownUserPass"));
				}
				else
				{
					ShowError(ObjectFactory.AppResources.GetString ("MyValdaro_Error_UnableToConnect"));
				}
			}
		}

		private void MyValdaro_GetPrivateURL (object sender, DoWorkEventArgs e)
		{
			// This runs on a worker thread. Exceptions reach MyValdaro_GotoPrivateURL as e.Error,
			// where bad credentials get their own message and every other error reads as a
			// connection failure.
			e.Result = this.MyValdaro.GetPrivateURL ((string)e.Argument);
		}

		#endregion

		#region Downloading and Importing Files

		/// <summary>
		/// Downloads a gofile and imports it in the background, then inserts the imported list into
		/// the catalog on the UI thread in TaskComplete. The cancel, fail and complete callbacks
		/// each delete the downloaded file once one exists.
		/// </summary>
		private class DownloadGofileTask : IBackgroundTask
		{
			private IMyValdaroGofile _gofile;
			private MyValdaRo _myValdaro;
			private Valdaro.CuesNew.ICuelistCatalog _catalog;

			private string downloadedFile = null;
			private Valdaro.CuesNew.IImportedCuelist importList = null;

			internal DownloadGofileTask(IMyValdaroGofile gofile, MyValdaRo myValdaro, Valdaro.CuesNew.ICuelistCatalog catalog)
			{
				_gofile = gofile;
				_myValdaro = myValdaro;
				_catalog = catalog;
			}

			// This gets called in a background thread
			public void DoTask(IBackgroundTaskProgress progress)
			{
				progress.Status = "Downloading " + _gofile.Title + " ...";
				downloadedFile = _myValdaro.Download(_gofile, progress);

				// A cancel after the download skips the import, so importList stays null.
				if (progress.Cancelled)
					return;

				progress.Status = "Importing " + _gofile.Title + " ...";
				importList = _catalog.ImportCuelist(downloadedFile, _gofile.Title, progress);
			}

			public void TaskCancelled(IStatusReporter reporter)
			{
				reporter.Status = "Import of " + _gofile.Title + " cancelled";
				if (downloadedFile != null)
					File.Delete (downloadedFile);
			}

			public void TaskFailed(Exception ex, IStatusReporter reporter)
			{
				string exMessage = ex.Message;
				// An import timeout is reported with the busy text rather than the exception
				// message.
				if (typeof(Valdaro.CuesNew.GRFileImportTimeoutException).IsInstanceOfType(ex))
					exMessage = ObjectFactory.AppResources.GetString("Application_Busy");
				
				reporter.Status = "Import of " + _gofile.Title + " failed: " + exMessage;
				if (downloadedFile != null)
					File.Delete (downloadedFile);
			}

			// This gets called in the foreground thread after the DoTask function is complete
			public void TaskComplete(IStatusReporter reporter)
			{
				// Cancelling is switched off before the imported list is inserted into the
				// catalog.
				reporter.CanCancel = false;

				// importList is null when DoTask stopped before importing, and the status then
				// says incomplete.
				if (importList != null)
				{
					_catalog.InsertImportedCuelist(importList);
					reporter.Status = "Download of " + _gofile.Title + " complete";
				}
				else
				{
					reporter.Status = "Download of " + _gofile.Title + " incomplete";
				}

				if (downloadedFile != null)
					File.Delete (downloadedFile);
			}
		}


		private void DownloadGofile(IMyValdaroGofile parameter)
		{
			// A null parameter, for example a command parameter that is not a gofile, schedules
			// nothing.
			if (parameter != null)
                BackgroundTaskManager.ScheduleTask(new DownloadGofileTask (parameter, MyValdaro, thisCatalog));
		}

		private void DownloadGofileExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			DownloadGofile(e.Parameter as IMyValdaroGofile);
		}

        /// <summary>
        /// The information window opens modally near the item. Before the tree has generated its
        /// containers it uses the mouse position added to the main window's Left and Top.
        /// </summary>
        private void MFPPlaylistInformationExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            IMyValdaroGofile gofile = e.Parameter as IMyValdaroGofile;
            if (gofile != null)
            {
                MFPPlaylistInformation newWindow = new MFPPlaylistInformation();
                if (MyValdaroTree.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    Point ptm = Mouse.GetPosition(Application.Current.MainWindow);
                    newWindow.Left = Application.Current.MainWindow.Left + ptm.X;
                    newWindow.Top = Application.Current.MainWindow.Top + ptm.Y;
                }
                else
                {
                    // The tree's own generator finds only top-level items, so a nested gofile gets
                    // null and falls back to the mouse position. Otherwise the window opens at the
                    // screen point at the item's center.
                    TreeViewItem tvi = MyValdaroTree.ItemContainerGenerator.ContainerFromItem(gofile) as TreeViewItem;
                    if (tvi != null)
                    {
                        Point pt = new Point(tvi.ActualWidth / 2, tvi.ActualHeight / 2);
                        Point pt2 = tvi.PointToScreen(pt);
                        newWindow.Left = pt2.X;
                        newWindow.Top = pt2.Y;
                    }
                    else
                    {
                        Point ptm = Mouse.GetPosition(Application.Current.MainWindow);
                        newWindow.Left = Application.Current.MainWindow.Left + ptm.X;
                        newWindow.Top = Application.Current.MainWindow.Top + ptm.Y;
                    }
                }
                newWindow.DataContext = gofile;
                newWindow.ShowDialog();
            }
        }

		private void OnDownloadClick(object sender, MouseButtonEventArgs e)
		{
			// Only a double click starts a download.
			if (e.ClickCount == 2)
			{
				DownloadGofile((sender as FrameworkElement).DataContext as IMyValdaroGofile);
			}
		}

		#endregion

		#region Video_Controls

		private void ShowVideoPrep(object sender, RoutedEventArgs e)
		{
			if (this.CueCatalog.SelectedItem != null)
			{
				// The first Movie cue of the selected playlist is opened in VideoPrep; a playlist
				// without one opens nothing.
				foreach (Valdaro.CuesNew.ICue c in (this.CueCatalog.SelectedItem as Valdaro.CuesNew.ICuelist).Collection)
				{
					if (c.CueType == Valdaro.CuesNew.CueType.Movie)
					{
						VideoPrep.Launch(c as Valdaro.CuesNew.GRCue);
						return;
					}
				}
			}
		}

		private void OnVideoFrameBackward(object sender, RoutedEventArgs e)
		{
			// Playback is paused before stepping one unit back, and the forward handler below does
			// the same going forward.
			thisCatalog.MainOutput.Playing = false;
			thisCatalog.MainOutput.Jump(-1);
		}

		private void OnVideoFrameForward(object sender, RoutedEventArgs e)
		{
			thisCatalog.MainOutput.Playing = false;
			thisCatalog.MainOutput.Jump(1);
		}

		#endregion

		#region Command Handlers #3

        private void NavigateBackwardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The Execute handlers use the main output directly; the matching CanExecute handlers
            // catch failures instead.
            Valdaro.CuesNew.IMainOutput mo = thisCatalog.MainOutput as Valdaro.CuesNew.IMainOutput;
            mo.NavigateBackward();
        }

        private void NavigateBackwardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Before SetupCatalog and SetupOutput have run, this dereference throws, and the catch
            // reports the command as disabled.
            try
            {
                Valdaro.CuesNew.IMainOutput mo = thisCatalog.MainOutput as Valdaro.CuesNew.IMainOutput;
                e.CanExecute = mo.CanNavigateBack;
            }
            catch (Exception)
            {
                e.CanExecute = false;
            }
        }

        private void NavigateForwardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Valdaro.CuesNew.IMainOutput mo = thisCatalog.MainOutput as Valdaro.CuesNew.IMainOutput;
            mo.NavigateForward();
        }

        private void NavigateForwardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                Valdaro.CuesNew.IMainOutput mo = thisCatalog.MainOutput as Valdaro.CuesNew.IMainOutput;
                e.CanExecute = mo.CanNavigateForward;
            }
            catch (Exception)
            {
                e.CanExecute = false;
            }
        }

        private void NavigateToNewURL()
        {
            Valdaro.CuesNew.IMainOutput mo = thisCatalog.MainOutput as Valdaro.CuesNew.IMainOutput;

            if (RegexTester.IsValidURI(mo.CurrentURL))
                mo.Navigate(mo.CurrentURL);
            else if (RegexTester.IsValidURI("http://" + mo.CurrentURL))
                mo.Navigate("http://" + mo.CurrentURL);
        }

        private bool IsCurrentURLValid()
        {
            Valdaro.CuesNew.IMainOutput mo = thisCatalog.MainOutput as Valdaro.CuesNew.IMainOutput;
            return (RegexTester.IsValidURI(mo.CurrentURL) || RegexTester.IsValidURI("http://"+mo.CurrentURL));
        }

        private void NavigateExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            NavigateToNewURL();
        }

        private void NavigateCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Viewers cannot navigate to typed addresses.
                e.CanExecute = !IsViewer && IsCurrentURLValid();
            }
            catch (Exception)
            {
                e.CanExecute = false;
            }
        }

        private void WebLocation_KeyDown(object sender, KeyEventArgs e)
        {
            // Return in the location box navigates only when the address is valid; otherwise the
            // key is left unhandled.
            if (e.Key == Key.Return)
            {
                if (IsCurrentURLValid())
                {
                    NavigateToNewURL();
                    e.Handled = true;
                }
            }
        }

        private void WebRefreshExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Valdaro.CuesNew.IMainOutput mo = thisCatalog.MainOutput as Valdaro.CuesNew.IMainOutput;
            mo.Refresh();
        }

        private void WebRefreshCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                Valdaro.CuesNew.IMainOutput mo = thisCatalog.MainOutput as Valdaro.CuesNew.IMainOutput;
                e.CanExecute = mo.CanRefresh;
            }
            catch (Exception)
            {
                e.CanExecute = false;
            }
        }

        private void WebSaveFavoriteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Appends the last navigated page as a URL cue to the playlist shown in the panel;
            // nothing happens for viewers or when no playlist is shown.
            if (!IsViewer)
            {
                Valdaro.CuesNew.IMainOutput cuelist = thisCatalog.MainOutput as Valdaro.CuesNew.IMainOutput;
                Valdaro.CuesNew.ICuelist pp = this.CueListPanel.DataContext as Valdaro.CuesNew.ICuelist;
                if (pp != null)
                {
                    pp.AppendURLCue(cuelist.LastNavigatedURL);
                }
            }
        }

        private void WebSaveFavoriteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                Valdaro.CuesNew.IMainOutput mo = thisCatalog.MainOutput as Valdaro.CuesNew.IMainOutput;
                // Needs a non-viewer, a shown playlist and a last navigated URL that passes the
                // URI check.
                e.CanExecute = !IsViewer && this.CueListPanel.DataContext != null && RegexTester.IsValidURI(mo.LastNavigatedURL);
            }
            catch (Exception)
            {
                e.CanExecute = false;
            }
        }

        #endregion

        #region Store Interaction

        private LicenseInformationBase _LicenseInfo;
        /// <summary>
        /// Setting new license information re-checks the selected branding. If the new license
        /// still lists that name, Branding is announced again; otherwise BrandingName is cleared,
        /// which raises its own change notifications.
        /// </summary>
        public LicenseInformationBase LicenseInfo
        {
            get { return _LicenseInfo; }
            set { _LicenseInfo = value;
            OnPropertyChanged("LicenseInfo");
            if (!String.IsNullOrEmpty(BrandingName))
            {
                foreach (Branding b in LicenseInfo.Brandings)
                {
                    if (b.Name == BrandingName)
                    {
                        OnPropertyChanged("Branding");
                        return;
                    }
                }
                BrandingName = null;
            }
            }
        }

        void ProcessLicenseInfo()
        {
            // Loading on Dispatcher thread allows other messages to be proccessed before this one
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)(d => { ProcessLicenseInfoBase(); }), null);
        }

        void ProcessLicenseInfoBase()
        {
            if (!_LicenseManager.LicenseError)
            {
                // The product names are joined without spaces and separated by commas, and the
                // result is used both as the resource set name and as the look-and-feel setting.
                // For example, products "Valdaro Pro" and "Cloud" give "ValdaroPro,Cloud". With
                // no products the joined string is empty.
                LicenseInfo = _LicenseManager.LicenseInformation as LicenseInformationBase;
                StringBuilder names = new StringBuilder();
                foreach (Product p in LicenseInfo.Products)
                {
                    if (names.Length > 0)
                        names.Append(",");
                    names.Append(p.Name.Replace(" ", ""));
                }
                // The joined product names select both the resource set and the stored
                // look-and-feel.
                ObjectFactory.AppResources.LoadResources(names.ToString());
                ObjectFactory.LocalConfigurationStore().LookAndFeel = names.ToString();

                // When the license asks for it, the register prompt is shown and told whether
                // registration is required.
                if (LicenseInfo.IsRegisterPromptNeeded)
                    BuyRegister.Register(LicenseInfo.IsRegisterRequired);
            }
        }

        /// <summary>
        /// The style buttons load a resource set directly and do not change the stored LookAndFeel.
        /// </summary>
        void ValdaroStandardStyle_Click(object sender, RoutedEventArgs e)
        {
            ObjectFactory.AppResources.LoadResources("Valdaro");
        }

        void ValdaroProStyle_Click(object sender, RoutedEventArgs e)
        {
            ObjectFactory.AppResources.LoadResources("ValdaroPro");
        }

        void CloudStyle_Click(object sender, RoutedEventArgs e)
        {
            ObjectFactory.AppResources.LoadResources("Cloud");
        }

        private string _BrandingName;
        /// <summary>
        /// The equality check avoids notifications when nothing changes. Because
        /// BrandingNameNotNull and Branding are computed from this name, all three notifications
        /// are raised.
        /// </summary>
        public string BrandingName
        {
            get { return _BrandingName; }
            set
            {
                if (_BrandingName == value)
                    return;
                _BrandingName = value;
                OnPropertyChanged("BrandingName");
                OnPropertyChanged("BrandingNameNotNull");
                OnPropertyChanged("Branding");
            }
        }

        public bool BrandingNameNotNull
        {
            get { return !String.IsNullOrEmpty(BrandingName); }
        }

        internal void CustomBrandingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter is cast directly, so a parameter that is not a string throws
            // InvalidCastException.
            BrandingName = (string)e.Parameter;
        }

		private void CustomBranding_SetNull (object sender, RoutedEventArgs e)
		{
			BrandingName = null;
		}

        private Branding _Branding;
        /// <summary>
        /// Looked up on every read; null when there is no license information, no name or no
        /// matching branding. With duplicate names the first match wins.
        /// </summary>
        public Branding Branding
        {
            get
            {
                if (LicenseInfo == null || String.IsNullOrEmpty(BrandingName))
                    return null;
                foreach (Branding b in LicenseInfo.Brandings)
                {
                    if (b.Name == BrandingName)
                        return b;
                }
                return null;
            }
        }

        #endregion

        #region INPC

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for this window's own properties, such as LicenseInfo and the
        /// branding properties.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IHookedWindow Methods

		/// <summary>
		/// Removes the current DisplayHost from DisplayPane and returns it, putting PreviewPane or
		/// nothing in its place. If the pane holds something that is not a DisplayHost, null is
		/// returned but the pane is still replaced.
		/// </summary>
		public Valdaro.Output.DisplayHost UnhookChild(bool showPreview)
		{
			DisplayHost child = DisplayPane.Child as DisplayHost;
			if (showPreview)
				DisplayPane.Child = PreviewPane;
			else
				DisplayPane.Child = null;

			return child;
		}

        public void HookChild(DisplayHost newChild)
        {
            // Places the given host back into DisplayPane, replacing whatever UnhookChild left
            // there.
            DisplayPane.Child = newChild;
        }

        #endregion
	}
}
