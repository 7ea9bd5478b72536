/*
 * Repaints the main form from a background thread, using an interval taken from the form's refresh
 * track bar. Moving the bar recomputes the wait and signals an event, so the new interval takes
 * effect at once. Closing the form raises a stop flag and signals the same event, so the loop ends
 * without waiting out the timeout.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace SharedMemoryMonitor
{
    public class MonitorRefresher
    {
        private MainForm mMainForm;
        private TrackBar mRefreshBar;
        private Thread mMonitorRefreshThread;
        private ManualResetEvent mRefreshEvent;

        private bool mStopThread = false;
        /// <summary>
        /// Milliseconds passed to WaitOne. A value of -1 means no timeout, so automatic refreshes
        /// stop.
        /// </summary>
        private int mWaitTime = -1;

        public MonitorRefresher(MainForm form)
        {
            this.mMainForm = form;
            this.mRefreshBar = mMainForm.RefreshBar;
            this.mRefreshBar.LargeChange = 1;
            this.mMainForm.Closing += new CancelEventHandler(mMainForm_Closing);
            this.mRefreshEvent = new ManualResetEvent(false);
            this.mMonitorRefreshThread = new Thread(new ThreadStart(MonitorRefreshProc));
            this.mMonitorRefreshThread.Name = "Monitor Refresh Thread";
            this.mMonitorRefreshThread.IsBackground = true;
            this.mMonitorRefreshThread.Start();
            this.mRefreshBar.Scroll += new System.EventHandler(RefreshBar_Scroll);
            // Sets the interval from the bar's current value. If that value is nonzero, this also
            // wakes the thread that has already started.
            RefreshBar_Scroll(null, null);
        }


        #region Private Methods

        private void mMainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.mStopThread = true;
            this.mRefreshEvent.Set();
        }

        private void RefreshBar_Scroll(object sender, EventArgs e)
        {
            if (this.mRefreshBar.Value == 0)
            {
                mWaitTime = -1;
                return;
            }

            // A bar value of 10 gives 10 * 1 = 10 ms, and a value of 1 gives 10 * 100 = 1000 ms.
            mWaitTime = 10 * (int)Math.Pow((11 - this.mRefreshBar.Value), 2);
            this.mRefreshEvent.Set();

        }

        private void MonitorRefreshProc()
        {
            while (!this.mStopThread)
            {
                this.mRefreshEvent.WaitOne(mWaitTime);
                // A manual-reset event stays signaled until it is reset, so without this call
                // every later WaitOne would return at once.
                this.mRefreshEvent.Reset();
                if (!this.mStopThread)
                {
                    this.mMainForm.RefreshDisplay();
                }
            }

        }

        #endregion
    }

}
