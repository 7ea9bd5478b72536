/*
 * Drives a terminal emulator session through late-bound COM calls, making it a NativeSession.
 * InternalConnect loads the ReflectionIBM.Session type once, creates a session object, opens the
 * named settings, connects if needed, shows the window and waits for the connected event.
 * Disconnect runs the base disconnect and then always InternalDisconnect, which disconnects,
 * waits, and quits the COM object. Both paths first move onto the Synchronizer's thread, and a
 * static counter tracks open sessions across instances.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Adapters.Text.Host;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Host.WRQReflection
{
    public class ReflectionCOMBase : NativeSession
    {
        /// <summary>
        /// Passed as the first argument to OpenSettings and WaitForEvent on the COM object; their
        /// meaning comes from that object, not from this class.
        /// </summary>
        const int rcSettings = 1;
        const int rcEvConnected = 2;
        const int rcEvDisconnected = 3;
        /// <summary>
        /// Passed as the timeout argument to both WaitForEvent calls and quoted in the
        /// connect-timeout exception message.
        /// </summary>
        const string timeout = "0:00:30";

        /// <summary>
        /// Shared by all instances, and changed only through Interlocked so that concurrent
        /// connects and disconnects don't lose counts.
        /// </summary>
        static int mOpenSessions;

        /// <summary>
        /// Static, so the ProgID lookup in InternalConnect happens once and every later instance
        /// reuses the type, while each instance keeps its own session object.
        /// </summary>
        static Type mReflectionSessionType = null;
        object mReflectionSessionInstance = null;

        string mSessionName;

        public virtual string SessionName
        {
            get { return mSessionName; }
        }

        /// <summary>
        /// The hwnd for the host application
        /// </summary>
        public override IntPtr Hwnd
        {
            get
            {
                if ((mReflectionSessionType != null) && (mReflectionSessionInstance != null))
                {
                    // Late-bound call whose boxed result is unboxed as int; a zero handle, like a
                    // missing type or session, yields IntPtr.Zero.
                    int hwnd = (int)mReflectionSessionType.InvokeMember("GetMyWindow", BindingFlags.InvokeMethod, null, mReflectionSessionInstance, null);
                    if (hwnd != 0)
                    {
                        return new IntPtr(hwnd);
                    }
                    else
                    {
                        return IntPtr.Zero;
                    }
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// The shortName argument is accepted but not stored.
        /// </summary>
        public ReflectionCOMBase(string sessionName, TextScreenDefinition screenDefinition, bool supportsAsyncNotfication, HostSessionId shortName)
            : base(screenDefinition, supportsAsyncNotfication)
        {
            mSessionName = sessionName;
        }

        public ReflectionCOMBase(string sessionName)
        {
            mSessionName = sessionName;
        }

        public override void InternalConnect()
        {
            // When called from a thread other than the one Synchronizer requires, re-invokes this
            // same method there and returns, so the body below runs exactly once, on that thread.
            if (Synchronizer.InvokeRequired)
            {
                Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(InternalConnect), null);
                return;
            }

            // Throws if the ProgID is not registered, before any session object is created.
            if (mReflectionSessionType == null)
            {
                mReflectionSessionType = Type.GetTypeFromProgID("ReflectionIBM.Session");
                if (mReflectionSessionType == null)
                {
                    throw new Exception("Can't locate Session coclass ReflectionIBM.Session in registry");
                }
            }

            // Create Session
            mReflectionSessionInstance = Activator.CreateInstance(mReflectionSessionType);
            if (mReflectionSessionInstance == null)
            {
                throw new Exception("Can't create instance of Session coclass");
            }

            // Open the setting file
            mReflectionSessionType.InvokeMember("OpenSettings", BindingFlags.InvokeMethod, null, mReflectionSessionInstance, new object[] { rcSettings, SessionName });

            // Connect to the host
            int connected = (int)mReflectionSessionType.InvokeMember("Connected", BindingFlags.GetProperty, null, mReflectionSessionInstance, null);
            // Connect is called only when the Connected property reads zero, so an already
            // connected session is not connected a second time.
            if (connected == 0)
            {
                mReflectionSessionType.InvokeMember("Connect", BindingFlags.InvokeMethod, null, mReflectionSessionInstance, null);
            }

            // Make the window visible
            mReflectionSessionType.InvokeMember("Visible", BindingFlags.SetProperty, null, mReflectionSessionInstance, new object[] { 1 });


            // Any failure while waiting, not only a timeout, quits the session and is rethrown as
            // the timeout exception, so the open-session count is not incremented.
            try
            {
                // Wait for the Connected event
                mReflectionSessionType.InvokeMember("WaitForEvent", BindingFlags.InvokeMethod, null, mReflectionSessionInstance, new object[] { rcEvConnected, timeout, "", 1, 1 });
            }
            catch
            {
                try
                {
                    // The connect timed out; quit the Session.
                    mReflectionSessionType.InvokeMember("Quit", BindingFlags.InvokeMethod, null, mReflectionSessionInstance, null);
                }
                catch { }

                throw new Exception("Timeout waiting for Reflection to connect to host.  Connection was not made within " + timeout);
            }
            // Reached only after the connected event arrived.
            Interlocked.Increment(ref mOpenSessions);
        }

        /// <summary>
        /// The finally block runs InternalDisconnect whether the base call returns or throws, and
        /// any exception from the base call is swallowed.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                base.Disconnect();
                return;
            }
            catch { }
            finally
            {
                InternalDisconnect();
            }
        }

        /// <summary>
        /// Protected internal and virtual so subclasses in the assembly can call or extend the COM
        /// teardown.
        /// </summary>
        protected internal virtual void InternalDisconnect()
        {
            // we may be called from either sta or mta thread
            if (Synchronizer.InvokeRequired)
            {
                Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(InternalDisconnect), null);
                return;
            }

            // With no session object there is nothing to tear down, but the counter below is still
            // decremented.
            if ((mReflectionSessionType != null) && (mReflectionSessionInstance != null))
            {
                try
                {
                    // disconnect and wait for disconnect to occur
                    mReflectionSessionType.InvokeMember("Disconnect", BindingFlags.InvokeMethod, null, mReflectionSessionInstance, null);
                    // Waits for the disconnected event; errors here are written to the console and
                    // do not stop the Quit below.
                    mReflectionSessionType.InvokeMember("WaitForEvent", BindingFlags.InvokeMethod, null, mReflectionSessionInstance, new object[] { rcEvDisconnected, timeout, "", 1, 1 });
                }
                catch(Exception e)
                {
                    Console.Write(e.Message);
                }
                finally
                {
                    // and then tell reflection to quit
                    try
                    {
                        // Runs in a finally block, so Quit is attempted even when Disconnect or
                        // the wait failed.
                        mReflectionSessionType.InvokeMember("Quit", BindingFlags.InvokeMethod, null, mReflectionSessionInstance, null);
                    }
                    catch (Exception e)
                    {
                        Console.Write(e.Message);
                    }
                }
            }
            // Runs on every call of the body, whether or not a session object existed.
            Interlocked.Decrement(ref mOpenSessions);
        }
    }
}
