/*
 * Defines an import exception whose fixed message asks the user to retry later.
 */
namespace Valdaro.CuesNew
{
	public class GRFileImportTimeoutException : GRFileImportException
	{
		public GRFileImportTimeoutException() : base("System busy - try later") { }
	}
}
