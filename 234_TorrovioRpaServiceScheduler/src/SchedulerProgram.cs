/*
 * Command-line entry point that starts or terminates the robot runtime for one Windows user by
 * registering a one-shot Windows scheduled task that runs the loader executable beside this
 * assembly. Main registers common services, parses options and loads configuration. It gets
 * Windows credentials from an encrypted argument or from the credential store, unlocks a locked
 * session when asked, and returns early when another user owns the session or the runtime is
 * already running. ScheduleLauncher then builds the loader's arguments, deletes expired tasks
 * sharing the name prefix, and registers a new task whose time window comes from InitTimeBounds
 * and GetDateTimeNow.
 */
using CommandLine;
using Newtonsoft.Json.Linq;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Scheduler.Configuration;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;

namespace Torrovio.RpaService.Scheduler
{
    public class SchedulerProgram
    {
        /// <summary>
        /// These keys are looked up in AppSettings.Settings by InitTimeBounds; the start boundary
        /// is in seconds and the end boundary in minutes.
        /// </summary>
        private const string START_BOUNDARY = "ScheduledTaskStartBoundary";
        private const string END_BOUNDARY = "ScheduledTaskEndBoundary";

        /// <summary>
        /// File name of the loader, resolved in the same directory as this assembly.
        /// </summary>
        private const string LOADER_APP = "Torrovio.RpaService.Loader.exe";
        /// <summary>
        /// Base name of every registered task. ScheduleLauncher appends a tick count and the
        /// operator ID, and also uses this name as a pattern to find older tasks.
        /// </summary>
        private const string TASK_SCHEDULER_TASK_NAME = "Torrovio RPA Service Loader";
        private const string TASK_SCHEDULER_TASK_DESCRIPTION = "Task used by Torrovio RPA Service Scheduler to launch Torrovio Robot via Torrovio RPA Service Loader application.";

        /// <summary>
        /// Start delay in seconds; a configured value outside 15 to 300 falls back to 15.
        /// </summary>
        private const int DEFAULT_START_BOUNDARY = 15;
        private const int MIN_START_BOUNDARY = 15;
        private const int MAX_START_BOUNDARY = 300;
        /// <summary>
        /// Trigger window length in minutes; a configured value outside 3 to 15 falls back to 3.
        /// </summary>
        private const int DEFAULT_END_BOUNDARY = 3;
        private const int MIN_END_BOUNDARY = 3;
        private const int MAX_END_BOUNDARY = 15;
        /// <summary>
        /// Passed to the loader as --shutdownTimeout in terminate mode when no timeout option is
        /// given.
        /// </summary>
        private const int DEFAULT_SHUTDOWN_TIMEOUT_SECS = 30;

