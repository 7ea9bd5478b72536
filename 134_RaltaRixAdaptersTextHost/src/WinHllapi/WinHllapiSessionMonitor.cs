/*
 * Records which session instance has claimed each session id of a WinHLLAPI dll, and watches a
 * session's list of host sessions for changes. Claims live in one static dictionary keyed by dll
 * path and session id, and a single global lock guards it. The monitor runs a background thread
 * that calls QuerySessions on a timer and compares the result with the previous poll. It reports
 * new ids through SessionAdded and vanished ids through SessionRemoved. Polling ends when Stop is
 * called, when a callback returns false, or when an exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    /// <summary>
    /// Keeps track of which session instance has claimed a session of a WinHLLAPI dll.
    /// </summary>
    internal static class WinHllapiSessionClaimRegistry
    {
        private const string CLASS_NAME = nameof(WinHllapiSessionClaimRegistry);
        /// <summary>
        /// Guards every read and write of mClaimedSessions, so claims from different threads are
        /// checked and stored as one step.
        /// </summary>
        private static readonly object mSessionClaimLock = new object();
        /// <summary>
        /// Maps each (dll path, session id) pair to the one instance holding it. The path is
        /// compared exactly, so two spellings of the same dll are separate keys.
        /// </summary>
        private static readonly Dictionary<Tuple<string, char>, WinHllapiSession> mClaimedSessions = new();

        /// <summary>
        /// Returns true when the pair is newly claimed or already held by this same instance, and
        /// false when another instance holds it. For example, if A holds ("h.dll",'B'), A's call
        /// returns true and B's call returns false.
        /// </summary>
        internal static bool TryClaim(WinHllapiSession session, char? sessionId = null)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(TryClaim);

            if (session == null) throw new ArgumentNullException(nameof(session));

            // An explicit sessionId lets an instance claim an id other than its own SessionID.
            var resolvedSessionId = sessionId ?? session.SessionID;
            var sessionDescription = GetSessionDescription(resolvedSessionId, session.Dll);
            var claimKey = Tuple.Create(session.Dll, resolvedSessionId);

            lock (mSessionClaimLock)
            {
                // A key stored with a null value is treated as unclaimed and is overwritten below.
                if (mClaimedSessions.TryGetValue(claimKey, out var existingSession) && existingSession != null)
                {
                    if (ReferenceEquals(existingSession, session))
                    {
                        Diagnostic.TraceWarning(
                            TraceCategory.TEXT,
                            $"{METHOD_NAME}: [{session.Adapter.Name}] {sessionDescription} " +
                            $"is already claimed by this session instance");
                        return true;
                    }

                    Diagnostic.TraceInfo(
                        TraceCategory.TEXT,
                        $"{METHOD_NAME}: [{session.Adapter.Name}] {sessionDescription} " +
                        $"is already claimed by [{existingSession.Adapter.Name}]");
                    return false;
                }

                mClaimedSessions[claimKey] = session;

                Diagnostic.TraceInfo(
                    TraceCategory.TEXT,
                    $"{METHOD_NAME}: [{session.Adapter.Name}] Claimed {sessionDescription}");

                return true;
            }
        }

        /// <summary>
        /// Removes every key held by this instance. This covers an instance that claimed several
        /// ids through the sessionId argument.
        /// </summary>
        internal static void Release(WinHllapiSession session)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(Release);

            if (session == null) throw new ArgumentNullException(nameof(session));

            var dllName = System.IO.Path.GetFileName(session.Dll);
            lock (mSessionClaimLock)
            {
                // Keys are collected first and removed afterwards, because removing entries from a
                // Dictionary while enumerating it throws InvalidOperationException.
                var claimedKeys = new List<Tuple<string, char>>();
                foreach (var claimedSessionPair in mClaimedSessions)
                {
                    if (ReferenceEquals(claimedSessionPair.Value, session))
                        claimedKeys.Add(claimedSessionPair.Key);
                }

                if (claimedKeys.Count == 0)
                {
                    Diagnostic.TraceWarning(
                        TraceCategory.TEXT,
                        $"{METHOD_NAME}: [{session.Adapter.Name}] No claimed sessions were found for {dllName}");
                    return;
                }

                // More than one claim is still released. It is only traced as a warning.
                if (claimedKeys.Count > 1)
                {
                    Diagnostic.TraceWarning(
                        TraceCategory.TEXT,
                        $"{METHOD_NAME}: [{session.Adapter.Name}] {claimedKeys.Count} claimed session(s) were " +
                        $"found for {dllName}");
                }

                foreach (var claimedKey in claimedKeys)
                {
                    mClaimedSessions.Remove(claimedKey);

                    var sessionDescription = GetSessionDescription(claimedKey.Item2, claimedKey.Item1);
                    Diagnostic.TraceInfo(
                        TraceCategory.TEXT,
                        $"{METHOD_NAME}: [{session.Adapter.Name}] Released {sessionDescription}");
                }
            }
        }

        /// <summary>
        /// Shows only the file name of the dll, so log lines stay short.
        /// </summary>
        private static string GetSessionDescription(char sessionId, string dllPath)
        {
            return $"session {sessionId} for {System.IO.Path.GetFileName(dllPath)}";
        }
    }

    /// <summary>
    /// Represents a WinHllapiSession monitor. Enables detection of session state changes.
    /// </summary>
    public class WinHllapiSessionMonitor
    {
        private const string CLASS_NAME = nameof(WinHllapiSessionMonitor);
        private readonly WinHllapiSession mWinHllapiSession;
        private readonly int mPollDelay;
        private Thread? mSessionMonitorThread;
        private readonly object mThreadStartLock = new();
        private readonly ManualResetEventSlim mThreadStartEvent;
        private readonly ManualResetEventSlim mThreadStopEvent;
        /// <summary>
        /// Stays null until the first poll finishes, so that poll reports every session present as
        /// added.
        /// </summary>
        private Dictionary<char, QuerySessionInfo>? mPreviousSessions;

        private const int DEFAULT_POLL_DELAY = 200;
        private const int THREAD_START_TIMEOUT = 200;

        /// <summary>
        /// pollDelay is the wait in milliseconds between polls, and it also sets how fast the
        /// thread reacts to Stop.
        /// </summary>
        public WinHllapiSessionMonitor(WinHllapiSession winHllapiSession, int pollDelay = DEFAULT_POLL_DELAY)
        {
            mWinHllapiSession = winHllapiSession;
            mPollDelay = pollDelay;
            mThreadStartEvent = new ManualResetEventSlim(false);
            mThreadStopEvent = new ManualResetEventSlim(false);
        }

        /// <summary>
        /// Does nothing while a monitor thread is already running and has not been asked to stop.
        /// </summary>
        public void StartMonitoring()
        {
            lock (mThreadStartLock)
            {
                if (mThreadStopEvent.IsSet)
                    mSessionMonitorThread?.Join();   // a stopped thread may still be polling: let it end first

                // The thread sets this field to null in its finally block, so after the Join above
                // a fresh thread is created.
                if (mSessionMonitorThread == null)
                {
                    mThreadStopEvent.Reset();
                    mThreadStartEvent.Reset();

                    mSessionMonitorThread = new Thread(SessionMonitorThreadProc)
                    {
                        Name = "HllapiSession Monitor Thread",
                        IsBackground = true
                    };
                    mSessionMonitorThread.Start();

                    // If the thread does not signal within 200 ms, stop is set so it exits after
                    // its first poll, and the caller gets an exception. The field is not cleared
                    // here.
                    if (!mThreadStartEvent.Wait(THREAD_START_TIMEOUT))
                    {
                        mThreadStopEvent.Set();
                        throw new ApplicationException($"Thread {mSessionMonitorThread.Name} failed to start within {THREAD_START_TIMEOUT} ms");
                    }
                }
            }
        }

        /// <summary>
        /// Only signals the thread and does not wait for it. The thread ends after its current
        /// poll, or at once if it is waiting between polls.
        /// </summary>
        public void Stop()
        {
            mThreadStopEvent.Set();
        }

        private void SessionMonitorThreadProc()
        {
            const string METHOD_NAME = $"{CLASS_NAME}.{nameof(SessionMonitorThreadProc)}";

            // Signals before the first poll, so StartMonitoring's timeout does not include the
            // time spent in QuerySessions.
            mThreadStartEvent.Set();

            try
            {
                // Polls at once, then waits up to mPollDelay. Wait returns true when stop is set,
                // which ends the loop. When a poll fails it sets stop itself, so the wait returns
                // right away.
                do
                {
                    if (!HandleSessionUpdates())
                        mThreadStopEvent.Set();
                }

                while (!mThreadStopEvent.Wait(mPollDelay));
            }
            catch (Exception e)
            {
                // Any exception from polling or from a callback ends the thread. It is traced and
                // published here, not rethrown.
                Diagnostic.TraceError(
                    TraceCategory.TEXT,
                    $"{METHOD_NAME}: {e.GetType()} exception while polling for new sessions. Exiting thread.");
                Diagnostic.PublishException(e);
            }
            finally
            {
                Diagnostic.TraceInfo(
                    TraceCategory.TEXT,
                    $"{METHOD_NAME}: Exiting thread.");

                // Clearing the field lets a later StartMonitoring create a new thread.
                mSessionMonitorThread = null;
            }
        }

        /// <summary>
        /// Returns false when any added or removed callback fails, and that makes the thread stop.
        /// </summary>
        private bool HandleSessionUpdates()
        {
            var success = true;

            var currentSessions = mWinHllapiSession.QuerySessions();
            var currentSessionMap = new Dictionary<char, QuerySessionInfo>();
            for (var i = 0; i < currentSessions.Length; i++)
            {
                var sessionInfo = currentSessions[i];
                // If two entries share a SessionId, the later one in the array replaces the
                // earlier.
                currentSessionMap[sessionInfo.SessionId] = sessionInfo;
            }

            // Removals are checked only when all additions succeeded. The snapshot below is
            // replaced either way.
            if (!HandleSessionAdded(currentSessionMap))
            {
                success = false;
            }
            else if (!HandleSessionRemoved(currentSessionMap))
            {
                success = false;
            }

            mPreviousSessions = currentSessionMap;
            return success;
        }

        private bool HandleSessionAdded(Dictionary<char, QuerySessionInfo> currentSessionMap)
        {
            var success = true;

            foreach (var currentSessionPair in currentSessionMap)
            {
                // Example: previous {A,B} and current {B,C} report C as added here and A as
                // removed later.
                var existedBefore = mPreviousSessions?.ContainsKey(currentSessionPair.Key) ?? false;
                // Because of short-circuiting, SessionAdded runs only for ids not seen before, and
                // the loop stops at the first false.
                if (!existedBefore && !mWinHllapiSession.SessionAdded(currentSessionPair.Value))
                {
                    success = false;
                    break;
                }
            }

            return success;
        }

        private bool HandleSessionRemoved(Dictionary<char, QuerySessionInfo> currentSessionMap)
        {
            var success = true;

            // On the first poll there is no previous snapshot, so nothing counts as removed.
            if (mPreviousSessions != null)
            {
                foreach (var previousSessionPair in mPreviousSessions)
                {
                    if (!currentSessionMap.ContainsKey(previousSessionPair.Key)
                        && !mWinHllapiSession.SessionRemoved(previousSessionPair.Value))
                    {
                        success = false;
                        break;
                    }
                }
            }

            return success;
        }
    }
}
