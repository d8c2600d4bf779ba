/*
 * Tracks which display mode the presentation stage is in and moves the stage between the main
 * window and a separate stage window in a two-step handshake over ISystemMessages. Setting Mode
 * only announces the request through SendPrepareForStageMove. The move itself happens when the
 * message system raises OnStageMoveReady: the display host is re-parented, the stage window is
 * shown or hidden, the configurator is updated, and SendStageMoveComplete is sent back. Dissolve
 * and SuppressPreview are written through to the IDisplayConfiguration and echoed on
 * PropertyChanged, while IsInteractionEnabled goes to the stage window. MainWindow and StageWindow
 * must be assigned before any mode or interaction change reaches the windows.
 */
using System;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows;
using System.ComponentModel;

using Valdaro;
using Valdaro.Interfaces;
using Valdaro.ApplicationFramework;
using Valdaro.Utils;


namespace Valdaro.Output
{
	/// <summary>
	/// The Is...Valid members report whether a mode can be used with the screens currently
	/// attached.
	/// </summary>
	public interface IDisplay
	{
		Interfaces.DisplayMode Mode { get; set; }
		bool IsModeValid(Interfaces.DisplayMode aMode);
		bool IsPrepModeValid { get; }
		bool IsDualModeValid { get; }
		bool IsSoloModeValid { get; }

		bool Dissolve { get; set; }

		bool SuppressPreview { get; set; }

		bool IsInteractionEnabled { get; set; }
	}

	public class Display : DependencyObject, IDisplay, IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// Uses the configurator from ObjectFactory; the two-argument form lets a different
		/// IDisplayConfiguration be supplied.
		/// </summary>
		public Display(ISystemMessages messages)
			: this(messages, ObjectFactory.DisplayConfigurator())
		{
		}

		public Display(ISystemMessages messages, IDisplayConfiguration displayconf)
		{
			msgs = messages;

			displayConfigurator = displayconf;
			// The subscription keeps this object reachable from msgs until Dispose removes it;
			// unsubscribing with a new delegate works because delegate equality compares target
			// and method.
			msgs.OnStageMoveReady += new StageMoveReadyEventHandler(msgs_OnStageMoveReady);

		}

		public void Dispose()
		{
			msgs.OnStageMoveReady -= new StageMoveReadyEventHandler(msgs_OnStageMoveReady);

		}

		private ISystemMessages msgs;

		private IDisplayConfiguration displayConfigurator;

		/// <summary>
		/// Second half of a mode change. The move and the configurator update run only when the
		/// mode differs from the last committed one, but completion is reported in every case, so a
		/// requester waiting on SendStageMoveComplete is answered even when nothing moved.
		/// </summary>
		private void msgs_OnStageMoveReady(Interfaces.DisplayMode newMode)
		{
			Interfaces.DisplayMode oldMode = lastCommittedDisplayMode;

			if (oldMode != newMode)
			{
				// this is the actual move: hide the old window, show the new one
				// cut cord to old display host, hook new display host
				SetStageVisible(oldMode, newMode);

				// remember the mode we're actually in
				lastCommittedDisplayMode = newMode;

				// The configurator is told only after the windows have been switched, so it holds
				// the mode actually shown.
				displayConfigurator.Mode = newMode;
			}

			msgs.SendStageMoveComplete(newMode);
		}

		static Display()
		{
			// Defaults are Prep for Mode and false for the three flags. WPF calls a changed
			// callback only when the value actually changes, so these defaults are never pushed to
			// the configurator or the stage window.
			ModeProperty = DependencyProperty.Register("Mode", typeof(Interfaces.DisplayMode), typeof(Display),
				new PropertyMetadata(Interfaces.DisplayMode.Prep, new PropertyChangedCallback(OnModeChanged)));
			DissolveProperty = DependencyProperty.Register("Dissolve", typeof(bool), typeof(Display),
				new PropertyMetadata(false, new PropertyChangedCallback(OnDissolveChanged)));
			SuppressPreviewProperty = DependencyProperty.Register("SuppressPreview", typeof(bool), typeof(Display),
				new PropertyMetadata(false, new PropertyChangedCallback(OnSuppressPreviewChanged)));
			IsInteractionEnabledProperty = DependencyProperty.Register("IsInteractionEnabled", typeof(bool), typeof(Display),
				new PropertyMetadata(false, new PropertyChangedCallback(OnInteractionChanged)));
		}




		public static readonly DependencyProperty ModeProperty;

		/// <summary>
		/// The mode actually shown, updated only in msgs_OnStageMoveReady; it can lag behind Mode
		/// while a move is pending.
		/// </summary>
		private Interfaces.DisplayMode lastCommittedDisplayMode;

		// Getter and setter for display mode
		public Interfaces.DisplayMode Mode
		{
			get { return ((Interfaces.DisplayMode)GetValue(ModeProperty)); }
			set { SetValue(ModeProperty, value); }
		}

