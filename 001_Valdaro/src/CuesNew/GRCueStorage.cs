/*
 * The getters and setters all go through Get or Set with sub-cue -1, except the speaker-notes
 * pair, which passes a sub-cue index. Get hands back defaults for an unknown key without storing
 * them, while Set stores the entry and rewrites the whole file. The dictionary is loaded from disk
 * on first access; from then on the in-memory copy is the source, read and written only under
 * SyncObject. Remove serves ClearSpeakerNotes and both Delete overloads with different predicates,
 * and Copy clones a cue's entries under new IDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using Valdaro.ApplicationFramework;

namespace Valdaro.CuesNew
{
    /// <summary>
    /// What the program keeps about a cue beside its playlist record: the place, size and state of
    /// its sub-cue window, its magnification and its speaker notes, and the notes of its sub-cues.
    /// Entries are keyed by cuelist ID, cue ID and sub-cue index (0-based; -1 for the cue itself)
    /// and kept in CueStorage.xml in the application data folder, rewritten on every change.
    /// </summary>
    public static class GRCueStorage
    {
        /// <summary>
        /// Public fields with a parameterless constructor, which XmlSerializer works with; the
        /// initializers are the defaults both for a cue with no stored entry and for an element
        /// missing from the file.
        /// </summary>
        public class Entry
        {
            public uint CuelistID;
            public uint CueID;
            /// <summary>
            /// -1 is the cue itself; sub-cue entries, 0 and up, are written only by
            /// SetSpeakerNotes, so they carry notes and otherwise default fields.
            /// </summary>
            public int SubCue = -1;
            public double Magnification = 1.0;
            public bool ShowInSeparateWindow;
            public int Screen;
            /// <summary>
            /// The expanded window's area relative to Screen; a cue never placed opens at 100,100
            /// with size 600 by 200.
            /// </summary>
            public double Left = 100, Top = 100, Width = 600, Height = 200;
            public bool Collapsed;
            /// <summary>
            /// Kept apart from the expanded area, so switching Collapsed restores each window to
            /// its own last place.
            /// </summary>
            public int CollapsedScreen;
            public double CollapsedX = 100, CollapsedY = 100;
            public string SpeakerNotes;

            /// <summary>
            /// A shallow copy is enough: every field is a value type or an immutable string.
            /// </summary>
            internal Entry Clone()
            {
                return (Entry)MemberwiseClone();
            }
        }

        /// <summary>
        /// Guards _entries and the file. C# locks are re-entrant, so Set can call Get while already
        /// holding it.
        /// </summary>
        private static object SyncObject = new object();
        private static Dictionary<string, Entry> _entries;

        private static string FileName
        {
            // Rebuilt on each access from the file locator's AppDataPath.
            get { return Path.Combine(ObjectFactory.FileLocator().AppDataPath, "CueStorage.xml"); }
        }

        /// <summary>
        /// Cuelist 3, cue 17 gives "3/17/-1" for the cue and "3/17/0" for its first sub-cue; the
        /// numbers hold no '/', so distinct triples give distinct keys.
        /// </summary>
        private static string Key(uint cuelistID, uint cueID, int subCue)
        {
            return cuelistID + "/" + cueID + "/" + subCue;
        }

        private static Dictionary<string, Entry> Entries
        {
            get
            {
                // Callers hold SyncObject, so only one thread does this first load.
                if (_entries == null)
                {
                    _entries = new Dictionary<string, Entry>();
                    // With no file yet the dictionary starts empty, and the first Set creates the
                    // file.
                    if (File.Exists(FileName))
                    {
                        using (FileStream fs = File.OpenRead(FileName))
                        {
                            // _entries is already assigned, so if reading throws, the exception
                            // reaches this caller and later accesses keep what was read without
                            // reading the file again.
                            foreach (Entry e in (List<Entry>)new XmlSerializer(typeof(List<Entry>)).Deserialize(fs))
                            {
                                // The key is rebuilt from the entry's own fields; a repeated key
                                // in the file keeps the last entry.
                                _entries[Key(e.CuelistID, e.CueID, e.SubCue)] = e;
                            }
                        }
                    }
                }
                return _entries;
            }
        }

        private static void Save()
        {
            // Needed on the first save, when the folder may not exist; it does nothing when it
            // does.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            // File.Create truncates, so the file ends up holding exactly the current entries.
            using (FileStream fs = File.Create(FileName))
            {
                // Written as a List<Entry>, the same type the load deserializes.
                new XmlSerializer(typeof(List<Entry>)).Serialize(fs, new List<Entry>(Entries.Values));
            }
        }

        /// <summary>
        /// The stored entry, or a new one with the default values when there is none.
        /// </summary>
        private static Entry Get(uint cuelistID, uint cueID, int subCue)
        {
            lock (SyncObject)
            {
                Entry e;
                // A missing entry is built with the caller's IDs but not stored, so reading never
                // writes the file.
                if (!Entries.TryGetValue(Key(cuelistID, cueID, subCue), out e))
                {
                    e = new Entry();
                    e.CuelistID = cuelistID;
                    e.CueID = cueID;
                    e.SubCue = subCue;
                }
                return e;
            }
        }

        private static void Set(uint cuelistID, uint cueID, int subCue, Action<Entry> change)
        {
            lock (SyncObject)
            {
                // Example: SetMagnification(3, 17, 1.5) on an unknown cue gets a default entry,
                // sets 1.5, stores it under "3/17/-1" and rewrites the file.
                Entry e = Get(cuelistID, cueID, subCue);
                change(e);
                Entries[Key(cuelistID, cueID, subCue)] = e;
                Save();
            }
        }

        /// <summary>
        /// Removes the entries that match, then saves.
        /// </summary>
        private static void Remove(Predicate<Entry> match)
        {
            lock (SyncObject)
            {
                // Enumerates a copy, because removing from a Dictionary while enumerating it
                // throws.
                foreach (Entry e in new List<Entry>(Entries.Values))
                {
                    if (match(e))
                    {
                        Entries.Remove(Key(e.CuelistID, e.CueID, e.SubCue));
                    }
                }
                // Saves even when nothing matched.
                Save();
            }
        }

        public static double Magnfication(uint cuelistID, uint cueID)
        {
            return Get(cuelistID, cueID, -1).Magnification;
        }

        public static void SetMagnification(uint cuelistID, uint cueID, double magnification)
        {
            Set(cuelistID, cueID, -1, delegate(Entry e) { e.Magnification = magnification; });
        }

        public static bool ShowInSeparateWindow(uint cuelistID, uint cueID)
        {
            return Get(cuelistID, cueID, -1).ShowInSeparateWindow;
        }

        public static void SetShowInSeparateWindow(uint cuelistID, uint cueID, bool show)
        {
            Set(cuelistID, cueID, -1, delegate(Entry e) { e.ShowInSeparateWindow = show; });
        }

        /// <summary>
        /// The window's area relative to the screen it is on.
        /// </summary>
        public static Rect Location(uint cuelistID, uint cueID)
        {
            Entry e = Get(cuelistID, cueID, -1);
            return new Rect(e.Left, e.Top, e.Width, e.Height);
        }

        public static int Screen(uint cuelistID, uint cueID)
        {
            return Get(cuelistID, cueID, -1).Screen;
        }

        public static void SetLocation(uint cuelistID, uint cueID, int screen, Rect location)
        {
            // Writes only Screen and the expanded area; the collapsed position and the Collapsed
            // flag stay.
            Set(cuelistID, cueID, -1, delegate(Entry e)
            {
                e.Screen = screen;
                e.Left = location.Left;
                e.Top = location.Top;
                e.Width = location.Width;
                e.Height = location.Height;
            });
        }

        /// <summary>
        /// A point is where the collapsed window stands.
        /// </summary>
        public static void SetLocation(uint cuelistID, uint cueID, int screen, Point location)
        {
            // Leaves Screen and the expanded area untouched.
            Set(cuelistID, cueID, -1, delegate(Entry e)
            {
                e.CollapsedScreen = screen;
                e.CollapsedX = location.X;
                e.CollapsedY = location.Y;
            });
        }

        public static bool Collapsed(uint cuelistID, uint cueID)
        {
            return Get(cuelistID, cueID, -1).Collapsed;
        }

        public static void SetCollapsed(uint cuelistID, uint cueID, bool collapsed)
        {
            Set(cuelistID, cueID, -1, delegate(Entry e) { e.Collapsed = collapsed; });
        }

        public static Point CollapsedLocation(uint cuelistID, uint cueID)
        {
            Entry e = Get(cuelistID, cueID, -1);
            return new Point(e.CollapsedX, e.CollapsedY);
        }

        public static int CollapsedScreen(uint cuelistID, uint cueID)
        {
            return Get(cuelistID, cueID, -1).CollapsedScreen;
        }

        public static string SpeakerNotes(uint cuelistID, uint cueID)
        {
            return SpeakerNotes(cuelistID, cueID, -1);
        }

        public static string SpeakerNotes(uint cuelistID, uint cueID, int subCueIndex)
        {
            // Null when no notes were stored, the field's default.
            return Get(cuelistID, cueID, subCueIndex).SpeakerNotes;
        }

        public static void SetSpeakerNotes(uint cuelistID, uint cueID, string notes)
        {
            SetSpeakerNotes(cuelistID, cueID, -1, notes);
        }

        public static void SetSpeakerNotes(uint cuelistID, uint cueID, int subCueIndex, string notes)
        {
            // Storing null or "" still keeps an entry; only ClearSpeakerNotes or a Delete removes
            // it.
            Set(cuelistID, cueID, subCueIndex, delegate(Entry e) { e.SpeakerNotes = notes; });
        }

        /// <summary>
        /// Clears the notes of the cue's sub-cues; the cue's own notes stay.
        /// </summary>
        public static void ClearSpeakerNotes(uint cuelistID, uint cueID)
        {
            // Sub-cue entries hold nothing but notes, so removing them clears the notes, which
            // then read as null; the window state at -1 stays.
            Remove(delegate(Entry e) { return e.CuelistID == cuelistID && e.CueID == cueID && e.SubCue >= 0; });
        }

        public static void Delete(uint cuelistID, uint cueID)
        {
            // Takes the -1 entry and every sub-cue entry of the cue.
            Remove(delegate(Entry e) { return e.CuelistID == cuelistID && e.CueID == cueID; });
        }

        public static void Delete(uint cuelistID)
        {
            Remove(delegate(Entry e) { return e.CuelistID == cuelistID; });
        }

        /// <summary>
        /// Gives a pasted cue what is kept for the cue it was copied from.
        /// </summary>
        public static void Copy(uint fromCuelistID, uint fromCueID, uint toCuelistID, uint toCueID)
        {
            lock (SyncObject)
            {
                // Enumerates a copy because the loop writes into Entries; copying a cue onto
                // itself replaces each entry with its clone.
                foreach (Entry e in new List<Entry>(Entries.Values))
                {
                    if (e.CuelistID == fromCuelistID && e.CueID == fromCueID)
                    {
                        // A separate object, so a later Set on either cue leaves the other
                        // unchanged.
                        Entry copy = e.Clone();
                        copy.CuelistID = toCuelistID;
                        copy.CueID = toCueID;
                        // Replaces a target entry with the same sub-cue index; target entries with
                        // no counterpart in the source stay.
                        Entries[Key(toCuelistID, toCueID, copy.SubCue)] = copy;
                    }
                }
                Save();
            }
        }
    }
}
