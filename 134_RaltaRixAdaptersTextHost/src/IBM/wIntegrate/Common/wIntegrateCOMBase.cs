/*
 * Opens and closes a wIntegrate session through late-bound COM, serving as the base for the
 * wIntegrate session classes. Connect creates the wIntegrate document object, takes its Session
 * object, opens the configured session file, shows the window and bumps a shared open-session
 * count. These COM calls are marshalled onto the Synchronizer thread when called from any other
 * thread. Disconnect quits the application on that same thread before the base disconnect runs.
 * The COM type handles are static and shared by all sessions, while the application and session
 * objects belong to each instance.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Torrovio.Exceptions;

using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Text.Host.IBM.wIntegrate.Common {
  public class wIntegrateCOMBase : NativeSession {
    // Maintains the count of open sessions
    protected static int mOpenSessions = 0;

    // Type instances representing late bound COM types
    protected static Type mIApplicationType = null;

    protected static Type mISessionType = null;

    // Session object related references
    protected object mIApplicationInstance = null;

    protected object mISessionInstance = null;

    protected string mSessionName = null;

    /// <summary>
    /// Reads the session's hWnd property each time it is asked and converts the returned int to a
    /// handle; before connect, it returns IntPtr.Zero.
    /// </summary>
    public override IntPtr Hwnd {
      get {
        if (mISessionInstance != null) {
          var ptValue = (int)mISessionType.InvokeMember("hWnd",
                                                         BindingFlags.GetProperty,
                                                         null,
                                                         mISessionInstance,
                                                         null);

          return new IntPtr(ptValue);
        }

        return IntPtr.Zero;
      }
    }

    public wIntegrateCOMBase(TextScreenDefinition screenDefinition, bool supportsAsyncNotification, string sessionName)
      : base(screenDefinition, supportsAsyncNotification) {
      mSessionName = sessionName;
    }

    /// <summary>
    /// Re-enters itself through Synchronizer.Invoke when called off the owning thread and then
    /// returns, so the COM work below runs only on that thread.
    /// </summary>
    public override void InternalConnect() {
      if (Synchronizer.InvokeRequired) {
        Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(InternalConnect), null);
        return;
      }

      // Both ProgIDs are resolved together on first use and kept for the rest of the process.
      if (mIApplicationType == null) {
        mIApplicationType = Type.GetTypeFromProgID("wIntegrate.Document");
        mISessionType = Type.GetTypeFromProgID("wIntegrate.SessionCtrl.1");
      }

      //This line of code will create an instance of wIntegrateCOM and start it up.
      mIApplicationInstance = Activator.CreateInstance(mIApplicationType);

      // Get the session object so we can do stuff with it later
      mISessionInstance = mIApplicationType.InvokeMember("Session",
                                                          BindingFlags.GetProperty,
                                                          null,
                                                          mIApplicationInstance,
                                                          null);

      // Open the session
      mISessionType.InvokeMember("Open",
                                 BindingFlags.InvokeMethod,
                                 null,
                                 mISessionInstance,
                                 new object[] { mSessionName });

      //Make the application window visable to the user
      mIApplicationType.InvokeMember("Visible",
                                     BindingFlags.SetProperty,
                                     null,
                                     mIApplicationInstance,
                                     new object[] { true });

      // Increment session count
      Interlocked.Increment(ref mOpenSessions);
    }

    /// <summary>
    /// Quits the application first, then lets the base disconnect run.
    /// </summary>
    public override void Disconnect() {
      InternalDisconnect();
      base.Disconnect();
    }

    // This is extracted here because the only way this will work is if it is done on the STA thread, 
    // so we don't want any other calls in it
    private void InternalDisconnect() {
      // Marshalled the same way as InternalConnect; because of the check and early return, the
      // rest runs only on the Synchronizer thread.
      if (Synchronizer.InvokeRequired) {
        Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(InternalDisconnect), null);
        return;
      }

      // Quits only when both objects exist. A Quit failure is ignored, and the application
      // reference is cleared either way, so a second disconnect skips this block.
      if ((mIApplicationInstance != null) && mISessionInstance != null) {
        // Quit the application
        try {
          mIApplicationType.InvokeMember("Quit",
                                         BindingFlags.InvokeMethod,
                                         null,
                                         mIApplicationInstance,
                                         null);
        }
        catch {
          // Do nothing
        }
        finally {
          mIApplicationInstance = null;
        }
      }
    }

    /// <summary>
    /// Always reports no application window; the session window is exposed through Hwnd instead.
    /// </summary>
    public override IntPtr GetApplicationHwnd() {
      return IntPtr.Zero;
    }
  }
}
