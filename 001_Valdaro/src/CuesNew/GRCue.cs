/*
 * Represents one cue of a GRCuelist, built from a CueDTO. Its background media is resolved through
 * the cuelist's MWProxy into a URI or a local file, plus a cue type, a duration and sub-cues that
 * load on first read. The constructor copies the DTO fields and then calls Refresh(MediaDTO) when
 * a background media ID is set; Refresh(CueDTO) later replaces the editable fields. Thumbnails are
 * decoded from ThumbPath on first read and cached until RefreshThumbnail; otherwise static
 * placeholder tables, built once from main-window resources and shared by every cue, supply the
 * image. Window settings, magnification and speaker notes are read from and written to
 * GRCueStorage, keyed by cuelist ID and cue ID.
 */
namespace Valdaro.CuesNew
{
	#region Using
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using Valdaro.Interfaces;
	using Valdaro.Utils;
	using PptTools;
	using Valdaro.DTO;
	#endregion

	public class GRCue: Cue
	{
		#region Internal stuff

		#region Constructor(s)
		/// <summary>
		/// Fields are assigned through the property setters, so MarkIn and MarkOut already raise
		/// PropertyChanged and ThumbPath already clears the thumbnail cache here. The media lookup
		/// runs only for a nonzero BackgroundMediaID. An ID that MWProxy doesn't find leaves
		/// CueType as Unknown and attaches no URI or file.
		/// </summary>
		internal GRCue(ICuelist cuelist, CueDTO cue)
			: base(cuelist)
		{
			this.CueID = cue.ID;
			this.ForegroundMediaID = cue.ForegroundMediaID;
			this.BackgroundMediaID = cue.BackgroundMediaID;
			this.Position = cue.Position;
			this.Thumbloc = cue.ThumbLoc;
			this.MarkIn = cue.MarkIn;
			this.MarkOut = cue.MarkOut;
			// Computed from the raw DTO values before any media lookup; the MarkIn and MarkOut
			// setters compute it again whenever Refresh replaces a mark, e.g. a MarkOut of -1 once
			// the duration is known.
			this.PlayDuration = this.MarkOut - this.MarkIn;
			this.ThumbPath = cue.ThumbPath;
			this.Volume = cue.Volume;
			this.Loop = cue.Loop;

			if (cue.BackgroundMediaID > 0)
			{
				MediaDTO mediaInfo = MWProxy.FindRecord(cue.BackgroundMediaID);
				if (mediaInfo != null)
				{
					Refresh(mediaInfo);
				}
			}
		}

