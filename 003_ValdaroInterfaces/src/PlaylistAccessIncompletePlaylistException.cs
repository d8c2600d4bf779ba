/*
 * Carries a partial CueDTO list through PartialList, with or without a message.
 */
using System.Collections.Generic;
using Valdaro.DTO;

namespace Valdaro.Interfaces
{
	public class PlaylistAccessIncompletePlaylistException : PlaylistAccessException
	{
		/// <summary>
		/// Stores the caller's list reference as given, without a copy or a null check, so later
		/// changes to that list show through PartialList.
		/// </summary>
		private List<CueDTO> _PartialList;

		public PlaylistAccessIncompletePlaylistException(List<CueDTO> partialList)
		{
			_PartialList = partialList;
		}

		public PlaylistAccessIncompletePlaylistException(string message, List<CueDTO> partialList)
			: base(message)
		{
			_PartialList = partialList;
		}

		public List<CueDTO> PartialList
		{
			get { return _PartialList; }
			private set { _PartialList = value; }
		}
	}
}
