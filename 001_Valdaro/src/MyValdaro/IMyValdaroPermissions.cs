using System.Collections.Generic;

namespace Valdaro.MyValdaro {
	/// <summary>
	/// The access levels the portal offers the user for an upload.
	/// </summary>
	public interface IMyValdaroPermissions {
		IEnumerable<IMyValdaroPermission> Permissions { get; }
	}
}
