/*
 * Keeps a second window laid over the stage window, following the stage's position, size and
 * visibility and closing when it closes. It also holds keyboard focus, forwarding keys and mode
 * commands to the main window. While interaction is disabled, the cover paints an opaque brush and
 * pulls focus back whenever focus goes anywhere outside the main window or the windows it owns.
 * When the main window allows click-to-unlock, a mouse press enables interaction. The control area
 * follows the configurator's NoControlArea feature and is re-applied on every FeaturesChanged. The
 * cursor shows a wait state from the start of a display transition until the now-showing change.
 */
using System;
using System.Windows;
using Valdaro.Interfaces;
using Valdaro.Utils;
using Valdaro.ApplicationFramework;
using System.Windows.Threading;
using Valdaro.CuesNew;
using System.Windows.Input;

namespace Valdaro
{
    public partial class CoverStageWindow : System.Windows.Window
    {
        StageWindow stage;
        /// <summary>
        /// Outcome of a focus attempt: GrabFocus returns Success, Failure or a NotAttempted reason,
        /// and the lost-focus handler picks the main-window case itself.
        /// </summary>
        private enum FocusResult { Success, Failure, NotAttempted_MainWindowHasFocus, NotAttempted_NotVisible, NotAttempted_InteractionEnabled }
        /// <summary>
        /// Holds the value last passed to SetInteractiveMode; while false the cover keeps focus and
        /// a mouse press may unlock.
        /// </summary>
        private bool isInteractionEnabled = false;

        public CoverStageWindow(StageWindow stage)
        {
            InitializeComponent();
            this.stage = stage;
            // Any move or resize of the stage, or a height change of its top row, re-runs
            // SizeToStage so the cover stays aligned below that row.
            stage.SizeChanged += (sender, e) => SizeToStage();
            stage.LocationChanged += (sender, e) => SizeToStage();
            stage.TopRow.SizeChanged += (sender, e) => SizeToStage();
            stage.Closed += new EventHandler(stage_Closed);
            stage.Loaded += new RoutedEventHandler(stage_Loaded);
            // The sender check guards only the Visibility copy; GrabFocus runs on every visibility
            // change and does nothing unless this window is visible.
            stage.IsVisibleChanged += (sender, e) => { if (sender is StageWindow) Visibility = stage.Visibility; GrabFocus(); };
            LostKeyboardFocus += new KeyboardFocusChangedEventHandler(CoverStageWindow_LostKeyboardFocus);
            // A now-showing change in the main window is another point where focus is pulled back
            // to the cover.
            MainWindow.NowShowingChanged += (sender, e) => GrabFocus();
            Loaded += new RoutedEventHandler(CoverStageWindow_Loaded);
            PreviewKeyDown += new KeyEventHandler(CoverStageWindow_PreviewKeyDown);
            // Wired to MouseDown, so any button press reaches the unlock handler, not only a
            // double click.
            MouseDown += new MouseButtonEventHandler(CoverStageWindow_MouseDoubleClick);

            // Mode commands raised while the cover has focus are forwarded to the main window's
            // handlers, so they still run and report the same enabled state.
            CommandBindings.Add(new CommandBinding(ValdaroCommands.SoloModeCmd, SoloModeExecuted,SoloModeCanExecute));
            CommandBindings.Add(new CommandBinding(ValdaroCommands.DualDisplayModeCmd, DualDisplayModeExecuted, DualDisplayModeCanExecute));
            CommandBindings.Add(new CommandBinding(ValdaroCommands.PrepModeCmd, PrepModeExecuted,PrepModeCanExecute));

            SystemMessages = ObjectFactory.SystemMessages();
            _Configurator = ObjectFactory.SystemConfigurator();

        }

        #region SystemMessages and Plugins Configurator Communications and Feature Control

        ISystemMessages SystemMessages; 
        ISystemConfigurator _Configurator;

