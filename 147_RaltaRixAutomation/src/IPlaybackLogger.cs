/*
 * Records playback per automation session: sessions start and stop by ID, and steps log execution,
 * data flagged as sensitive or not, or exceptions.
 */
using System;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
	public interface IPlaybackLogger
	{
		void StartSession(ComponentIdentity automationId, string sessionId);
		void StopSession(ComponentIdentity automationId, string sessionId);
		void AddExecutionStep(PlaybackStepInfo stepInfo);
		void AddDataStep(PlaybackStepInfo stepInfo, object data, bool isSensitive);
		void AddExceptionStep(PlaybackStepInfo stepInfo, Exception exception);
	}

}
