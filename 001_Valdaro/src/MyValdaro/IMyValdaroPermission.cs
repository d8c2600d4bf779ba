namespace Valdaro.MyValdaro {
	/// <summary>
	/// One access level: the text shown to the user and the value sent with an upload.
	/// </summary>
	public interface IMyValdaroPermission {
		string DisplayString { get; }
		string Value { get; }
	}
}