        void _Configurator_FeaturesChanged(object sender, EventArgs e)
        {
            // Runs ProcessFeatures through this window's dispatcher at Background priority, so the
            // UI changes happen on the window's thread whichever thread raised FeaturesChanged.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action<object>)delegate(object d) { ProcessFeatures(); }, null);
        }

        private void ProcessFeatures()
        {
            // With NoControlArea the controls stay fully shown and the show trigger is hidden;
            // emptying the exit trigger stops the fade storyboard from playing when the mouse
            // leaves.
            if (_Configurator.HasFeature(ConfigurationFeatures.NoControlArea))
            {
                Controls.Opacity = 1.0;
                Controls.Visibility = Visibility.Visible;
                ShowTriggerArea.Visibility = Visibility.Collapsed;
                ControlExitTrigger.Actions.Clear();
            }
            else
            {
                Controls.Opacity = 0.0;
                Controls.Visibility = Visibility.Collapsed; 
                ShowTriggerArea.Visibility = Visibility.Visible;
                // Cleared before adding, so repeated feature changes leave exactly one
                // BeginStoryboard on the exit trigger.
                ControlExitTrigger.Actions.Clear();
                ControlExitTrigger.Actions.Add(new System.Windows.Media.Animation.BeginStoryboard() { Storyboard = (System.Windows.Media.Animation.Storyboard)( Resources["OnMouseExit1"] )});
            }
        }
        #endregion

        #region Size Control

        void stage_Loaded(object sender, RoutedEventArgs e)
        {
            // With the stage as owner, WPF keeps this window above the stage and closes it along
            // with the stage.
            Owner = stage;
            InvalidateVisual();
            LayoutRoot.UpdateLayout();
            SetupTransitionMonitoring();
        }

