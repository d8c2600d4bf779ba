namespace Valdaro.MyValdaro {
	/// <summary>
	/// A gofile shown in the My Valdaro tree, to be downloaded as a playlist.
	/// </summary>
	public interface IMyValdaroGofile {
		string Title { get; }
	}
}
