// Stand-in for the native Grassroot media engine (see NativeMethods.cs): its three outputs (main,
// audio player, video prep) with the display settings, and the engine's messages. Nothing is
// rendered into the windows it is given.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace GrassrootConnection
{
	public struct TOutput { internal int Type; }

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct TOutputInfo
	{
		public uint Status, CueID, PlaylistID, MediaID;
		public int Position, Volume, MarkIn, MarkOut, ThumbLoc;
		public byte LoopEnabled;
		public fixed sbyte CurrentURL[2084];
	}

	/// <summary>The display settings, shared by all outputs.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TOutputSettings
	{
		public uint DisplayMode, ValidDisplayModes, AudioLoopMode;
		public byte Dissolve, SuppressPreview;
	}

	/// <summary>What the program sends the engine, and what the engine posts back to it.</summary>
	public enum EngineMessage
	{
		CueTaken, CueAdvanced, CueReversed, SubcueTaken, SubcueClose, SubCueMove, PlaylistRecordUpdate,
		MediaRecordUpdate, WindowOpen, ActivateApp, PrepareForStageMove, StageMoveComplete,
		DisplayTransitionStarting, NowShowingChanged, OutputInfoChanged, StageMoveReady, ClientMove, FeaturesChanged,
	}

	public delegate void EngineMessageHandler(EngineMessage msg, uint a, uint b);

	public static unsafe partial class NativeMethods
	{
		const int Main = 0, Audio = 1;
		const uint Navigated = 0xC0; // navBusy and navDone: a navigation here begins and ends at once

		class Device
		{
			public uint Cue, Playlist, Media, Nav;
			public bool Playing, Loop;
			public int Position, Volume = 100, MarkIn, MarkOut = -1, ThumbLoc;
			public string Url = "";
			public IntPtr Window;
			public readonly Stack<string> Back = new Stack<string>(), Forward = new Stack<string>();
		}

		/// <summary>The main output, audio player and video prep, by their type numbers 0, 1 and 2.</summary>
		static readonly Device[] devices = { new Device(), new Device(), new Device() };
		static TOutputSettings settings = new TOutputSettings { DisplayMode = 1, ValidDisplayModes = 5 }; // Prep; Prep and Solo
		static readonly List<EngineMessageHandler> handlers = new List<EngineMessageHandler>();

		#region Outputs
		public static TOutput* CreateOutput(int type)
		{
			TOutput* o = Alloc<TOutput>();
			o->Type = type;
			return o;
		}

		public static void* DestroyOutput(TOutput* o, int flags) { return Destroy(o, flags); }

		/// <summary>Every change to a device is announced for that device.</summary>
		static void Change(TOutput* o, Action<Device> change)
		{
			lock (E)
			{
				change(devices[o->Type]);
				Post(EngineMessage.OutputInfoChanged, (uint)o->Type, 0);
			}
		}

		public static void OutputShow(TOutput* o, IntPtr hWnd)
		{
			lock (E) devices[o->Type].Window = hWnd;
		}

		public static void OutputGetInfo(TOutput* o, TOutputInfo* info)
		{
			lock (E)
			{
				Device d = devices[o->Type];
				*info = default(TOutputInfo);
				// playing 0x01, forwardHistory 0x10, backwardHistory 0x20, and the navigation bits,
				// reported once for each navigation
				info->Status = (d.Playing ? 0x01u : 0) | (d.Forward.Count > 0 ? 0x10u : 0) | (d.Back.Count > 0 ? 0x20u : 0) | d.Nav;
				d.Nav = 0;
				info->CueID = d.Cue;
				info->PlaylistID = d.Playlist;
				info->MediaID = d.Media;
				info->Position = d.Position;
				info->Volume = d.Volume;
				info->MarkIn = d.MarkIn;
				info->MarkOut = d.MarkOut;
				info->ThumbLoc = d.ThumbLoc;
				info->LoopEnabled = (byte)(d.Loop ? 1 : 0);
				Put(d.Url, info->CurrentURL, 2084);
			}
		}

		public static void OutputSetVolume(TOutput* o, int volume) { Change(o, d => d.Volume = Math.Max(0, Math.Min(100, volume))); }
		public static void OutputSetPosition(TOutput* o, int pos, bool mediaScope) { Change(o, d => SetPosition(d, pos, mediaScope)); }
		public static void OutputJump(TOutput* o, int increment, bool mediaScope) { Change(o, d => SetPosition(d, d.Position + increment, mediaScope)); }
		public static void OutputSetLoop(TOutput* o, bool loop) { Change(o, d => d.Loop = loop); }
		public static void OutputPause(TOutput* o) { Change(o, d => d.Playing = false); }

		/// <summary>Only a cue plays; without media scope it plays within its marks.</summary>
		public static void OutputPlay(TOutput* o, bool mediaScope)
		{
			Change(o, d =>
			{
				d.Playing = d.Cue != 0;
				SetPosition(d, d.Position, mediaScope);
			});
		}

		/// <summary>Marks are set at the position; a cleared mark in is the start, a cleared mark out (-1) the end.</summary>
		public static int OutputSetMarkIn(TOutput* o, bool clear)
		{
			int mark = 0;
			Change(o, d => mark = d.MarkIn = clear ? 0 : d.Position);
			return mark;
		}

		public static int OutputSetMarkOut(TOutput* o, bool clear)
		{
			int mark = 0;
			Change(o, d => mark = d.MarkOut = clear ? -1 : d.Position);
			return mark;
		}

		public static int OutputSetThumbnail(TOutput* o)
		{
			int loc = 0;
			Change(o, d => loc = d.ThumbLoc = d.Position);
			return loc;
		}

		/// <summary>Only a picture has a thumbnail here, the same at every location.</summary>
		public static void OutputGetThumbpath(TOutput* o, int thumbLoc, StringBuilder path, int size)
		{
			lock (E) Put(ThumbPath(devices[o->Type].Media), path, size);
		}

		/// <summary>Loads a cue for editing: its marks, thumbnail location, volume and loop.</summary>
		public static void OutputOpenCue(TOutput* o, uint cueID, uint playlistID)
		{
			lock (E)
			{
				Cue c = FindCue(cueID, playlistID);
				if (c != null) Change(o, d => Load(d, c, playlistID));
			}
		}

		/// <summary>With commit the edits go back into the cue, and the engine says its record changed.</summary>
		public static void OutputCloseCue(TOutput* o, bool commit)
		{
			Change(o, d =>
			{
				Cue c = FindCue(d.Cue, d.Playlist);
				if (commit && c != null)
				{
					c.MarkIn = d.MarkIn;
					c.MarkOut = d.MarkOut;
					c.ThumbLoc = d.ThumbLoc;
					c.Volume = d.Volume;
					c.Loop = d.Loop;
					Post(EngineMessage.PlaylistRecordUpdate, c.ID, d.Playlist);
				}
				Load(d, null, 0);
			});
		}

		public static void OutputNavigate(TOutput* o, string url) { Change(o, d => Navigate(d, url)); }
		public static void OutputNavigateBackward(TOutput* o) { Change(o, d => Step(d, d.Back, d.Forward)); }
		public static void OutputNavigateForward(TOutput* o) { Change(o, d => Step(d, d.Forward, d.Back)); }

		public static void OutputRefresh(TOutput* o)
		{
			Change(o, d => { if (d.Url.Length > 0) d.Nav = Navigated; });
		}

		static void Navigate(Device d, string url)
		{
			if (d.Url.Length > 0) d.Back.Push(d.Url);
			d.Forward.Clear();
			d.Url = url;
			d.Nav = Navigated;
		}

		static void Step(Device d, Stack<string> from, Stack<string> to)
		{
			if (from.Count == 0) return;
			to.Push(d.Url);
			d.Url = from.Pop();
			d.Nav = Navigated;
		}

		/// <summary>Puts a cue (null: none) on a device, paused at its mark in (slides count from 1); a web address opens its page.</summary>
		static void Load(Device d, Cue c, uint playlistID)
		{
			c = c ?? new Cue();
			d.Cue = c.ID;
			d.Playlist = c.ID == 0 ? 0 : playlistID;
			d.Media = c.Media;
			d.MarkIn = c.MarkIn;
			d.MarkOut = c.MarkOut;
			d.ThumbLoc = c.ThumbLoc;
			d.Volume = c.Volume;
			d.Loop = c.Loop;
			d.Position = media.TryGetValue(c.Media, out Media m) && m.Type == Presentation ? Math.Max(1, c.MarkIn) : c.MarkIn;
			d.Playing = false;
			d.Url = "";
			d.Nav = 0;
			d.Back.Clear();
			d.Forward.Clear();
			if (m != null && m.Type == Url) Navigate(d, m.Path);
		}

		/// <summary>In media scope anywhere in the media, else within the cue's marks; a known duration ends both.</summary>
		static void SetPosition(Device d, int pos, bool mediaScope)
		{
			uint duration = media.TryGetValue(d.Media, out Media m) ? m.Duration : 0;
			int last = !mediaScope && d.MarkOut >= 0 ? d.MarkOut : duration > 0 ? (int)duration : int.MaxValue;
			d.Position = Math.Max(mediaScope ? 0 : d.MarkIn, Math.Min(last, pos));
		}
		#endregion

		#region Display settings
		public static void GetOutputSettings(TOutputSettings* s)
		{
			lock (E) *s = settings;
		}

		public static void PutOutputSettings(TOutputSettings* s)
		{
			lock (E) settings = *s;
		}
		#endregion

		#region Messages
		public static void AddMessageHandler(EngineMessageHandler handler)
		{
			lock (E) handlers.Add(handler);
		}

		static void Post(EngineMessage msg, uint a, uint b)
		{
			foreach (EngineMessageHandler handler in handlers.ToArray()) handler(msg, a, b);
		}

		/// <summary>
		/// A cue taken, advanced or reversed (or a sub-cue of it, c, taken) goes on the main output,
		/// or plays on the audio player when it is a sound, and cue 0 blanks the main output; a sub-cue move steps the main output. A stage move is ready at once,
		/// and record updates are echoed. The rest asks nothing of an engine that renders nothing
		/// and runs no other instance in this process to activate.
		/// </summary>
		public static void SendEngineMessage(EngineMessage msg, uint a, uint b, uint c, IntPtr hWnd)
		{
			lock (E)
			{
				Device main = devices[Main];
				switch (msg)
				{
					case EngineMessage.CueTaken:
					case EngineMessage.CueAdvanced:
					case EngineMessage.CueReversed:
					case EngineMessage.SubcueTaken:
						Cue cue = FindCue(a, b);
						if (cue == null && a != 0) return; // an unknown cue is not shown
						if (cue != null && msg != EngineMessage.SubcueTaken && media.TryGetValue(cue.Media, out Media m) && m.Type == Sound)
						{
							Load(devices[Audio], cue, b);
							devices[Audio].Playing = true;
							Post(EngineMessage.OutputInfoChanged, Audio, 0);
							break;
						}
						if (cue != null) Post(EngineMessage.DisplayTransitionStarting, a, b);
						Load(main, cue, b);
						if (msg == EngineMessage.SubcueTaken) SetPosition(main, (int)c, true);
						Post(EngineMessage.NowShowingChanged, main.Cue, main.Playlist);
						Post(EngineMessage.OutputInfoChanged, Main, 0);
						break;
					case EngineMessage.SubCueMove:
						if (main.Cue == 0) return;
						SetPosition(main, main.Position + (a != 0 ? 1 : -1), false);
						Post(EngineMessage.OutputInfoChanged, Main, 0);
						break;
					case EngineMessage.PlaylistRecordUpdate:
					case EngineMessage.MediaRecordUpdate:
						Post(msg, a, b);
						break;
					case EngineMessage.PrepareForStageMove:
						Post(EngineMessage.StageMoveReady, a, 0);
						break;
				}
			}
		}
		#endregion
	}
}
