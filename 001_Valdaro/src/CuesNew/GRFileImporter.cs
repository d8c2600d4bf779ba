/*
 * Imports a zip archive as a new cuelist in the catalog. Import opens the archive and rejects an
 * empty one. If the archive holds an entry named PlaylistManifestName it takes the manifest path,
 * ImportPlaylist; otherwise ImportZipFile turns each file entry into a cue in archive order. Both
 * paths create the cuelist, extract files into a temporary directory keyed by its ID, register
 * them through MWProxy and hold the catalog database lock during that work. Their finally blocks
 * release the lock and, unless the import completed, remove the directory and the cuelist.
 * Failures reach the caller as GRFileImportException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Valdaro.DTO;
using Valdaro.Interfaces;
using Valdaro.Utils;
using ICSharpCode.SharpZipLib.Zip;
using System.Data;

namespace Valdaro.CuesNew
{
    class GRFileImporter : GRCuelistImportExport
    {
        /// <summary>
        /// Set once by the constructor and read by Import and the two import paths. Only _fileName
        /// is used in error messages.
        /// </summary>
        private string                  _fileName;
        private string                  _newCuelistName;
        private IBackgroundTaskProgress _progress;
        private GRCuelistCatalog        _catalog;

        internal GRFileImporter(string fileName, string newCuelistName, IBackgroundTaskProgress progress, GRCuelistCatalog catalog)
        {
            _fileName = fileName;
            _newCuelistName = newCuelistName;
            _progress = progress;
            _catalog = catalog;
        }

        /// <summary>
        /// The non-recursive Delete removes only empty subdirectories. The exception for a
        /// non-empty or locked one is swallowed so the loop goes on to the rest.
        /// </summary>
        internal static void CleanTemporaryDirectory()
        {
            DirectoryInfo root = new DirectoryInfo(GetImportTempPath());

            foreach (DirectoryInfo d in root.GetDirectories())
                try
                {
                    d.Delete();
                }
                catch (Exception)
                { }

        }

        /// <summary>
        /// Returns null when the progress object reports a pending cancellation.
        /// </summary>
        internal IImportedCuelist Import()
        {
            try
            {
                using (ZipFile zf = new ZipFile(_fileName))
                {
                    if (zf.Count == 0)
                        throw new GRFileImportException("Empty file");
                    ZipEntry manifest;
                    if ((manifest = zf.GetEntry(PlaylistManifestName)) != null)
                        return ImportPlaylist(zf, manifest);
                    return ImportZipFile(zf);
                }
            }
            catch (GRFileImportException)
            {
                throw;
            }
            catch (FileNotFoundException exc)
            {
                throw new GRFileImportException("File " + _fileName + " not found", exc);
            }
            catch (FileFormatException exc)
            {
                throw new GRFileImportException("File " + _fileName + " is not a valid archive", exc);
            }
            catch (ZipException exc)
            {
                throw new GRFileImportException("File " + _fileName + " is not a valid archive", exc);
            }
            catch (Exception exc)
            {
                throw new GRFileImportException("Failed", exc);
            }
        }

        /// <summary>
        /// Every file entry becomes one cue, appended in archive order. Entries for which
        /// CreateRecord returns null are skipped without an error.
        /// </summary>
        private IImportedCuelist ImportZipFile(ZipFile zf)
        {
            CuelistDTO cldto = null;
            IPlaylistConnector pc = null;
            DirectoryInfo workD = null;
            bool completed = false;
            bool locked = false;
            try
            {
                List<CueDTO> cues = new List<CueDTO>();
                FileInfo fi = new FileInfo(zf.Name);

                cldto = _catalog.Connector.New(_newCuelistName);
                pc = _catalog.Connector.GetPlaylistConnector(cldto.ID);

                // Created before the lock is taken, so a lock timeout still goes through the
                // finally cleanup and deletes the new cuelist.
                workD = GetImportTempDir(cldto.ID);
                workD.Create();

                // One generator serves the whole loop. This matters because CopyStream opens with
                // CreateNew and would throw on a repeated target name.
                UniqueFilenameGenerator gen = new UniqueFilenameGenerator();

                if (!_catalog.LockDatabase())
                {
                    throw new GRFileImportTimeoutException();
                }
                locked = true;
                for (int i = 0; i < zf.Count; i++)
                {
                    if (_progress.CancelPending)
                    {
                        _progress.Cancelled = true;
                        return null;
                    }

                    // i is the index before extraction, so for 10 entries the reported values are
                    // 1 (0 clamped up), 10, 20 … 90.
                    SetProgress((i * 100) / zf.Count);
                    ZipEntry zaEntry = zf[i];
                    if (zaEntry.IsFile)
                    {
                        FileInfo xfi = new FileInfo(zaEntry.Name);
                        string filename = Path.Combine(workD.FullName, gen.GetUniqueFilename(xfi));
                        CopyStream(zf.GetInputStream(i), filename);
                        var media = _catalog.MWProxy.CreateRecord(filename, true);
                        if( media != null )
                        {
                            var c = pc.Append(media.ID);
                            if( c != null ) 
                                cues.Add( c );

                            // Releases the reference that CreateRecord took once the cue holds the
                            // media ID.
                            _catalog.MWProxy.DecrementRefCount( media.ID );
                        }
                    }
                }

                completed = true;
                return new GRImportedCuelist(cldto, cues);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if(locked)
                    _catalog.UnlockDatabase();
                // completed is still false after an exception or a cancellation return, so both of
                // those undo the new cuelist. On success the extracted files stay in workD.
                if (!completed && cldto != null)
                {
                    if (workD != null)
                        workD.Delete(true);
                    _catalog.Connector.Delete(cldto.ID);
                }
            }
        }

        /// <summary>
        /// Clamps to 1..99 after casting. For example, 0 becomes 1 and 100 becomes 99, so even the
        /// final SetProgress(100) reports 99.
        /// </summary>
        private void SetProgress(long p)
        {
            _progress.Progress = Math.Min(Math.Max((int)(p), 1), 99);
        }

        private IImportedCuelist ImportPlaylist(ZipFile zf, ZipEntry playlistManifest)
        {
            CuelistDTO cldto = null;
            IPlaylistConnector pc = null;
            DirectoryInfo workD = null;
            bool completed = false;
            ExternalPlaylist ep = new ExternalPlaylist();
            bool locked = false;
            try
            {
                List<CueDTO> cues = new List<CueDTO>();
                FileInfo fi = new FileInfo(zf.Name);

                try
                {
                    // The manifest is decoded as UTF-8 from the memory buffer, limited to
                    // ms.Length because GetBuffer can return a longer array.
                    Stream s = zf.GetInputStream(playlistManifest);
                    MemoryStream ms = new MemoryStream();
                    CopyStream(s, ms);
                    ep.ReadXml(new StringReader(new UTF8Encoding().GetString(ms.GetBuffer(), 0, (int)ms.Length)));
                }
                catch (DataException)
                {
                    throw new GRFileImportException("Playlist " + _fileName + " is not valid");
                }
                catch (Exception)
                {
                    // Any read failure other than DataException treats the archive as a plain zip.
                    // Nothing has been created or locked yet, so this method's finally has nothing
                    // to undo, and ImportZipFile does its own cleanup.
                    return ImportZipFile(zf);
                }

                // The manifest must define at least one playlist and at least one cue.
                if (ep.Playlists.Count == 0 || ep.Cues.Count == 0)
                    throw new GRFileImportException("Playlist " + _fileName + " contains no cues");

                if (!_catalog.LockDatabase())
                {
                    throw new GRFileImportTimeoutException();
                }
                locked = true;
                cldto = _catalog.Connector.New(_newCuelistName);
                pc = _catalog.Connector.GetPlaylistConnector(cldto.ID);

                workD = GetImportTempDir(cldto.ID);
                workD.Create();

                UniqueFilenameGenerator gen = new UniqueFilenameGenerator();

                // The extra step keeps the media phase below 100. With 4 media rows, stepsMax is 5
                // and progress goes 20, 40, 60, 80.
                int stepsMax = ep.Media.Count + 1;
                int stepsCount = 0;
                // The rows whose ID was replaced by a record that CreateRecord made here.
                List<ExternalPlaylist.MediaRow> created = new List<ExternalPlaylist.MediaRow>();

                try
                {
                    foreach (var r in ep.Media)
                    {
                        if (_progress.CancelPending)
                        {
                            _progress.Cancelled = true;
                            return null;
                        }

                        // A file name takes precedence over a URL. A file row whose entry is
                        // missing from the archive is skipped and keeps the ID from the manifest.
                        // A row with neither field keeps its ID as well.
                        if (!r.IsFileNameNull()) // is local
                        {
                            FileInfo xfi;
                            xfi = new FileInfo(r.FileName);
                            ZipEntry zaEntry = zf.GetEntry(r.FileName);
                            if (zaEntry != null)
                            {
                                var filename = Path.Combine(workD.FullName, gen.GetUniqueFilename(xfi));
                                CopyStream(zf.GetInputStream(zaEntry), filename);
                                var media = _catalog.MWProxy.CreateRecord(filename, true);
                                if (media != null)
                                {
                                    // The new record ID replaces the manifest's ID in the row, and
                                    // created records it so the finally below can release it.
                                    r.ID = (int)media.ID;
                                    created.Add(r);
                                }
                                else
                                    throw new GRFileImportException("Unable to insert file " + r.FileName);
                            }
                        }
                        else if (!r.IsURLNull()) // url
                        {
                            // URLs are looked up rather than extracted, and a URL without a record
                            // fails the whole import.
                            var media = _catalog.MWProxy.FindRecord(r.URL, true);
                            if (media != null)
                            {
                                r.ID = (int)media.ID;
                            }
                            else
                                throw new GRFileImportException("Unable to insert URL " + r.URL);
                        }
                        SetProgress((++stepsCount) * 100 / stepsMax);
                    }

                    foreach (var row in ep.Cues)
                    {
                        if (_progress.CancelPending)
                        {
                            _progress.Cancelled = true;
                            return null;
                        }
                        // Cue rows with a zero or negative MediaID produce no cue.
                        if (row.MediaID > 0)
                        {
                            var c = pc.Append((uint)row.MediaID);
                            if (c != null)
                            {
                                // Copies the manifest's position, thumbnail location, marks,
                                // volume and loop flag into the cue, and SetCueInfo stores them.
                                c.Update(row.Position, row.ThumbLoc, row.MarkIn, row.MarkOut, row.Volume, row.Loop);
                                try
                                {
                                    pc.SetCueInfo(c);
                                }
                                catch (PlaylistAccessCueSetInfoFailedException exc)
                                {
                                    // Deletes the cue just appended before failing. The outer
                                    // finally then deletes the whole cuelist anyway.
                                    pc.Delete(c.ID);
                                    throw new GRFileImportException("System error", exc);
                                }
                                if (!row.IsSpeakerNotesNull())
                                {
                                    // Speaker notes are set after SetCueInfo, so they travel on
                                    // the returned cue objects and are not part of that call.
                                    c.SpeakerNotes = row.SpeakerNotes;
                                }
                                foreach (var sc in row.GetSubCuesRows())
                                {
                                    if (!sc.IsSpeakerNotesNull())
                                    {
                                        if (c.SubCueSpeakerNotes == null)
                                        {
                                            c.SubCueSpeakerNotes = new Dictionary<int, string>();
                                        }
                                        // Dictionary.Add throws on a repeated sub-cue Index, and
                                        // that exception fails the import.
                                        c.SubCueSpeakerNotes.Add(sc.Index, sc.SpeakerNotes);
                                    }
                                }
                                if (c != null)
                                    cues.Add(c);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // This runs on success, failure and cancellation. It releases the reference
                    // that CreateRecord took for each extracted file row that received an ID. URL
                    // rows, and file rows that kept the manifest's ID, are not released here.
                    foreach (ExternalPlaylist.MediaRow r in created)
                    {
                        if (!r.IsFileNameNull() && r.ID > 0)
                            _catalog.MWProxy.DecrementRefCount((System.UInt32)r.ID);
                    }
                }

                SetProgress(100);
                completed = true;
                return new GRImportedCuelist(cldto, cues);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The lock is released before the cleanup, which then deletes the cuelist and the
                // directory for any exit that did not complete, including cancellation.
                if(locked)
                    _catalog.UnlockDatabase();
                if (!completed && cldto != null)
                {
                    if (workD != null)
                        workD.Delete(true);
                    _catalog.Connector.Delete(cldto.ID);
                }
            }
        }

        /// <summary>
        /// FileMode.CreateNew throws if the target already exists, which makes the unique name
        /// necessary.
        /// </summary>
        private static void CopyStream(Stream source, string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.CreateNew))
                CopyStream(source, fs);
        }

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0, so it reads the source to its end.
        /// </summary>
        private static void CopyStream(Stream source, Stream target)
        {
            byte[] buffer = new byte[ 4096 ];
            int nbRead = 0;
            while ((nbRead = source.Read(buffer, 0, 4096)) > 0)
            {
                target.Write(buffer, 0, nbRead);
            }
        }

    }

    /// <summary>
    /// Returned by both import paths. It carries the new cuelist and its cues in the order they
    /// were appended: archive order for plain zips and manifest cue order for playlists.
    /// </summary>
    class GRImportedCuelist : IImportedCuelist
    {
        internal CuelistDTO cldto;
        internal List<CueDTO> cues;

        internal GRImportedCuelist(CuelistDTO _cldto, List<CueDTO> _cues)
        {
            cldto = _cldto;
            cues = _cues;
        }
    }
}
