/*
 * Preview output used to prepare cues. It opens and closes a cue, plays it, and sets volume,
 * position, loop, mark-in, mark-out and thumbnail through Proxy. Mark and thumbnail values come
 * back on each update and are republished as dependency properties. Their change callbacks raise
 * BoundsChanged and ThumbpathChanged, so listeners hear only about values that actually changed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

using Valdaro;
using Valdaro.Interfaces;
using Valdaro.DTO;
using Valdaro.ApplicationFramework;
using Valdaro.CuesNew;

namespace Valdaro.Output
{
	//
	// this class represents an separate instance of video
	// (and ancillary graphics) -- a preview window.
	//
	public class VideoPrepOutput:AudioVideo, IVideoPrepOutput
	{
		/// <summary>
		/// All three default to 0 and are set only from updates, through private setters.
		/// </summary>
		public static readonly DependencyProperty MarkInProperty;
		public static readonly DependencyProperty MarkOutProperty;
		public static readonly DependencyProperty ThumbLocProperty;

		static VideoPrepOutput()
		{
			MarkInProperty = DependencyProperty.Register("MarkIn", typeof(int), typeof(VideoPrepOutput),
				new PropertyMetadata(0, new PropertyChangedCallback(OnMarkInChanged)));
			MarkOutProperty = DependencyProperty.Register("MarkOut", typeof(int), typeof(VideoPrepOutput),
				new PropertyMetadata(0, new PropertyChangedCallback(OnMarkOutChanged)));
			ThumbLocProperty = DependencyProperty.Register("ThumbLoc", typeof(int), typeof(VideoPrepOutput),
				new PropertyMetadata(0, new PropertyChangedCallback(OnThumbLocChanged)));
		}

		public VideoPrepOutput(ISystemMessages msgs)
			: base(msgs)
		{
		}

		protected override void implUpdateInfo(OutputDTO oDTO, bool setAll)
		{
			base.implUpdateInfo(oDTO, setAll);

			// The marks are assigned one at a time, so a change to both raises BoundsChanged
			// twice. With marks 10 and 50 and a DTO carrying 20 and 60, listeners see (20, 50) and
			// then (20, 60).
			MarkIn = oDTO.MarkIn;
			MarkOut = oDTO.MarkOut;
			ThumbLoc = oDTO.ThumbLoc;
		}



		protected override bool UseMediaScope
		{
			get
			{
				// prep output always uses mediascope
				return (true);
			}
		}

		protected override OutputDeviceType OutputType()
		{
			return (OutputDeviceType.VideoPrep);
		}

		protected override bool CanPlay()
		{
			// prep output always forces cue open
			return (true);
		}

		public void Show(IntPtr hWnd)
		{
			Proxy.Show(hWnd);
		}

		public event ThumbpathChangedHandler ThumbpathChanged;

		private void OnThumbpathChanged()
		{
			if (ThumbpathChanged != null)
			{
				ThumbpathChanged(ThumbLoc);
			}
		}

		public event BoundsChangedHandler BoundsChanged;

		/// <summary>
		/// Both marks are passed at their current values, so listeners get the pair even when only
		/// one of them changed.
		/// </summary>
		private void OnBoundsChanged()
		{
			if (BoundsChanged != null)
			{
				BoundsChanged(MarkIn, MarkOut);
			}
		}

		public int MarkIn
		{
			get { return ((int)GetValue(MarkInProperty)); }
			private set { SetValue(MarkInProperty, value); }
		}

		static void OnMarkInChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as VideoPrepOutput).OnBoundsChanged();
		}

		public int MarkOut
		{
			get { return ((int)GetValue(MarkOutProperty)); }
			private set { SetValue(MarkOutProperty, value); }
		}

		static void OnMarkOutChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as VideoPrepOutput).OnBoundsChanged();
		}

		public int ThumbLoc
		{
			get { return ((int)GetValue(ThumbLocProperty)); }
			private set { SetValue(ThumbLocProperty, value); }
		}

		static void OnThumbLocChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as VideoPrepOutput).OnThumbpathChanged();
		}





		public void SetVolume(int newVolume)
		{
			Proxy.SetVolume(newVolume);
		}

		/// <summary>
		/// forceMediaScope is passed on per call, independent of the UseMediaScope override.
		/// </summary>
		public void SetPosition(int newPosition, bool forceMediaScope)
		{
			Proxy.SetPosition(newPosition, forceMediaScope);
		}

		public void SetLoop(bool newLoopValue)
		{
			Proxy.SetLoop(newLoopValue);
		}

		/// <summary>
		/// Returns the proxy's result unchanged; MarkIn itself is not touched here and changes only
		/// when an update reports it.
		/// </summary>
		public int SetMarkIn(bool clear)
		{
			return (Proxy.SetMarkIn(clear));
		}

		public int SetMarkOut(bool clear)
		{
			return (Proxy.SetMarkOut(clear));
		}

		public string GetThumbpath()
		{
			return (Proxy.GetThumbpath());
		}

		public string GetThumbpath(int thumbLoc)
		{
			return (Proxy.GetThumbpath(thumbLoc));
		}

		/// <summary>
		/// As with the marks, ThumbLoc is not updated by this call, only by a later implUpdateInfo.
		/// </summary>
		public int SetThumbnail()
		{
			return (Proxy.SetThumbnail());
		}

		public void OpenCue(UInt32 CueID, UInt32 PlaylistID)
		{
			Proxy.OpenCue(CueID, PlaylistID);
		}

		public void CloseCue(bool commit)
		{
			Proxy.CloseCue(commit);
		}

		public void Preview()
		{
			Proxy.Play(false);	// event if already playing...send again..
		}
	}
}
