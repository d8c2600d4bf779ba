/*
 * Logging sink: info, start and stop take strings, while critical and error take any object.
 */
namespace Valdaro.Interfaces
{
	public interface ITrace
	{
		void TraceInfo(string value);
		void TraceStart(string message);
		void TraceStop(string message);
		void TraceCritical(object value);
		void TraceError(object value);
	}
}
