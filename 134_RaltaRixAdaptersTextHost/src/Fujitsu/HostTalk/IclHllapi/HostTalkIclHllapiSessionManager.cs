/*
 * Holds process-wide state shared by all HostTalk ICL sessions. The list of started adapters is
 * used to pick session ids that no connected adapter holds. The manager also tracks the id of the
 * session whose presentation space is currently active. Adapters add themselves after a successful
 * start and remove themselves on stop. Sessions and screens hold LockObject across
 * SetActiveSession and the WinHLLAPI call that follows it, while the adapter list is guarded by
 * locking the list itself.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text.Host.Fujitsu.HostTalk.IclHllapi
{
    /// <summary>
    /// Provides static management of <see cref="WinHllapiSession"/> connect parameters to avoid new 
    /// WinHLLAPI sessions conflicting with active ones. This is required because WinHLLAPI does not
    /// return separate session IDs, it instead uses the session window's shortname.
    /// </summary>
    public static class HostTalkIclHllapiSessionManager
    {
        #region Fields
        /// <summary>
        /// Guarded by locking the list; each started adapter appears at most once.
        /// </summary>
        private static List<HostTalkIclHllapiAdapter> mStartedIclHllapiAdapters = new List<HostTalkIclHllapiAdapter>();
        /// <summary>
        /// Shared by every session and screen, so that switching the active session and the
        /// following operation happen as one step.
        /// </summary>
        public static object LockObject = new object();
        private static char mActiveId; // 0 means nothing's connected
        #endregion

        /// <summary>
        /// Adds the adapter to the collection of started adapters.
        /// </summary>
        /// <param name="hostTalkIclHllapiAdapter">The adapter.</param>
        public static void AddAdapter(HostTalkIclHllapiAdapter hostTalkIclHllapiAdapter)
        {
            lock (mStartedIclHllapiAdapters)
            {
                // Duplicates are ignored with a warning, so a second start does not add a second
                // entry.
                if(mStartedIclHllapiAdapters.Contains(hostTalkIclHllapiAdapter))
                {
                    Diagnostic.TraceWarning(string.Format("{0}: already contains {1}", "HostTalkIclHllapiSessionManager.AddAdapter", hostTalkIclHllapiAdapter));
                    return;
                }
                mStartedIclHllapiAdapters.Add(hostTalkIclHllapiAdapter);
            }
        }

        /// <summary>
        /// Removes the adapter from the collection of started adapters.
        /// </summary>
        /// <param name="hostTalkIclHllapiAdapter">The adapter.</param>
        public static void RemoveAdapter(HostTalkIclHllapiAdapter hostTalkIclHllapiAdapter)
        {
            lock (mStartedIclHllapiAdapters)
            {
                if(mStartedIclHllapiAdapters.Contains(hostTalkIclHllapiAdapter) == false)
                {
                    Diagnostic.TraceWarning(string.Format("{0} does not contain {1}", "HostTalkIclHllapiSessionManager.RemoveAdapter", hostTalkIclHllapiAdapter));
                    return;
                }
                mStartedIclHllapiAdapters.Remove(hostTalkIclHllapiAdapter);
            }
        }

        /// <summary>
        /// Finds the next available session ID beginning with the starting invalid ID.
        /// </summary>
        /// <param name="startingInvalidId">The session ID to start after.</param>
        /// <returns>Available session ID.</returns>
        public static HostSessionId FindAvailableSessionId(HostSessionId startingInvalidId = HostSessionId.None)
        {
            HostSessionId availableSessionId = startingInvalidId;
            // Values come in Enum.GetValues order; the first one above the start that is not
            // Dynamic and not held by a connected started adapter wins. With no such value, the
            // start value itself is returned and an error traced. OpenAvailableSession treats that
            // as the end of its retries.
            foreach (HostSessionId sessionId in Enum.GetValues(typeof(HostSessionId)))
            {
                if (sessionId > startingInvalidId && sessionId != HostSessionId.Dynamic && IsSessionIdAvailable(sessionId))
                {
                    availableSessionId = sessionId;
                    break;
                }
            }
            if (availableSessionId == startingInvalidId)
            {
                Diagnostic.TraceError(string.Format("{0}: No available session id found", "HostTalkIclHllapiSessionManager.FindAvailableSessionId"));
            }
            return availableSessionId;
        }

        /// <summary>
        /// Sets the active session.
        /// </summary>
        /// <param name="sessionId">The session id to make active.</param>
        /// <param name="isActiveSession">if set to <c>true</c> if the session is the current active session.</param>
        public static void SetActiveSession(char sessionId, out bool isActiveSession)
        {
            // True only when the same id was the last one set; the new id is recorded either way.
            // No lock is taken here, so callers hold LockObject.
            isActiveSession = sessionId == mActiveId;
            mActiveId = sessionId;
        }

        /// <summary>
        /// Determines whether a session ID is not in use.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <returns>
        /// 	<c>true</c> if the session id is not in use; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsSessionIdAvailable(HostSessionId sessionId)
        {
            bool bIsSessionAvailable = true;
            lock (mStartedIclHllapiAdapters)
            {
                foreach (HostTalkIclHllapiAdapter adapter in mStartedIclHllapiAdapters)
                {
                    // Only adapters that are both started and connected block an id, so a started
                    // adapter whose session has not connected yet does not hold its id.
                    if(adapter.SessionID == sessionId && adapter.Session.Connected)
                    {
                        bIsSessionAvailable = false;
                        break;
                    }
                }
            }
            return bIsSessionAvailable;
        }
    }
}
