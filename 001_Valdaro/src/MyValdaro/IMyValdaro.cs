namespace Valdaro.MyValdaro {
	/// <summary>
	/// The My Valdaro library that MyValdaRo.Instance() hands out. Its callers cast it to MyValdaRo
	/// and use that class's members.
	/// </summary>
	public interface IMyValdaro {
	}
}
