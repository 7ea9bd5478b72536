/*
 * Waits for the updater service to report that it is ready, using two global named events that
 * another process creates: one signals completion, the other failure. The constructor reads the
 * retry, open-timeout and ready-timeout values from the UpdaterReadyMutex configuration section
 * and falls back to defaults. WaitForReady first polls until both events can be opened, since they
 * may not exist yet. It then waits for whichever is signalled first within the ready timeout.
 */
using System;
using Torrovio.ProductLoader.Contracts;
using Torrovio.Updater;
using Torrovio.Updater.Configuration;
using Torrovio.Updater.Utils.Services;
using System.Threading;

namespace Torrovio.ProductLoader.Services
{
    public class UpdaterSyncController : IUpdaterSyncController
    {
        /// <summary>
        /// Section that holds all three settings; each is an integer in milliseconds.
        /// </summary>
        private const string CONFIG_SECTION = "UpdaterReadyMutex";
        private const string RETRY_INTERVAL_SETTING = "OpenRetryInterval";
        private const string WAIT_FOR_OPEN_TIMEOUT_SETTING = "WaitForOpenTimeout";
        private const string WAIT_FOR_READY_TIMEOUT_SETTING = "WaitForReadyTimeout";
        /// <summary>
        /// Default pause between open attempts, in milliseconds.
        /// </summary>
        private const int DEFAULT_RETRY_INTERVAL = 200;
        private const int DEFAULT_WAIT_FOR_OPEN_TIMEOUT = 10000;    //10 seconds
        private const int DEFAULT_WAIT_FOR_READY_TIMEOUT = 600000;  //10 minutes

        private readonly int mRetryInterval;
        private readonly int mWaitForOpenTimeoutMSecs;
        private readonly int mWaitForReadyTimeoutMSecs;

        private readonly IConfiguration mConfiguration;
        private readonly IWaitHelper mWaitHelper;

        /// <summary>
        /// The Global\ prefix puts the event in the machine-wide kernel object namespace, so it is
        /// visible across sessions.
        /// </summary>
        public static readonly string CompletionEventName = "Global\\TORROVIO_UPDATER_COMPLETION_MUTEX";
        public static readonly string FailureEventName = "Global\\TORROVIO_UPDATER_FAILURE_MUTEX";

        public UpdaterSyncController()
            : this(new ConfigurationManager(),
                   new WaitHelper())
        {
        }

        /// <summary>
        /// Settings are read once here into readonly fields; later configuration changes do not
        /// affect this instance.
        /// </summary>
        public UpdaterSyncController(IConfiguration configuration, IWaitHelper waitHelper)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
            if (waitHelper == null)
            {
                throw new ArgumentNullException(nameof(waitHelper));
            }

            mConfiguration = configuration;
            mWaitHelper = waitHelper;

            mRetryInterval = ReadConfigValue(RETRY_INTERVAL_SETTING, DEFAULT_RETRY_INTERVAL);
            mWaitForOpenTimeoutMSecs = ReadConfigValue(WAIT_FOR_OPEN_TIMEOUT_SETTING, DEFAULT_WAIT_FOR_OPEN_TIMEOUT);
            mWaitForReadyTimeoutMSecs = ReadConfigValue(WAIT_FOR_READY_TIMEOUT_SETTING, DEFAULT_WAIT_FOR_READY_TIMEOUT);
        }

        /// <summary>
        /// Blocks until a ready signal has been received from the updater service
        /// </summary>
        /// <returns>True if the ready signal was received, otherwise if the Updater fails to respond or has reported a
        /// failure, return false.</returns>
        public bool WaitForReady()
        {
            // Both events must be openable; if either is still missing after polling, no wait is
            // attempted.
            if (!TryOpenEvent(CompletionEventName, out EventWaitHandle completionWaitHandle))
            {
                return false;
            }
            if (!TryOpenEvent(FailureEventName, out EventWaitHandle failureWaitHandle))
            {
                return false;
            }

            Logger.Debug("Waiting for Updater service to finish any active updates...");

            // The result is read as WaitHandle.WaitAny reports it: the index of the signalled
            // handle, or WaitTimeout.
            switch (mWaitHelper.WaitAny(mWaitForReadyTimeoutMSecs, completionWaitHandle, failureWaitHandle))
            {
                case WaitHandle.WaitTimeout:
                    Logger.Error(
                        "Timed out waiting for Updater service to report success or failure.");
                    return false;
                // Index 1 is the failure event. Index 0, completion, falls out of the switch to
                // the success path.
                case 1:
                    Logger.Warn("Updater service reported failure during initialization.");
                    return false;
            }

            Logger.Info("Updater Service reports ready");
            return true;
        }

        /// <summary>
        /// Wait for the existence of the specified event to be created in the global
        /// scope. If the event was successfully created, open it and return a valid
        /// <see cref="EventWaitHandle"/>.
        /// </summary>
        /// <param name="eventName">The name of the event to wait for.</param>
        /// <param name="waitHandle">Out param: On success, holds the opened event.</param>
        /// <returns>
        ///     Returns true if the event was created within <see cref="mWaitForOpenTimeoutMSecs"/>
        ///     milliseconds.
        /// </returns>
        /// <remarks>
        /// Checks every <see cref="mRetryInterval"/> milliseconds.  This is to avoid
        /// a race condition between the loader and updater service as the updater
        /// could be starting up at the same time.
        /// </remarks>
        private bool TryOpenEvent(string eventName, out EventWaitHandle waitHandle)
        {
            // Elapsed time is measured with the wall clock.
            DateTime start = DateTime.Now;
            Logger.Debug("Waiting for creation of event: " + eventName + "...");

            DateTime now;
            TimeSpan elapsed;
            // At least one attempt is made, even with a zero timeout. With the defaults (200 ms
            // retry, 10000 ms timeout) it makes about 50 attempts before giving up, not counting
            // time spent opening.
            do
            {
                if (mWaitHelper.TryOpenExisting(eventName, out waitHandle))
                {
                    Logger.Info("Opened event: " + eventName);
                    return true;
                }

                // A retry interval of 0 makes the loop poll without pausing.
                Thread.Sleep(mRetryInterval);

                now = DateTime.Now;
                elapsed = now.Subtract(start);
            } while (elapsed.TotalMilliseconds < mWaitForOpenTimeoutMSecs);

            Logger.Warn("Unable to open event: " + eventName + ".  Updater Service may not be started.");
            return false;
        }

        private int ReadConfigValue(string setting, int defaultValue)
        {
            // An absent key comes back as null and is handled like a blank value.
            string value = mConfiguration.GetValue(CONFIG_SECTION, setting);
            if (string.IsNullOrWhiteSpace(value))
            {
                Logger.Debug(string.Format(
                    "Setting '{0}.{1}' using default value '{2}'",
                    CONFIG_SECTION,
                    setting,
                    defaultValue));

                return defaultValue;
            }

            int optionValue;
            // No range check: any integer that parses, including 0 or a negative, is used as read.
            // A value such as "abc" falls back to the default.
            if (int.TryParse(value, out optionValue))
            {
                Logger.Info("Read 'UpdaterReadyMutex." + setting + "' setting from UpdaterConfig.xml.  Value: " + value);
                return optionValue;
            }

            Logger.Info(string.Format(
                "Invalid setting value.  Setting: '{0}.{1}' Value: {2}.  Defaulting to '{3}'",
                CONFIG_SECTION,
                setting,
                value,
                defaultValue));

            return defaultValue;
        }
    }
}
