/*
 * Builds, in code, the five tables of the playlist manifest and the four relations that join them:
 * a cue row points to its playlist, media and thumbnail rows, and a sub-cue row points to its cue.
 * Every table derives from Table<T>, which makes NewRow return that table's own row class and lets
 * the typed Add methods fill columns by position. Lookups such as GetSubCuesRows go through the
 * relation names. The row classes cast cells directly, so a null cell must be checked with its
 * Is...Null method before it is read.
 */
using System;
using System.Data;

namespace Valdaro.CuesNew
{
    /// <summary>
    /// The manifest of a .play archive, written and read as the XML of this data set: a playlist,
    /// its media (an archive file or a URL each), thumbnails, cues and the sub-cue notes. An ID
    /// change of a media row is carried to the cues that use it.
    /// </summary>
    class ExternalPlaylist : DataSet
    {
        private PlaylistsDataTable _playlists = new PlaylistsDataTable();
        private MediaDataTable _media = new MediaDataTable();
        private ThumbsDataTable _thumbs = new ThumbsDataTable();
        private CuesDataTable _cues = new CuesDataTable();
        private SubCuesDataTable _subCues = new SubCuesDataTable();

        public ExternalPlaylist()
        {
            // DataSetName and the table names become element names when the set is written as XML,
            // so changing them changes which files read back.
            DataSetName = "ExternalPlaylist";
            // The tables must be in the set before the relations below can join their columns.
            Tables.Add(_playlists);
            Tables.Add(_media);
            Tables.Add(_thumbs);
            Tables.Add(_cues);
            Tables.Add(_subCues);
            // Relations made this way cascade both updates and deletes to the child rows.
            Relations.Add("Playlists_Cues", _playlists.Columns["ID"], _cues.Columns["PlaylistID"]);
            // Media IDs are given by the caller, not numbered by the table, so changing a
            // MediaRow.ID is what the cascade pushes to each cue's MediaID.
            Relations.Add("Media_Cues", _media.Columns["ID"], _cues.Columns["MediaID"]);
            // ThumbID may hold DBNull; a child row with a null key needs no parent, so a cue
            // without a thumbnail passes the constraint.
            Relations.Add("Thumbs_Cues", _thumbs.Columns["ID"], _cues.Columns["ThumbID"]);
            Relations.Add("Cues_SubCues", _cues.Columns["ID"], _subCues.Columns["CueID"]);
        }

        public PlaylistsDataTable Playlists { get { return _playlists; } }
        public MediaDataTable Media { get { return _media; } }
        public ThumbsDataTable Thumbs { get { return _thumbs; } }
        public CuesDataTable Cues { get { return _cues; } }
        public SubCuesDataTable SubCues { get { return _subCues; } }

        /// <summary>
        /// A table of typed rows, made by the given constructor.
        /// </summary>
        public abstract class Table<T> : TypedTableBase<T> where T : DataRow
        {
            /// <summary>
            /// Builds this table's row class; NewRowFromBuilder calls it, so NewRow hands back a T.
            /// </summary>
            private Func<DataRowBuilder, T> _newRow;

            protected Table(string name, Func<DataRowBuilder, T> newRow)
            {
                TableName = name;
                _newRow = newRow;
            }

            public int Count { get { return Rows.Count; } }

            /// <summary>
            /// Reads Rows by position, in the order the rows were added.
            /// </summary>
            public T this[int index] { get { return (T)Rows[index]; } }

            /// <summary>
            /// An auto-numbered ID column as the primary key.
            /// </summary>
            protected void AddIDColumn(bool autoIncrement)
            {
                // With autoIncrement, new rows take the next number from the column's seed;
                // without it, the caller must set a unique ID, as the primary key rejects
                // duplicates when a row is added.
                DataColumn id = Columns.Add("ID", typeof(int));
                id.AutoIncrement = autoIncrement;
                PrimaryKey = new DataColumn[] { id };
            }

            protected override Type GetRowType() { return typeof(T); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return _newRow(builder); }

            protected T Add(params object[] values)
            {
                // Fills columns from index 1, leaving column 0 to the auto-numbered ID: values[0]
                // goes to column 1, and a null becomes DBNull. The shown callers, Playlists and
                // Cues, both have ID as column 0.
                T row = (T)NewRow();
                for (int i = 0; i < values.Length; i++)
                {
                    row[i + 1] = values[i] ?? DBNull.Value;
                }
                Rows.Add(row);
                return row;
            }
        }

        public class PlaylistsDataTable : Table<PlaylistsRow>
        {
            internal PlaylistsDataTable() : base("Playlists", b => new PlaylistsRow(b))
            {
                AddIDColumn(true);
                Columns.Add("Name", typeof(string));
            }

            /// <summary>
            /// Name lands in column 1; the table numbers the ID.
            /// </summary>
            public PlaylistsRow AddPlaylistsRow(string name) { return Add(name); }
        }

        public class MediaDataTable : Table<MediaRow>
        {
            internal MediaDataTable() : base("Media", b => new MediaRow(b))
            {
                AddIDColumn(false);
                Columns.Add("FileName", typeof(string));
                Columns.Add("URL", typeof(string));
            }

            public MediaRow FindByID(int id) { return (MediaRow)Rows.Find(id); }

            public MediaRow AddMediaRow(int id, string fileName, string url)
            {
                // ID is set before the row is added, because the column is not auto-numbered and
                // the key must be unique.
                MediaRow row = (MediaRow)NewRow();
                row.ID = id;
                row["FileName"] = (object)fileName ?? DBNull.Value;
                row["URL"] = (object)url ?? DBNull.Value;
                Rows.Add(row);
                return row;
            }
        }

