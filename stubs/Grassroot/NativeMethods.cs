// Stand-in for the native Grassroot media engine (not part of this repository): a managed
// assembly with the calls the GrassrootConnection proxies make. It keeps, in memory for the
// process, the media warehouse (with copies in the shadow folder), the playlist collection and
// each playlist's cues; NativeMethods.Outputs.cs adds the outputs and the engine's messages.
// It renders nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GrassrootConnection
{
	/// <summary>Native handles: engine memory the proxies only point at.</summary>
	public struct TMwDb { }
	public struct TPlaylistCollection { }
	public struct TPlaylist { internal uint PlaylistID; }

	/// <summary>A cue as the engine hands it over and takes it back.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct TCueRecord
	{
		public uint CueID, ForegroundMediaID, BackgroundMediaID;
		public int Position, ThumbLoc, MarkIn, MarkOut, Volume;
		public byte Loop;
		public fixed sbyte ThumbPath[260];
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct TSubCueRecord
	{
		public int ID;
		public byte IsHidden;
		public fixed sbyte ThumbPath[260];
	}

	public static unsafe partial class NativeMethods
	{
		public const int FolderAppDataRoot = 0, FolderAppData = 1, FolderShadow = 2, FolderUpdate = 3;

		const uint Picture = 0x04, Sound = 0x20, Presentation = 0x7C, Url = 0x80;

		class Media { public uint ID, Type, Duration, Refs; public string Path, Copy; public long FileDate; }

		class Cue
		{
			public uint ID, Media;
			public bool HoldsRef, Loop;
			public int ThumbLoc, MarkIn, MarkOut = -1, Volume = 100;

			public Cue CopyAs(uint id)
			{
				Cue c = (Cue)MemberwiseClone();
				c.ID = id;
				if (c.HoldsRef) media[c.Media].Refs++;
				return c;
			}
		}

		class Playlist { public string Name; public List<Cue> Cues; }

		/// <summary>Guards all engine state; a handler called back on the same thread may re-enter.</summary>
		static readonly object E = new object();
		static readonly object database = new object();
		// Ids start from the clock, so a new run does not hand out ids whose per-cue settings an
		// earlier run left in the program's storage.
		static uint lastID = (uint)(DateTime.UtcNow - new DateTime(2020, 1, 1)).TotalSeconds;
		static readonly Dictionary<uint, Media> media = new Dictionary<uint, Media>();
		static readonly SortedDictionary<uint, Playlist> playlists = new SortedDictionary<uint, Playlist>();

		/// <summary>The media type by file kind; each list holds the extensions between dots.</summary>
		static readonly Dictionary<uint, string> kinds = new Dictionary<uint, string> {
			{ Picture, ".jpg.jpeg.png.bmp.gif.tif.tiff.wmf.psd.pct.pic.pict.qif.qti.qtif." },
			{ 0x2C, ".avi.mpg.mpeg.mp4.m4v.mov.wmv.mkv.flv." },
			{ Sound, ".mp3.wav.wma.m4a.aac.mid.midi." },
			{ Presentation, ".ppt.pptx.pps.ppsx." },
			{ 0x140, ".txt.rtf." },
			{ 0x10000, ".xls.xlsx.csv." },
			{ 0x20000, ".doc.docx." },
			{ 0x40000, ".pdf." },
			{ 0x80000, ".swf." },
		};

		static T* Alloc<T>() where T : unmanaged
		{
			T* p = (T*)Marshal.AllocHGlobal(sizeof(T));
			*p = default(T);
			return p;
		}

		/// <summary>A scalar deleting destructor: bit 1 of flags frees the memory.</summary>
		static void* Destroy(void* p, int flags)
		{
			if ((flags & 1) != 0) Marshal.FreeHGlobal((IntPtr)p);
			return p;
		}

		public static int strcpy_s(sbyte* dst, uint dstSize, sbyte* src)
		{
			uint i = 0;
			for (; i + 1 < dstSize && src[i] != 0; i++) dst[i] = src[i];
			if (dstSize > 0) dst[i] = 0;
			return src[i] == 0 ? 0 : 80; // STRUNCATE: the source was cut to fit
		}

		static string Str(sbyte* s) { return Marshal.PtrToStringAnsi((IntPtr)s); }

		static void Put(string s, sbyte* buf, int size)
		{
			IntPtr p = Marshal.StringToHGlobalAnsi(s);
			strcpy_s(buf, (uint)size, (sbyte*)p);
			Marshal.FreeHGlobal(p);
		}

		static void Put(string s, StringBuilder buf, int size) { buf.Clear().Append(s.Length < size ? s : s.Substring(0, size - 1)); }

		static bool IsUrl(string path) { return path.IndexOf("://", StringComparison.Ordinal) > 0; }

		#region Media warehouse
		public static TMwDb* CreateMwDb() { return Alloc<TMwDb>(); }
		public static void* DestroyMwDb(TMwDb* db, int flags) { return Destroy(db, flags); }

		public static bool LockDatabase(int timeoutMs) { return Monitor.TryEnter(database, timeoutMs); }

		/// <summary>Only the thread that holds the lock can release it.</summary>
		public static bool UnlockDatabase()
		{
			if (!Monitor.IsEntered(database)) return false;
			Monitor.Exit(database);
			return true;
		}

		static Media AddMedia(string path)
		{
			string ext = Path.GetExtension(path) + ".";
			Media m = new Media { ID = ++lastID, Path = path };
			m.Type = IsUrl(path) ? Url : kinds.Where(k => ext.Length > 2 && k.Value.IndexOf(ext, StringComparison.OrdinalIgnoreCase) >= 0).Select(k => k.Key).DefaultIfEmpty(0x40000000u).First();
			if (m.Type != Url && File.Exists(path)) m.FileDate = File.GetLastWriteTime(path).ToFileTime();
			if (m.Type == Presentation) m.Duration = (uint)Slides(path);
			media[m.ID] = m;
			return m;
		}

		/// <summary>The slides of an Open XML presentation, which are its sub-cues and its duration.</summary>
		static int Slides(string path)
		{
			try
			{
				using (ZipArchive zip = new ZipArchive(File.OpenRead(path)))
					return zip.Entries.Count(e => Regex.IsMatch(e.FullName, @"^ppt/slides/slide\d+\.xml$"));
			}
			catch (Exception)
			{
				return 0; // not an Open XML file
			}
		}

		/// <summary>With insert, a path not yet known gets a record that holds no reference.</summary>
		static Media Find(string path, bool insert)
		{
			Media m = media.Values.FirstOrDefault(x => string.Equals(x.Path, path, StringComparison.OrdinalIgnoreCase));
			return m ?? (insert && (IsUrl(path) || File.Exists(path)) ? AddMedia(path) : null);
		}

		/// <summary>A record that no one references any more leaves the warehouse with its copy.</summary>
		static bool Release(uint mediaID)
		{
			Media m;
			if (!media.TryGetValue(mediaID, out m)) return false;
			if (m.Refs > 0) m.Refs--;
			if (m.Refs > 0) return false;
			media.Remove(mediaID);
			if (m.Copy != null) File.Delete(m.Copy);
			return true;
		}

		/// <summary>
		/// The record layout: ID at 20, file name at 28 (260 bytes), file date at 288 (FILETIME, low
		/// half first), duration at 296, media type at 300. The ints from 304 (thumb location,
		/// count and size, left, right, top and bottom edges) stay 0: nothing is rendered.
		/// </summary>
		static bool PutRecord(Media m, void* rec)
		{
			if (m == null) return false;
			byte* r = (byte*)rec;
			for (int i = 0; i < 336; i++) r[i] = 0;
			*(uint*)(r + 20) = m.ID;
			Put(m.Path, (sbyte*)(r + 28), 260);
			*(long*)(r + 288) = m.FileDate;
			*(uint*)(r + 296) = m.Duration;
			*(uint*)(r + 300) = m.Type;
			return true;
		}

		static string RecordName(void* rec) { return Str((sbyte*)rec + 28); }

		/// <summary>The file named in the record is copied into the shadow folder; the caller holds one reference.</summary>
		public static bool MwDbCreateRecord(TMwDb* db, void* rec, bool deleteAfterCopy)
		{
			lock (E)
			{
				string path = RecordName(rec);
				if (!File.Exists(path)) return false;
				Media m = AddMedia(path);
				m.Copy = Path.Combine(Folder(FolderShadow), m.ID + Path.GetExtension(path));
				File.Copy(path, m.Copy, true);
				if (deleteAfterCopy) File.Delete(path);
				m.Refs = 1;
				return PutRecord(m, rec);
			}
		}

		public static bool MwDbFindRecordByName(TMwDb* db, void* rec, bool insert)
		{
			lock (E) return PutRecord(Find(RecordName(rec), insert), rec);
		}

		public static bool MwDbFindRecord(TMwDb* db, uint mediaID, void* rec)
		{
			lock (E) return PutRecord(media.TryGetValue(mediaID, out Media m) ? m : null, rec);
		}

		/// <summary>Returns whether the record was released to zero (and so removed).</summary>
		public static bool MwDbDecrementRefCount(TMwDb* db, uint mediaID)
		{
			lock (E) return Release(mediaID);
		}

		/// <summary>The stored copy, or the original for media that were never copied in.</summary>
		public static bool MwDbGetMediaPath(TMwDb* db, uint mediaID, sbyte* buf, int size)
		{
			lock (E)
			{
				if (!media.TryGetValue(mediaID, out Media m)) return false;
				Put(m.Copy ?? m.Path, buf, size);
				return true;
			}
		}

		public static bool MwDbGetFolder(TMwDb* db, int folder, sbyte* buf, int size)
		{
			Put(Folder(folder), buf, size);
			return true;
		}

		/// <summary>The program's own folders (Valdaro.Utils.FileLocator), made when asked for.</summary>
		static string Folder(int folder)
		{
			string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Valdaro");
			string path = Path.Combine(root, new[] { "", "Data", "Media", "Updates" }[folder]);
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>A presentation's slides are its sub-cues, numbered from 1; others have none.</summary>
		public static bool MwDbGetSubCue(TMwDb* db, uint mediaID, int index, TSubCueRecord* rec)
		{
			lock (E)
			{
				if (!media.TryGetValue(mediaID, out Media m) || m.Type != Presentation || index < 0 || index >= m.Duration) return false;
				rec->ID = index + 1;
				rec->IsHidden = 0;
				Put("", rec->ThumbPath, 260);
				return true;
			}
		}

		/// <summary>A picture is its own thumbnail; nothing else has one, as nothing is rendered.</summary>
		static string ThumbPath(uint mediaID)
		{
			return media.TryGetValue(mediaID, out Media m) && m.Type == Picture ? m.Copy ?? m.Path : "";
		}
		#endregion

		#region Playlist collection
		public static TPlaylistCollection* CreatePlaylistCollection() { return Alloc<TPlaylistCollection>(); }
		public static void* DestroyPlaylistCollection(TPlaylistCollection* pc, int flags) { return Destroy(pc, flags); }

		public static int PlaylistCollectionGetCount(TPlaylistCollection* pc)
		{
			lock (E) return playlists.Count;
		}

		public static bool PlaylistCollectionGetName(TPlaylistCollection* pc, uint playlistID, StringBuilder name, int size)
		{
			lock (E)
			{
				if (!playlists.TryGetValue(playlistID, out Playlist p)) return false;
				Put(p.Name, name, size);
				return true;
			}
		}

		/// <summary>IDs ascend; 0 gives the first playlist, and 0 comes back after the last.</summary>
		public static uint PlaylistCollectionGetNextID(TPlaylistCollection* pc, uint prevID)
		{
			lock (E) return playlists.Keys.FirstOrDefault(id => id > prevID);
		}

		public static uint PlaylistCollectionNew(TPlaylistCollection* pc, string name, StringBuilder actualName, int size)
		{
			lock (E) return string.IsNullOrWhiteSpace(name) ? 0 : Add(name, new List<Cue>(), actualName, size);
		}

		public static uint PlaylistCollectionCopy(TPlaylistCollection* pc, uint playlistID, string name, StringBuilder actualName, int size)
		{
			lock (E)
			{
				if (!playlists.TryGetValue(playlistID, out Playlist p) || string.IsNullOrWhiteSpace(name)) return 0;
				return Add(name, p.Cues.Select(c => c.CopyAs(++lastID)).ToList(), actualName, size);
			}
		}

		public static bool PlaylistCollectionRename(TPlaylistCollection* pc, uint playlistID, string name, StringBuilder actualName, int size)
		{
			lock (E)
			{
				if (!playlists.TryGetValue(playlistID, out Playlist p) || string.IsNullOrWhiteSpace(name)) return false;
				p.Name = null; // its own name does not count against the new one
				p.Name = Unique(name);
				Put(p.Name, actualName, size);
				return true;
			}
		}

		/// <summary>Its cues give up their media references.</summary>
		public static bool PlaylistCollectionDelete(TPlaylistCollection* pc, uint playlistID)
		{
			lock (E)
			{
				if (!playlists.TryGetValue(playlistID, out Playlist p)) return false;
				p.Cues.ForEach(Drop);
				return playlists.Remove(playlistID);
			}
		}

		static uint Add(string name, List<Cue> cues, StringBuilder actualName, int size)
		{
			Playlist p = new Playlist { Name = Unique(name), Cues = cues };
			playlists[++lastID] = p;
			Put(p.Name, actualName, size);
			return lastID;
		}

		/// <summary>Names are unique without regard to case: "Songs" taken gives "Songs (2)".</summary>
		static string Unique(string name)
		{
			name = name.Trim();
			string unique = name;
			for (int n = 2; playlists.Values.Any(p => string.Equals(p.Name, unique, StringComparison.OrdinalIgnoreCase)); n++)
				unique = name + " (" + n + ")";
			return unique;
		}
		#endregion

		#region Playlist
		public static TPlaylist* CreatePlaylist() { return Alloc<TPlaylist>(); }
		public static void* DestroyPlaylist(TPlaylist* pl, int flags) { return Destroy(pl, flags); }

		public static bool PlaylistOpen(TPlaylist* pl, uint playlistID)
		{
			lock (E)
			{
				if (!playlists.ContainsKey(playlistID)) return false;
				pl->PlaylistID = playlistID;
				return true;
			}
		}

		/// <summary>The open playlist, or null when it was deleted meanwhile.</summary>
		static List<Cue> Cues(TPlaylist* pl)
		{
			return playlists.TryGetValue(pl->PlaylistID, out Playlist p) ? p.Cues : null;
		}

		static int IndexOf(List<Cue> cues, uint cueID)
		{
			return cues == null ? -1 : cues.FindIndex(c => c.ID == cueID);
		}

		static Cue FindCue(uint cueID, uint playlistID)
		{
			return playlists.TryGetValue(playlistID, out Playlist p) ? p.Cues.Find(c => c.ID == cueID) : null;
		}

		static void Drop(Cue c)
		{
			if (c.HoldsRef) Release(c.Media);
		}

		public static int PlaylistGetCueCount(TPlaylist* pl)
		{
			lock (E) return Cues(pl) == null ? 0 : Cues(pl).Count;
		}

		/// <summary>Cues by ascending ID; 0 gives the first, and 0 comes back after the last.</summary>
		public static uint PlaylistGetNextByID(TPlaylist* pl, uint cueID)
		{
			lock (E) return (Cues(pl) ?? new List<Cue>()).Where(c => c.ID > cueID).Select(c => c.ID).DefaultIfEmpty().Min();
		}

		/// <summary>Positions run from 0 to the count; 0 comes back on failure.</summary>
		public static uint PlaylistInsertCue(TPlaylist* pl, uint mediaID, int pos, bool addRef)
		{
			lock (E) return Insert(Cues(pl), media.TryGetValue(mediaID, out Media m) ? m : null, pos, addRef);
		}

		/// <summary>The file (or web address) is found in the warehouse, or entered there, first.</summary>
		public static uint PlaylistInsertFileCue(TPlaylist* pl, sbyte* filename, int pos, bool addRef)
		{
			lock (E) return Insert(Cues(pl), Find(Str(filename), true), pos, addRef);
		}

		static uint Insert(List<Cue> cues, Media m, int pos, bool addRef)
		{
			if (cues == null || m == null || pos < 0 || pos > cues.Count) return 0;
			Cue c = new Cue { ID = ++lastID, Media = m.ID, HoldsRef = addRef };
			if (addRef) m.Refs++;
			cues.Insert(pos, c);
			return c.ID;
		}

		public static bool PlaylistMoveCue(TPlaylist* pl, uint cueID, int newPos)
		{
			lock (E)
			{
				List<Cue> cues = Cues(pl);
				int i = IndexOf(cues, cueID);
				if (i < 0 || newPos < 0 || newPos >= cues.Count) return false;
				Cue c = cues[i];
				cues.RemoveAt(i);
				cues.Insert(newPos, c);
				return true;
			}
		}

		public static bool PlaylistDeleteCue(TPlaylist* pl, int cueID)
		{
			lock (E)
			{
				List<Cue> cues = Cues(pl);
				int i = IndexOf(cues, (uint)cueID);
				if (i < 0) return false;
				Drop(cues[i]);
				cues.RemoveAt(i);
				return true;
			}
		}

		public static bool PlaylistGetCueInfo(TPlaylist* pl, uint cueID, TCueRecord* rec)
		{
			lock (E) return PutCue(Cues(pl), IndexOf(Cues(pl), cueID), rec);
		}

		public static bool PlaylistGetCueInfoByOrder(TPlaylist* pl, int pos, TCueRecord* rec)
		{
			lock (E) return PutCue(Cues(pl), pos, rec);
		}

		/// <summary>A cue's position is its place in the order, so only the playback values are taken.</summary>
		public static bool PlaylistSetCueInfo(TPlaylist* pl, TCueRecord* rec)
		{
			lock (E)
			{
				List<Cue> cues = Cues(pl);
				int i = IndexOf(cues, rec->CueID);
				if (i < 0) return false;
				Cue c = cues[i];
				c.ThumbLoc = rec->ThumbLoc;
				c.MarkIn = rec->MarkIn;
				c.MarkOut = rec->MarkOut;
				c.Volume = rec->Volume;
				c.Loop = rec->Loop != 0;
				return true;
			}
		}

		static bool PutCue(List<Cue> cues, int i, TCueRecord* r)
		{
			if (cues == null || i < 0 || i >= cues.Count) return false;
			Cue c = cues[i];
			*r = default(TCueRecord);
			r->CueID = c.ID;
			r->BackgroundMediaID = c.Media;
			r->Position = i;
			r->ThumbLoc = c.ThumbLoc;
			r->MarkIn = c.MarkIn;
			r->MarkOut = c.MarkOut;
			r->Volume = c.Volume;
			r->Loop = (byte)(c.Loop ? 1 : 0);
			Put(ThumbPath(c.Media), r->ThumbPath, 260);
			return true;
		}
		#endregion
	}
}
