/*
 * Runs a dedicated background STA thread with a Windows Forms message loop and a hidden
 * message-only window, so work can be marshalled onto that thread and window messages arrive
 * there. Start creates the thread and blocks until Run has built the InvocationContext and its
 * InvocationForm, whose handle becomes Handle; the Invoke family then forwards to that form.
 * Messages reaching the form go first to InvocationThread.WndProc and on to the optional IWndProc
 * listener, and only unhandled ones fall through to default processing. Stop asks the form to end
 * the loop on its own thread and waits a bounded time for the thread to finish; Dispose calls
 * Stop.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Actual implementation of the invocation thread.
    /// </summary>
    /// <remarks>
    /// A SYNCLOCK should be placed around any method calls to this type to ensure that another thread doesn't
    /// attempt to set the Name property while the thread is running.
    /// </remarks>
    public class InvocationThread : IInvocationThread, ISynchronizeInvoke, IDisposable
    {
        /// <summary>
        /// Invisible zero-size form whose handle is created in the constructor, so Handle is valid
        /// by the time Start returns.
        /// </summary>
        protected class InvocationForm : Form
        {
            private InvocationThread mListener;

            public InvocationForm(InvocationThread listener)
            {
                Visible = false;
                ShowInTaskbar = false;
                Width = 0;
                Height = 0;
                CreateHandle();
                mListener = listener;
                // Publishes the handle into the owning InvocationThread; this runs on the
                // invocation thread before Run signals Start.
                mListener.mHandle = Handle;
            }

            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams cp = base.CreateParams;
                    // Together with the HWND_MESSAGE parent this makes a message-only window,
                    // which receives sent and posted messages but is never shown or returned by
                    // top-level window enumeration.
                    cp.ClassName = "Message";
                    // message-only windows are Windows' own: elsewhere (Mono on X11) the hidden window serves
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                        cp.Parent = User.HWND_MESSAGE;
                    return cp;
                }
            }

            [SecuritySafeCritical]
            protected override void WndProc(ref Message m)
            {
                bool hasBeenHandled = false;

                // The listener is assigned only after CreateHandle, so messages arriving while the
                // handle is created go straight to base processing.
                if (mListener != null)
                {
                        hasBeenHandled = mListener.WndProc(ref m);
                }

                if (!hasBeenHandled)
                {
                    base.WndProc(ref m);
                }
            }

            public void Exit()
            {
                // ExitThread ends the message loop of the calling thread, so it has to run on the
                // invocation thread; InvocationContext.Exit arranges that.
                Application.ExitThread();
            }
        }

        protected class InvocationContext : ApplicationContext
        {
            private InvocationForm mForm;

            /// <summary>
            /// Setting MainForm ties the message loop to this form; Application.Run in Run pumps
            /// until that loop exits.
            /// </summary>
            public InvocationContext(InvocationThread listener, ManualResetEvent evt)
            {
                mForm = new InvocationForm(listener);
                MainForm = mForm;
            }

            public void Exit()
            {
                // BeginInvoke queues the exit onto the form's thread and returns at once, so Stop
                // can be called from any thread, including the invocation thread itself.
                mForm.BeginInvoke(new MethodInvoker(mForm.Exit));
            }
        }

        /// <summary>Milliseconds Stop waits for the thread's message loop to end.</summary>
        private const int STOP_TIMEOUT = 5000;

        private ManualResetEvent mEvent;
        private InvocationContext mContext;
        private IWndProc mListener;
        private Thread mThread;
        private IntPtr mHandle;

        private string mName;

        /// <summary>
        /// Set by RegisterOleMessageFilter on the invocation thread and cleared there after the
        /// loop ends, so registration and unregistration happen on the same thread.
        /// </summary>
        private bool mRegisteredForOleMessages;

        #region Constructors

        public InvocationThread()
        {
            mName = "InvocationThread";
        }

        public InvocationThread(IWndProc listener)
            : this()
        {
            mListener = listener;
        }

        #endregion

        public IntPtr Handle
        {
            get { return mHandle; }
        }

        public string Name
        {
            get { return mName; }
            set
            {
                mName = value;
                if (mThread != null)
                {
                    mThread.Name = value;
                }
            }
        }

        [SecuritySafeCritical]
        public virtual void Start()
        {
            // A second Start without Stop is rejected; Stop clears mContext, after which Start
            // builds a new thread.
            if (mContext != null)
            {
                throw new InvalidOperationException("Invocation thread has already been started.");
            }
            mEvent = new ManualResetEvent(false);
            try
            {
                mThread = new Thread(Run);
                mThread.Name = mName;
                // Message system interferes with sta thread apartment.  We should be either MTA
                // or explicit STA, and not be initialized implicitly.  The thread is created in an implicit
                // STA state, but it is not initialized until a message pump is started.  It does not
                // appear from testing that the Application.Run message pump forces an initialization of the
                // apartment in a way that prevents the overall thread from being initialized implicitly
                // as STA.  If this occurs, then classes which do not care about the apartment state, may
                // end up with a mixture of MTA and STA.  For example, in combined workspace use cases,
                // WebClientRpcServer has COMWrapperLog as member field which would be STA (created on UI thread),
                // but is accessed directly by WebClientRpcServer thread which would be MTA.
                // Safer to explicitly initialize as STA.
                mThread.SetApartmentState(ApartmentState.STA);
                // A background thread does not keep the process alive if Stop is never called.
                mThread.IsBackground = true;
                mThread.Start();
                // Waits without a timeout for the signal from Run; a null context then means
                // building the form failed inside Run, which traced the exception.
                if (!mEvent.WaitOne(Timeout.Infinite, false) || mContext == null)
                {
                    throw new BaseApplicationException("Unable to start message form.");
                }
            }
            finally
            {
                // The event exists only for this startup handshake, so it is closed and cleared
                // whether or not startup succeeded.
                mEvent.Close();
                mEvent = null;
            }
        }

        [SecuritySafeCritical]
        public virtual void Stop()
        {
            if (mContext != null)
            {
                mContext.Exit();
                // the thread ends with its message loop: once stopped, no form of it is left pumping
                if (Thread.CurrentThread != mThread)
                {
                    // Joining from the invocation thread itself would deadlock, so it is skipped
                    // there; elsewhere the wait is capped at STOP_TIMEOUT and the state below is
                    // cleared whether or not the thread ended.
                    mThread.Join(STOP_TIMEOUT);
                }
            }
            // Cleared even when the thread was never started, so repeated calls to Stop do nothing
            // further.
            mContext = null;
            mHandle = IntPtr.Zero;
        }

        [SecuritySafeCritical]
        protected virtual void Run()
        {
            try
            {
                try
                {
                    mContext = new InvocationContext(this, mEvent);
                }
                finally
                {
                    mEvent.Set();   // also when the message form fails: Start then throws instead of waiting forever
                }
                // Blocks this thread, pumping messages until the form's Exit ends the loop; only
                // then is the OLE filter unregistered, on the thread that registered it.
                Application.Run(mContext);
                if (mRegisteredForOleMessages)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WINDOWS, "InvocationThread.Run: Unregistering OleMessageFilter");
                    OleMessageFilter.Unregister();
                    mRegisteredForOleMessages = false;
                }
            }
            catch (Exception e)
            {
                // Exceptions from building the form or from the loop end the thread after being
                // traced and published; none reach Start, which detects failure through the null
                // context.
                Diagnostic.TraceError("InvocationThread.Run: Exiting invocation thread due to the following exception.");
                Diagnostic.PublishException(e);
            }
        }

        [SecuritySafeCritical]
        public void RegisterOleMessageFilter()
        {
            if (mRegisteredForOleMessages == false)
            {
                Diagnostic.TraceVerbose(TraceCategory.WINDOWS, "InvocationThread.RegisterOleMessageFilter: Registering OleMessageFilter");
                // InvokeRequired throws if the thread was never started. A call from any other
                // thread is traced and ignored, so callers must get here through Invoke or
                // BeginInvoke for the registration to happen.
                if (InvokeRequired)
                {
                    Diagnostic.TraceError(TraceCategory.WINDOWS, "InvocationThread.RegisterOleMessageFilter: Skipping registration of OleMessageFilter because we are not on the invocation thread");
                    return;
                }
                OleMessageFilter.Register();
                mRegisteredForOleMessages = true;
            }
        }

        #region ISynchronizeInvoke Members (handled by the message form)

        [SecuritySafeCritical]
        public object EndInvoke(IAsyncResult result)
        {
            // All four marshalling members throw InvalidOperationException before Start or after
            // Stop, because mContext is null then.
            if (mContext == null || mContext.MainForm == null)
            {
                throw new InvalidOperationException("Invocation thread has not been started.");
            }
            return mContext.MainForm.EndInvoke(result);
        }

        [SecuritySafeCritical]
        public object Invoke(Delegate method, object[] args)
        {
            if (mContext == null || mContext.MainForm == null)
            {
                throw new InvalidOperationException("Invocation thread has not been started.");
            }
            // Blocks until the delegate has run on the invocation thread and returns its result.
            return mContext.MainForm.Invoke(method, args);
        }

        public bool InvokeRequired
        {
            [SecuritySafeCritical]
            get
            {
                if (mContext == null || mContext.MainForm == null)
                {
                    throw new InvalidOperationException("Invocation thread has not been started.");
                }
                return mContext.MainForm.InvokeRequired;
            }
        }

        [SecuritySafeCritical]
        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            if (mContext == null || mContext.MainForm == null)
            {
                throw new InvalidOperationException("Invocation thread has not been started.");
            }
            return mContext.MainForm.BeginInvoke(method, args);
        }

        #endregion ISynchronizeInvoke Members

        /// <summary>
        /// Returns true when the listener handled the message, which stops InvocationForm from
        /// passing it on to the base window procedure; with no listener every message goes to the
        /// base.
        /// </summary>
        [SecuritySafeCritical]
        protected virtual bool WndProc(ref Message m)
        {
            if (mListener != null)
            {
                return mListener.WndProc(ref m);
            }
            return false;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path stops the thread; nothing is released when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
        }
        #endregion
    }
}
