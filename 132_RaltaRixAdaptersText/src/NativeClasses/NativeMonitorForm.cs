using System;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Text.NativeClasses
{
    /// <summary>
    /// The form, minimized and transparent, the session's monitor thread runs: once its window exists it tells the session
    /// it has started, and its timer has the session look for screen changes at every tick. An error
    /// on a tick goes to the session's exception handling.
    /// </summary>
    public class NativeMonitorForm : Form
    {
        /// <summary>Milliseconds between two looks at the screen.</summary>
        public const int POLL_INTERVAL = 250;

        private readonly NativeSession mSession;
        private readonly System.Windows.Forms.Timer mTimer;

        public NativeMonitorForm(NativeSession session)
        {
            mSession = session;

            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Minimized;
            Opacity = 0;
            Text = "Text Adapter Monitor";

            mTimer = new System.Windows.Forms.Timer();
            mTimer.Interval = POLL_INTERVAL;
            mTimer.Tick += OnTimerTick;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            mTimer.Start();
            mSession.MonitorFormStarted();
        }

        /// <summary>
        /// The timer stops while the session looks at the screen, so ticks never overlap.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            mTimer.Stop();
            try
            {
                mSession.TimerTicked();
            }
            catch (Exception ex)
            {
                mSession.HandleException(ex, false);
            }
            finally
            {
                if (!IsDisposed && mSession.Connected)
                    mTimer.Start();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            mTimer.Stop();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                mTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
