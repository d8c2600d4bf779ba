/*
 * Exercises the playlist engine through PlaylistCollectionConnector, the IPlaylistConnector of
 * each playlist, the IMWProxy media records and TOutputProxy outputs, checking both results and
 * the exception each failure raises. Each test creates uniquely named playlists and files under a
 * TempAppData disposed with the test instance, so tests do not see each other's data even though
 * the engine state behind the connector is shared. Cues refer to media records by ID, and a record
 * lasts while its creator or a cue still holds a reference.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GrassrootConnection;
using Valdaro.DTO;
using Valdaro.Interfaces;
using Xunit;
using Status = Valdaro.DTO.OutputDTO.OutputStatusDTO;

namespace Valdaro.Tests
{
	/// <summary>
	/// The engine keeps its state for the whole process: each test makes its own playlists and
	/// files, and the tests that drive the shared outputs run together in this collection.
	/// </summary>
	[Collection("Grassroot engine")]
	public class GrassrootConnectionTests : IDisposable
	{
		/// <summary>
		/// Used as a cue or media ID the engine does not know.
		/// </summary>
		const uint Unknown = uint.MaxValue;
		readonly PlaylistCollectionConnector conn = new PlaylistCollectionConnector();
		readonly TempAppData files = new TempAppData();

		public void Dispose() { files.Dispose(); }

		/// <summary>
		/// Every file gets the same text, so the cue type the engine gives it comes from the
		/// extension: .jpg Image, .mp3 Audio, .pdf PDF.
		/// </summary>
		string NewFile(string ext)
		{
			string path = files.File(Guid.NewGuid().ToString("N") + ext);
			File.WriteAllText(path, "media");
			return path;
		}

		/// <summary>
		/// The GUID keeps this playlist's name apart from those of other tests in the shared
		/// engine.
		/// </summary>
		CuelistDTO NewList() { return conn.New("Test " + Guid.NewGuid().ToString("N")); }

		[Fact]
		public void PlaylistsAreCreatedListedRenamedCopiedAndDeleted()
		{
			CuelistDTO list = NewList();
			// Names compare without case, so the upper-case name is already taken and the engine
			// appends " (2)".
			CuelistDTO twin = conn.New(list.Name.ToUpper());
			Assert.Equal(list.Name.ToUpper() + " (2)", twin.Name);
			Assert.Contains(conn.GetCuelists(), c => c.ID == list.ID && c.Name == list.Name);
			Assert.Equal(conn.GetCuelists().Count, conn.Count());

			string name = "Renamed " + Guid.NewGuid();
			Assert.Equal(name, conn.Rename(twin.ID, name).Name);
			Assert.True(conn.GetName(twin.ID, out string read) && read == name);

			CueDTO cue = conn.GetPlaylistConnector(list.ID).Append(NewFile(".jpg"));
			// Copying to the twin's new name gives "name (2)"; the copied cue gets a new ID but
			// keeps the same media record.
			CuelistDTO copy = conn.Copy(list.ID, name);
			Assert.Equal(name + " (2)", copy.Name);
			CueDTO copied = conn.GetPlaylistConnector(copy.ID).GetCues().Single();
			Assert.True(copied.ID != cue.ID && copied.BackgroundMediaID == cue.BackgroundMediaID);

			// After deletion GetName returns false rather than throwing.
			conn.Delete(list.ID);
			Assert.False(conn.GetName(list.ID, out read));
			Assert.DoesNotContain(conn.GetCuelists(), c => c.ID == list.ID);
		}

		[Fact]
		public void CuesAreAppendedInsertedMovedDeletedAndReadByIdAndInOrder()
		{
			string file = NewFile(".jpg");
			IPlaylistConnector pc = conn.GetPlaylistConnector(NewList().ID);
			CueDTO first = pc.Append(file);
			// Insert takes a media ID or a file path; inserting the file already appended reuses
			// its media record.
			CueDTO byMedia = pc.Insert(first.BackgroundMediaID, 0);
			CueDTO byName = pc.Insert(file, 1);
			CueDTO page = pc.Append("http://localhost/" + Guid.NewGuid());
			Assert.Equal(first.BackgroundMediaID, byName.BackgroundMediaID);
			Assert.Equal(1, byName.Position);

			// Before: byMedia, byName, first, page at 0 to 3; moving first to 0 gives first,
			// byMedia, byName, page, and deleting byMedia leaves first, byName, page at 0, 1, 2.
			pc.Move(first.ID, 0);
			pc.Delete(byMedia.ID);
			uint[] order = { first.ID, byName.ID, page.ID };
			Assert.Equal(order, pc.GetCuesInOrder().Select(c => c.ID));
			Assert.Equal(new[] { 0, 1, 2 }, pc.GetCuesInOrder().Select(c => c.Position));
			// GetCues returns cues by ascending ID, not by playlist order.
			Assert.Equal(order.OrderBy(id => id), pc.GetCues().Select(c => c.ID));
			Assert.Equal(2, pc.GetCueInfo(page.ID).Position);
			Assert.Equal(3, pc.Count());
		}

		[Fact]
		public void CueInfoUpdatesPlaybackValuesButNotTheOrder()
		{
			IPlaylistConnector pc = conn.GetPlaylistConnector(NewList().ID);
			CueDTO cue = pc.Append(NewFile(".avi"));
			// The first value, 5, is the position; it comes back as 0, the cue's place in the
			// playlist, while the other five values are stored.
			cue.Update(5, 3, 10, 20, 55, true);
			pc.SetCueInfo(cue);
			CueDTO back = pc.GetCueInfo(cue.ID);
			Assert.Equal(new object[] { 0, 3, 10, 20, 55, true }, new object[] { back.Position, back.ThumbLoc, back.MarkIn, back.MarkOut, back.Volume, back.Loop });
		}

		[Fact]
		public void FailuresRaiseTheirPlaylistAccessExceptions()
		{
			CuelistDTO list = NewList();
			IPlaylistConnector pc = conn.GetPlaylistConnector(list.ID);
			CueDTO cue = pc.Append(NewFile(".png"));
			Assert.Throws<PlaylistAccessCueNotFoundException>(() => pc.GetCueInfo(Unknown));
			// Position 2 lies beyond the end of a playlist holding one cue, as does the move to 1
			// below.
			Assert.Throws<PlaylistAccessCueInsertFailedException>(() => pc.Insert(cue.BackgroundMediaID, 2));
			Assert.Throws<PlaylistAccessCueInsertFailedException>(() => pc.Append(Unknown));
			// A path to a file that was never written cannot be appended.
			Assert.Throws<PlaylistAccessCueInsertFailedException>(() => pc.Append(files.File(Guid.NewGuid() + ".jpg")));
			Assert.Throws<PlaylistAccessCueMoveFailedException>(() => pc.Move(cue.ID, 1));
			Assert.Throws<PlaylistAccessCueMoveFailedException>(() => pc.Move(Unknown, 0));
			Assert.Throws<PlaylistAccessCueDeleteFailedException>(() => pc.Delete(Unknown));
			Assert.Throws<PlaylistAccessCueSetInfoFailedException>(() => pc.SetCueInfo(new CueDTO(Unknown, 0, 0, 0, 0, 0, -1, "", 100, false)));

			conn.Delete(list.ID);
			Assert.Throws<PlaylistAccessMissingPlaylistException>(() => conn.GetPlaylistConnector(list.ID));
			Assert.Throws<PlaylistAccessDeleteFailedException>(() => conn.Delete(list.ID));
			Assert.Throws<PlaylistAccessRenameFailedException>(() => conn.Rename(list.ID, "Any"));
			Assert.Throws<PlaylistAccessCopyFailedException>(() => conn.Copy(list.ID, "Any"));
			// A name of a single space is refused.
			Assert.Throws<PlaylistAccessCreationFailedException>(() => conn.New(" "));
		}

		[Fact]
		public void MediaRecordsAreCopiedInFoundAndReleasedByReferenceCount()
		{
			IMWProxy mw = conn.MWProxy();
			string kept = NewFile(".jpg"), moved = NewFile(".mp3"), other = NewFile(".pdf");
			// The second argument moves the file: the kept file stays with its path and write time
			// in the record, while the moved one leaves its place and is stored in the shadow
			// folder.
			MediaDTO copy = mw.CreateRecord(kept, false);
			MediaDTO move = mw.CreateRecord(moved, true);
			Assert.True(File.Exists(kept) && !File.Exists(moved));
			Assert.Equal(new object[] { kept, File.GetLastWriteTime(kept), DTOCueType.Image }, new object[] { copy.Path, copy.LastModified, copy.CueType });
			Assert.Equal(DTOCueType.Audio, move.CueType);
			Assert.True(mw.GetShadowPath(out string shadow));
			Assert.True(mw.GetMediaPath(move.ID, out string stored));
			Assert.True(File.Exists(stored) && Path.GetDirectoryName(stored) == shadow);

			// With false FindRecord only looks up; with true it creates a record for the unknown
			// file, which later lookups by path find.
			Assert.Null(mw.FindRecord(other, false));
			MediaDTO found = mw.FindRecord(other, true);
			Assert.Equal(DTOCueType.PDF, found.CueType);
			Assert.Equal(found.ID, mw.FindRecord(other, false).ID);
			Assert.Equal(kept, mw.FindRecord(copy.ID).Path);

			// The creator's reference and the cue's: the record goes with the last of them.
			IPlaylistConnector pc = conn.GetPlaylistConnector(NewList().ID);
			CueDTO cue = pc.Append(move.ID);
			// False while the cue still holds a reference; deleting the cue drops the last one,
			// which removes the record and its stored file.
			Assert.False(mw.DecrementRefCount(move.ID));
			pc.Delete(cue.ID);
			Assert.Null(mw.FindRecord(move.ID));
			Assert.False(File.Exists(stored));
			// The copied record had only its creator's reference, so one decrement returns true
			// and removes it.
			Assert.True(mw.DecrementRefCount(copy.ID));
			Assert.Null(mw.FindRecord(copy.ID));
		}

		[Fact]
		public void PresentationSlidesGiveItsDurationAndSubCues()
		{
			// The zip with three slide entries is read as a presentation with a duration of 3 and
			// sub-cues numbered 1 to 3.
			string file = files.File(Guid.NewGuid().ToString("N") + ".pptx");
			using (ZipArchive zip = new ZipArchive(File.Create(file), ZipArchiveMode.Create))
				for (int i = 1; i <= 3; i++) zip.CreateEntry("ppt/slides/slide" + i + ".xml");
			IMWProxy mw = conn.MWProxy();
			MediaDTO media = mw.FindRecord(file, true);
			Assert.Equal(new object[] { DTOCueType.PPT, 3 }, new object[] { media.CueType, media.Duration });
			Assert.Equal(new[] { 1, 2, 3 }, mw.GetSubCues(media.ID).Select(s => s.ID));
		}

		[Fact]
		public void AnOutputKeepsItsStateAndSavesItIntoTheCue()
		{
			CuelistDTO list = NewList();
			CueDTO cue = conn.GetPlaylistConnector(list.ID).Append(NewFile(".avi"));

			TOutputProxy prep = new TOutputProxy(TOutputProxy.VideoPrepType);
			prep.OpenCue(cue.ID, list.ID);
			prep.SetVolume(40);
			// Position 12 becomes mark in, the jump of 8 moves to 20, and 20 becomes both mark out
			// and thumbnail, which the setters return.
			prep.SetPosition(12, true);
			prep.SetMarkIn(false);
			prep.Jump(8, true);
			Assert.Equal(20, prep.SetMarkOut(false));
			Assert.Equal(20, prep.SetThumbnail());
			prep.SetLoop(true);
			prep.Play(true);
			OutputDTO info = prep.GetInfo();
			Assert.Equal(new object[] { cue.ID, list.ID, cue.BackgroundMediaID, 20, 40, 12, 20, 20, true, Status.playing },
				new object[] { info.CueID, info.PlaylistID, info.MediaID, info.Position, info.Volume, info.MarkIn, info.MarkOut, info.ThumbLoc, info.LoopEnabled, info.Status });
			// Setting 30, beyond the mark out of 20, leaves the position at 20.
			prep.SetPosition(30);
			prep.Pause();
			Assert.Equal(new object[] { 20, Status.paused }, new object[] { prep.GetInfo().Position, prep.GetInfo().Status });

			// Closing with true writes mark in, mark out, thumbnail and volume into the cue, and
			// the output then reports cue ID 0.
			prep.CloseCue(true);
			CueDTO saved = conn.GetPlaylistConnector(list.ID).GetCueInfo(cue.ID);
			Assert.Equal(new[] { 12, 20, 20, 40 }, new[] { saved.MarkIn, saved.MarkOut, saved.ThumbLoc, saved.Volume });
			Assert.Equal(0u, prep.GetInfo().CueID);
		}

		[Fact]
		public void TheMainOutputNavigatesBackAndForward()
		{
			TOutputProxy main = new TOutputProxy(TOutputProxy.MainOutputType);
			main.Navigate("http://localhost/a");
			main.Navigate("http://localhost/b");
			// navBusy and navDone appear in the first GetInfo after a navigation and are gone from
			// the next, while the history flag stays.
			Assert.Equal(Status.backwardHistory | Status.navBusy | Status.navDone, main.GetInfo().Status);
			Assert.Equal(Status.backwardHistory, main.GetInfo().Status);
			Assert.Equal("http://localhost/b", main.GetInfo().CurrentURL);
			main.NavigateBackward();
			Assert.Equal(Status.forwardHistory | Status.navBusy | Status.navDone, main.GetInfo().Status);
			Assert.Equal("http://localhost/a", main.GetInfo().CurrentURL);
			main.NavigateForward();
			Assert.Equal("http://localhost/b", main.GetInfo().CurrentURL);
		}

		[Fact]
		public void DisplaySettingsAreReadBackAsPut()
		{
			// The display settings are shared by the engine, so they are put back before
			// asserting, leaving other tests unaffected even when an assertion fails.
			OutputSettingsDTO before = TOutputProxy.GetSettings();
			TOutputProxy.PutSettings(new OutputSettingsDTO((uint)DisplayModeDTO.Solo, 7, (uint)AudioLoopModeDTO.LoopAll, true, true));
			OutputSettingsDTO s = TOutputProxy.GetSettings();
			TOutputProxy.PutSettings(before);
			Assert.Equal(new object[] { DisplayModeDTO.Solo, (DisplayModeDTO)7, AudioLoopModeDTO.LoopAll, true, true },
				new object[] { s.DisplayMode, s.ValidDisplayModes, s.AudioLoopMode, s.Dissolve, s.SuppressPreview });
		}
	}
}
