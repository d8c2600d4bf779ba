/*
 * Edits a copy of a GRCue while a video-prep output plays it. Pending edits live in nullable
 * fields; while a field is null, its value comes from what the copy constructor took from the
 * original. Volume and loop changes are pushed to the IVideoPrepOutput, and marks and thumbnails
 * are requested from it. Its BoundsChanged and ThumbpathChanged events fill the pending fields and
 * set IsModified. SaveChanges and CancelChanges close the cue on the output with true or false and
 * stop forwarding the original's PropertyChanged; only CancelChanges discards the pending values.
 */
namespace Valdaro.CuesNew
{
	#region Using
	using System.Diagnostics.CodeAnalysis;
	using System.Windows;
	using System.Windows.Controls;
	using Valdaro.Interfaces;
	using Valdaro.Utils;
	using PptTools;
	using Valdaro.DTO;
	using System.ComponentModel;
	using System.Windows.Media;
	#endregion

	public class GRPrepCue : GRCue
	{
		/// <summary>
		/// Forwards every PropertyChanged of the original, so bindings on this copy also update
		/// when the original changes. The subscription keeps this copy reachable from the original
		/// until SaveChanges or CancelChanges removes it.
		/// </summary>
		public GRPrepCue(GRCue cue) :base(cue)
		{
			baseCue = cue;
			baseCue.PropertyChanged += new PropertyChangedEventHandler(baseCue_PropertyChanged);
		}

		void baseCue_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(e);
		}

		public void SaveChanges()
		{
			(VideoPrepOutput as IVideoPrepOutput).CloseCue(true);
			_isModified = false;
			// The edit ends here, so the original cue no longer forwards its changes to this copy.
			baseCue.PropertyChanged -= new PropertyChangedEventHandler(baseCue_PropertyChanged);
		}

		public void CancelChanges()
		{
			(VideoPrepOutput as IVideoPrepOutput).CloseCue(false);
			// The cancelled edits are dropped, so the copy reads through to the base values again.
			_MarkIn = _MarkOut = _Thumbloc = _Volume = null;
			_Loop = null;
			_thumbPath = null;
			_isModified = false;
			baseCue.PropertyChanged -= new PropertyChangedEventHandler(baseCue_PropertyChanged);
		}

		private GRCue baseCue;

		private bool _isModified = false;
		public bool IsModified
		{
			get { return _isModified; }
		}

		#region Mark In
		private int? _MarkIn;
		/// <summary>
		/// Overrides only the getter. The inherited setter still writes the copied field, which
		/// this getter hides once the output has reported bounds.
		/// </summary>
		public override int MarkIn
		{
			get { return (_MarkIn.HasValue ? _MarkIn.Value : base.MarkIn); }
		}

		/// <summary>
		/// Only sends the request; the pending marks change only in newOut_BoundsChanged.
		/// </summary>
		public void SetMarkIn()
		{
			(VideoPrepOutput as IVideoPrepOutput).SetMarkIn(false);
		}

		public void ClearMarkIn()
		{
			(VideoPrepOutput as IVideoPrepOutput).SetMarkIn(true);
		}
		#endregion

		#region Mark Out
		private int? _MarkOut;
		public override int MarkOut
		{
			get { return (_MarkOut.HasValue ? _MarkOut.Value : base.MarkOut); }
		}

		public void SetMarkOut()
		{
			(VideoPrepOutput as IVideoPrepOutput).SetMarkOut(false);
		}

		public void ClearMarkOut()
		{
			(VideoPrepOutput as IVideoPrepOutput).SetMarkOut(true);
		}
		#endregion

		private int? _Thumbloc;
		public override int Thumbloc
		{
			get { return (_Thumbloc.HasValue ? _Thumbloc.Value : base.Thumbloc); }
		}

		public void SetThumbnail()
		{
			(VideoPrepOutput as IVideoPrepOutput).SetThumbnail();
		}

