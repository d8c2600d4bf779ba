/*
 * Export failure types, each passing a fixed message to GRFileExportException. The directory
 * variant can also carry the underlying cleanup error.
 */
using System;

namespace Valdaro.CuesNew
{
	public class GRFileExportEmptyException : GRFileExportException
	{
		public GRFileExportEmptyException() : base("Nothing to export") { }
	}

	public class GRFileExportDirectoryNotEmptyException : GRFileExportException
	{
		public GRFileExportDirectoryNotEmptyException() : base("Export directory is not empty") { }
		public GRFileExportDirectoryNotEmptyException(Exception innerException) : base("Export directory is not empty", innerException) { }
	}

	/// <summary>
	/// Thrown after the archive is written when some media files were missing.
	/// </summary>
	public class GRFileExportPartialException : GRFileExportException
	{
		public GRFileExportPartialException() : base("Some files could not be exported") { }
	}
}