        /// <summary>
        /// Any exception not handled inside is caught at the end and logged. Early returns also end
        /// the process normally; only argument errors call Environment.Exit with a specific code.
        /// </summary>
        public static void Main(string[] args)
        {
            try
            {
                IDIContainer diContainer = new DIContainer();

                // very important to do this first so that the common services have the proper configs
                diContainer.AddSingleton(() =>
                {
                    return new ContainerRegistrationService(diContainer);
                });

                ContainerRegistrationService containerRegistrationService = diContainer.GetInstance<ContainerRegistrationService>();
                containerRegistrationService.RegisterCommonServices();

                Loggers.Info("*** Initializing ***");

                // The default instance is replaced on a successful parse. On failure the handler
                // exits the process, so later code only ever sees parsed options.
                SchedulerOptions options = new SchedulerOptions();
                Parser parser = new Parser((parserSettings) =>
                {
                    // Option names match regardless of case, and help or error text goes to
                    // standard error.
                    parserSettings.CaseSensitive = false;
                    parserSettings.HelpWriter = Console.Error;
                });

                parser.ParseArguments<SchedulerOptions>(args)
                        .WithParsed(o => options = o)
                        .WithNotParsed(errors =>
                        {
                            Loggers.Error("Failed to parse command line arguments: '" + string.Join(" ", args) + "'.");
                            // Environment.Exit ends the process immediately with the parse error
                            // code, so nothing after this runs.
                            Environment.Exit((int)ExitCode.ParseCommandLineException);
                        });

                // Exactly one of the start and terminate switches must be set; both or neither
                // exits with the runtime mode error code.
                if ((options.StartRuntime && options.TerminateRuntime) || (!options.StartRuntime && !options.TerminateRuntime))
                {
                    Loggers.Error("Start/Terminate Runtime command line parameters error: '" + string.Join(" ", args) + "'.");
                    Environment.Exit((int)ExitCode.RuntimeModeError);
                }

                // A load failure is only logged. The run continues on default settings, which
                // later decide the time bounds and the service mode.
                if (AppSettings.TryLoadConfigFiles())
                {
                    Loggers.Debug("RPA Scheduler successfully loaded Robot Manager and RPA Service configurations from file.");
                }
                else
                {
                    Loggers.Error("RPA Scheduler failed to load Robot Manager and RPA Service configurations from file. Will use default values.");
                }

                string windowsDomain;
                string windowsUser;
                SecureString windowsPassword;
                // The Locked option marks a locked session that must be unlocked before
                // scheduling.
                bool isReconnect = options.Locked;
                string workgroup = options.Workgroup;
                string operatorId = options.OperatorId;
                int? sessionId = options.SessionId;
                int? robotIndex = options.RobotIndex;
                JObject encryptedInfoData;

                // Encrypted info takes precedence; the credential store is consulted only when it
                // is blank.
                if (!string.IsNullOrWhiteSpace(options.EncryptedInfo))
                {
                    Loggers.Debug($"{operatorId} - Use encrypted command line credentials.");

                    try
                    {
                        // The argument decrypts to JSON whose WindowsDomain, WindowsUser and
                        // WindowsPassword keys are looked up case-insensitively. The password
                        // value is itself protected, so it is unprotected a second time before
                        // becoming a SecureString.
                        string decryptStr = CredentialHelper.Unprotect(options.EncryptedInfo);
                        encryptedInfoData = JObject.Parse(decryptStr);
                        // GetValue returns null for a missing key, so ToString then throws and
                        // lands in the catch below.
                        windowsDomain =  encryptedInfoData.GetValue("WindowsDomain", StringComparison.OrdinalIgnoreCase).ToString();
                        windowsUser = encryptedInfoData.GetValue("WindowsUser", StringComparison.OrdinalIgnoreCase).ToString();
                        windowsPassword = CredentialHelper.ToSecureString(CredentialHelper.Unprotect(encryptedInfoData.GetValue("WindowsPassword", StringComparison.OrdinalIgnoreCase).ToString()));
                    }
                    catch (Exception ex)
                    {
                        Loggers.Error($"{operatorId} - Encrypted credentials from command line is invalid.", ex);
                        // Returning here ends Main with no task scheduled and no exit code set.
                        return;
                    }

                }
                else
                {
                    Loggers.Debug($"{operatorId} - Checking {nameof(CredentialEntries.WINDOWS_USER)} credentials.");

                    string credError;

                    // Credentials are looked up by workgroup and by robot index as text (null when
                    // no index is given). A failed lookup or an empty user name stops the run with
                    // no task scheduled.
                    if (!CredentialHelper.GetCredentials(CredentialEntries.WINDOWS_USER, workgroup, robotIndex?.ToString(), out windowsDomain, out windowsUser, out windowsPassword, out credError) || string.IsNullOrEmpty(windowsUser))
                    {
                        Loggers.Error($"{operatorId} - {CredentialEntries.WINDOWS_USER} credentials for '{workgroup}' workgroup and Robot Index '{robotIndex}' is not available.");
                        return;
                    }
                }

                // Only the password length is read, so the log records whether a password was
                // provided without showing it.
                Loggers.Debug($"{operatorId} - Mode: '{(options.StartRuntime ? "start" : "terminate")} Runtime', Lock status: '{(isReconnect ? string.Empty : "not ")}locked', Robot index: '{robotIndex}', Workgroup: '{workgroup}', Interactive: '{Environment.UserInteractive}', Interactive domain: '{Environment.UserDomainName}', Interactive user: '{Environment.UserName}', User domain: '{windowsDomain}', User name: '{windowsUser}', Password: '-{(windowsPassword.Length == 0 ? "not " : string.Empty)}provided-'.");

                Loggers.Info($"{operatorId} - Initialized");

                // Name of the configured user; it is compared below with the session's current
                // user and passed on to the scheduled task.
                string desiredUserName = UserHelper.GetUserName(windowsDomain, windowsUser);
                string currentUserName;

                // For a locked session, start mode unlocks and logs on, while terminate mode only
                // unlocks. Either failure ends the run; on success the session is treated as
                // belonging to the configured user.
                if (isReconnect) // locked
                {
                    if (options.StartRuntime)
                    {
                        Loggers.Debug($"{operatorId} - Before scheduler unlocking screen. Mode: 'Start'.");
                        if (!UnlockScreenAndLogon(desiredUserName, windowsPassword, sessionId))
                        {
                            // the unlock screen should take care of all the logging and error scenario
                            return;
                        }
                        Loggers.Debug($"{operatorId} - After scheduler unlocking screen. Mode: 'Start'.");
                    }
                    else
                    {
                        Loggers.Debug($"{operatorId} - Before scheduler unlocking screen. Mode: 'Terminate'.");
                        if (!UnlockScreen(desiredUserName, windowsPassword, sessionId))
                        {
                            // the unlock screen should take care of all the logging and error scenario
                            return;
                        }
                        Loggers.Debug($"{operatorId} - After scheduler unlocking screen. Mode: 'Terminate'.");
                    }

                    currentUserName = desiredUserName;
                }
                else
                {
                    // Without the lock flag, the current user is taken from this process's own
                    // environment.
                    currentUserName = UserHelper.GetUserName(Environment.UserDomainName, Environment.UserName, false);
                }

                // This check applies only when no session ID is given. If a different, non-empty
                // user owns the session, nothing is scheduled in either mode; an empty current
                // user name lets the run continue.
                if (!sessionId.HasValue && !string.IsNullOrEmpty(currentUserName) && !desiredUserName.Equals(currentUserName, StringComparison.OrdinalIgnoreCase))
                {
                    if (options.StartRuntime)
                    {
                        Loggers.Info($"{operatorId} - Runtime won't be scheduled to run until after {currentUserName} user logs out");
                    }
                    else
                    {
                        Loggers.Debug($"{operatorId} - Runtime won't be terminated for {currentUserName} user");
                    }
                    return;
                }

                // The start branch treats a non-null result as a runtime already running in that
                // session.
                Process runtimeProcess = ProcessHelper.GetRuntimeProcess(sessionId);

                if (options.StartRuntime)
                {
                    // if runtime is running, no need to start another new runtime process
                    if (runtimeProcess != null)
                    {
                        Loggers.Debug($"{operatorId} - Runtime is already running in current session '{sessionId}'.");
                        return;
                    }

                    // Start mode schedules the loader without log-off and with the default
                    // shutdown timeout.
                    ScheduleLauncher(desiredUserName, windowsPassword, workgroup, operatorId, sessionId, robotIndex, options.EncryptedInfo, false, DEFAULT_SHUTDOWN_TIMEOUT_SECS);
                }
                else
                {
                    int NewShutdownTimeout = DEFAULT_SHUTDOWN_TIMEOUT_SECS;
                    if (options.ShutdownTimeout.HasValue)
                    {
                        // A supplied timeout replaces the default and is passed to the loader
                        // unchanged.
                        NewShutdownTimeout = options.ShutdownTimeout.Value;
                    }

                    // regardless of whether runtime is running or not, we will still schedule to launch loader, but just in log-off mode
                    ScheduleLauncher(desiredUserName, windowsPassword, workgroup, operatorId, sessionId, robotIndex, options.EncryptedInfo, true, NewShutdownTimeout);
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, and the process still exits normally.
                Loggers.Error(ex);
            }
        }

        /// <summary>
        /// Runs a full lock-screen logon through LockScreenLogonProcessor and logs the outcome. The
        /// caller stops on false without logging anything further.
        /// </summary>
        private static bool UnlockScreenAndLogon(string userName, SecureString password, int? sessionId)
        {
            var logonProcessor = new LockScreenLogonProcessor();
            bool isLoggedIn = logonProcessor.Logon(userName, password, sessionId);
            if (isLoggedIn)
            {
                Loggers.Info("Successfully logged in " + userName);
            }
            else
            {
                Loggers.Info(userName + " login is unsuccessful");
            }

            return isLoggedIn;
        }

        /// <summary>
        /// Works like UnlockScreenAndLogon but only unlocks the screen; terminate mode uses it.
        /// </summary>
        private static bool UnlockScreen(string userName, SecureString password, int? sessionId)
        {
            var logonProcessor = new LockScreenLogonProcessor();
            bool isUnlockSuccesfull = logonProcessor.UnlockScreen(userName, password, sessionId);
            if (isUnlockSuccesfull)
            {
                Loggers.Info("Successfully unlocked screen for " + userName);
            }
            else
            {
                Loggers.Info(userName + " screen unlock is unsuccessful");
            }

            return isUnlockSuccesfull;
        }

        /// <summary>
        /// Registers one time-triggered task that runs the loader as the given user. Every failure
        /// is logged and swallowed, so callers never learn whether a task was created.
        /// </summary>
        private static void ScheduleLauncher(string userName, SecureString password, string workgroup, string operatorId, int? sessionId, int? robotIndex, string encryptedCredentials, bool logOff = false, int shutdownTimeout = DEFAULT_SHUTDOWN_TIMEOUT_SECS)
        {
            Loggers.Debug($"{operatorId} - Schedule Loader.");

            // The loader must sit next to this assembly; if the file is missing, an error is
            // logged and the method returns before any task is touched.
            string loaderLocation = Path.Combine(Path.GetDirectoryName(typeof(SchedulerProgram).Assembly.Location), LOADER_APP);

            if (!File.Exists(loaderLocation))
            {
                Loggers.Error($"{operatorId} - Loader application is not found: {loaderLocation}");
                return;
            }

            // An empty user name is turned into null together with the password, so both reach
            // RegisterTaskDefinition as null.
            if (userName == string.Empty)
            {
                userName = null;
                password = null;
            }

            // Arguments build up as quoted option pairs, each followed by a space. For log-off
            // mode, timeout 30, workgroup W and operator op1 the text is --logOff "True"
            // --shutdownTimeout "30" --workgroup "W" --operatorId "op1" . With no options set it
            // stays null.
            string arguments = null;
            if (logOff)
            {
                arguments += $"--logOff \"{logOff}\" --shutdownTimeout \"{shutdownTimeout}\" ";
            }
            if (!string.IsNullOrWhiteSpace(workgroup))
            {
                arguments += $"--workgroup \"{workgroup}\" ";
            }
            if (!string.IsNullOrWhiteSpace(operatorId))
            {
                arguments += $"--operatorId \"{operatorId}\" ";
            }
            // Session ID and robot index are passed only as a pair; if either is null, neither is
            // added.
            if (sessionId != null && robotIndex != null)
            {
                arguments += $"--sessionId \"{sessionId}\" --robotIndex \"{robotIndex}\" ";
            }

            // The encrypted credentials are forwarded unchanged under -e, so the loader receives
            // the same input this process got.
            if (!string.IsNullOrWhiteSpace(encryptedCredentials))
            {
                arguments += $"-e \"{encryptedCredentials}\" ";
            }

            if (AppSettings.ServiceMode == ServiceMode.RecordLaunch)
            {
                arguments += $"--recordLaunch ";
            }

            Loggers.Debug($"{operatorId} - Add scheduler task for Windows user '{userName}', Operator ID '{operatorId}', Robot Index '{robotIndex}', Session ID '{sessionId}'.");

            // Yields the start delay in seconds and the window length in minutes, each already
            // checked against its range.
            InitTimeBounds(operatorId, out int startBoundary, out int endBoundary);

            // This counter starts at the number of tasks found and drops by one per deletion, so
            // its difference from the found total is the number deleted.
            int originalRdpTasksCount = 0;

            // first we try to reuse a task running under the same user (if exists).
            try
            {
                // The pattern is not anchored, so it matches any task name containing the base
                // name, including tasks scheduled for other operators.
                var regex = new Regex($"{TASK_SCHEDULER_TASK_NAME}.*");
                var rdpTasks = Microsoft.Win32.TaskScheduler.TaskService.Instance.FindAllTasks(regex);
                originalRdpTasksCount = rdpTasks.Length;

                if (originalRdpTasksCount > 0)
                {
                    Loggers.Info($"{operatorId} - Found {originalRdpTasksCount} existing RPA Service tasks.");

                    // A null SID gives an empty string, which no owner SID equals, so in that case
                    // only a SYSTEM process can delete tasks.
                    SecurityIdentifier currentUser = WindowsIdentity.GetCurrent().User;
                    string currentUserSecurityIdentifier = currentUser == null ? string.Empty : currentUser.Value;
                    bool isSystemUser = WindowsIdentity.GetCurrent().IsSystem;

                    for (int i = 0; i < rdpTasks.Length; i++)
                    {
                        // Builds a descriptor from the task's owner, group and DACL in SDDL form
                        // so that its owner SID can be compared.
                        CommonSecurityDescriptor existingTaskSecurityDescriptor =
                            new CommonSecurityDescriptor(
                                false,
                                false,
                                rdpTasks[i].GetSecurityDescriptorSddlForm(
                                    SecurityInfos.Owner | SecurityInfos.Group | SecurityInfos.DiscretionaryAcl));

                        // A non-SYSTEM process skips tasks owned by another SID; a SYSTEM process
                        // skips this check entirely.
                        if (!isSystemUser && existingTaskSecurityDescriptor.Owner.Value != currentUserSecurityIdentifier)
                        {
                            Loggers.Warn($"{operatorId} - Scheduler doesn't have the necessary privileges to delete {rdpTasks[i].Name} task");
                            continue;
                        }

                        // if the task has an expired start time, then delete
                        if (rdpTasks[i].NextRunTime <= GetDateTimeNow() &&
                            rdpTasks[i].State != Microsoft.Win32.TaskScheduler.TaskState.Running)
                        {
                            Loggers.Info($"{operatorId} - deleting {rdpTasks[i].Name} " + $"with a next runtime of {rdpTasks[i].NextRunTime} and task state {rdpTasks[i].State}");

                            Microsoft.Win32.TaskScheduler.TaskService.Instance.RootFolder.DeleteTask(rdpTasks[i].Name);
                            originalRdpTasksCount--;
                        }
                    }

                    if (rdpTasks.Length != originalRdpTasksCount)
                    {
                        Loggers.Info($"{operatorId} - {rdpTasks.Length - originalRdpTasksCount} RPA Service tasks have been deleted successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                // if cannot delete, go ahead and schedule to avoid disrupting any robot, but some robots may still fail due to trying to launch loader with an existing RDP
                // connection to a session that has logged off but not yet deleted from Windows
                Loggers.Error($"{operatorId} - Exception encountered while deleting existing RPA Service task. Task may fail to create.");
                Loggers.Error(ex.Message, ex);
            }

            // The current time's tick count makes each name unique per call, so CreateOrUpdate
            // below creates a new task rather than replacing an earlier one.
            string taskName = $"{TASK_SCHEDULER_TASK_NAME}_{GetDateTimeNow().Ticks} {operatorId}";

            try
            {
                using (Microsoft.Win32.TaskScheduler.TaskDefinition td = Microsoft.Win32.TaskScheduler.TaskService.Instance.NewTask())
                {
                    td.RegistrationInfo.Description = TASK_SCHEDULER_TASK_DESCRIPTION;
                    // Targets Task Scheduler 2.0, which DeleteExpiredTaskAfter requires.
                    td.Settings.Compatibility = Microsoft.Win32.TaskScheduler.TaskCompatibility.V2;
                    // set expiration so that the tasks are removed automatically 30 seconds after expiring
                    td.Settings.DeleteExpiredTaskAfter = TimeSpan.FromSeconds(30);
                    // allow to run on battery
                    td.Settings.DisallowStartIfOnBatteries = false;
                    td.Settings.StopIfGoingOnBatteries = false;
                    // create trigger
                    using (Microsoft.Win32.TaskScheduler.TimeTrigger rdpTrigger = new Microsoft.Win32.TaskScheduler.TimeTrigger())
                    {
                        // add it to task here
                        td.Triggers.Add(rdpTrigger);
                        // Start is now plus the start delay in seconds, and end is start plus the
                        // window in minutes. With the defaults, a call at 10:00:00 gives a window
                        // from 10:00:15 to 10:03:15, after which the task expires and is deleted
                        // 30 seconds later.
                        rdpTrigger.StartBoundary = GetDateTimeNow().AddSeconds(startBoundary);
                        rdpTrigger.EndBoundary = rdpTrigger.StartBoundary.AddMinutes(endBoundary);
                        rdpTrigger.RandomDelay = TimeSpan.Zero; // When start time randomization is enabled it might impact start time specifically in case of new/resume sessions after screen lock
                        rdpTrigger.Repetition.StopAtDurationEnd = true;
                        rdpTrigger.Enabled = true;
                        // create action to launch loader
                        td.Actions.Add(loaderLocation, arguments);
                        // Registers the task under the given user, with the password converted to
                        // a string, and with an interactive token so the loader runs in that
                        // user's logged-on session.
                        using (Microsoft.Win32.TaskScheduler.Task t = Microsoft.Win32.TaskScheduler.TaskService.Instance.RootFolder.RegisterTaskDefinition(taskName, td, Microsoft.Win32.TaskScheduler.TaskCreation.CreateOrUpdate, userName, password.ToStringExtension(), Microsoft.Win32.TaskScheduler.TaskLogonType.InteractiveToken))
                        {
                            // Cross-check whether the task has been created successfully
                            if (t.NextRunTime != DateTime.MinValue)
                            {
                                Loggers.Info($"{operatorId} - '{t.Name}' task has been successfully scheduled to run at {t.NextRunTime}");
                            }
                            else
                            {
                                Loggers.Warn($"{operatorId} - Attempted to schedule '{t.Name}' task with start time {t.NextRunTime}.  Task will not trigger.");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Registration errors are logged and swallowed here, so Main carries on and exits
                // normally.
                Loggers.Error($"{operatorId} - Failed to setup RPA Service scheduled task: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads both bounds from AppSettings.Settings. A missing key becomes an empty string,
        /// which fails to parse, so every bad case ends at the default with a warning.
        /// </summary>
        private static void InitTimeBounds(string operatorId, out int startBoundary, out int endBoundary)
        {
            string strStartBoundary = AppSettings.Settings.ContainsKey(START_BOUNDARY) ? AppSettings.Settings[START_BOUNDARY] : string.Empty;

            if (int.TryParse(strStartBoundary, out startBoundary))
            {
                // check boundaries
                if (startBoundary < MIN_START_BOUNDARY || startBoundary > MAX_START_BOUNDARY)
                {
                    Loggers.Warn($"{operatorId} - App Settings key '{START_BOUNDARY}' value '{startBoundary}' is not within {MIN_START_BOUNDARY}-{MAX_START_BOUNDARY} seconds. Use default value: '{DEFAULT_START_BOUNDARY}'");
                    startBoundary = DEFAULT_START_BOUNDARY;
                }
                else
                {
                    Loggers.Debug($"RPA Scheduler '{START_BOUNDARY}': '{startBoundary}'");
                }
            }
            else
            {
                Loggers.Warn($"{operatorId} - App Settings key '{START_BOUNDARY}' value '{strStartBoundary}' is invalid. Use default value: '{DEFAULT_START_BOUNDARY}'");
                startBoundary = DEFAULT_START_BOUNDARY;
            }

            string strEndBoundary = AppSettings.Settings.ContainsKey(END_BOUNDARY) ? AppSettings.Settings[END_BOUNDARY] : string.Empty;
            if (int.TryParse(strEndBoundary, out endBoundary))
            {
                // check boundaries
                if (endBoundary < MIN_END_BOUNDARY || endBoundary > MAX_END_BOUNDARY)
                {
                    Loggers.Warn($"{operatorId} - App Setting key '{END_BOUNDARY}' value '{endBoundary}' is not between {MIN_END_BOUNDARY}-{MAX_END_BOUNDARY} minutes. Use default value: '{DEFAULT_END_BOUNDARY}'");
                    endBoundary = DEFAULT_END_BOUNDARY;
                }
                else
                {
                    Loggers.Debug($"RPA Scheduler '{END_BOUNDARY}': '{endBoundary}'");
                }
            }
            else
            {
                Loggers.Warn($"{operatorId} - App Settings key '{END_BOUNDARY}' value '{strEndBoundary}' is invalid. Use default value: '{DEFAULT_END_BOUNDARY}'");
                endBoundary = DEFAULT_END_BOUNDARY;
            }
        }

        /// <summary>
        /// Added to resolve the issue when the Robots will not run if their start time is in the past
        /// This method will help to schedule the the Robot if the timezone is Newfoundland
        /// </summary>
        /// <returns></returns>
        private static DateTime GetDateTimeNow()
        {
            // Picks the current zone's daylight or standard display name depending on whether
            // local now is in daylight time, and compares it exactly against these two names.
            const string NEWFOUNDLAND_STANDARD_TIME = "Newfoundland Standard Time";
            const string NEWFOUNDLAND_DAYLIGHT_TIME = "Newfoundland Daylight Time";

            string currentTimeZoneName = TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now) ?
                            TimeZone.CurrentTimeZone.DaylightName :
                            TimeZone.CurrentTimeZone.StandardName;

            if (!string.IsNullOrEmpty(currentTimeZoneName))
            {
                if (currentTimeZoneName == NEWFOUNDLAND_STANDARD_TIME ||
                    currentTimeZoneName == NEWFOUNDLAND_DAYLIGHT_TIME)
                {
                    Loggers.Debug($"RPA Scheduler : Newfoundland timezone detected, will be using UtcTime for scheduling");

                    // In that zone the result has Kind Utc, so the task name ticks, the expiry
                    // comparison and the trigger times all use UTC instead of local time.
                    return DateTime.UtcNow;
                }
            }

            return DateTime.Now;
        }

    }
}
