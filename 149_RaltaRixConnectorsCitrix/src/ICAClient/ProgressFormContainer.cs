/*
 * Runs a ProgressForm on its own thread and lets the caller drive it from any other thread. The
 * constructor builds the form and starts a thread whose message loop shows it, then waits up to
 * ten seconds for ProgressFormStarted to be signalled. mIsFormLoaded records whether that
 * happened. Every property and progress call is then marshalled to the form through
 * SafeInvokeHelper. Before the form is loaded, or after CloseProgressForm, those calls do nothing,
 * and the getters return an empty string or 0.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;

using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.Utils;

namespace RaltaRix.Connectors.Citrix.ICAClient
{
    /// <summary>
    /// This class can be used to provide a progress bar to the users of the connector.
    /// </summary>
    public class ProgressFormContainer
    {
        /// <summary>
        /// Creates a new instance of the ProgressFormContainer class with no title information for the window.
        /// </summary>
        /// <param name="totalSteps">The total number of steps on the progress bar.</param>
        /// <param name="traceLevel">The trace level to use when publishing exceptions etc.</param>
        public ProgressFormContainer(int totalSteps, TraceLevel traceLevel)
        {
            mTraceLevel = traceLevel;
            // The form receives this container, which is how it can reach ProgressFormStarted. The
            // event must exist before LoadProgressForm waits on it, which is why it is created
            // next.
            mProgressForm = new ProgressForm(totalSteps, this);
            mProgressFormStarted = new ManualResetEvent(false);

            // Start the progress form.
            LoadProgressForm();
        }

        /// <summary>
        /// Gets or sets the event that is signaled once the progress form has started.
        /// </summary>
        public ManualResetEvent ProgressFormStarted
        {
            get { return mProgressFormStarted; }
            set { mProgressFormStarted = value; }
        }

        /// <summary>
        /// Gets or sets the title string that is displayed in the text bar at the top of the progress form.
        /// </summary>
        public string FormTitle
        {
            get
            {
                if (mIsFormLoaded)
                {
                    // Property reads and writes go through reflection and SafeInvokeHelper, not
                    // direct access, because Windows Forms controls belong to the thread running
                    // their message loop.
                    return InvokeGetProperty("Text") as string;
                }
                return String.Empty;
            }
            set
            {
                if (mIsFormLoaded)
                {
                    InvokeSetProperty("Text", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the message string that is displayed on the progress form.
        /// </summary>
        public string Message
        {
            get
            {
                if (mIsFormLoaded)
                {
                    return InvokeGetProperty("Message") as string;
                }
                return String.Empty;
            }
            set
            {
                if (mIsFormLoaded)
                {
                    InvokeSetProperty("Message", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the time in milliseconds between the time a client sends a status message
        /// and the time the progress control displays the message. (The minimum value is 0.)
        /// </summary>
        public int MessageDisplayDelay
        {
            get
            {
                if (mIsFormLoaded)
                {
                    // Unboxes the value read from the form's MessageDisplayDelay property.
                    return (int) InvokeGetProperty("MessageDisplayDelay");
                }
                return 0;
            }
            set
            {
                if (mIsFormLoaded)
                {
                    InvokeSetProperty("MessageDisplayDelay", value);
                }
            }
        }


        /// <summary>
        /// Close the progress form.
        /// </summary>
        public void CloseProgressForm()
        {
            // The event is cleared first, so any later wait on ProgressFormStarted blocks until
            // the form signals it again.
            mProgressFormStarted.Reset();
            if (mIsFormLoaded)
            {
                SafeInvokeHelper.Invoke(mProgressForm, "Close", (object[])null);
                    
                // After this, every public call becomes a no-op. No public member loads the form
                // again, so this container cannot be reused.
                mIsFormLoaded = false;
            }
        }

        /// <summary>
        /// Increments the progress bar by a delta which is the Step property.
        /// </summary>
        public void IncrementProgressBar()
        {
            // Same effect as PerformStep: one step of the form's Step size.
            PerformStep();
        }

        /// <summary>
        /// Performs a delta on the current position of the progress bar by amount of the Step property.
        /// </summary>
        public void PerformStep()
        {
            if (mIsFormLoaded)
            {
                SafeInvokeHelper.Invoke(mProgressForm, "PerformStep", (object[])null);
            }
        }

        /// <summary>
        /// Increments the progress bar by specified number of steps.
        /// </summary>
        /// <param name="steps">Number of steps to increment the progress bar by.</param>
        public void IncrementProgressBar(int steps)
        {
            if (mIsFormLoaded)
            {
                // The step count is passed as the single argument of the form's
                // IncrementProgressBar method.
                SafeInvokeHelper.Invoke(mProgressForm, "IncrementProgressBar", new object[] { steps });
            }
        }

        /// <summary>
        /// Resets the progress bar to the initial default position of zero.
        /// </summary>
        public void Reset()
        {
            if (mIsFormLoaded)
            {
                SafeInvokeHelper.Invoke(mProgressForm, "Reset", (object[])null);
            }
        }

        # region Private members

        /// <summary>
        /// Signalled once the form has started. It is only ever reset here, never set, so the
        /// signal must come from outside this class.
        /// </summary>
        ManualResetEvent mProgressFormStarted;
        /// <summary>
        /// Gates every forwarded call. It is true only between a successful start wait and
        /// CloseProgressForm.
        /// </summary>
        bool mIsFormLoaded = false;
        ProgressForm mProgressForm = null;
        /// <summary>
        /// Stores the trace level passed to the constructor.
        /// </summary>
        TraceLevel mTraceLevel;

        private bool LoadProgressForm()
        {
            if (!mIsFormLoaded)
            {
                // Application.Run blocks until the form closes, so it gets a dedicated thread.
                // That thread then owns the form's message loop.
                Thread progressFormThread = new Thread(StartProgressFormThread);

                // Start the thread which will start the form.
                progressFormThread.Start();

                // Wait for the form to start.
                if (mProgressFormStarted.WaitOne(10000, false))
                {
                    mIsFormLoaded = true;
                }
            }
            return mIsFormLoaded;
        }

        private void InvokeSetProperty(string propertyName, object propertyValue)
        {
            // The property is looked up by name on the form instance. The names used here, such as
            // Text, Message and MessageDisplayDelay, must exist on ProgressForm.
            SafeInvokeHelper.SetPropertyValue(mProgressForm, Reflector.GetProperty(propertyName, mProgressForm), propertyValue);
        }

        private object InvokeGetProperty(string propertyName)
        {
            return SafeInvokeHelper.GetPropertyValue(mProgressForm, Reflector.GetProperty(propertyName, mProgressForm));
        }

        private void StartProgressFormThread()
        {
            try
            {
                // This call returns only when the form closes, for example through
                // CloseProgressForm.
                Application.Run(mProgressForm);
            }
            catch (Exception ex)
            {
                // An exception thrown while the form runs ends this thread. It is published rather
                // than rethrown, so it never reaches the caller's thread.
                Diagnostic.PublishException(ex);
            }
        }
    }
    #endregion
}
