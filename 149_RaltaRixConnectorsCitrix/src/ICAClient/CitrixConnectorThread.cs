/*
 * Runs one connector form on a dedicated thread with its own message loop. Run creates the form
 * through ClientCitrixListener.CreateConnector, hooks its Load and Closed events and blocks in
 * Application.Run until the loop ends. mReadyEvent links that thread to callers:
 * WindowsMessageQueue blocks until the form has loaded or closed, or the loop has exited. Stop
 * closes the form on its own thread, waits for the base TerminatedEvent and lets the base stop the
 * thread only if that wait succeeded.
 */
using System;
using System.Threading;
using RaltaRix.Connectors.Citrix.Threading;
using RaltaRix.Connectors.Citrix.ICAClient;
namespace RaltaRix.Connectors.Citrix.ICAClient
{
	/// <summary>
	/// Thread that hosts the Citrix connector form.
	/// </summary>
	public class CitrixConnectorThread : BaseThread
	{
		/// <summary>
		/// The form associated with this thread
		/// </summary>
		private RaltaRix.Connectors.Citrix.ConnectorBase mCitrixForm;

		/// <summary>
		/// Object to know when connection is closed
		/// </summary>
		private ClientCitrixListener mClientListener;

        /// <summary>
        /// Manual-reset and never reset in this class, so once load, close or thread exit has set
        /// it, every later WindowsMessageQueue call returns at once.
        /// </summary>
        private ManualResetEvent mReadyEvent;

        /// <summary>
        /// Raised from OnMessageFormClosed on the form's thread, after the host has been
        /// disconnected.
        /// </summary>
        public event System.EventHandler Closed;

        /// <summary>
        /// Initializes a new instance of the CitrixConnectorThread class
        /// </summary>
        /// <param name="name">Name of the thread</param>
        /// <param name="clientListener">The listener that creates the connector form</param>
		public CitrixConnectorThread(string name, ClientCitrixListener clientListener)
        : base (name)
        {
            // Starts unsignaled because the form does not exist until Run executes on the new
            // thread.
            mReadyEvent = new System.Threading.ManualResetEvent(false);
            mClientListener = clientListener;
        }

        /// <summary>
        /// Stops this thread
        /// </summary>
        /// <param name="force">Toggle whether we force the stop after 
        /// the stop timeout (true) or leave it for the being aborted 
        /// routine to take care of it (false)</param>
        public override void Stop(bool force)
        {
            // Requires Run to have created the form; mCitrixForm is null before that and after an
            // earlier Stop.
            RaltaRix.Diagnostics.Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.CITRIX_CONNECTOR, Name + ": Adapter thread stopping");

            // Make sure we close the message form only from its own thread.
            if (mCitrixForm.InvokeRequired)
                mCitrixForm.Invoke(new System.Windows.Forms.MethodInvoker(mCitrixForm.Close));
            else
                mCitrixForm.Close();

            // stop the whole thing
            mCitrixForm.Load -= OnMessageFormLoad;

            // stop listening for the forms close event
            mCitrixForm.Closed -= OnMessageFormClosed;

            // hang around until the message form terminate event is set, then set the thread's terminate event
            RaltaRix.Diagnostics.Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.CITRIX_CONNECTOR, Name + ": Waiting on terminated event to be set...");

            // Control.Invoke is synchronous, so Close has returned before the handlers above are
            // removed; this waits for TerminatedEvent from BaseThread, at most mStopTimeout
            // milliseconds.
            bool eventSet = TerminatedEvent.WaitOne(mStopTimeout, true);
            if (eventSet)
            {
                RaltaRix.Diagnostics.Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.CITRIX_CONNECTOR, Name + ": Event was set in time");
            }
            else
            {
                RaltaRix.Diagnostics.Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.CITRIX_CONNECTOR, $"{Name}: Citrix form did not close within {mStopTimeout} ms");
            }

            // just to make sure....
            mCitrixForm.Dispose();
            // A later Run assigns a fresh form from the listener.
            mCitrixForm = null;

            // Only call our base if the form closed.  This is important because the base marks the thread as Aborted, which is unrecoverable, and we may need to resue this thread 
            if (eventSet)
            {
                base.Stop(force);
            }
        }


		/// <summary>
		/// The thread body: creates the connector form and runs its message loop
		/// </summary>
		protected override void Run()
        {
			// create the citrix connector to launch the citrix form
            mCitrixForm = mClientListener.CreateConnector();

            // Listen for the form closing first, so that a user closing the citrix form while it is still
            // connecting still signals the end of the thread.
            mCitrixForm.Closed += OnMessageFormClosed;

            // The form is hidden and flagged as ready once it has loaded; it leaves the taskbar before its window
            // exists, since a form whose ShowInTaskbar changes afterwards makes its window anew (Mono), and meanwhile
            // has none for the callers' Invoke
            mCitrixForm.ShowInTaskbar = false;
            // OnMessageFormLoad hides the form and signals readiness; the ApplicationContext ends
            // the loop when this form closes.
            mCitrixForm.Load += OnMessageFormLoad;
            System.Windows.Forms.ApplicationContext context = new System.Windows.Forms.ApplicationContext(mCitrixForm);
            // ThreadExit also sets mReadyEvent, so a caller blocked in WindowsMessageQueue is
            // released even if the form never loaded.
            context.ThreadExit += c_ThreadExit;
            // Blocks until the message loop exits; the trace below marks the end of the thread
            // body.
            System.Windows.Forms.Application.Run(context);
            RaltaRix.Diagnostics.Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.CITRIX_CONNECTOR, Name + ": Adapter thread exiting");
        }

        /// <summary>
        /// Gets the citrix client, blocking until the form is ready
        /// </summary>
        public RaltaRix.Connectors.Citrix.ConnectorBase WindowsMessageQueue
        {
            get 
            {
                // Waits without a timeout; after a close the returned form may already be
                // disposed, or null once Stop has run.
                mReadyEvent.WaitOne();
                return mCitrixForm; 
            }
        }

        #region mCitrixForm Events
        # region open/close event handlers
        private void OnMessageFormClosed(object sender, System.EventArgs e)
        {
            // Runs on the form's thread, before readiness is signalled and Closed is raised.
            mCitrixForm.DisconnectHost();
            mReadyEvent.Set();
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private void OnMessageFormLoad(object sender, EventArgs e)
        {
            // The form is hidden and made fully transparent before callers waiting in
            // WindowsMessageQueue are released.
            mCitrixForm.Hide();
            mCitrixForm.Opacity = 0;
            mReadyEvent.Set();
        }
        private void c_ThreadExit(object sender, EventArgs e)
        {
            // Covers a loop that ends without Load or Closed having set the event.
            mReadyEvent.Set();
        }
        # endregion
        #endregion
    }
}