		/// <summary>
		/// Writes the backing fields directly, so unlike the public constructor it raises no
		/// PropertyChanged, refreshes no thumbnail and does no media lookup. MediaFileInfo, the
		/// thumbnail cache and the sub-cues are not copied; the last two are rebuilt on their first
		/// read.
		/// </summary>
		protected GRCue(GRCue sourceCue) : base(sourceCue.Cuelist)
		{
			_cueID = sourceCue.CueID;
			_foregroundMediaID = sourceCue.ForegroundMediaID;
			_backgroundMediaID = sourceCue.BackgroundMediaID;
			_position = sourceCue.Position;
			_thumbloc = sourceCue.Thumbloc;
			_markIn = sourceCue.MarkIn;
			_markOut = sourceCue.MarkOut;
			_playDuration = sourceCue.PlayDuration;
			_thumbPath = sourceCue.ThumbPath;
			_Volume = sourceCue.Volume;
			_Loop = sourceCue.Loop;

			_uri = sourceCue.ThisUri;
			_fileInfo = sourceCue.ThisFileInfo;

			_cueType = sourceCue.CueType;
			this.Duration = sourceCue.Duration;
			this.LastModified = sourceCue.LastModified;
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Packs only the persisted cue fields. PlayDuration, the media details and the
		/// GRCueStorage window settings are not part of the DTO.
		/// </summary>
		protected override CueDTO implToDTO()
		{
			return new CueDTO(this.CueID, this.ForegroundMediaID, this.BackgroundMediaID, this.Position, this.Thumbloc, this.MarkIn, this.MarkOut, this.ThumbPath, this.Volume, this.Loop);
		}
		#endregion

		#region Properties
		private uint _cueID;
		public uint CueID
		{
			get { return _cueID; }
			private set { _cueID = value; }
		}

		/// <summary>
		/// Casts Cuelist to GRCuelist, as do Connector, MWProxy, MessageProxy and every
		/// GRCueStorage call below. A cue held by any other cuelist type gets a null there and
		/// throws NullReferenceException.
		/// </summary>
		public uint CuelistID
		{
			get { return (this.Cuelist as GRCuelist).CuelistID; }
		}

		private uint _foregroundMediaID;
		public uint ForegroundMediaID
		{
			get { return _foregroundMediaID; }
			private set { _foregroundMediaID = value; }
		}

		private uint _backgroundMediaID;
		public uint BackgroundMediaID
		{
			get { return _backgroundMediaID; }
			private set { _backgroundMediaID = value; }
		}

		private int _position;
		public int Position
		{
			get { return _position; }
			set { _position = value; }
		}

		private int _thumbloc;
		public virtual int Thumbloc
		{
			get { return _thumbloc; }
			set { _thumbloc = value; }
		}

		private int _markIn;
		public override int MarkIn
		{
			get { return _markIn; }
			// Runs on every assignment, with no equality check. PlayDuration uses the current
			// MarkOut: MarkIn 100 with MarkOut 499 gives 399.
			protected set {
				_markIn = value;
				PlayDuration = _markOut - _markIn;
				OnPropertyChanged(new PropertyChangedEventArgs("MarkIn"));
			}
		}

		private int _markOut;
		public override int MarkOut
		{
			get { return _markOut; }
			protected set {
				// -1 is the open-end value. With a known Duration of 500 it is stored as 499, one
				// below Duration. While Duration is 0 the -1 itself is kept, so MarkIn 0 gives a
				// PlayDuration of -1.
				if ((value == -1) && (this.Duration > 0))
				{
					_markOut = (int)this.Duration - 1;
				}
				else _markOut = value;
				PlayDuration = _markOut - _markIn;
				OnPropertyChanged(new PropertyChangedEventArgs("MarkOut"));
			}
		}

		private long _playDuration;
		public override long PlayDuration
		{
			get { return _playDuration; }
			protected set { _playDuration = value; }
		}

		private string _thumbPath;
		public virtual string ThumbPath
		{
			get { return _thumbPath; }
			// Any assignment, even of the same path, drops the decoded thumbnail and raises the
			// thumbnail-related notifications.
			private set {
				_thumbPath = value;
				RefreshThumbnail();
			}
		}

		private int _Volume;
		public virtual int Volume
		{
			get { return _Volume; }
			set { _Volume = value; }
		}

		private bool _Loop;
		public virtual bool Loop
		{
			get { return _Loop; }
			set { _Loop = value; }
		}

		/// <summary>
		/// The source named by the media record's path. MediaFileInfo holds the file that
		/// MWProxy.GetMediaPath resolves for the same media, and FileSize prefers that one.
		/// </summary>
		private FileInfo _fileInfo;
		public FileInfo ThisFileInfo
		{
			get { return _fileInfo; }
			set { _fileInfo = value; }
		}

		private FileInfo _MediaFileInfo;
		public FileInfo MediaFileInfo
		{
			get { return _MediaFileInfo; }
			set { _MediaFileInfo = value; }
		}

		private Uri _uri;
		public Uri ThisUri
		{
			get { return _uri; }
			private set { _uri = value; }
		}

		protected IPlaylistConnector Connector
		{
			get { return (this.Cuelist as GRCuelist).Connector; }
		}

		protected IMWProxy MWProxy
		{
			get { return (this.Cuelist as GRCuelist).MWProxy; }
		}

		protected ISystemMessages MessageProxy
		{
			get { return (this.Cuelist as GRCuelist).MessageProxy; }
		}
		#endregion

		private ImageSource _thumbnail;
		private SubCueCollection _subCues;

		/// <summary>
		/// Prefers the local file name, then the URI host. When neither is resolved it falls back
		/// to the ID, e.g. "ID=42" for cue 42.
		/// </summary>
		public override string DisplayString
		{
			get
			{
				if (ThisFileInfo != null)
				{
					return ThisFileInfo.Name;
				}
				else if (ThisUri != null)
				{
					return ThisUri.Host;
				}
				return "ID=" + CueID;
			}
		}

		/// <summary>
		/// A file that no longer exists yields only its name instead of the full path. An
		/// unresolved cue yields an empty string.
		/// </summary>
		public override string FileLocation
		{
			get
			{
				if (ThisFileInfo != null)
				{
					if (ThisFileInfo.Exists)
					{
						return ThisFileInfo.FullName;
					}
					else return ThisFileInfo.Name;
				}
				else if (ThisUri != null)
				{
					return ThisUri.ToString();
				}
				return "";
			}
		}

		/// <summary>
		/// Returns 0 when neither the resolved media file nor the source file exists.
		/// </summary>
		public override long FileSize
		{
			get
			{
				if ((MediaFileInfo != null) && MediaFileInfo.Exists)
				{
					return MediaFileInfo.Length;
				}
				else if ((ThisFileInfo != null) && ThisFileInfo.Exists)
				{
					return ThisFileInfo.Length;
				}
				return 0;
			}
		}

		/// <summary>
		/// Copies the file that MWProxy resolves for the background media, not ThisFileInfo, and
		/// overwrites anything already at fileName. It throws FileNotFoundException when the
		/// resolved path is missing, and a plain Exception when the media ID can't be resolved.
		/// </summary>
		public override void SaveAs(string fileName)
		{
			string path;
			if (MWProxy.GetMediaPath(this.BackgroundMediaID, out path))
			{
				FileInfo fileInfo = new FileInfo(path);
				if (fileInfo.Exists)
				{
					fileInfo.CopyTo(fileName, true);
				}
				else throw new FileNotFoundException("The media file could not be found");
			}
			else throw new Exception("Unable to access media");
		}

		private CueType _cueType = CueType.Unknown;
		public override CueType CueType
		{
			get { return _cueType; }
			// Notifies only on a real change. The dependent names are raised too, because
			// OverlayCueType, OverlayIcon and the placeholder returned by Thumbnail are all chosen
			// by CueType.
			internal set {
				if (_cueType != value)
				{
					_cueType = value;
					OnPropertyChanged(new PropertyChangedEventArgs("CueType"));
					OnPropertyChanged(new PropertyChangedEventArgs("OverlayCueType"));
					OnPropertyChanged(new PropertyChangedEventArgs("ThumbPath"));
					OnPropertyChanged(new PropertyChangedEventArgs("Thumbnail"));
					OnPropertyChanged(new PropertyChangedEventArgs("OverlayIcon"));
					OnPropertyChanged(new PropertyChangedEventArgs("HasSubCues"));
					OnPropertyChanged(new PropertyChangedEventArgs("SubCues"));
				}
			}
		}

		public override CueType OverlayCueType
		{
			get
			{
				//The overlay cue type is the same as Cue type unless there is an image 
				//associated with a "real" thumbnail file
				//so 1) If one has been set then the cuetype icon is used
				//2) If one hasn't been set then the placeholder icon is used
				if ((ThumbPath != null) && (ThumbPath != "") || (Placeholders.ContainsKey(this.CueType) == false))
				{
					return _cueType;
				}
				return CueType.Unknown;
			}
		}

		/// <summary>
		/// One lock shared by all four static image tables. Each getter checks for null, takes the
		/// lock and checks again, so simultaneous first reads build a table once.
		/// </summary>
		private static object SyncObject = new object();

		private static Dictionary<CueType, ImageSource> _placeholders = null;
		private static Dictionary<CueType, ImageSource> _activePlaceholders = null;
		private static Dictionary<CueType, ImageSource> _overlays = null;
		private static DrawingImage _unknownImage = null;

		/// <summary>
		/// Built on first use from main-window resources, so the first read needs
		/// Application.Current.MainWindow to hold these keys as Image elements. A missing key
		/// throws NullReferenceException.
		/// </summary>
		private Dictionary<CueType, ImageSource> Placeholders
		{
			get {
				if (_placeholders == null)
				{
					lock (SyncObject)
					{
						if (_placeholders == null)
						{
							_placeholders = new Dictionary<CueType, ImageSource>();
							_placeholders[CueType.PDF] = (Application.Current.MainWindow.Resources["placeholderPDF"] as Image).Source;
							_placeholders[CueType.PPT] = (Application.Current.MainWindow.Resources["placeholderPPT"] as Image).Source;
							_placeholders[CueType.Spreadsheet] = (Application.Current.MainWindow.Resources["placeholderSpreadsheet"] as Image).Source;
							_placeholders[CueType.Text] = (Application.Current.MainWindow.Resources["placeholderText"] as Image).Source;
							_placeholders[CueType.URL] = (Application.Current.MainWindow.Resources["placeholderWeb"] as Image).Source;
							_placeholders[CueType.Audio] = (Application.Current.MainWindow.Resources["placeholderAudioOFF"] as Image).Source;
							_placeholders[CueType.Image] = (Application.Current.MainWindow.Resources["placeholderImage"] as Image).Source;
							_placeholders[CueType.Interactive] = (Application.Current.MainWindow.Resources["placeholderInteractive"] as Image).Source;
							_placeholders[CueType.Movie] = (Application.Current.MainWindow.Resources["placeholderVideo"] as Image).Source;
							_placeholders[CueType.Unknown] = (Application.Current.MainWindow.Resources["placeholderUnknown"] as Image).Source;
						}
					}
				}
				return _placeholders;
			}
		}

		/// <summary>
		/// Only Audio has an active variant. ActiveThumbnail therefore differs from Thumbnail only
		/// for audio cues without a decoded thumbnail.
		/// </summary>
		private Dictionary<CueType, ImageSource> ActivePlaceholders
		{
			get {
				if (_activePlaceholders == null)
				{
					lock (SyncObject)
					{
						if (_activePlaceholders == null)
						{
							_activePlaceholders = new Dictionary<CueType, ImageSource>();
							_activePlaceholders[CueType.Audio] = (Application.Current.MainWindow.Resources["placeholderAudioON"] as Image).Source;
						}
					}
				}
				return _activePlaceholders;
			}
		}

		/// <summary>
		/// Small type icons for five types. OverlayIcon returns null for any other OverlayCueType,
		/// Unknown included.
		/// </summary>
		private Dictionary<CueType, ImageSource> Overlays
		{
			get {
				if (_overlays == null)
				{
					lock (SyncObject)
					{
						if (_overlays == null)
						{
							_overlays = new Dictionary<CueType, ImageSource>();
							_overlays[CueType.Image] = (Application.Current.MainWindow.Resources["microImage"] as Image).Source;
							_overlays[CueType.Interactive] = (Application.Current.MainWindow.Resources["microInteractive"] as Image).Source;
							_overlays[CueType.PPT] = (Application.Current.MainWindow.Resources["microPPT"] as Image).Source;
							_overlays[CueType.Movie] = (Application.Current.MainWindow.Resources["microVideo"] as Image).Source;
							_overlays[CueType.URL] = (Application.Current.MainWindow.Resources["microURL"] as Image).Source;
						}
					}
				}
				return _overlays;
			}
		}

		/// <summary>
		/// A vector image drawn once and cached: a 75 by 75 rounded square with a centred question
		/// mark.
		/// </summary>
		private static ImageSource UnknownImage()
		{
			if (_unknownImage == null)
			{
				lock (SyncObject)
				{
					if (_unknownImage == null)
					{
						DrawingGroup imageDrawing = new DrawingGroup();
						DrawingContext dc = imageDrawing.Open();

						dc.DrawRoundedRectangle(Brushes.LightGoldenrodYellow, new Pen(Brushes.Goldenrod, 2), new Rect(new Size(75, 75)), 5, 5);
						FormattedText text = new FormattedText("?", CultureInfo.GetCultureInfo("en-us"),
							FlowDirection.LeftToRight, new Typeface("Verdana"), 36, Brushes.Black);
						// Centres the glyph: a text width of 20 puts its left edge at (75 - 20) /
						// 2 = 27.5.
						dc.DrawText(text, new Point((75 - text.Width) / 2, (75 - text.Height) / 2));
						dc.Close();
						_unknownImage = new DrawingImage(imageDrawing);
					}
				}
			}
			return _unknownImage;
		}

		public override ImageSource OverlayIcon
		{
			get {
				CueType overlayCueType = this.OverlayCueType;
				if (Overlays.ContainsKey(overlayCueType))
				{
					return Overlays[overlayCueType];
				}
				return null;
			}
		}

		public override ImageSource ActiveThumbnail
		{
			get { return AnyThumbnail(true); }
		}

		public override ImageSource Thumbnail
		{
			get { return AnyThumbnail(false); }
		}

		private ImageSource AnyThumbnail(bool active)
		{
			// Decoded once and cached until RefreshThumbnail clears it; a cue without a thumbnail
			// path gets the placeholder.
			if (_thumbnail == null)
			{
				// A whitespace-only path counts as no path, and the path is trimmed before the
				// file is opened.
				if (ThumbPath != null && ThumbPath.Trim().Length != 0)
				{
					try
					{
						// The stream is also closed when the decoder throws.
						using (System.IO.Stream imageStreamSource = new System.IO.FileStream(ThumbPath.Trim(), System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
						{
							// OnLoad decodes the whole image while the stream is open, so the
							// frame stays usable after the stream closes. Only the first frame is
							// kept.
							BitmapDecoder decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(imageStreamSource, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
							imageStreamSource.Close();
							_thumbnail = decoder.Frames[0];
						}
					}
					catch(Exception)
					{
						//trap any errors - its just the wrong type of file etc.
					}
				}
			}
			if (_thumbnail == null)
			{
				return PlaceholderThumbnail(active);
			}

			return this._thumbnail;
		}

		/// <summary>
		/// Called by the ThumbPath setter; the next Thumbnail or ActiveThumbnail read opens the
		/// file again.
		/// </summary>
		protected void RefreshThumbnail()
		{
			_thumbnail = null;
			OnPropertyChanged(new PropertyChangedEventArgs("ThumbPath"));
			OnPropertyChanged(new PropertyChangedEventArgs("Thumbnail"));
			OnPropertyChanged(new PropertyChangedEventArgs("OverlayCueType"));
			OnPropertyChanged(new PropertyChangedEventArgs("OverlayIcon"));
		}

		/// <summary>
		/// Fallback order: active variant, then this type's placeholder, then the Unknown
		/// placeholder, then the drawn image. A showing-active Audio cue gets the ON image and an
		/// inactive one the OFF image.
		/// </summary>
		private ImageSource PlaceholderThumbnail(bool active)
		{
			if (active && ActivePlaceholders.ContainsKey(this.CueType))
			{
				return ActivePlaceholders[this.CueType];
			}
			if (Placeholders.ContainsKey(this.CueType))
			{
				return Placeholders[this.CueType];
			}
			if (Placeholders.ContainsKey(CueType.Unknown))
			{
				return Placeholders[CueType.Unknown];
			}
			return UnknownImage();
		}

		/// <summary>
		/// Reading this runs the MWProxy query on first use, so even a binding on HasSubCues loads
		/// every sub-cue.
		/// </summary>
		public override bool HasSubCues
		{
			get {
				GetSubCues();
				return (_subCues.Count > 0);
			}
		}

		public override SubCueCollection SubCues
		{
			get {
				if (!HasSubCues)
				{
					return null;
				}
				return _subCues;
			}
		}

		/// <summary>
		/// Cached until RefreshSubCues clears it. An empty collection is cached too, so a cue
		/// without sub-cues queries MWProxy once. Sub-cues are numbered from 1 in the order MWProxy
		/// returns them, which matches the output positions handled in GRCue_PositionChanged.
		/// </summary>
		private SubCueCollection GetSubCues()
		{
			if (_subCues != null)
			{
				return _subCues;
			}
			IList<SubCueDTO> subCueInfo = MWProxy.GetSubCues(BackgroundMediaID);
			_subCues = new SubCueCollection(this);
			for (int subCueNo = 0; subCueNo < subCueInfo.Count; subCueNo++)
			{
				_subCues.Add(new GRSubCue(this, (uint)(subCueNo + 1), subCueInfo[subCueNo]));
			}
			// The position handler is hooked only when sub-cues exist. RefreshSubCues and
			// InternalDelete unhook it.
			if (_subCues.Count > 0)
			{
				HookNowShowingChanged();
			}
			return _subCues;
		}

		private void HookNowShowingChanged()
		{
			if (this.MainOutput != null)
			{
				(this.MainOutput as IMainOutput).PositionChanged += new EventHandler(GRCue_PositionChanged);
			}
		}

		private void UnhookNowShowingChanged()
		{
			if (this.MainOutput != null)
			{
				(this.MainOutput as IMainOutput).PositionChanged -= new EventHandler(GRCue_PositionChanged);
			}
		}

		/// <summary>
		/// Follows the output only while this cue is showing. Output position 3 selects
		/// _subCues[2]; positions outside 1 to Count are ignored.
		/// </summary>
		private void GRCue_PositionChanged(object sender, EventArgs e)
		{
			int nextPosition = MainOutput.Position;
			if (this.NowShowing && (_subCues != null) && (nextPosition > 0) && (nextPosition <= _subCues.Count))
			{
				SubCueNowShowing = _subCues[nextPosition - 1] as ISubCue;
			}
		}

		/// <summary>
		/// Called at the end of Refresh(MediaDTO), so the next read reloads sub-cues for the
		/// refreshed media. Clearing SubCueNowShowing raises its change only when one was set.
		/// </summary>
		private void RefreshSubCues()
		{
			_subCues = null;
			SubCueNowShowing = null;
			UnhookNowShowingChanged();
			OnPropertyChanged(new PropertyChangedEventArgs("HasSubCues"));
			OnPropertyChanged(new PropertyChangedEventArgs("SubCues"));
		}

		private ISubCue _SubCueNowShowing;
		public override ISubCue SubCueNowShowing
		{
			get { return _SubCueNowShowing; }
			// Notifies only when the reference changes.
			protected set {
				ISubCue oldValue = _SubCueNowShowing;
				_SubCueNowShowing = value;
				if (oldValue != value)
				{
					OnPropertyChanged(new PropertyChangedEventArgs("SubCueNowShowing"));
				}
			}
		}

		/// <summary>
		/// While the cue is showing, the step is sent to the output as a message, with true meaning
		/// Advance. Otherwise the cue itself is shown and the direction is passed to ShowCue.
		/// </summary>
		public override void MoveSubCue(CueMoveDirection direction)
		{
			if (this.NowShowing)
			{
				MessageProxy.SendSubCueMove(direction == CueMoveDirection.Advance);
			}
			else
			{
				this.ShowCue(false, direction);
			}
		}

		/// <summary>
		/// Cuelist is checked first because the MessageProxy getter itself casts Cuelist.
		/// </summary>
		protected override void AllSubCueViewersClosed()
		{
			if ((this.Cuelist != null) && (this.MessageProxy != null))
			{
				MessageProxy.SendSubcueClose(this.CueID, (this.Cuelist as GRCuelist).CuelistID);
			}
		}

		/// <summary>
		/// A null record is ignored, and an empty path keeps the current URI and file info. A
		/// non-empty path clears both and sets one source: a URI when RegexTester accepts the path,
		/// otherwise a FileInfo plus MediaFileInfo from GetMediaPath. A path FileInfo rejects
		/// leaves ThisFileInfo null. MediaFileInfo is not cleared for a URI.
		/// </summary>
		internal void Refresh(MediaDTO mediaInfo)
		{
			if (mediaInfo == null)
			{
				return;
			}

			if (mediaInfo.Path.Length > 0)
			{
				ThisUri = null;
				ThisFileInfo = null;
				if (RegexTester.IsValidURI(mediaInfo.Path))
				{
					ThisUri = new Uri(mediaInfo.Path);
				}
				else
				{
					try
					{
						ThisFileInfo = new FileInfo(mediaInfo.Path);
					}
					catch (Exception)
					{
						ThisFileInfo = null;
					}

					string mediaFilePath;
					if (MWProxy.GetMediaPath(mediaInfo.ID, out mediaFilePath))
					{
						try
						{
							MediaFileInfo = new FileInfo(mediaFilePath);
						}
						catch (Exception)
						{
							MediaFileInfo = null;
						}
					}
				}
			}

			// The record's value is first converted to its number and then mapped to the enum by
			// that number.
			this.CueType = (CueType)Enum.ToObject(typeof(CueType), Convert.ToInt32(mediaInfo.CueType));
			this.Duration = mediaInfo.Duration;
			// Duration must be set before this check. With MarkOut -1 and Duration 500, MarkOut
			// becomes 499 and PlayDuration becomes 499 minus MarkIn.
			if ((this.MarkOut == -1) && (this.Duration > 0))
			{
				this.MarkOut = (int)this.Duration - 1;
			}
			this.LastModified = mediaInfo.LastModified;

			RefreshSubCues();
		}

		internal void Refresh(CueDTO cueInfo)
		{
			this.ThumbPath = cueInfo.ThumbPath;
			this.Position = cueInfo.Position;
			this.Thumbloc = cueInfo.ThumbLoc;
			this.MarkIn = cueInfo.MarkIn;
			this.MarkOut = cueInfo.MarkOut;
			this.Volume = cueInfo.Volume;
			this.Loop = cueInfo.Loop;
		}

		/// <summary>
		/// Not held on the cue: every read and write goes to GRCueStorage under (CuelistID, CueID).
		/// A copy carrying the same IDs, such as GRPrepCue, therefore sees the same values.
		/// </summary>
		public override double Magnification
		{
			get { return GRCueStorage.Magnfication((this.Cuelist as GRCuelist).CuelistID, CueID); }
			set {
				GRCueStorage.SetMagnification((this.Cuelist as GRCuelist).CuelistID, CueID, value);
				OnPropertyChanged(new PropertyChangedEventArgs("Magnification"));
			}
		}

		public override bool ShowInSeparateWindow
		{
			get { return GRCueStorage.ShowInSeparateWindow((this.Cuelist as GRCuelist).CuelistID, CueID); }
			set {
				GRCueStorage.SetShowInSeparateWindow((this.Cuelist as GRCuelist).CuelistID, CueID, value);
				OnPropertyChanged(new PropertyChangedEventArgs("ShowInSeparateWindow"));
			}
		}

		public override Rect WindowLocation
		{
			// Storage keeps the rectangle relative to its screen. Stored (10, 20) on a screen
			// starting at (1920, 0) gives (1930, 20). If the result no longer meets the screen,
			// the window goes to that screen's top-left corner with its stored size.
			get {
				Rect locationProperty = GRCueStorage.Location((this.Cuelist as GRCuelist).CuelistID, CueID);
				Rect screenBounds = ScreenInfo.BoundsFor(GRCueStorage.Screen((this.Cuelist as GRCuelist).CuelistID, CueID));
				Rect absoluteLocation = new Rect(locationProperty.Left + screenBounds.Left, locationProperty.Top + screenBounds.Top, locationProperty.Width, locationProperty.Height);
				if (absoluteLocation.IntersectsWith(screenBounds))
				{
					return absoluteLocation;
				}
				return new Rect(screenBounds.Left, screenBounds.Top, locationProperty.Width, locationProperty.Height);
			}
			set {
				int screen;
				// MapAreaToScreen chooses the screen index, which is stored together with the area
				// it returns.
				Rect absoluteLocation = ScreenInfo.MapAreaToScreen(value, out screen);
				GRCueStorage.SetLocation((this.Cuelist as GRCuelist).CuelistID, CueID, screen, absoluteLocation);
				OnPropertyChanged(new PropertyChangedEventArgs("WindowLocation"));
			}
		}


		public override bool IsContracted
		{
			get { return GRCueStorage.Collapsed((this.Cuelist as GRCuelist).CuelistID, CueID); }
			set {
				GRCueStorage.SetCollapsed((this.Cuelist as GRCuelist).CuelistID, CueID, value);
				OnPropertyChanged(new PropertyChangedEventArgs("IsContracted"));
			}
		}

		public override Point ContractedLocation
		{
			// Uses the same offset scheme for a point. A point that falls outside the screen
			// returns the raw stored value, not the screen corner.
			get {
				Point locationProperty = GRCueStorage.CollapsedLocation((this.Cuelist as GRCuelist).CuelistID, CueID);
				Rect screenBounds = ScreenInfo.BoundsFor(GRCueStorage.CollapsedScreen((this.Cuelist as GRCuelist).CuelistID, CueID));
				Point absoluteLocation = new Point(locationProperty.X + screenBounds.Left, locationProperty.Y + screenBounds.Top);
				if (screenBounds.Contains(absoluteLocation))
				{
					return absoluteLocation;
				}
				return locationProperty;
			}
			set {
				int screen;
				Point absoluteLocation = ScreenInfo.MapPointToScreen(value, out screen);
				GRCueStorage.SetLocation((this.Cuelist as GRCuelist).CuelistID, CueID, screen, absoluteLocation);
				OnPropertyChanged(new PropertyChangedEventArgs("ContractedLocation"));
			}
		}

		public override string SpeakerNotes
		{
			get { return GRCueStorage.SpeakerNotes((this.Cuelist as GRCuelist).CuelistID, CueID); }
			set {
				GRCueStorage.SetSpeakerNotes((this.Cuelist as GRCuelist).CuelistID, CueID, value);
				OnPropertyChanged(new PropertyChangedEventArgs("SpeakerNotes"));
			}
		}

		/// <summary>
		/// Reads the notes from MediaFileInfo with GRPPTConnector, so the media must have resolved
		/// to a file. An empty list leaves the stored notes as they are. Otherwise the cue's stored
		/// notes are cleared and note i goes to sub-cue i: 3 notes for 5 sub-cues fill the first
		/// three and leave the last two unwritten.
		/// </summary>
		public override void RefreshSubCueSpeakerNotes()
		{
			if (this.HasSubCues)
			{
				IList<string> speakerNotes = new GRPPTConnector().GetSpeakerNotes(MediaFileInfo.FullName);
				if (speakerNotes.Count > 0)
				{
					GRCueStorage.ClearSpeakerNotes((this.Cuelist as GRCuelist).CuelistID, CueID);
					int count = 0;
					foreach (ICue subCue in this.SubCues)
					{
						if (count < speakerNotes.Count)
						{
							subCue.SpeakerNotes = speakerNotes[count];
						}
						count++;
					}
				}
			}
		}

		/// <summary>
		/// Drops the stored window settings and the position handler before the base deletion runs.
		/// </summary>
		internal override void InternalDelete()
		{
			GRCueStorage.Delete((Cuelist as GRCuelist).CuelistID, CueID);
			UnhookNowShowingChanged();
			base.InternalDelete();
		}

		#endregion
	}
}
