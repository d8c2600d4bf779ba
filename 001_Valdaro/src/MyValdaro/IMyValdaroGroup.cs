namespace Valdaro.MyValdaro {
	/// <summary>
	/// A node of the My Valdaro tree: a group of gofiles when IsGroupContainer, otherwise a gofile.
	/// </summary>
	public interface IMyValdaroGroup {
		bool IsGroupContainer { get; }
	}
}
