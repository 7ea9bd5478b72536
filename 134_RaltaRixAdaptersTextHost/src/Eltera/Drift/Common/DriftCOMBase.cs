/*
 * Connects a native text session to Drift through an AxSessionFormContainer, created in the
 * constructor, which starts the control's STA form thread at once. Connecting attaches only while
 * not connected and counts opened sessions across all instances. Disconnecting shuts down the
 * control's session before the base disconnect, and stopping the monitor thread closes the form
 * after a short pause.
 */
namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.Common
{
    using System;
    using System.Threading;
    using RaltaRix.Adapters.Text.NativeClasses;
    using RaltaRix.Adapters.Text.Utilities;
    using RaltaRix.Diagnostics;

    public class DriftCOMBase : NativeSession
    {
        /// <summary>
        /// Shared by all instances and raised atomically on each connect; this class never lowers
        /// it.
        /// </summary>
        protected static int mOpenSessions;
        protected AxSessionFormContainer mAxContainer;

        /// <summary>
        /// Zero while not connected, otherwise the control's session handle.
        /// </summary>
        public override IntPtr Hwnd
        {
            get
            {
                IntPtr hwnd = IntPtr.Zero;
                if (this.mAxContainer.IsConnected)
                {
                    hwnd = (IntPtr)this.mAxContainer.GetSessionHandle();
                }
                return hwnd;
            }
        }

        protected string mConfigFile ="";
        protected string mSessionName = "";

        public DriftCOMBase(
            TextScreenDefinition screenDefinition,
            bool supportsAsyncNotification, string  configFile, string  sessionName): base(screenDefinition, supportsAsyncNotification )
        {
            mConfigFile =configFile;
            mSessionName =sessionName;
            // Blocks until the container's form thread has started.
            mAxContainer = new AxSessionFormContainer(this);
        }

        public override void InternalConnect()
        {
            if (!mAxContainer.IsConnected)
            {
                mAxContainer.Initialize(mSessionName, mConfigFile);
                Diagnostic.TraceVerbose(TraceCategory.TEXT, this.Adapter, null, "InternalConnect: Connected to emulator via ActiveX contrl");
                Interlocked.Increment(ref DriftCOMBase.mOpenSessions);
            }
        }

        /// <summary>
        /// Waits 300 ms before closing the container's form.
        /// </summary>
        protected override void StopMonitorThread()
        {
            Thread.Sleep(300);
            mAxContainer.StopMonitorThread();
        }

        public override void Disconnect()
        {
            InternalDisconnect();
            base.Disconnect();
        }

        public override IntPtr GetApplicationHwnd()
        {
            return IntPtr.Zero;
        }


        /// <summary>
        /// Exceptions from the shutdown are published rather than thrown, so Disconnect still
        /// reaches base.Disconnect.
        /// </summary>
        private void InternalDisconnect()
        {
            if (mAxContainer.IsConnected)
            {
                try
                {
                    mAxContainer.Stop();
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex, null);
                }
            }
        }

    }
}
