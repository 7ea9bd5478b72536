/*
 * Fixed text tags for playback log entries (step, session start and stop, control matched or
 * detached), plus a separator string.
 */
namespace Torrovio.Runtime.Core.Playback
{
    public static class PlaybackConsts
    {
        public static readonly string STEP_LOG_TAG = "Step";
        public static readonly string START_SESSION_LOG_TAG = "Start";
        public static readonly string STOP_SESSION_LOG_TAG = "Stop";
        public static readonly string MATCHED_STATUS_LOG_TAG = "Control is matched.";
        public static readonly string DETACHED_STATUS_LOG_TAG = "Control is detached.";
        public static readonly string LOG_SEPARATOR = "^";
	}
}
