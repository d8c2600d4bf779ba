/*
 * Reads, edits and positions the cues of one playlist; Insert and Append each accept a file name
 * or an existing media id, and positions are signed ints while ids are uint.
 */
using System.Collections.Generic;
using Valdaro.DTO;

namespace Valdaro.Interfaces
{
	/// <summary>
	/// Provides access to a single playlist.
	/// </summary>
	public interface IPlaylistConnector
	{
		int Count();

		List<CueDTO> GetCues();
		List<CueDTO> GetCuesInOrder();

		CueDTO GetCueInfo(uint CueID);
		void SetCueInfo(CueDTO info);

		CueDTO Insert(string filename, int Position);
		CueDTO Insert(uint MediaID, int Position);
		CueDTO Append(string filename);
		CueDTO Append(uint MediaID);

		void Move(uint CueID, int Position);
		void Delete(uint CueID);
	}
}
