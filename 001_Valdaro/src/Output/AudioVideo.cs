/*
 * Mirrors a console output's playback state in dependency properties and sends local changes back
 * through Proxy. implUpdateInfo copies position, volume, the playing flag and the playlist and cue
 * IDs from the core. It remembers each pushed value, so the change callbacks can tell core updates
 * from local edits and do not echo core values back. A local edit of Position, Volume or Playing
 * calls Proxy, and playing starts only when CanPlay allows it.
 */
namespace Valdaro.Output {
    using System.Windows;
    using Valdaro.ApplicationFramework;
    using Valdaro.DTO;
    using Valdaro.Interfaces;
    using System.Diagnostics;
    using Valdaro.CuesNew;

    public abstract class AudioVideo : OutputBase, IOutput {

		public AudioVideo(ISystemMessages msgs)
			: base(msgs)
		{
		}
		
        #region Update information from core
        /// <summary>
        /// The low bit of Status is the playing flag, so status 3 gives true and status 2 gives
        /// false. StatusChanged fires only when the playlist or cue ID changed, never for position
        /// or volume.
        /// </summary>
        protected override void implUpdateInfo(OutputDTO oDTO, bool setAll) {

			UpdatePosition(oDTO.Position);
            UpdateVolume(oDTO.Volume);

			UpdatePlaying(((int)oDTO.Status & 1) > 0);
			uint oldPlaylistID = PlaylistID;
			uint oldCueID = CueID;

			PlaylistID = oDTO.PlaylistID;
			CueID = oDTO.CueID;

			if (oldPlaylistID != oDTO.PlaylistID || oldCueID != oDTO.CueID)
				OnStatusChanged(new System.EventArgs());
        }

		public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(int), typeof(OutputBase), new PropertyMetadata(0, new PropertyChangedCallback(OnPositionChanged)));
		public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(int), typeof(OutputBase), new PropertyMetadata(100, new PropertyChangedCallback(OnVolumeChanged)));
		public static readonly DependencyProperty PlayingProperty = DependencyProperty.Register("Playing", typeof(bool), typeof(OutputBase), new PropertyMetadata(false, new PropertyChangedCallback(OnPlayingChanged)));
		public static readonly DependencyProperty PlaylistIDProperty = DependencyProperty.Register("PlaylistID", typeof(uint), typeof(AudioVideo), new PropertyMetadata((uint)0));
		public static readonly DependencyProperty CueIDProperty = DependencyProperty.Register("CueID", typeof(uint), typeof(AudioVideo), new PropertyMetadata((uint)0));

        protected virtual bool UseMediaScope {
			get { return false; }
		}

		/// <summary>
		/// Holds the last value the core pushed. OnLocalPositionChanged skips Proxy when the new
		/// value equals it, so a core report of 40 is not sent back, while a local set to 55 is. A
		/// local set equal to the last core value is not sent either.
		/// </summary>
		private int _updatePositionValue = 0;
		private void UpdatePosition(int value) {
			_updatePositionValue = value;
			this.Position = value;
		}

		public int Position {
			get { return (int)GetValue(PositionProperty); }
			set { this.SetValue(PositionProperty, value); }
		}

		private void OnLocalPositionChanged(DependencyPropertyChangedEventArgs e) {
			Debug.Assert(e.Property.Name == "Position");
			int oldValue = (int)e.OldValue;
			int newValue = (int)e.NewValue;

			if (newValue != oldValue && newValue != _updatePositionValue) {
				Proxy.SetPosition(newValue, true);
			}
		}

		static private void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			(d as AudioVideo).OnLocalPositionChanged(e);
		}

		private int _updateVolumeValue = 0;
		private void UpdateVolume(int value) {
			_updateVolumeValue = value;
			this.Volume = value;
		}

		public int Volume {
			get { return (int)GetValue(VolumeProperty); }

			set {
				if ((int)GetValue(VolumeProperty) != value)
					SetValue(VolumeProperty, value);
			}
		}

		private void OnLocalVolumeChanged(DependencyPropertyChangedEventArgs e) {
			Debug.Assert(e.Property.Name == "Volume");
			int oldValue = (int)e.OldValue;
			int newValue = (int)e.NewValue;

			if (newValue != oldValue && newValue != _updateVolumeValue)
				Proxy.SetVolume(newValue);
		}

		static private void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			(d as AudioVideo).OnLocalVolumeChanged(e);
		}

		private bool _updatePlayingValue = false;
		private void UpdatePlaying(bool value) {
			_updatePlayingValue = value;
			Playing = value;
		}

		public bool Playing {
			get { return (bool)GetValue(PlayingProperty); }
			set { SetValue(PlayingProperty, value); }
		}

		/// <summary>
		/// A local true while CanPlay is false is reverted through UpdatePlaying(false), which
		/// enters this callback again with old true and new false. That second pass matches
		/// _updatePlayingValue, so Pause is not called, and PlayStatusChanged is raised on each
		/// pass.
		/// </summary>
		private void OnLocalPlayingChanged(DependencyPropertyChangedEventArgs e) {
			Debug.Assert(e.Property.Name == "Playing");
			bool oldValue = (bool)e.OldValue;
			bool newValue = (bool)e.NewValue;

			if (oldValue != newValue) {
				if (newValue != _updatePlayingValue) {
					if (newValue) {
						if (CanPlay()) {
							Play();
						}
						else {
							UpdatePlaying(false);
						}
					}
					else
						Pause();
				}
				OnPlayStatusChanged(new System.EventArgs());
			}
		}

		/// <summary>
		/// Both IDs must be non-zero; they stay at their default of 0 until the core reports them.
		/// </summary>
		protected virtual bool CanPlay() {
			return PlaylistID != 0 && CueID != 0;
		}

		static private void OnPlayingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			(d as AudioVideo).OnLocalPlayingChanged(e);
		}

		public uint PlaylistID {
			get { return (uint)GetValue(PlaylistIDProperty); }
			private set { this.SetValue(PlaylistIDProperty, value); }
		}

		public uint CueID {
			get { return (uint)GetValue(CueIDProperty); }
			private set { this.SetValue(CueIDProperty, value); }
		}
        #endregion

        #region Commands that get executed through the console proxy
        /// <summary>
        /// UseMediaScope is false in this class; subclasses can override it to change what Play and
        /// Jump pass to Proxy.
        /// </summary>
        public void Play()
        {
            Proxy.Play(UseMediaScope);
        }

        public void Pause()
        {
            Proxy.Pause();
        }

        public void Jump(int increment)
        {
            Proxy.Jump(increment, UseMediaScope);
        }
        #endregion

        public event System.EventHandler StatusChanged;

        protected void OnStatusChanged(System.EventArgs e) {

            if (StatusChanged != null)
                StatusChanged(this, e);
        }

        public event System.EventHandler PlayStatusChanged;

        protected void OnPlayStatusChanged(System.EventArgs e) {

            if (PlayStatusChanged != null)
                PlayStatusChanged(this, e);
        }
	}
}
