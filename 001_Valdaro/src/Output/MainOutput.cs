/*
 * Main output's view of the playback and browsing engine behind AudioVideo. Each status update
 * from the output refreshes position, loop state, navigation flags and the current URL, and the
 * public methods send commands back through Proxy. Values flow in through implUpdateInfo and out
 * through Proxy calls. LoopMode is the one property that goes both ways: any change to it,
 * including one made by an update, is forwarded with SetLoop.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using Valdaro;
using Valdaro.Interfaces;
using Valdaro.DTO;
using Valdaro.CuesNew;

namespace Valdaro.Output
{
	//
	// this class represents the primary instance of the output window.
	//
	public class MainOutput : AudioVideo, IMainOutput
	{
		/// <summary>
		/// Only LoopMode has a change callback; the navigation flags and CurrentURL are bindable
		/// state filled in by updates.
		/// </summary>
		public static readonly DependencyProperty LoopModeProperty;
		public static readonly DependencyProperty CanNavigateBackProperty;
		public static readonly DependencyProperty CanNavigateForwardProperty;
		public static readonly DependencyProperty CanRefreshBackProperty;
		public static readonly DependencyProperty CurrentURLProperty;

		static MainOutput()
		{
			LoopModeProperty = DependencyProperty.Register("LoopMode", typeof(bool), typeof(MainOutput),
				new PropertyMetadata(false, new PropertyChangedCallback(OnLoopModeChanged)));
			CanNavigateBackProperty = DependencyProperty.Register("CanNavigateBack", typeof(bool), typeof(MainOutput),
				new PropertyMetadata(false));
			CanNavigateForwardProperty = DependencyProperty.Register("CanNavigateForward", typeof(bool), typeof(MainOutput),
				new PropertyMetadata(false));
			CanRefreshBackProperty = DependencyProperty.Register("CanRefreshBack", typeof(bool), typeof(MainOutput),
				new PropertyMetadata(false));
			CurrentURLProperty = DependencyProperty.Register("CurrentURL", typeof(string), typeof(MainOutput),
				new PropertyMetadata(""));
		}

		public MainOutput(ISystemMessages msgs)
			: base(msgs)
		{
			// The base constructor's first update has already taken LoopMode from the output; false,
			// the registered default, is set only where no update did, so no SetLoop is sent.
			if (ReadLocalValue(LoopModeProperty) == DependencyProperty.UnsetValue)
				LoopMode = false;
		}

		protected override void implUpdateInfo(OutputDTO oDTO, bool setAll)
		{
			// Position is read before the base update so a change can be detected afterwards. For
			// example, 120 before and 150 in the DTO raises PositionChanged; equal values raise
			// nothing.
			int lastPosition = Position;

			base.implUpdateInfo(oDTO,setAll);

			if (lastPosition != oDTO.Position)
			{
				OnPositionChanged(new EventArgs());
			}

			// When the DTO's loop flag differs from LoopMode, the change callback sends SetLoop to
			// the output with the value it just reported.
			LoopMode = oDTO.LoopEnabled;
			// Each status bit is tested by masking; a non-zero result means the bit is set.
			CanNavigateBack = (oDTO.Status & OutputDeviceStatus.CanNavigateBack) > 0;
			CanNavigateForward = (oDTO.Status & OutputDeviceStatus.CanNavigateForward) > 0;

			// NavigationBegin takes precedence, so when it and NavigationDone are both set the URL
			// is taken and CanRefresh becomes true. With neither bit set, CurrentURL and
			// CanRefresh keep their values.
			if ((oDTO.Status & OutputDeviceStatus.NavigationBegin) > 0)
			{
				CurrentURL = (oDTO.CurrentURL);
				LastNavigatedURL = oDTO.CurrentURL;
				CanRefresh = true;
			}
			else
			{
				if ((oDTO.Status & OutputDeviceStatus.NavigationDone) > 0)
				{
					CanRefresh = false;
				}
			}

			// InvalidateRequerySuggested makes WPF re-evaluate CanExecute on commands, so controls
			// bound to commands pick up the new navigation flags.
			CommandManager.InvalidateRequerySuggested();	// update navigation buttons!
		}

		protected override OutputDeviceType OutputType()
		{
			return (OutputDeviceType.Main);
		}


		public bool LoopMode
		{
			get { return ((bool)GetValue(LoopModeProperty)); }
			set { SetValue(LoopModeProperty, value); }
		}

		private void OnLocalLoopModeChanged(DependencyPropertyChangedEventArgs e)
		{
			Proxy.SetLoop((bool)e.NewValue);
		}

		static void OnLoopModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d != null)
			{
				(d as MainOutput).OnLocalLoopModeChanged(e);
			}
		}

		public bool CanNavigateBack
		{
			get { return ((bool)GetValue(CanNavigateBackProperty)); }
			private set { SetValue(CanNavigateBackProperty, value); }
		}

		public bool CanNavigateForward
		{
			get { return ((bool)GetValue(CanNavigateForwardProperty)); }
			private set { SetValue(CanNavigateForwardProperty, value); }
		}

		public bool CanRefresh
		{
			get { return ((bool)GetValue(CanRefreshBackProperty)); }
			private set { SetValue(CanRefreshBackProperty, value); }
		}

		private string _updateCurrentURLValue;
		private void UpdateCurrentURL(string value)
		{
			_updateCurrentURLValue = value;
			CurrentURL = value;
		}

		public string CurrentURL
		{
			get { return ((string)GetValue(CurrentURLProperty)); }
			set { SetValue(CurrentURLProperty, value); }
		}


		/// <summary>
		/// A plain field rather than a dependency property: it is set together with CurrentURL on
		/// NavigationBegin but raises no change notification.
		/// </summary>
		private string _LastNavigatedURL = "";
		public string LastNavigatedURL
		{
			get { return _LastNavigatedURL; }
			set { _LastNavigatedURL = value; }
		}



		public void NavigateBackward()
		{
			Proxy.NavigateBackward();
		}

		public void NavigateForward()
		{
			Proxy.NavigateForward();
		}

		public void Navigate(string url)
		{
			Proxy.Navigate(url);
		}

		public void Refresh()
		{
			Proxy.Refresh();
		}

		/// <summary>
		/// Only sends the request to the output; Position is not changed locally here.
		/// </summary>
		public void SetPosition(int newPosition)
		{
			Proxy.SetPosition(newPosition);
		}



		public event EventHandler PositionChanged;

		protected void OnPositionChanged(EventArgs e)
		{
			if (PositionChanged != null)
			{
				PositionChanged(this, e);
			}
		}
	}
}
