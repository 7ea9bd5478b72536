/*
 * Runs as a Windows service that loads its configuration files and checks that it runs as Local
 * System before branching on the configured service mode. In dynamic mode it opens an IPC remoting
 * channel that exposes the session manager. It then registers with the server on a background
 * thread, retrying until success or a failure limit, and starts the heartbeat. With more than one
 * robot it may also create a mutex-based limiter on concurrent remote desktop startups. In
 * scheduled mode a scheduled-mode worker does the work and also receives session change
 * notifications. Every early failure calls ServiceBase.Stop, and OnStop tears down whatever was
 * created.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Torrovio.TorrovioStopLight;
using Torrovio.Authentication.Configurations;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Service.Client;
using Torrovio.RpaService.Service.Scheduled;
using Torrovio.RpaService.Service.Services;
using AppSettings = Torrovio.RpaService.Common.AppSettings;

namespace Torrovio.RpaService.Service
{
    using SessionManager = Torrovio.RpaService.Common.SessionManager; // the namespace Torrovio.RpaService.SessionManager would hide the class

    internal class RpaService : ServiceBase, IRpaService
    {
        /// <summary>
        /// Settings key for the registration failure limit; a non-negative integer, where 0, a
        /// missing key or an invalid value means retry without limit.
        /// </summary>
        private const string REGISTRATION_FAILURE_LIMIT = "ConsecutiveInvalidLoginLimit";

        // Best effort to limit the number of concurrent sessions opening at startup
        // Currently includes: 
        // - End-user login schedule time
        // - Session recovery
        // - Service Resume
        private const string RDP_STARTUP_LIMIT = "RemoteDesktopSessionStartupConcurrency";

        /// <summary>
        /// Settings key whose value becomes the IPC channel's authorizedGroup; if the key is
        /// absent, null is passed instead.
        /// </summary>
        private const string AUTHORIZED_GROUP = "AuthorizedGroup";

        /// <summary>
        /// Set by StartListeningChannel and reset to null by StopListeningChannel; null means no
        /// channel is registered.
        /// </summary>
        private IpcChannel mChannel;
        private readonly IHeartbeatService mHeartbeatService;
        private readonly IAuthenticationConfigurationService mAuthConfigService;
        private readonly IRegistrationService mRegistrationService;
        /// <summary>
        /// Created only in scheduled mode and null otherwise, which is why OnStop and
        /// OnSessionChange reach it through null-conditional calls.
        /// </summary>
        private ScheduledModeWorker mScheduleWorker;

        /// <summary>
        /// Created only in dynamic mode when MaxRobots exceeds 1 and the startup limit parses to a
        /// value above 0; disposed in OnStop.
        /// </summary>
        private IStopLight mMaxRuntimeStopLight;

        public RpaService(IRegistrationService registrationService,
            IHeartbeatService heartbeatService,
            IAuthenticationConfigurationService authConfigService)
        {
            mRegistrationService = registrationService;
            mHeartbeatService = heartbeatService;
            mAuthConfigService = authConfigService;

            // Any exception during initialization ends the process with exit code 0 instead of
            // propagating out of the constructor.
            try
            {
                Loggers.Info("*** Initializing Service ***");
                InitializeComponent();

                // Uses the ServiceName set by InitializeComponent, so that call has to come first.
                EventLog.Source = ServiceName;
                EventLog.Log = "Application";

                // These Flags set whether or not to handle that specific
                // type of event. Set to true if you need it, false otherwise.
                AutoLog = true;
                // Without this flag the service control manager would not call OnSessionChange.
                CanHandleSessionChangeEvent = true;
            }
            catch
            {
                Environment.Exit(0);
            }
        }
        #region private IContainer components;

        private IContainer components;
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.CanShutdown = true;
            this.ServiceName = "TorrovioRPAService";
        }

        #region IRpaService Implementation

        /// <summary>
        /// The explicit interface members route to the same OnStart and OnStop handlers; OnStart
        /// gets null arguments, which it never reads.
        /// </summary>
        void IRpaService.Start()
        {
            OnStart(null);
        }

        void IRpaService.Stop()
        {
            OnStop();
        }

        #endregion

        protected override void OnStart(string[] args)
        {
            Loggers.Info("Service starting...");
            Loggers.Debug("Current time zone: " + GetCurrentTimeZoneName());
            // Unsubscribed in OnStop; the handler only logs the new time zone name.
            Microsoft.Win32.SystemEvents.TimeChanged += SystemEvents_TimeChanged;
            
            // A failed version lookup is only logged and does not stop startup.
            try
            {
                string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)
                    .FileVersion;
                Loggers.Info($"RPA Service 'Version': '{version}'");
            }
            catch (Exception e)
            {
                Loggers.Error("Exception thrown while getting RPA Service Version.", e);
            }

            // On failure, Stop reaches OnStop and the return skips the account check and mode
            // setup; OnStop copes because no component has been created yet.
            if (AppSettings.TryLoadConfigFiles())
            {
                Loggers.Debug("RPA Service successfully loaded Robot Manager and RPA Service configurations from file.");
            }
            else
            {
                Loggers.Error("RPA Service failed to load Robot Manager and RPA Service configurations from file. Will exit.");                
                Stop();
                return;
            }
            
            // according to https://learn.microsoft.com/en-us/previous-versions/dotnet/netframework-3.0/ms731754(v=vs.85)?redirectedfrom=MSDN
            // By default, a service runs under the same account in which the application is installed.
            // Service applications should not make assumptions regarding default permissions granted to any users. 
            // You can set permissions for a service application by defining them in the service application project's installer component or with PSExec.
            // We validate that RPA is running as Local System
            try
            {
                // A null identity skips the check and startup continues; any account other than
                // Local System stops the service.
                var loggedInWindowsUser = WindowsIdentity.GetCurrent();
                if (loggedInWindowsUser != null && !loggedInWindowsUser.IsSystem)
                {
                    Loggers.Error($"RPA Service is not running as Local System. Will exit. Running User: '{loggedInWindowsUser?.Name}'.");
                    Stop();
                    return;
                }
            }
            catch (Exception e)
            {
                Loggers.Error("Error checking if RPA Service is running as Local System. Will exit.", e);
                Stop();
                return; 
            }
            
            // Only Dynamic and Scheduled start anything; any other mode just logs "Service
            // started".
            switch (AppSettings.ServiceMode)
            {
                case ServiceMode.Dynamic:
                    // A channel failure is logged, and registration still goes ahead without the
                    // channel.
                    try
                    {
                        StartListeningChannel();
                    }
                    catch (Exception e)
                    {
                        Loggers.Error("Error starting RPA Service IPC Channel.", e);
                    }
                    
                    // Registration runs off the service thread so OnStart returns without waiting
                    // for retries; a false result stops the service, while an exception is only
                    // logged and the service keeps running.
                    var rpaRegistrationThread = new Thread(async () =>
                    {
                        try
                        {
                            var regSuccess = await StartRpaServiceRegistration();
                            if (!regSuccess)
                            {
                                Loggers.Error("Failed to register RPA Service with server. Service will stop.");
                                Stop();
                            }
                        }
                        catch (Exception e)
                        {
                            Loggers.Error("Error registering RPA Service with Robot Manager.", e);
                        }
                    });
                    rpaRegistrationThread.Start();

                    if (AppSettings.MaxRobots > 1)
                    {
                        var startLimitStr = AppSettings.Settings.ContainsKey(RDP_STARTUP_LIMIT) ? AppSettings.Settings[RDP_STARTUP_LIMIT] : string.Empty;
                        // Example: "3" creates a limiter for 3 concurrent startups; "0" passes the
                        // check but creates none; "-1", "abc" or a missing key take the else
                        // branch, and startup stays unlimited.
                        if (int.TryParse(startLimitStr, out var startLimit) && startLimit >= 0)
                        {
                            Loggers.Debug($"RPA Service '{RDP_STARTUP_LIMIT}': '{startLimit}'");
                            if (startLimit > 0)
                            {
                                Loggers.Info($"Creating Mutex to limit maximum concurrent Runtime startup to '{startLimit}'.");
                                mMaxRuntimeStopLight = StopLightUsingMutex.Create(startLimit);
                            }
                        }
                        else
                        {
                            Loggers.Debug($"App Setting key '{RDP_STARTUP_LIMIT}' value '{startLimitStr}' is invalid. Use default Value: '{0}'");
                            Loggers.Info("Maximum concurrent Runtime startup will not be limited.");
                        }                        
                    }

                    break;
                case ServiceMode.Scheduled:
                    StartSchedule();
                    break;
            }

            Loggers.Info("Service started.");
        }

        /// <summary>
        /// Each step tolerates a component that was never created, so OnStop also works after an
        /// early Stop from OnStart.
        /// </summary>
        protected override void OnStop()
        {
            Loggers.Debug("Service stopping...");

            mMaxRuntimeStopLight?.Dispose();
            mHeartbeatService?.Stop();
            mScheduleWorker?.Stop();
            StopListeningChannel();
            Microsoft.Win32.SystemEvents.TimeChanged -= SystemEvents_TimeChanged;

            Loggers.Info("Service stopped");
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            Loggers.Debug($"Service session Change: reason = {changeDescription.Reason}, session Id = {changeDescription.SessionId}");

            // Session changes are forwarded only in scheduled mode, because only that mode creates
            // the worker.
            mScheduleWorker?.OnSessionChange(changeDescription.Reason);
        }

        /// <summary>
        /// The configuration check runs before Start; if either returns false, the service stops
        /// and the worker stays assigned, so OnStop still stops it.
        /// </summary>
        private void StartSchedule()
        {
            mScheduleWorker = new ScheduledModeWorker();

            if (!mScheduleWorker.CheckConfigSettings())
            {
                Loggers.Error("Error initializing Runtime launch retry configuration parameters or Schedule JSON file. Stopping service...");
                Stop();
            }
            else if (!mScheduleWorker.Start())
            {
                Loggers.Error("Error starting RPA Service in Scheduled Mode. Stopping service...");
                Stop();
            }
        }

        /// <summary>
        /// Returns true only when a registration succeeds and the heartbeat service then reports
        /// that it is running; every configuration check that fails returns false before any
        /// attempt is made.
        /// </summary>
        private async Task<bool> StartRpaServiceRegistration()
        {
            if (!AppSettings.RobotManagerEnabled)
            {
                Loggers.Info("Robot Manager and RPA are not enabled in configuration file, service will not register with Robot Manager.");
                return false;
            }

            // Concurrent sessions is not allowed if Remote Desktop is disabled
            if (AppSettings.MaxRobots > 1 && !WindowsSessionHelper.IsRemoteDesktopServiceEnabled())
            {
                Loggers.Error(
                    $"Maximum Robots value is '{AppSettings.MaxRobots}', but Remote Desktop Connection is not allowed on current operating system. Cannot run multiple robots.");
                return false;
            }

            // A missing key gives an empty string, which fails TryParse and falls through to the
            // default of 0.
            var failureLimitStr = AppSettings.Settings.ContainsKey(REGISTRATION_FAILURE_LIMIT) ? AppSettings.Settings[REGISTRATION_FAILURE_LIMIT] : string.Empty;
            // Registration Failure limit is optional and 0 by default for unlimited registration retries until success.
            if (int.TryParse(failureLimitStr, out var failureLimit) && failureLimit >= 0)
            {
                Loggers.Debug($"RPA Service {REGISTRATION_FAILURE_LIMIT}: '{failureLimit}'");
            }
            else
            {
                failureLimit = 0;
                Loggers.Warn($"App Setting key '{REGISTRATION_FAILURE_LIMIT}' value '{failureLimitStr}' is invalid. Use default value: '{failureLimit} (Unlimited)'");
            }

            // The error text filled in by the validator is logged as is.
            if (!mAuthConfigService.ValidateRegistrationOperatorConfig(out var error))
            {
                Loggers.Error(error);
                return false;
            }

            if (AppSettings.AuthenticationType == AuthenticationType.Idp && !ValidateIdpConfiguration(out error))
            {
                Loggers.Error(error);
                return false;
            }

            // count tracks only failed attempts. Example with a limit of 3: the first and second
            // failures set count to 1 and 2 and each waits 30 seconds, and the third failure
            // reaches 3 and returns false, so there are three attempts and two waits. With a limit
            // of 0 the loop ends only on success.
            int count = 0;
            while (true)
            {
                var regSuccess = await mRegistrationService.RegisterAsync();
                if (regSuccess)
                {
                    Loggers.Info($"Registration succeeded for RPA service '{AppSettings.RpaServiceOperator}'.");
                    var hbRunning = await mHeartbeatService.Start();
                    return hbRunning;
                }

                if (failureLimit > 0 && ++count >= failureLimit)
                {
                    Loggers.Error($"RPA Service registration failure limit '{failureLimit}' has been reached. Will not attempt registration again until RPA Service is restarted.");
                    return false;
                }
                Loggers.Error($"Registration failed for RPA Service '{AppSettings.RpaServiceOperator}'. Retrying after 30 secs.");
                // Blocks the current thread for the full 30 seconds between attempts.
                Thread.Sleep(TimeSpan.FromSeconds(30));
            }
        }

        private void SystemEvents_TimeChanged(object sender, EventArgs eventArgs)
        {
            Loggers.Debug("System time change event received. New time zone: " + GetCurrentTimeZoneName());
        }

        /// <summary>
        /// Throws IdentityNotMappedException when the authorized group cannot be resolved; the
        /// caller in OnStart logs it and continues.
        /// </summary>
        private void StartListeningChannel()
        {
            string authorizedGroup = AppSettings.Settings.ContainsKey(AUTHORIZED_GROUP)
                ? AppSettings.Settings[AUTHORIZED_GROUP]
                : null;

            Loggers.Debug($"RPA Service '{AUTHORIZED_GROUP}': '{authorizedGroup}'");

            try
            {
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                // The Low filter level limits which types the server formatter will deserialize
                // from incoming calls.
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();

                System.Collections.IDictionary properties = new System.Collections.Hashtable();
                properties["portName"] = SessionManager.IPC_PORT; // Setting portName
                properties["exclusiveAddressUse"] = false;
                // The group value is passed unchanged, so an absent setting gives null here.
                properties["authorizedGroup"] = authorizedGroup; // user group with access to the channel


                mChannel = new IpcChannel(properties, clientProvider, serverProvider);
                ChannelServices.RegisterChannel(mChannel, false);

                // With SingleCall, every remote call gets a new SessionManager instance, so no
                // instance state carries over between calls.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(SessionManager)
                    , SessionManager.SESSION_MANAGER_OBJECT_NAME
                    , WellKnownObjectMode.SingleCall);
            }
            catch (IdentityNotMappedException ex)
            {
                // Logs the inner exception, then rethrows the original so the caller can see the
                // failure.
                Loggers.Error($"Unable to listen for commands.'{authorizedGroup}' user group does not exist or has no access to the primary domain.",
                    ex.InnerException);
                throw;
            }

            Loggers.Info("Started listening for commands");
        }

        private void StopListeningChannel()
        {
            // The null check turns repeated calls, or calls made before any channel was created,
            // into no-ops.
            if (mChannel == null) return;

            try
            {
                ChannelServices.UnregisterChannel(mChannel);
            }
            catch (Exception e)
            {
                Loggers.Error("Channel stop error", e);
            }
            finally
            {
                // Runs even if unregistering throws, so a later stop does not try to unregister
                // the same channel again.
                mChannel = null;
            }

            Loggers.Info("Stopped listening for commands");
        }

        private string GetCurrentTimeZoneName()
        {
            // Cached time zone data is cleared first so the name reflects a zone changed after the
            // process started.
            TimeZoneInfo.ClearCachedData();
            var tzName = TimeZone.CurrentTimeZone.StandardName;
            // Returns the daylight name when daylight saving time is in effect at the current
            // local time, and otherwise the standard name.
            return TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now)
                ? TimeZone.CurrentTimeZone.DaylightName
                : tzName;
        }

        private bool ValidateIdpConfiguration(out string error)
        {
            error = string.Empty;
            var idpConfig = global::RaltaRix.Security.Configuration.CredentialManagerConfigHelper.GetCommonSingleton(null).IdpConfig;
            // Fails if any of the certificate name, store name or store location is empty or
            // whitespace; the message shows all three values, including the blank ones.
            if (string.IsNullOrWhiteSpace(idpConfig.CertificateName) || string.IsNullOrWhiteSpace(idpConfig.CertificateStoreName) || string.IsNullOrWhiteSpace(idpConfig.CertificateStoreLocation))
            {
                error = $"IdP configuration is missing '{idpConfig.CertificateName}' or '{idpConfig.CertificateStoreName}' or '{idpConfig.CertificateStoreLocation}'.";
                return false;
            }

            return true;
        }
    }
}
