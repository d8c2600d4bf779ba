/*
 * Starts and ends a session and reports whether it is active, its start time, its duration and its
 * online state.
 */
using System;

namespace Valdaro.Interfaces
{
	public interface ISessionManager
	{
		void Start();
		void End();

		bool IsSessionActive { get; }
		DateTime StartTime { get; }
		TimeSpan Duration { get; }
		bool IsOnline { get; }

		bool RequestLicenseUpdates { get; set; }
	}
}
