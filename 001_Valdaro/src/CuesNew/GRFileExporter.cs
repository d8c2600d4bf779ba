/*
 * Packages a cue list into a zip archive. GenerateManifest builds an ExternalPlaylist dataset with
 * a playlist row and rows for media, thumbnails, cues and sub-cues. Export then copies each media
 * file, writes the thumbnails and the XML manifest into a temporary export directory, zips that
 * directory to the target file and deletes the directory. When the target name ends in ".zip",
 * only media files are packaged. Progress and cancellation go through the shared
 * IBackgroundTaskProgress, and missing media files are reported only after the zip has been
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using ICSharpCode.SharpZipLib.Zip;

using Valdaro.Utils;

namespace Valdaro.CuesNew
{
	class GRFileExporter : GRCuelistImportExport
	{
		ICuelist _cuelist;
		string _cuelistName;
		string _fileName;
		IBackgroundTaskProgress _progress;
		GRCuelistCatalog _catalog;
		bool _zipOnly;

		internal GRFileExporter(ICuelist cuelist, string fileName, string cuelistName, IBackgroundTaskProgress progress, GRCuelistCatalog catalog)
		{
			_cuelist = cuelist;
			_cuelistName = cuelistName;
			_fileName = fileName;
			// The ".zip" check is case-sensitive, and it switches the export to media-only mode:
			// emptiness is judged by the number of media files, and no thumbnails or manifest are
			// written.
			_zipOnly = _fileName.EndsWith(".zip");
			_progress = progress;
			_catalog = catalog;
		}

		/// <summary>
		/// Media rows with a null file name are skipped; these come from cues that have no file
		/// info.
		/// </summary>
		int CountManifestFiles(ExternalPlaylist pl)
		{
			Int32 count = 0;

			foreach (ExternalPlaylist.MediaRow r in pl.Media)
			{
				if (!r.IsFileNameNull())
					count++;
			}
			return count;
		}

		/// <summary>
		/// Any deletion failure is wrapped in GRFileExportDirectoryNotEmptyException, with the
		/// original error kept as the inner exception.
		/// </summary>
		private void CleanExportDirectory()
		{
			try
			{
				RemoveExportDirectory(GetExportTempDir());
			}
			catch (Exception e)
			{
				throw new GRFileExportDirectoryNotEmptyException(e);
			}
		}

		/// <summary>
		/// Deletes recursively: files first, then subdirectories, then the now-empty directory
		/// itself. A directory that does not exist is left alone.
		/// </summary>
		private void RemoveExportDirectory(DirectoryInfo di)
		{
			if (di.Exists)
			{
				foreach (FileInfo fi in di.GetFiles())
				{
					RemoveExportFile(fi);
				}
				foreach (DirectoryInfo sdi in di.GetDirectories())
				{
					RemoveExportDirectory(sdi);
				}
				di.Delete();
			}
		}

		private void RemoveExportFile(FileInfo fi)
		{
			// Deleting a read-only file fails, so its flag is cleared first.
			if (fi.IsReadOnly)
			{
				fi.IsReadOnly = false;
			}
			fi.Delete();
		}

		internal void Export()
		{
			try
			{
				ExternalPlaylist exportList = GenerateManifest();
				if ((_zipOnly && CountManifestFiles(exportList) == 0) || (!_zipOnly && exportList.Cues.Count == 0))
					throw new GRFileExportEmptyException();
				// Cleaning before the export keeps leftovers from an earlier run out of the
				// archive.
				CleanExportDirectory();
				GetExportTempDir().Create();
				// The progress denominator is one step per media row plus three. For example, 7
				// media rows give 10 steps, so progress starts at 10% and each copied file adds
				// 10%.
				int numFiles = exportList.Media.Count + 3;
				int filesWritten = 1;
				SetProgress(filesWritten * 100 / numFiles);
				UniqueFilenameGenerator ufg = new UniqueFilenameGenerator();
				List<Int32> notCopied = new List<int>();
				foreach (ExternalPlaylist.MediaRow r in exportList.Media)
				{
					// Cancelling returns without writing a zip, and the finally block still
					// removes the temporary directory.
					if (_progress.CancelPending)
					{
						_progress.Cancelled = true;
						// Get out
						return;
					}
					if (!r.IsFileNameNull())
					{
						// GenerateManifest stored the file name as "name\path", so splitting at
						// the first backslash separates the display name, which seeds the unique
						// archive name, from the source path. For example,
						// "clip.mp4\C:\m\clip.mp4" splits into "clip.mp4" and "C:\m\clip.mp4".
						String[] nameparts = r.FileName.Split(@"\".ToCharArray(), 2);
						FileInfo fi = new FileInfo(nameparts[0]);
						string newFileName = ufg.GetUniqueFilename(fi);
						r.FileName = nameparts[1];
						if (File.Exists(r.FileName))
						{
							try
							{
								File.Copy(r.FileName, Path.Combine(GetExportTempPath(), newFileName));
								r.FileName = newFileName;
							}
							catch (FileNotFoundException)
							{
								notCopied.Add(r.ID);
							}
						}
						else // File doesn't exist
						{
							notCopied.Add(r.ID);
						}
						filesWritten++;
						SetProgress(filesWritten * 100 / numFiles);
					}
				}

				// Rows are deleted only after the loop, so the Media collection is not changed
				// while it is being enumerated.
				foreach (int id in notCopied)
				{
					exportList.Media.FindByID(id).Delete();
				}

				if (!_zipOnly)
				{
					foreach (ExternalPlaylist.ThumbsRow tr in exportList.Thumbs)
					{
						// Each thumbnail becomes its own JPEG file, and Source is then nulled so
						// that the manifest refers to the file instead of embedding the image
						// bytes.
						string newFileName = ufg.GetUniqueFilename("thumb" + tr.ID + ".jpg", ".jpg");
						using (FileStream outStream = new FileStream(Path.Combine(GetExportTempPath(), newFileName), FileMode.Create))
						{
							outStream.Write(tr.Source, 0, tr.Source.Length);
						}
						tr.FileName = newFileName;
						tr.SetSourceNull();
					}
				}

				if (!_zipOnly)
				{
					StreamWriter sw = new StreamWriter(Path.Combine(GetExportTempPath(), PlaylistManifestName));
					exportList.WriteXml(sw);
					sw.Close();
				}

				filesWritten++;
				SetProgress(filesWritten * 100 / numFiles);
				FastZip fz = new FastZip();
				// Recursion is off, so only files sitting directly in the temporary directory go
				// into the archive.
				fz.CreateZip(_fileName, GetExportTempPath(), false, "");
				_progress.Progress = 100;

				// This is thrown after the archive exists, so the caller still has a usable zip
				// along with the warning.
				if (notCopied.Count > 0)
				{
					throw new GRFileExportPartialException();
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// Runs on success, on cancellation and on failure. If this cleanup throws, its
				// exception replaces any earlier one.
				CleanExportDirectory();
			}
		}

		/// <summary>
		/// Builds one cue row for each GRCue and skips other entries. Media rows are deduplicated
		/// by BackgroundMediaID, so cues that share media share one row.
		/// </summary>
		private ExternalPlaylist GenerateManifest()
		{
			ExternalPlaylist exportFile = new ExternalPlaylist();
			ExternalPlaylist.PlaylistsRow plr = exportFile.Playlists.AddPlaylistsRow(_cuelistName);
			for (int i = 0; i < _cuelist.Collection.Count; i++)
			{
				GRCue thisCue = _cuelist.Collection[i] as GRCue;
				if (thisCue != null)
				{
					ExternalPlaylist.MediaRow mr = exportFile.Media.FindByID((int)thisCue.BackgroundMediaID);
					if (mr == null)
					{
						string fileName = null;
						if (thisCue.ThisFileInfo != null)
						{
							string mediaPath;
							// Uses the path from the media proxy when the lookup succeeds, and
							// otherwise falls back to the cue's full file path.
							if (!(_cuelist as GRCuelist).MWProxy.GetMediaPath(thisCue.BackgroundMediaID, out mediaPath))
							{
								mediaPath = thisCue.ThisFileInfo.FullName;
							}
							fileName = thisCue.ThisFileInfo.Name + "\\" + mediaPath;
						}
						string url = (thisCue.ThisUri != null) ? thisCue.ThisUri.ToString() : null;
						mr = exportFile.Media.AddMediaRow((int)thisCue.BackgroundMediaID, fileName, url);
					}

					byte[] imageBytes = CreateThumbnailImage(thisCue);
					ExternalPlaylist.ThumbsRow tr = null;

					if (imageBytes != null)
					{
						tr = exportFile.Thumbs.NewThumbsRow();
						tr.Source = imageBytes;
						exportFile.Thumbs.AddThumbsRow(tr);
					}

					ExternalPlaylist.CuesRow cr = exportFile.Cues.AddCuesRow(plr, mr, tr,
						thisCue.Position, thisCue.Thumbloc,
						thisCue.MarkIn, thisCue.MarkOut,
						thisCue.Volume, thisCue.Loop,
						thisCue.SpeakerNotes);

					if (thisCue.HasSubCues)
					{
						for (int j = 0; j < thisCue.SubCues.Count; j++)
						{
							// Sub-cues with empty notes are skipped, but j keeps each sub-cue's
							// original index, so the exported indexes can have gaps.
							if (!String.IsNullOrEmpty(thisCue.SubCues[j].SpeakerNotes))
								exportFile.SubCues.AddSubCuesRow(cr, j, thisCue.SubCues[j].SpeakerNotes);
						}
					}
				}
			}

			// Media IDs are renumbered -1, -2, -3 and so on in row order, and Export later looks
			// rows up by these IDs.
			for (int i = 0; i < exportFile.Media.Count; i++)
			{
				exportFile.Media[i].ID = -(i + 1);
			}
			return exportFile;
		}

		/// <summary>
		/// Returns the thumbnail as JPEG bytes, with the overlay icon stamped at the bottom-right
		/// when it fits. Returns null when there is no bitmap thumbnail or when any step throws.
		/// </summary>
		private byte[] CreateThumbnailImage(GRCue thisCue)
		{
			byte[] bImage;
			try
			{
				BitmapSource mySource = thisCue.Thumbnail as BitmapSource;
				BitmapSource myOverlay = thisCue.OverlayIcon as BitmapSource;
				if (mySource == null)
				{
					bImage = null;
				}
				else
				{
					JpegBitmapEncoder encoder = new JpegBitmapEncoder();
					if (myOverlay == null || myOverlay.Width > mySource.Width || myOverlay.Height > mySource.Height)
					{
						WriteableBitmap FinalImage = new WriteableBitmap(mySource);
						encoder.Frames.Add(BitmapFrame.Create(FinalImage));
					}
					else
					{
						WriteableBitmap FinalImage = new WriteableBitmap(mySource);
						WriteableBitmap overlayImage = new WriteableBitmap(myOverlay);
						int ol_width = overlayImage.PixelWidth;
						// For a 16-pixel-wide overlay at 32 bits per pixel, the stride is
						// (16*4*4+3)/4 = 64 bytes.
						int ol_bsize = (ol_width * (overlayImage.Format.BitsPerPixel / 8) * 4 + 3) / 4;
						byte[] overlayBits = new byte[ol_bsize * overlayImage.PixelHeight];
						// Anchors the overlay at the bottom-right corner. For a 120x90 thumbnail
						// and a 16x16 overlay, the rectangle starts at (104, 74).
						System.Windows.Int32Rect sourceRect = new System.Windows.Int32Rect((mySource.PixelWidth - overlayImage.PixelWidth), (mySource.PixelHeight - overlayImage.PixelHeight),
							overlayImage.PixelWidth, overlayImage.PixelHeight);
						overlayImage.CopyPixels(overlayBits, ol_bsize, 0);
						FinalImage.WritePixels(sourceRect, overlayBits, ol_bsize, 0);
						encoder.Frames.Add(BitmapFrame.Create(FinalImage));
					}

					MemoryStream stream = new MemoryStream();
					encoder.Save(stream);
					bImage = stream.ToArray();
				}
			}
			catch (Exception)
			{
				bImage = null;
			}
			return bImage;
		}

		private void SetProgress(long p)
		{
			// Clamped to 1–99 so only the explicit final assignment of 100 reports completion.
			_progress.Progress = Math.Min(Math.Max((int)p, 1), 99);
		}
	}
}