		private int? _Volume;
		public override int Volume
		{
			get { return (_Volume.HasValue ? _Volume.Value : base.Volume); }
			// An assignment equal to the effective value returns early, so it neither reaches the
			// output nor marks the cue modified. No PropertyChanged is raised here.
			set {
				if ((_Volume.HasValue ? _Volume.Value : base.Volume) == value)
				{
					return;
				}
				_Volume = value;
				(VideoPrepOutput as IVideoPrepOutput).SetVolume(value);

				_isModified = true;
			}
		}

		private bool? _Loop;
		public override bool Loop
		{
			get { return (_Loop.HasValue ? _Loop.Value : base.Loop); }
			set {
				if ((_Loop.HasValue ? _Loop.Value : base.Loop) == value)
				{
					return;
				}
				_Loop = value;
				(VideoPrepOutput as IVideoPrepOutput).SetLoop(value);

				_isModified = true;
			}
		}

		private string _thumbPath = null;
		/// <summary>
		/// Asked from the output and cached until ThumbpathChanged or CancelChanges clears it. With
		/// a pending Thumbloc the path for that location is requested, otherwise the output's
		/// default. The path copied from the original is never returned.
		/// </summary>
		public override string ThumbPath
		{
			get {
				if (_thumbPath == null)
				{
					if (_Thumbloc.HasValue)
					{
						_thumbPath = (VideoPrepOutput as IVideoPrepOutput).GetThumbpath(this.Thumbloc);
					}
					else
					{
						_thumbPath = (VideoPrepOutput as IVideoPrepOutput).GetThumbpath();
					}
				}
				return _thumbPath;
			}
		}

		/// <summary>
		/// Read through to the original, so the type and icons follow it rather than the copy.
		/// </summary>
		public override CueType CueType
		{
			get { return baseCue.CueType; }
		}

		public override string DisplayString
		{
			get { return baseCue.DisplayString; }
		}

		public override CueType OverlayCueType
		{
			get { return baseCue.OverlayCueType; }
		}

		public override ImageSource OverlayIcon
		{
			get { return baseCue.OverlayIcon; }
		}

		public IOutput VideoPrepOutput
		{
			get { return _VideoPrepOutput; }
			// Moves both event subscriptions from the old output to the new one. A value that
			// isn't an IVideoPrepOutput is stored without subscriptions.
			set {
				if (_VideoPrepOutput == value)
				{
					return;
				}
				if (_VideoPrepOutput != null)
				{
					(_VideoPrepOutput as IVideoPrepOutput).ThumbpathChanged -= new ThumbpathChangedHandler(newOut_ThumbpathChanged);
					(_VideoPrepOutput as IVideoPrepOutput).BoundsChanged -= new BoundsChangedHandler(newOut_BoundsChanged);
				}
				IVideoPrepOutput newOut = value as IVideoPrepOutput;
				if (newOut != null)
				{
					newOut.ThumbpathChanged += new ThumbpathChangedHandler(newOut_ThumbpathChanged);
					newOut.BoundsChanged += new BoundsChangedHandler(newOut_BoundsChanged);
				}
				_VideoPrepOutput = value;
			}
		}

		/// <summary>
		/// markOut -1 means the open end: with Duration 500 it is stored as 499, and while Duration
		/// is 0 the -1 is kept.
		/// </summary>
		private void newOut_BoundsChanged(int markIn, int markOut)
		{
			_MarkIn = markIn;
			if ((markOut == -1) && (Duration > 0))
			{
				_MarkOut = (int)Duration - 1;
			}
			else _MarkOut = markOut;
			OnPropertyChanged(new PropertyChangedEventArgs("MarkIn"));
			OnPropertyChanged(new PropertyChangedEventArgs("MarkOut"));

			_isModified = true;
		}

		/// <summary>
		/// Clears the cached path so the next ThumbPath read asks the output for the path at
		/// thumbLoc; RefreshThumbnail then drops the decoded image.
		/// </summary>
		private void newOut_ThumbpathChanged(int thumbLoc)
		{
			_thumbPath = null;
			_Thumbloc = thumbLoc;
			OnPropertyChanged(new PropertyChangedEventArgs("Thumbloc"));

			_isModified = true;
			RefreshThumbnail();
		}

		private IOutput _VideoPrepOutput;
	}
}
