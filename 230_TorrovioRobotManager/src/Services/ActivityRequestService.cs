/*
 * Routes named activity requests to the interaction hosts of the current runtime and its child
 * runtimes. Each activity is started synchronously, and the result is a completion status, a code,
 * a message and the values the activity changed. Initialize must run first: it resolves the local
 * robot activity manager and interaction host, starts every host that is not yet started, and
 * caches the child managers and hosts keyed by their providers. StartActivity prefers activities
 * with a callback on any host and falls back to registered robot activities. Both lookups list the
 * local runtime first and the children after, and callers walk that list from the end.
 */
using Newtonsoft.Json;
using Torrovio.Core;
using Torrovio.Shared;
using RaltaRix.Interactions;
using RaltaRix.Interactions.Robotics;
using RaltaRix.Utils.Extensions;
using System;
using System.Collections.Generic;
using RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix;

namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// Service class to communicate with Interaction Host.
    /// </summary>
    [Service(typeof(IActivityRequestService), ServiceType.Exclusive, SupportedContainers = Constants.RUNTIME)]    
    public class ActivityRequestService : IActivityRequestService
    {
        private readonly ILogger mLogger;
        private IRobotActivityManager mRobotActivityManager;
        private IInteractionHost mInteractionHost;
        /// <summary>
        /// Keyed by each child runtime's provider, so IsActivityRegistered can pair a child's robot
        /// activity manager with the interaction host of the same child.
        /// </summary>
        private IDictionary<IDIProvider, IInteractionHost> mChildRuntimeInteractionHosts;
        private IDictionary<IDIProvider, IRobotActivityManager> mChildRuntimeRobotActivityManagers;

        public ActivityRequestService(ILogger logger)
        {
            mLogger = logger;
        }

        /// <summary>
        /// Every other method reads the fields set here, so this must be called before
        /// ActivityExists or StartActivity.
        /// </summary>
        public void Initialize(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            mRobotActivityManager = serviceProvider.GetService<IRobotActivityManager>();
            mInteractionHost = serviceProvider.GetService<IInteractionHost>();
            // A host that is already started is left alone, so a repeated Initialize does not
            // start it twice.
            if (!mInteractionHost.IsStarted)
            {
                mLogger.LogInformation<ActivityRequestService>(RuntimeLoggerConsts.RUNTIME, "Starting InteractionHost activity processing.");
                mInteractionHost.Start();
            }

            IRuntimeServiceProvider runtimeServiceProvider = serviceProvider.GetService<IRuntimeServiceProvider>();
            mChildRuntimeRobotActivityManagers = runtimeServiceProvider.GetChildInstances<IRobotActivityManager>();
            // Both dictionaries come from the same runtime provider. The lookup in
            // IsActivityRegistered expects every key of the manager dictionary to be present in
            // this one too.
            mChildRuntimeInteractionHosts = runtimeServiceProvider.GetChildInstances<IInteractionHost>();
            foreach (KeyValuePair<IDIProvider, IInteractionHost> childRuntimeInteractionHosts in mChildRuntimeInteractionHosts)
            {
                if (!childRuntimeInteractionHosts.Value.IsStarted)
                {
                    mLogger.LogInformation<ActivityRequestService>(RuntimeLoggerConsts.RUNTIME, "Starting InteractionHost activity processing.");
                    childRuntimeInteractionHosts.Value.Start();
                }
            }
        }

        /// <summary>
        /// Returns true when any runtime, local or child, knows the name either as a callback
        /// activity or as a registered robot activity. A blank name throws ArgumentNullException,
        /// and a call before Initialize throws ApplicationException.
        /// </summary>
        public bool ActivityExists(string activityName)
        {
            if (string.IsNullOrWhiteSpace(activityName))
            {
                throw new ArgumentNullException(nameof(activityName));
            }

            if ((mInteractionHost == null) || (mRobotActivityManager == null))
            {
                throw new ApplicationException("Runtime services not available.");
            }

            // The callback check short-circuits, so the robot activity managers are asked only
            // when no host has a callback for the name.
            return ActivityWithCallbackExists(activityName, out _) || IsActivityRegistered(activityName, out _, out _);
        }

        /// <summary>
        /// Runs the activity on every runtime that has it and stops at the first failure. On
        /// failure, completionStatus is the Error text and message holds the error. A name that no
        /// runtime knows throws ApplicationException.
        /// </summary>
        public void StartActivity(string activityName, Dictionary<string, object> inputData, out Dictionary<string, object> modifiedValues, out string completionStatus, out string code, out string message)
        {
            if (string.IsNullOrWhiteSpace(activityName)) throw new ArgumentNullException(nameof(activityName));
            if (inputData == null) throw new ArgumentNullException(nameof(inputData));

            modifiedValues = null;
            completionStatus = null;
            code = null;
            message = null;
            // The copy gives the data case-insensitive keys. An input holding two keys that differ
            // only in case, such as "Id" and "id", makes this constructor throw ArgumentException.
            Dictionary<string, object> postedData = new Dictionary<string, object>(inputData, StringComparer.OrdinalIgnoreCase);

            // Check for registered callback first
            if (ActivityWithCallbackExists(activityName, out var interactionHosts))
            {
                // Hosts are visited from the end, so children run before the local host, which is
                // always first in the list when it matches. For example, with [local, childA,
                // childB] the order is childB, childA, local.
                for (int i = interactionHosts.Count - 1; i >= 0; i--)
                {
                    IInteractionHost interactionHost = interactionHosts[i];

                    // The callback path passes the data as received, with no rule-to-property
                    // mapping, and modifiedValues is replaced on each pass.
                    if (!StartActivity(activityName, postedData, out modifiedValues, out message, interactionHost))
                    {
                        completionStatus = CompletionStatus.Error.ToString();
                        return;
                    }
                    mLogger.LogInformation<ActivityRequestService>(RuntimeLoggerConsts.RUNTIME, $"Successfully processed StartMyDay/AssistedSignOn Activity: '{activityName}'.");
                }
                // Success is reported only after every matching host has run without error.
                completionStatus = CompletionStatus.Success.ToString();
                return;
            }

            // Find a registered robot activity
            else if (IsActivityRegistered(activityName, out var robotActivityManagers, out interactionHosts))
            {
                // IsActivityRegistered fills both lists in step, so index i gives a manager and
                // the host of the same runtime.
                for (int i = robotActivityManagers.Count - 1; i >= 0; i--)
                {
                    IRobotActivityManager robotActivityManager = robotActivityManagers[i];
                    IInteractionHost interactionHost = interactionHosts[i];

                    var activity = robotActivityManager.GetActivity(activityName);
                    // Input keys are turned from rule names into the activity's property names
                    // before the run. The modified values are turned back afterwards, so the
                    // caller sees rule names again.
                    var dataWithPropertyNames = RoboticsApiHelper.MapRuleNameToPropertyName(activity, postedData);

                    if (!StartActivity(activityName, dataWithPropertyNames, out modifiedValues, out message, interactionHost))
                    {
                        completionStatus = CompletionStatus.Error.ToString();
                        return;
                    }

                    mLogger.LogInformation<ActivityRequestService>(RuntimeLoggerConsts.RUNTIME, $"Successfully processed Robot Activity: '{activityName}'. {modifiedValues?.Count ?? 0} properties modified");
                    modifiedValues = RoboticsApiHelper.MapPropertyNameToRuleName(activity, modifiedValues);
                    // These out values are set after each run, so with several runtimes the one
                    // visited last decides them; that is the local runtime whenever it matched.
                    activity.GetCompletionStatus(out var cs, out code, out message);
                    completionStatus = cs.ToString();
                }
            }
            else
            {
                // no activity exists with the given name
                throw new ApplicationException($"Activity not found. ActivityName: '{activityName}'");
            }
        }

        /// <summary>
        /// Starts one activity on one host and blocks until it ends. Every failure becomes a false
        /// return with text in error instead of an exception.
        /// </summary>
        private bool StartActivity(string activityName, Dictionary<string, object> activityInput, out Dictionary<string, object> modifiedValues, out string error, IInteractionHost interactionHost)
        {
            modifiedValues = null;
            try
            {
                // blocking call
                ActivityWorkItem activityWorkItem = interactionHost.StartActivityAndWait(activityName,
                                                                                         activityInput,
                                                                                         interactionKey: null,
                                                                                         allowMultiple: false,
                                                                                         maxExecutionTime: -1,
                                                                                         activityType: "Robot",
                                                                                         out modifiedValues);
                // A missing work item counts as failure. The caller gets only a generic message,
                // while the log keeps the activity name.
                if (activityWorkItem == null)
                {
                    mLogger.LogError<ActivityRequestService>(RuntimeLoggerConsts.RUNTIME, $"Activity {activityName} started, but StartActivityAndWait failed to return ActivityWorkItem.");
                    error = "Internal error.";
                    return false;
                }

                // A canceled run counts as failure, and the work item's error message is appended
                // to the text passed back.
                if (activityWorkItem.Canceled)
                {
                    error = $"Activity {activityName} was canceled. {activityWorkItem.ErrorMessage}";
                    mLogger.LogError<ActivityRequestService>(RuntimeLoggerConsts.RUNTIME, error);
                    return false;
                }

                error = null;
                return true;
            }
            catch (Exception ex)
            {
                // Exception details go only to the log; the caller gets just the activity name.
                error = $"Error while running activity '{activityName}'";
                mLogger.LogError<ActivityRequestService>(RuntimeLoggerConsts.RUNTIME, ex, error);
                return false;
            }
        }

        /// <summary>
        /// Collects every host with a callback for the name, the local host first and then the
        /// children in dictionary order. The list is empty, never null, when nothing matches.
        /// </summary>
        private bool ActivityWithCallbackExists(string activityName, out List<IInteractionHost> interactionHosts)
        {
            interactionHosts = new List<IInteractionHost>();
            if (mInteractionHost.ActivityWithCallbackExists(activityName))
            {
                interactionHosts.Add(mInteractionHost);
            }
            foreach (KeyValuePair<IDIProvider, IInteractionHost> childRuntimeInteractionHosts in mChildRuntimeInteractionHosts)
            {
                if (childRuntimeInteractionHosts.Value.ActivityWithCallbackExists(activityName))
                {
                    interactionHosts.Add(childRuntimeInteractionHosts.Value);
                }
            }

            return (interactionHosts.Count > 0);
        }

        /// <summary>
        /// Fills two lists of equal length, one entry per runtime whose manager knows the name,
        /// with the local runtime first.
        /// </summary>
        private bool IsActivityRegistered(string activityName, out List<IRobotActivityManager> robotActivityManagers, out List<IInteractionHost> interactionHosts)
        {
            robotActivityManagers = new List<IRobotActivityManager>();
            interactionHosts = new List<IInteractionHost>();
            if (mRobotActivityManager.IsActivityRegistered(activityName))
            {
                robotActivityManagers.Add(mRobotActivityManager);
                interactionHosts.Add(mInteractionHost);
            }
            foreach (KeyValuePair<IDIProvider, IRobotActivityManager> childRuntimeRobotActivityManagers in mChildRuntimeRobotActivityManagers)
            {
                if (childRuntimeRobotActivityManagers.Value.IsActivityRegistered(activityName))
                {
                    robotActivityManagers.Add(childRuntimeRobotActivityManagers.Value);
                    // Throws KeyNotFoundException if a child provider has a robot activity manager
                    // but no interaction host in the cached dictionary.
                    interactionHosts.Add(mChildRuntimeInteractionHosts[childRuntimeRobotActivityManagers.Key]);
                }
            }

            return (robotActivityManagers.Count > 0);
        }
    }
}
