/*
 * Runs a WPF Dispatcher on its own STA thread so that other threads can run work there. Start
 * creates the thread. The thread captures its Dispatcher, builds a hidden zero-size Window and
 * pumps messages until Stop calls InvokeShutdown. Start blocks until the dispatcher and window
 * fields are assigned. Every invoke method checks the dispatcher and runs the delegate
 * synchronously on the loop thread. The plain Action and Func overloads run inline when the caller
 * is already on that thread. mStopEvent is signaled whenever no pump is running, which is what
 * WaitForStop waits on. mLock serializes Start, Stop and cross-thread Invoke calls.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Core.Threading
{
    /// <summary>
    ///     A message loop abstraction that runs on a separate thread and can be dynamically processed on the separate
    ///     thread. <see cref="IMessageLoop" />
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Service(typeof(IMessageLoop), ServiceType.Transient)]
    public class MessageLoop : IMessageLoop, IUIThreadInvoker
    {
        /// <summary>
        /// Static, so it is shared by every instance; it only gives each started thread a distinct
        /// name such as Runtime_1 or Runtime_2.
        /// </summary>
        private static int mRuntimeCounter;
        private readonly ILogger mLogger;
        /// <summary>
        /// Starts signaled, so WaitForStop returns at once on a loop that has never been started.
        /// </summary>
        private readonly ManualResetEventSlim mStopEvent = new ManualResetEventSlim(true);
        private readonly object mLock = new object();
        private Dispatcher mDispatcher;
        private Window mWindow;

        public MessageLoop(ILogger logger)
        {
            // The logger is used only by the bool-returning invoke methods, to record exceptions
            // they swallow.
            mLogger = logger;
        }

        /// <summary>
        ///     Gets <see cref="bool" /> depicting if the message loop is running or not.
        /// </summary>
        public bool IsRunning => mDispatcher != null;

        /// <summary>
        ///     Start the message loop on a separate thread.
        /// </summary>
        public void Start()
        {
            lock (mLock)
            {
                // Calling Start while a loop is already running does nothing.
                if (mDispatcher != null)
                    return;
                // Local event used only to hold Start until the new thread has published its
                // dispatcher and window.
                using (ManualResetEventSlim waitEvent = new ManualResetEventSlim(false))
                {
                    mRuntimeCounter++;
                    Thread thread = new Thread(() =>
                    {
                        // On a fresh thread, Dispatcher.CurrentDispatcher creates that thread's
                        // dispatcher. Storing it here is what makes IsRunning true and lets the
                        // invoke methods reach this thread.
                        mDispatcher = Dispatcher.CurrentDispatcher;
                        // Create a window with no size, just for the dispatcher.  Not visible.
                        mWindow = new Window
                        {
                            Visibility = Visibility.Collapsed,
                            WindowStyle = WindowStyle.None,
                            Width = 0,
                            Height = 0,
                            ShowInTaskbar = false
                        };
                        // Releases the wait in Start only after mDispatcher and mWindow are
                        // assigned, so when Start returns the invoke methods can use the
                        // dispatcher.
                        waitEvent.Set();
                        // Reset before entering Run, so WaitForStop blocks while this thread is
                        // pumping.
                        mStopEvent.Reset();
                        try
                        {
                            // Blocks this thread processing queued work until InvokeShutdown makes
                            // Run return.
                            Dispatcher.Run();
                        }
                        finally
                        {
                            // Runs even if Run throws, so WaitForStop waiters are always released
                            // when the pump ends.
                            mStopEvent.Set();
                        }
                    });
                    thread.Name = $"Runtime_{mRuntimeCounter}";
                    // WPF objects such as Window must be created on an STA thread, and the
                    // apartment has to be set before the thread starts.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    // Start keeps mLock while it waits, so Stop and cross-thread Invoke calls
                    // cannot interleave with startup.
                    waitEvent.Wait();
                }
            }
        }

        /// <summary>
        ///     Stops the message loop and processing.
        /// </summary>
        public void Stop()
        {
            lock (mLock)
            {
                if (mDispatcher != null)
                {
                    // InvokeShutdown asks the loop thread to leave Run; Stop does not wait for
                    // that, so call WaitForStop to know the thread has finished. After the field
                    // is cleared, IsRunning is false and the invoke methods throw.
                    mDispatcher.InvokeShutdown();
                    mDispatcher = null;
                }
            }
        }

        /// <summary>
        ///     Invoke a method on the thread associated with the message loop.
        /// </summary>
        /// <param name="action">The action to execute on the message loop.</param>
        /// <exception cref="ApplicationException">
        ///     Thrown if <see cref="action" /> is null or <see cref="mDispatcher" /> is null.
        /// </exception>
        public void Invoke(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (mDispatcher == null)
                throw new ApplicationException("Dispatcher is not available.");

            // When the caller is already the loop thread, the action runs inline. This keeps the
            // loop thread from taking mLock while another caller may hold that lock and wait
            // inside Dispatcher.Invoke for this same thread.
            if (mDispatcher.CheckAccess())
            {
                action();
                return;
            }

            // Only one cross-thread Invoke waits on the dispatcher at a time, and it is serialized
            // with Start and Stop.
            lock (mLock)
            {
                mDispatcher.Invoke(action);
            }
        }

        /// <summary>
        ///     Invoke a method on the thread associated with the message loop.
        /// </summary>
        /// <typeparam name="T">The return value type.</typeparam>
        /// <param name="method">A delegate to a method that takes no parameters and returns type <see cref="T" />.</param>
        /// <returns>The return value from the delegate being invoked, or null if the delegate has no return value.</returns>
        /// <exception cref="ApplicationException">
        ///     Thrown if <see cref="method" /> is null or <see cref="mDispatcher" /> is null.
        /// </exception>
        public T Invoke<T>(Func<T> method)
        {
            if (method == null)
                throw new ArgumentNullException(nameof(method));

            if (mDispatcher == null)
                throw new ApplicationException("Dispatcher is not available.");

            // Same inline shortcut as the Action overload, returning the function's result
            // directly.
            if (mDispatcher.CheckAccess()) return method();

            lock (mLock)
            {
                // Dispatcher.Invoke blocks until the function has run on the loop thread and
                // returns its result; exceptions thrown by the function reach the caller.
                return mDispatcher.Invoke(method);
            }
        }

        /// <summary>
        ///     Retrieve the window associated with the message loop.
        /// </summary>
        /// <returns>null if the message loop is not running or initialised, otherwise a WPF <see cref="Window" />.</returns>
        public Window GetWindow() { return mWindow; }

        /// <summary>
        ///     Wait for the message loop to stop.
        /// </summary>
        public void WaitForStop()
        {
            // Blocks while the loop thread is inside Dispatcher.Run, and returns at once when no
            // pump is running.
            mStopEvent.Wait();
        }

        /// <summary>
        ///     Invoke a method on the thread associated with the message loop.<br/>
        ///     WARNING: Not thread-safe.  Do not use when there is an invoke in progress on another thread.
        /// </summary>
        /// <param name="action">The action to execute on the UI thread.</param>
        /// <returns>True when method is invoked successfully.  False otherwise.</returns>
        /// <exception cref="ApplicationException">
        ///     Thrown if <param name="action" /> is null or <see cref="mDispatcher" /> is null.
        /// </exception>
        public bool Invoke(Action action, params object[] args)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (mDispatcher == null)
                throw new ApplicationException("Dispatcher is not available.");

            // Execute the action and return result.
            // This will take priority over event loops.
            try
            {
                // Runs synchronously on the loop thread with the given args, without taking mLock
                // or checking CheckAccess. An exception from the action is caught below and turned
                // into false. The null-argument and missing-dispatcher checks above still throw,
                // because they sit outside the try.
                mDispatcher.Invoke(action, args);
                return true;
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, under the RUNTIME category.
                mLogger.LogError<MessageLoop>(RuntimeLoggerConsts.RUNTIME, exception.Message);
            }

            return false;
        }

        /// <summary>
        ///     Invoke a method on the thread associated with the message loop.
        /// </summary>
        /// <param name="action">The action to execute on the UI thread.</param>
        /// <param name="priority">This parameter is not unsed.</param>
        /// <returns>True when method is invoked successfully.  False otherwise.</returns>
        /// <exception cref="ApplicationException">
        ///     Thrown if <param name="action" /> is null or <see cref="mDispatcher" /> is null.
        /// </exception>
        public bool Invoke(Action action, UIPriority priority, params object[] args)
        {
            // The priority is ignored; this behaves exactly like the args-only overload.
            return Invoke(action, args);
        }

        /// <summary>
        ///     Schedule A method to run on the thread associated with the message loop.
        /// </summary>
        /// <param name="action">The action to execute on the UI thread.</param>
        /// <returns>True when method is invoked successfully.  False otherwise.</returns>
        /// <exception cref="ApplicationException">
        ///     Thrown if <param name="action" /> is null or <see cref="mDispatcher" /> is null.
        /// </exception>
        public bool ScheduleInvoke(Action action, params object[] args)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (mDispatcher == null)
                throw new ApplicationException("Dispatcher is not available.");

            // For additional request that is received while there was a message loop pumping method already queued.
            try
            {
                // Locks on the dispatcher object itself rather than mLock. This serializes
                // ScheduleInvoke calls with each other but not with Invoke, Start or Stop. The
                // call is still a synchronous Dispatcher.Invoke, so it returns only after the
                // action has finished.
                lock (mDispatcher)
                {
                    mDispatcher.Invoke(action, args);
                    return true;
                }
            }
            catch (Exception exception)
            {
                mLogger.LogError<MessageLoop>(RuntimeLoggerConsts.RUNTIME, exception.Message);
            }

            return false;
        }

        /// <summary>
        ///     Schedule A method to run on the thread associated with the message loop.
        /// </summary>
        /// <param name="action">The action to execute on the UI thread.</param>
        /// <param name="priority">This parameter is not unsed.</param>
        /// <returns>True when method is invoked successfully.  False otherwise.</returns>
        /// <exception cref="ApplicationException">
        ///     Thrown if <param name="action" /> is null or <see cref="mDispatcher" /> is null.
        /// </exception>
        public bool ScheduleInvoke(Action action, UIPriority priority, params object[] args)
        {
            // The priority is ignored; this behaves exactly like the args-only overload.
            return ScheduleInvoke(action, args);
        }
    }
}