        public class ThumbsDataTable : Table<ThumbsRow>
        {
            internal ThumbsDataTable() : base("Thumbs", b => new ThumbsRow(b))
            {
                AddIDColumn(true);
                Columns.Add("Source", typeof(byte[]));
                Columns.Add("FileName", typeof(string));
            }

            /// <summary>
            /// The caller fills Source and FileName on the new row, then adds it with AddThumbsRow;
            /// until then the row is detached from the table.
            /// </summary>
            public ThumbsRow NewThumbsRow() { return (ThumbsRow)NewRow(); }

            public void AddThumbsRow(ThumbsRow row) { Rows.Add(row); }
        }

        public class CuesDataTable : Table<CuesRow>
        {
            internal CuesDataTable() : base("Cues", b => new CuesRow(b))
            {
                AddIDColumn(true);
                Columns.Add("PlaylistID", typeof(int));
                Columns.Add("MediaID", typeof(int));
                Columns.Add("ThumbID", typeof(int));
                Columns.Add("Position", typeof(int));
                Columns.Add("ThumbLoc", typeof(int));
                Columns.Add("MarkIn", typeof(int));
                Columns.Add("MarkOut", typeof(int));
                Columns.Add("Volume", typeof(int));
                Columns.Add("Loop", typeof(bool));
                Columns.Add("SpeakerNotes", typeof(string));
            }

            public CuesRow AddCuesRow(PlaylistsRow playlist, MediaRow media, ThumbsRow thumb, int position, int thumbLoc,
                int markIn, int markOut, int volume, bool loop, string speakerNotes)
            {
                // Passes the parent rows' IDs, not the rows; a null thumb gives DBNull in ThumbID.
                // The values follow the column order after ID, and the playlist and media rows
                // must already be in the set, as the relations need a matching parent.
                return Add(playlist["ID"], media["ID"], (thumb != null) ? thumb["ID"] : null,
                    position, thumbLoc, markIn, markOut, volume, loop, speakerNotes);
            }
        }

        public class SubCuesDataTable : Table<SubCuesRow>
        {
            internal SubCuesDataTable() : base("SubCues", b => new SubCuesRow(b))
            {
                // This table has no ID or key; its rows are reached from their cue through
                // Cues_SubCues.
                Columns.Add("CueID", typeof(int));
                Columns.Add("Index", typeof(int));
                Columns.Add("SpeakerNotes", typeof(string));
            }

            public SubCuesRow AddSubCuesRow(CuesRow cue, int index, string speakerNotes)
            {
                SubCuesRow row = (SubCuesRow)NewRow();
                // Copies the cue's ID, so the cue row must be in the set first for the relation to
                // accept this row.
                row["CueID"] = cue["ID"];
                row["Index"] = index;
                row["SpeakerNotes"] = (object)speakerNotes ?? DBNull.Value;
                Rows.Add(row);
                return row;
            }
        }

        public class PlaylistsRow : DataRow
        {
            internal PlaylistsRow(DataRowBuilder builder) : base(builder) { }
        }

        public class MediaRow : DataRow
        {
            internal MediaRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// ID has a setter: a change on a media row carries to the MediaID of its cues.
            /// </summary>
            public int ID { get { return (int)this["ID"]; } set { this["ID"] = value; } }
            /// <summary>
            /// Both getters cast the cell to string, so a DBNull cell fails the cast; check
            /// IsFileNameNull or IsURLNull first.
            /// </summary>
            public string FileName { get { return (string)this["FileName"]; } set { this["FileName"] = value; } }
            public string URL { get { return (string)this["URL"]; } }
            public bool IsFileNameNull() { return IsNull("FileName"); }
            public bool IsURLNull() { return IsNull("URL"); }
        }

        public class ThumbsRow : DataRow
        {
            internal ThumbsRow(DataRowBuilder builder) : base(builder) { }

            public int ID { get { return (int)this["ID"]; } }
            public byte[] Source { get { return (byte[])this["Source"]; } set { this["Source"] = value; } }
            public string FileName { set { this["FileName"] = value; } }
            /// <summary>
            /// After this, reading Source fails the cast, as the cell holds DBNull.
            /// </summary>
            public void SetSourceNull() { this["Source"] = DBNull.Value; }
        }

        public class CuesRow : DataRow
        {
            internal CuesRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// These getters cast directly, so each read needs a filled cell; only SpeakerNotes has
            /// a null check.
            /// </summary>
            public int MediaID { get { return (int)this["MediaID"]; } }
            public int Position { get { return (int)this["Position"]; } }
            public int ThumbLoc { get { return (int)this["ThumbLoc"]; } }
            public int MarkIn { get { return (int)this["MarkIn"]; } }
            public int MarkOut { get { return (int)this["MarkOut"]; } }
            public int Volume { get { return (int)this["Volume"]; } }
            public bool Loop { get { return (bool)this["Loop"]; } }
            public string SpeakerNotes { get { return (string)this["SpeakerNotes"]; } }
            public bool IsSpeakerNotesNull() { return IsNull("SpeakerNotes"); }
            /// <summary>
            /// Follows the Cues_SubCues relation to this cue's sub-cue rows and casts each one to
            /// SubCuesRow.
            /// </summary>
            public SubCuesRow[] GetSubCuesRows() { return Array.ConvertAll(GetChildRows("Cues_SubCues"), r => (SubCuesRow)r); }
        }

        public class SubCuesRow : DataRow
        {
            internal SubCuesRow(DataRowBuilder builder) : base(builder) { }

            public int Index { get { return (int)this["Index"]; } }
            /// <summary>
            /// Read SpeakerNotes only after IsSpeakerNotesNull returns false.
            /// </summary>
            public string SpeakerNotes { get { return (string)this["SpeakerNotes"]; } }
            public bool IsSpeakerNotesNull() { return IsNull("SpeakerNotes"); }
        }
    }
}