		static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as Display).OnLocalModeChanged(e);
		}

		/// <summary>
		/// Moves nothing itself; it only asks the message system to prepare, and the move follows
		/// when OnStageMoveReady arrives. Setting Mode to its current value sends nothing, because
		/// the callback does not fire.
		/// </summary>
		void OnLocalModeChanged(DependencyPropertyChangedEventArgs e)
		{
			msgs.SendPrepareForStageMove((Interfaces.DisplayMode)e.NewValue);
		}




		public bool IsModeValid(Interfaces.DisplayMode aMode)
		{
			// Only DualScreen depends on hardware and needs more than one screen. With
			// ScreenInfo.Count equal to 1, IsDualModeValid is false while Prep and FullScreen stay
			// true.
			return ((aMode != Interfaces.DisplayMode.DualScreen) || (ScreenInfo.Count > 1));
		}

		public bool IsPrepModeValid
		{
			get { return IsModeValid(Interfaces.DisplayMode.Prep); }
		}

		public bool IsDualModeValid
		{
			get { return IsModeValid(Interfaces.DisplayMode.DualScreen); }
		}

		public bool IsSoloModeValid
		{
			get { return IsModeValid(Interfaces.DisplayMode.FullScreen); }
		}




		public static readonly DependencyProperty DissolveProperty;
		public bool Dissolve
		{
			get { return ((bool)GetValue(DissolveProperty)); }
			set { SetValue(DissolveProperty, value); }
		}

		static void OnDissolveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as Display).PutDissolveSetting((bool)e.NewValue);
		}

		/// <summary>
		/// The configurator is written before PropertyChanged is raised, so a handler that reads
		/// the configurator already sees the new value.
		/// </summary>
		public void PutDissolveSetting(bool newValue)
		{
			displayConfigurator.Dissolve = newValue;
			OnMyPropertyChanged("Dissolve");
		}




		public static readonly DependencyProperty SuppressPreviewProperty;
		public bool SuppressPreview
		{
			get { return ((bool)GetValue(SuppressPreviewProperty)); }
			set { SetValue(SuppressPreviewProperty, value); }
		}

		static void OnSuppressPreviewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as Display).PutSuppressPreviewSetting((bool)e.NewValue);
		}

		public void PutSuppressPreviewSetting(bool newValue)
		{
			displayConfigurator.SuppressPreview = newValue;
			OnMyPropertyChanged("SuppressPreview");
		}


		private Window stageWindow;
		public Window StageWindow
		{
			get { return stageWindow; }
			set { stageWindow = value; }
		}

		private Window mainWindow;
		public Window MainWindow
		{
			get { return mainWindow; }
			set { mainWindow = value; }
		}

		/// <summary>
		/// Prep is hosted by the main window, and FullScreen and DualScreen both use the stage
		/// window. The result is null when the window does not implement IHookedWindow.
		/// </summary>
		private IHookedWindow FindHookedWindow(Interfaces.DisplayMode mode)
		{
			if (mode == Interfaces.DisplayMode.Prep)
			{
				return (mainWindow as IHookedWindow);
			}

			return (stageWindow as IHookedWindow);
		}

		/// <summary>
		/// The display host is re-parented only when the host window changes. Prep to FullScreen
		/// moves it from the main window to the stage window, while FullScreen to DualScreen keeps
		/// it in the stage window and only repositions that window. oldHost is dereferenced without
		/// a check, so both windows must be set and hooked first.
		/// </summary>
		private void SetStageVisible(Interfaces.DisplayMode oldMode, Interfaces.DisplayMode newMode)
		{
			IHookedWindow oldHost = FindHookedWindow(oldMode);
			IHookedWindow newHost = FindHookedWindow(newMode);

			if (!oldHost.Equals(newHost))
			{
				// The transition container is kept only when moving into DualScreen.
				bool keepTransitionContainer = (newMode == Interfaces.DisplayMode.DualScreen);
				// unhook it from old parent
				DisplayHost dispHost = oldHost.UnhookChild(keepTransitionContainer);
				newHost.HookChild(dispHost);
			}

			// now tell stage window to show, hide...or move...

			// hide windows as needed:
			if (stageWindow is IStageWindow)
			{
				IStageWindow sw = stageWindow as IStageWindow;
				if (newMode == Interfaces.DisplayMode.Prep)
				{
					sw.MakeInactive();
					// Once the stage window is inactive, focus goes back to the main window.
					mainWindow.Activate();
				}
				else if (newMode == Interfaces.DisplayMode.FullScreen)
				{
					// FullScreen covers the screen the main window is on; DualScreen uses another
					// screen and leaves the main window visible.
					Rectangle bounds = (ScreenInfo.CurrentDisplayBoundsFor(MainWindow));
					sw.MakeActive(bounds);
				}
				else if (newMode == Interfaces.DisplayMode.DualScreen)
				{
					Rectangle bounds = (ScreenInfo.AlternateDisplayBoundsFor(MainWindow));
					sw.MakeActive(bounds);
				}
			}
		}

		public bool IsInteractionEnabled
		{
			get { return ((bool)GetValue(IsInteractionEnabledProperty)); }
			set { SetValue(IsInteractionEnabledProperty, value); }
		}

		static void OnInteractionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as Display).PutInteractionSetting((bool)e.NewValue);
		}

		/// <summary>
		/// The cast result is used unchecked, so StageWindow must implement IStageWindow before
		/// this property changes.
		/// </summary>
		private void PutInteractionSetting(bool newValue)
		{
			IStageWindow sw = stageWindow as IStageWindow;
			sw.SetInteractiveMode(newValue);
		}


		public static readonly DependencyProperty IsInteractionEnabledProperty;



		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Only Dissolve and SuppressPreview raise this event; changes to Mode and
		/// IsInteractionEnabled are not announced here.
		/// </summary>
		protected void OnMyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
