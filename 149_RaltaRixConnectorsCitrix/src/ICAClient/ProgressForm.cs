using System;
using System.Windows.Forms;

namespace RaltaRix.Connectors.Citrix.ICAClient
{
    /// <summary>
    /// The window of a ProgressFormContainer: a progress bar with a message under it.
    /// </summary>
    public class ProgressForm : Form
    {
        private readonly ProgressBar mProgressBar;
        private readonly Label mMessageLabel;
        private readonly ProgressFormContainer mContainer;
        private readonly System.Windows.Forms.Timer mMessageTimer;

        public ProgressForm(int totalSteps, ProgressFormContainer container)
        {
            mContainer = container;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ClientSize = new System.Drawing.Size(360, 70);
            mProgressBar = new ProgressBar { Minimum = 0, Maximum = totalSteps, Step = 1, Left = 10, Top = 10, Width = 340 };
            mMessageLabel = new Label { Left = 10, Top = 40, Width = 340 };
            Controls.Add(mProgressBar);
            Controls.Add(mMessageLabel);
            mMessageTimer = new System.Windows.Forms.Timer();
            mMessageTimer.Tick += (s, e) => { mMessageTimer.Stop(); mMessageLabel.Visible = true; };
            Load += (s, e) => mContainer.ProgressFormStarted.Set();
        }

        /// <summary>
        /// The message shown under the progress bar.
        /// </summary>
        public string Message
        {
            get { return mMessageLabel.Text; }
            set
            {
                mMessageLabel.Text = value;
                if (MessageDisplayDelay > 0)
                {
                    // the message shows once the delay has passed
                    mMessageLabel.Visible = false;
                    mMessageTimer.Interval = MessageDisplayDelay;
                    mMessageTimer.Start();
                }
            }
        }

        /// <summary>
        /// Milliseconds a new message waits before it is shown.
        /// </summary>
        public int MessageDisplayDelay { get; set; }

        public void PerformStep()
        {
            mProgressBar.PerformStep();
        }

        public void IncrementProgressBar(int steps)
        {
            mProgressBar.Increment(steps);
        }

        public void Reset()
        {
            mProgressBar.Value = mProgressBar.Minimum;
        }
    }
}
