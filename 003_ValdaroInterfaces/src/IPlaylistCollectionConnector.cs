/*
 * Hands out an IPlaylistConnector for a playlist id and offers list-level create, rename, copy and
 * delete; create, rename and copy return the resulting CuelistDTO.
 */
using System.Collections.Generic;
using Valdaro.DTO;

namespace Valdaro.Interfaces
{
	/// <summary>
	/// Provides access to the global collection of playlists.
	/// </summary>
	public interface IPlaylistCollectionConnector
	{
		IMWProxy MWProxy();

		IPlaylistConnector GetPlaylistConnector(uint PlaylistID);
		int Count();
		bool GetName(uint PlaylistID, out string Name);
		CuelistDTO New(string name);
		List<CuelistDTO> GetCuelists();
		CuelistDTO Rename(uint PlaylistID, string newName);
		CuelistDTO Copy(uint PlaylistID, string newName);
		void Delete(uint PlaylistID);
	}
}
