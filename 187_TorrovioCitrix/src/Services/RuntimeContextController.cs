/*
 * Starts and stops the separate runtime processes that host contexts, but only from the main
 * process. Start launches the runtime executable with the context id and the current run options,
 * then records the new PID against the context id. Stop looks up that PID and asks the process to
 * end by setting a named event derived from it. The map lives in this instance, so Stop only finds
 * contexts that the same instance started.
 */
using Torrovio.Core.Contexts;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;

namespace Torrovio.Citrix.Services
{
    [Service(typeof(IContextController), ServiceType.Transient, SupportedContainers.Default)]
    public class RuntimeContextController : IContextController
    {
        private readonly IRuntimeOptionsService mRuntimeOptionsService;
        private readonly IRuntime mRuntime;
        private readonly IWaitService mWaitService;
        private readonly IProcessService mProcessService;
        private readonly IProductInformationService mProductInfoService;
        private readonly ILogger mLogger;
        /// <summary>
        /// Maps a context id to the PID of the runtime launched for it; Start adds entries and Stop
        /// removes them.
        /// </summary>
        private readonly Dictionary<string, int> mProcessIdFromContextId = new Dictionary<string, int>();

        public RuntimeContextController(IRuntimeOptionsService runtimeOptionsService, IRuntime runtime, IWaitService waitService, IProcessService processService, IProductInformationService productInfoService, ILogger logger)
        {
            mRuntimeOptionsService = runtimeOptionsService;
            mRuntime = runtime;
            mWaitService = waitService;
            mProcessService = processService;
            mProductInfoService = productInfoService;
            mLogger = logger;
        }

        public void Start(string contextId)
        {
            if (string.IsNullOrEmpty(contextId))
            {
                throw new ArgumentNullException(nameof(contextId));
            }

            // A non-empty ContextId means this is itself a context process, and it never spawns
            // others.
            if (!string.IsNullOrEmpty(mRuntime.ContextId))
            {
                // if we are in a context process we do not need to do anything
                return;
            }

            var options = mRuntimeOptionsService.GetOptions();

            // This option switches off automatic launching entirely.
            if (options.NoContextAutoStart)
            {
                return;
            }

            // start runtime process for context
            if (options.RunLocal)
            {
                var runtimePath = mProductInfoService.GetRuntimeApplicationPath();
                // For context "ctx1" with RunLocal true and RunOffline false, this becomes
                // "--contextId ctx1 --runLocal True --runOffline False", since bools format as
                // True or False.
                var runtimeArgs = $"--contextId {contextId} --runLocal {options.RunLocal} --runOffline {options.RunOffline}";

                mLogger.LogDebug<RuntimeContextController>(RuntimeLoggerConsts.CITRIX, $"Starting runtime for context - {runtimePath} {runtimeArgs}");
                var processInstance = mProcessService.StartProcess(runtimePath, runtimeArgs);
                mLogger.LogInformation<RuntimeContextController>(RuntimeLoggerConsts.CITRIX, $"Started runtime for context (PID: {processInstance.Id}) - {runtimePath} {runtimeArgs}");
                // Add throws ArgumentException for a context id that is already recorded, and by
                // then the new process has already been started.
                mProcessIdFromContextId.Add(contextId, processInstance.Id);
            }
        }

        public void Stop(string contextId)
        {
            if (string.IsNullOrEmpty(contextId))
            {
                throw new ArgumentNullException(nameof(contextId));
            }

            if (!string.IsNullOrEmpty(mRuntime.ContextId))
            {
                // if we are in a context process we do not need to do anything
                return;
            }

            // Stop runtime process for context

            if (mProcessIdFromContextId.TryGetValue(contextId, out int id))
            {
                // if we are running locally we can stop the process by setting the terminate event
                mLogger.LogInformation<RuntimeContextController>(RuntimeLoggerConsts.CITRIX, $"Signaling context runtime to stop.  ContextId: {contextId} PID: {id}");
                // The only stop signal is setting the event named by the terminate prefix plus the
                // PID, for example the prefix followed by 4120. The process is not killed or
                // waited on here.
                mWaitService.SetNamedEvent($"{RuntimeConsts.TERMINATE_EVENT_PREFIX}{id}");
                // Removing the entry makes a repeated Stop for the same context a no-op.
                mProcessIdFromContextId.Remove(contextId);
            }
        }
    }
}