        void stage_Closed(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets the wait cursor when a display transition starts and clears it on the now-showing
        /// change; both updates go through this window's dispatcher.
        /// </summary>
        private void SetupTransitionMonitoring()
        {
            SystemMessages.OnDisplayTransitionStarting += delegate(uint cueID, uint playlistID)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action<object>)delegate(object d)
                {
                    Cursor = Cursors.Wait;
                }, null);
            };
            SystemMessages.OnNowShowingChanged += delegate(uint cueID, uint playlistID)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action<object>)delegate(object d)
                {
                    Cursor = null;
                }, null);
            };
        }

        private void SizeToStage()
        {
                // Adds 0.999 and truncates, then adds one pixel: a top row of 30.2 gives 31 + 1 =
                // 32, an exact 30.0 gives 30 + 1 = 31. The cover starts that far below the stage
                // top and is shorter by the same amount, leaving the top row uncovered.
                int truncTopOffset = (int)System.Math.Truncate(stage.TopRow.ActualHeight + 0.999) +1;
        
                Left = stage.Left;
                Top = stage.Top + truncTopOffset;
                Width = stage.Width;
                Height = stage.Height - truncTopOffset;
        }
        #endregion

        #region Control building

        void CoverStageWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys go through the main window's handler, so its shortcuts keep working while the
            // cover holds focus.
            MainWindow.Window_PreviewKeyDown(sender, e);
        }

        void CoverStageWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Acts only while interaction is disabled and the main window allows click-to-unlock,
            // and enables interaction on the shared DisplayController rather than on this window.
            if ((!isInteractionEnabled) && (MainWindow.ClickToUnlock))
            {
                MainWindow.DisplayController.IsInteractionEnabled = true;
                Point p = e.GetPosition(CoverArea);
                // Centres UnlockOverlay on the press point: a click at (400,300) with a 100 by 60
                // overlay gives a left margin of 350 and a top margin of 270.
                Thickness m = new Thickness(p.X - (UnlockOverlay.ActualWidth / 2), p.Y - (UnlockOverlay.ActualHeight / 2), 0, 0);
                UnlockOverlay.Margin = m;
                System.Windows.Media.Animation.Storyboard s = Resources["OnUnlock"] as System.Windows.Media.Animation.Storyboard;
                s.Begin(this);
            }
        }

        private void SetControlsVisible(object sender, EventArgs e)
        {
            Controls.Visibility = Visibility.Visible;
        }

        private void SetControlsInvisible(object sender, EventArgs e)
        {
            Controls.Visibility = Visibility.Collapsed;
        }

        #endregion

        public Window1 MainWindow
        {
            get { return stage.MainWindow; }
        }

        #region Command Handling

        /// <summary>
        /// Each handler passes its arguments unchanged to the main window's method of the same
        /// name.
        /// </summary>
        private void SoloModeExecuted(object sender, ExecutedRoutedEventArgs e) { MainWindow.SoloModeExecuted(sender, e); }
        private void SoloModeCanExecute(object sender, CanExecuteRoutedEventArgs e) { MainWindow.SoloModeCanExecute(sender, e); }

        private void DualDisplayModeExecuted(object sender, ExecutedRoutedEventArgs e) { MainWindow.DualDisplayModeExecuted(sender, e); }
        private void DualDisplayModeCanExecute(object sender, CanExecuteRoutedEventArgs e) { MainWindow.DualDisplayModeCanExecute(sender, e); }

        private void PrepModeExecuted(object sender, ExecutedRoutedEventArgs e) { MainWindow.PrepModeExecuted(sender, e); }
        private void PrepModeCanExecute(object sender, CanExecuteRoutedEventArgs e) { MainWindow.PrepModeCanExecute(sender, e); }
        #endregion

        private void CoverStageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;

            // The current-cue border and the interaction toggle bind to the main window's
            // DisplayController, while the rest of the window binds to itself.
            CurrentCueBorder.DataContext = MainWindow.DisplayController;
            InteractionEnabledButton.DataContext = MainWindow.DisplayController;

            // Previous and next are routed to the cue list view and Blank to the main window, so
            // those commands execute there rather than on the focused cover.
            FirePreviousButton.CommandTarget = MainWindow.CueListView;
            FireNextButton.CommandTarget = MainWindow.CueListView;
            BlankButton.CommandTarget = MainWindow;

            // The subscription is made at load and the current feature state is applied once
            // straight away.
            _Configurator.FeaturesChanged += new EventHandler(_Configurator_FeaturesChanged);
            ProcessFeatures(); //In case we start up with them already set.
            GrabFocus();
        }

        private FocusResult GrabFocus()
        {
            if (Visibility == Visibility.Visible)
            {
                if (!isInteractionEnabled)
                {
                    // Activate brings the window forward before Focus, and a false from Focus is
                    // reported as Failure.
                    Activate();
                    return Focus() ? FocusResult.Success : FocusResult.Failure;
                }
                else
                    return FocusResult.NotAttempted_InteractionEnabled;
            }
            else
                return FocusResult.NotAttempted_NotVisible;
        }

        /// <summary>
        /// Enabling clears the cover brush so the stage shows through; disabling restores the
        /// OpaqueCover brush and takes focus back.
        /// </summary>
        public void SetInteractiveMode(bool isEnabled)
        {
            isInteractionEnabled = isEnabled;

            if (isEnabled)
            {
                CoverArea.Background = null;
            }
            else
            {
                CoverArea.Background = Resources["OpaqueCover"] as System.Windows.Media.SolidColorBrush;
                GrabFocus();
            }
        }


        void CoverStageWindow_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            FocusResult r;
            Window gainedFocus = GetContainingWindow(e.NewFocus as FrameworkElement);
            // Focus moving to the main window or a window it owns is left alone. Any other
            // destination makes the cover retake focus, including no window or a target that is
            // not a FrameworkElement.
            if ((gainedFocus != null) && ((gainedFocus == MainWindow) || (gainedFocus.Owner == MainWindow)))
                r = FocusResult.NotAttempted_MainWindowHasFocus;
            else
                r = GrabFocus();
        }

        /// <summary>
        /// Returns null for a null element, which also covers focus targets that the caller's cast
        /// turned into null.
        /// </summary>
        private Window GetContainingWindow(FrameworkElement elt)
        {
            if (elt == null) 
                    return null;
            return Window.GetWindow(elt);
        }
    }
}
