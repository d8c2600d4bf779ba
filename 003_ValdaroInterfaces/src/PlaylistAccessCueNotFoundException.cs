/*
 * Records which cue id was not found, with or without a message.
 */
namespace Valdaro.Interfaces
{
	public class PlaylistAccessCueNotFoundException : PlaylistAccessException
	{
		private uint _CueID;

		public PlaylistAccessCueNotFoundException(uint cueID)
		{
			_CueID = cueID;
		}

		public PlaylistAccessCueNotFoundException(string message, uint cueID)
			: base(message)
		{
			_CueID = cueID;
		}

		/// <summary>
		/// Other code can only read this; the value is fixed when the exception is constructed.
		/// </summary>
		public uint CueID
		{
			get { return _CueID; }
			private set { _CueID = value; }
		}
	}
}
