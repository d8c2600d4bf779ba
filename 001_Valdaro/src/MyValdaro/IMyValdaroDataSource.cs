using System.Collections.Generic;

namespace Valdaro.MyValdaro {
	/// <summary>
	/// The gofiles the portal lists for the user.
	/// </summary>
	public interface IMyValdaroDataSource {
		IEnumerable<IMyValdaroGofileDTO> Gofiles { get; }
	}
}
