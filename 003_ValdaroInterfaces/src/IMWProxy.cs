using System.Collections.Generic;
using Valdaro.DTO;

namespace Valdaro.Interfaces
{
	public interface IMWProxy
	{
		/// <summary>
		/// When deleteAfterCopy is set the source file is removed after it is copied in.
		/// </summary>
		MediaDTO CreateRecord(string path, bool deleteAfterCopy);

		/// <summary>
		/// Returns whether the Media Warehouse recordset was decremented to zero or not
		/// </summary>
		bool DecrementRefCount(uint mediaID);

		/// <summary>
		/// With insert set, a missing path gets a new record.
		/// </summary>
		MediaDTO FindRecord(string path, bool insert);
		MediaDTO FindRecord(uint mediaID);

		bool GetMediaPath(uint mediaID, out string mediaPath);

		bool GetAppDataRoot(out string path);
		bool GetAppDataPath(out string path);
		bool GetShadowPath(out string path);
		bool GetUpdatePath(out string path);

		/// <summary>
		/// Calls that lock must be paired with UnlockDatabase; the timeout overload may return
		/// false.
		/// </summary>
		bool LockDatabase();
		bool LockDatabase(int timeout);
		bool UnlockDatabase();

		IList<SubCueDTO> GetSubCues(uint mediaID);
	}
}
