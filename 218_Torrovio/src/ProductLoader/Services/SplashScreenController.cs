/*
 * Runs the splash window on its own thread and animates a status marquee on a second, background
 * thread. Open starts the form thread, which sets up the splash, signals mSplashWaitHandle and
 * then runs the message pump. Open returns only after that signal and the form's own loaded
 * signal. The marquee redraws every 500 ms with one to four dots, coordinated by three
 * manual-reset events: active means animate, stop pauses, closing ends the thread. The other calls
 * go straight to the ISplashScreen.
 */
using System;
using System.Drawing;
using System.Threading;
using Torrovio.ProductLoader.Contracts;
using Torrovio.ProductLoader.UI;

namespace Torrovio.ProductLoader.Services
{
    public class SplashScreenController : ISplashScreenController, IDisposable
    {
        /// <summary>
        /// Set by the form thread once image, text and version mode are applied, just before its
        /// message pump starts.
        /// </summary>
        private ManualResetEvent mSplashWaitHandle = new ManualResetEvent(false);
        private ISplashScreen mSplashScreen;
        private Thread mFormThread;
        private Thread mMarqueeThread;
        private string mMarqueeText;
        /// <summary>
        /// Number of dots in the next marquee frame, cycling 1 to 4.
        /// </summary>
        private int mEllipsisCount = 1;

        /// <summary>
        /// Starts set, so the marquee counts as active before any StartMarquee call.
        /// </summary>
        private ManualResetEvent mMarqueeActiveEvent = new ManualResetEvent(true);
        /// <summary>
        /// Set to pause the marquee loop after its current 500 ms wait.
        /// </summary>
        private ManualResetEvent mMarqueeStopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set only by Close; lets a paused marquee thread exit instead of waiting to resume.
        /// </summary>
        private ManualResetEvent mClosingEvent = new ManualResetEvent(false);

        public SplashScreenController()
            : this(new SplashScreen())
        {
        }

        /// <summary>
        /// Rejects null, because CreateProc and Open use mSplashScreen without null checks.
        /// </summary>
        protected internal SplashScreenController(ISplashScreen splashScreen)
        {
            if (splashScreen == null)
            {
                throw new ArgumentNullException(nameof(splashScreen));
            }

            mSplashScreen = splashScreen;
        }

        public void Open(Image splashImage, bool showVersionInfo, string initialText)
        {
            // Holding the lock through both waits makes a concurrent Open or Close block until the
            // form is up.
            lock (this)
            {
                if (mFormThread != null)
                {
                    // We are already open.  Do not open again.
                    return;
                }

                mFormThread = new Thread(CreateProc);
                mFormThread.Name = "SplashScreen";

                // Give time to the thread to create the form
                mFormThread.Start(new SplashStartInfo
                {
                    Image = splashImage,
                    ShowVersionInfo = showVersionInfo,
                    InitialText = initialText
                });

                // Waits for CreateProc to finish setup; the next wait covers the form's own load.
                mSplashWaitHandle.WaitOne();

                // Make sure the form is loaded
                mSplashScreen.LoadedWaitHandle.WaitOne();
            }
        }

        /// <summary>
        /// Carries Open's three arguments to the form thread, whose start routine takes a single
        /// object.
        /// </summary>
        private class SplashStartInfo
        {
            public Image Image { get; set; }

            public string InitialText { get; set; }

            public bool ShowVersionInfo { get; set; }
        }

        public void Close()
        {
            lock (this)
            {
                // With closing set, active reset and stop set, the marquee loop's WaitAny returns
                // index 1 and the thread ends.
                mClosingEvent.Set();
                mMarqueeActiveEvent.Reset();
                mMarqueeStopEvent.Set();

                mSplashScreen?.CloseSplash();
            }
        }

        public void Show()
        {
            mSplashScreen?.ShowSplash();
        }

        public void Show(string statusText)
        {
            // Pauses the marquee before writing the fixed text, the same way SetStatusText does.
            StopMarquee();
            mSplashScreen?.SetStatusText(statusText);
        }

