/*
 * EHLLAPI session for WebConnect that does not attach to a fixed session; instead, a background
 * thread waits for a new host session to appear and then connects to it. Connect only starts the
 * monitor thread and waits up to 2 seconds for its start signal. The thread polls the session list
 * every 200 ms until the list grows, takes the first session that differs from the starting list,
 * then runs the full connect. Three manual-reset events coordinate the start, the stop request and
 * the exit between the caller and the monitor thread.
 */
using System;
using System.Threading;

using RaltaRix;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Diagnostics;

using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Text.Host.OpenConnect.WebConnect.EHllapi {
  public class WebConnectEHllapiSession : WinHllapiSession {
    // Monitors for WinHllapi changes at startup
    private Thread mSessionMonitorThread = null;

    private readonly ManualResetEvent mSessionMonitorEventStart = null;

    private readonly ManualResetEvent mSessionMonitorEventStop = null;

    private readonly ManualResetEvent mSessionMonitorEventStopped = null;

    private const int SESSION_MONITOR_THREAD_STARTUP_TIMEOUT = 2000;

    private const int SESSION_MONITOR_THREAD_STOP_TIMEOUT = 2000;

    private const int SESSION_MONITOR_POLLING_PAUSE = 200;

    public WebConnectEHllapiSession(WinHllapiAdapter adapter)
      : base((char)0x20, adapter) {
      mSerializeWinhllapiAccess = adapter.SerializeWinhllapiAccess;

      mSessionMonitorEventStart = new ManualResetEvent(false);
      mSessionMonitorEventStop = new ManualResetEvent(false);
      mSessionMonitorEventStopped = new ManualResetEvent(false);
      // Created once here; a Thread can be started only once, so a second Connect on the same
      // object throws.
      mSessionMonitorThread = new Thread(this.SessionMonitorThreadProc);
    }

    /// <summary>
    /// Acts only while the monitor thread is alive. It waits for the start signal, requests a stop
    /// and waits up to 2 seconds for the exit signal, logging a warning on timeout. It then drops
    /// the thread reference and shuts down WinHLLAPI remoting.
    /// </summary>
    public void ShutDownSessionMonitor() {
      if (mSessionMonitorThread != null && mSessionMonitorThread.IsAlive) {
        // Make sure that the session monitor thread has started before we tell it to stop
        mSessionMonitorEventStart.WaitOne(SESSION_MONITOR_THREAD_STARTUP_TIMEOUT, false);

        // Now tell it to stop
        mSessionMonitorEventStop.Set();
        if (!mSessionMonitorEventStopped.WaitOne(SESSION_MONITOR_THREAD_STOP_TIMEOUT, false)) {
          Diagnostic.TraceWarning(TraceCategory.TEXT,
                                  $"WebConnect: Session monitor thread did not shut down in {SESSION_MONITOR_THREAD_STOP_TIMEOUT} milliseconds. Forcing thread to shut down.");
        }

        mSessionMonitorThread = null;
        ShutDownWinHllapiRemoting();
      }
    }

    protected override void Initialize() {
      // Sets the HLLAPI process name to hllc before the base initialization runs.
      SetHLLAPIProcName("hllc");
      base.Initialize();
    }

    protected override void Connect() {
      Diagnostic.TraceInfo(TraceCategory.TEXT, mAdapter, null, "WebConnectEhllapiSession: Connect");
      mSessionMonitorThread.Name = "SessionMonitorThread";
      mSessionMonitorThread.IsBackground = true;
      mSessionMonitorThread.Start();

      // Only the thread's start is awaited: Connect returns before any session is found, and the
      // connection completes later on the monitor thread.
      if (!mSessionMonitorEventStart.WaitOne(SESSION_MONITOR_THREAD_STARTUP_TIMEOUT, false)) {
        throw new BaseApplicationException("Timed out waiting for Session Monitor thread to start up");
      }
    }

    protected override NativeScreen CreateNativeScreen(NativeSession session) {
      return new WebConnectEHllapiScreen(this);
    }

    /// <summary>
    /// Signals start first so that waiters unblock, then connects only if a new session was found.
    /// Any exception is published rather than thrown, so the stopped signal is set on every path.
    /// </summary>
    private void SessionMonitorThreadProc(object data) {
      try {
        mSessionMonitorEventStart.Set();

        if (WaitForSession()) {
          InternalConnect();
          SetConnected(true);
        }
      }
      catch (Exception e) {
        Diagnostic.PublishException(e);
      }

      mSessionMonitorEventStopped.Set();
    }

    /// <summary>
    /// Returns false only when a stop is requested. A shrinking list becomes the new baseline, so a
    /// session closed during the wait does not hide a new one: with 3 sessions at the start, a drop
    /// to 2 resets the baseline to 2, and a return to 3 then ends the loop.
    /// </summary>
    private bool WaitForSession() {
      // Wait for device
      QuerySessionInfo[] startSessions = QuerySessions();
      QuerySessionInfo[] sessions = startSessions;
      LogSessionInfo(startSessions);

      while (sessions.Length <= startSessions.Length) {
        if (mSessionMonitorEventStop.WaitOne(0, false)) {
          Diagnostic.TraceInfo(TraceCategory.TEXT, "WebConnect: Received stop monitoring event - Exiting");
          return false;
        }

        if (sessions.Length < startSessions.Length) {
          startSessions = sessions;
        }

        Thread.Sleep(SESSION_MONITOR_POLLING_PAUSE);
        sessions = QuerySessions();
      }

      string sessionName = string.Empty;
      for (int i = 0; i < sessions.Length; i++) {
        // Picks the first index where the IDs differ or that lies beyond the baseline, assuming
        // both lists keep the same order; with baseline A,B and current list A,C,B, it chooses C.
        if (i >= startSessions.Length || sessions[i].SessionId != startSessions[i].SessionId) {
          mSessionID = sessions[i].SessionId;
          sessionName = sessions[i].LongName;
          // The parser is re-initialized right after the session ID changes.
          InitializeHllapiDataParser();
          break;
        }
      }

      Diagnostic.TraceInfo(TraceCategory.TEXT, $"WebConnect: Connection to session {mSessionID} - {sessionName}");
      return true;
    }

    /// <summary>
    /// Builds one log line listing every starting session as [ID-name], with trailing spaces
    /// trimmed from the names.
    /// </summary>
    private static void LogSessionInfo(QuerySessionInfo[] sessions) {
      string allSessions = string.Empty;
      foreach (var session in sessions)
        allSessions += $" [{session.SessionId}-{session.LongName.TrimEnd()}]";
      Diagnostic.TraceInfo(TraceCategory.TEXT, $"WebConnect: Monitoring for new session (original ={allSessions})");
    }
  }
}
