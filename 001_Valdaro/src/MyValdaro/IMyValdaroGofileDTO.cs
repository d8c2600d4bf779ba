using System;

namespace Valdaro.MyValdaro {
	/// <summary>
	/// One record of the portal's gofile list (see MyValdaroGofileDTO for each field).
	/// </summary>
	public interface IMyValdaroGofileDTO {
		string Title { get; }
		string Description { get; }
		string Name { get; }
		long FileID { get; }
		string Link { get; }
		long Size { get; }
		DateTime Date { get; }
		string Owner { get; }
		string DisplayName { get; }
		string GroupName { get; }
		bool HasGroupName { get; }
	}
}