        public void ShowMarquee(string statusText)
        {
            // The first call only records the text and starts the background thread. It relies on
            // the active event starting in the set state instead of calling StartMarquee.
            if (mMarqueeThread == null)
            {
                mMarqueeText = statusText;
                mMarqueeThread = new Thread(UpdateMarqueeProc) { IsBackground = true, Name = "SplashMarquee" };
                mMarqueeThread.Start();
                return;
            }

            // Later calls swap the text and reset the dots to one under the lock the marquee
            // thread takes while drawing, then resume the marquee.
            lock (mMarqueeText)
            {
                mMarqueeText = statusText;
                mEllipsisCount = 1;
            }

            StartMarquee();
        }

        public void Hide()
        {
            mSplashScreen?.HideSplash();
        }

        public void SetImage(Image image)
        {
            mSplashScreen?.SetImage(image);
        }

        public void SetStatusText(string statusText)
        {
            StopMarquee();
            mSplashScreen?.SetStatusText(statusText);
        }

        public void SetVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                // Empty and whitespace versions are rejected with ArgumentNullException too, not
                // only null.
                throw new ArgumentNullException(nameof(version));
            }

            mSplashScreen?.SetVersion(version);
        }

        private bool MarqueeIsActive()
        {
            // A zero timeout tests the event's state without blocking.
            return mMarqueeActiveEvent.WaitOne(0);
        }

        private void StartMarquee()
        {
            // Already active: nothing to do. Otherwise active is set and stop cleared so a paused
            // loop resumes.
            if (MarqueeIsActive())
            {
                return;
            }

            mMarqueeActiveEvent.Set();
            mMarqueeStopEvent.Reset();
        }

        private void StopMarquee()
        {
            // Already inactive: nothing to do. Otherwise active is cleared and stop set so the
            // loop pauses after its current wait.
            if (!MarqueeIsActive())
            {
                return;
            }

            mMarqueeActiveEvent.Reset();
            mMarqueeStopEvent.Set();
        }

        private void UpdateMarqueeProc()
        {
            // Each pass draws one frame, then waits up to 500 ms on stop. If stop stays clear it
            // loops; otherwise it blocks until active (index 0, loop again) or closing (index 1,
            // exit).
            do
            {
                lock (mMarqueeText)
                {
                    // Example: text "Loading" with count 3 shows "Loading..."; the counts run 1,
                    // 2, 3, 4, then back to 1.
                    string statusText = mMarqueeText + new string('.', mEllipsisCount);

                    // Advance the number of ellipsis
                    if (mEllipsisCount > 3)
                    {
                        mEllipsisCount = 1;
                    }
                    else
                    {
                        mEllipsisCount++;
                    }

                    mSplashScreen?.SetStatusText(statusText);
                }
            } while (!mMarqueeStopEvent.WaitOne(500) || WaitHandle.WaitAny(new WaitHandle[] { mMarqueeActiveEvent, mClosingEvent }) == 0);  // Only end the loop if the marquee has been stopped and the active flag is reset
        }

        /// <summary>
        /// Runs on the form thread; all ISplashScreen setup happens here before Open is released.
        /// </summary>
        private void CreateProc(object info)
        {
            SplashStartInfo startInfo = (SplashStartInfo)info;

            mSplashScreen.SetImage(startInfo.Image);
            mSplashScreen.SetStatusText(startInfo.InitialText);

            if (startInfo.ShowVersionInfo)
            {
                mSplashScreen.ShowVersionInfo();
            }
            else
            {
                mSplashScreen.HideVersionInfo();
            }

            // Indicate that the form is created - well, almost
            mSplashWaitHandle.Set();

            // Run the message pump
            mSplashScreen.Run();
        }

        #region IDisposable

        /// <summary>
        /// Disposes the events and the splash and clears the fields; it does not close the form or
        /// wait for either thread.
        /// </summary>
        public void Dispose()
        {
            mSplashWaitHandle?.Dispose();
            mMarqueeActiveEvent?.Dispose();
            mMarqueeStopEvent?.Dispose();
            mClosingEvent?.Dispose();
            mSplashScreen?.Dispose();

            mSplashWaitHandle = null;
            mMarqueeActiveEvent = null;
            mMarqueeStopEvent = null;
            mClosingEvent = null;
            mSplashScreen = null;
            mFormThread = null;
        }

        #endregion
    }
}
