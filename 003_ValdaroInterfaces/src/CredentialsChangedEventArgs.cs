/*
 * Wraps a CredentialsChangedState that is set once in the constructor and is read-only afterwards.
 */
namespace Valdaro.Interfaces
{
	public class CredentialsChangedEventArgs
	{
		public CredentialsChangedEventArgs(CredentialsChangedState state)
		{
			State = state;
		}

		public CredentialsChangedState State { get; private set; }
	}
}
