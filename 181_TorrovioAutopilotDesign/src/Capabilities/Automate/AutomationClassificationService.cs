/*
 * Asks the prompt classifier which files apply to the current computer-use session's steps, giving
 * it the application name, the serialized steps and any durable memory. Steps come from the
 * pending response when there is one, otherwise from the last response. Cancellation is checked
 * before and after the classifier call, and every early exit returns null rather than an empty
 * sequence.
 */
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BaseAutomationStep = Torrovio.Design.Models.BaseAutomationStep;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IAutomationClassificationService), ServiceType.Automation, SupportedContainers.VisualStudio)]
    public class AutomationClassificationService : IAutomationClassificationService
    {
        readonly ISerializerService mSerializerService;
        readonly IComponentInfoService mComponentInfoService;
        readonly ILogger mLogger;
        readonly IPromptClassifierService mPromptClassifierService;

        public AutomationClassificationService(ISerializerService serializerService, IComponentInfoService componentInfoService, ILogger logger, IPromptClassifierService promptClassifierService)
        {
            mSerializerService = serializerService;
            mComponentInfoService = componentInfoService;
            mLogger = logger;
            mPromptClassifierService = promptClassifierService;
        }

        public IEnumerable<string> GetClassifierFiles(IComputerUseSession session, string durableMemoryJson, DateTime? testExecutionStopTime, CancellationToken cancellationToken)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }
            List<BaseAutomationStep> steps = session.PendingCreateStepsResponse?.Steps ?? session.LastStepResponse?.Steps;
            // An empty step list returns null before any naming or prompt work is done.
            if (steps?.Count == 0)
            {
                return null;
            }

            ComponentTask componentTask = session.CurrentComponentTask;
            // The application name comes from the component of the task currently being worked on.
            string appName = mComponentInfoService.GetRaslName(componentTask.ComponentId);

            if (cancellationToken.IsCancellationRequested)
            {
                mLogger.LogInformation<AutomationClassificationService>(StudioLoggerConsts.AUTOPILOT, "Cancellation was requested during step generation. Aborting and returning null.");
                return null;
            }

            // A null durable memory is sent as an empty string so that the placeholder is always
            // filled.
            var args = new Dictionary<string, string>
            {
                { "appName", appName },
                { "stepsJson", mSerializerService.Serialize(steps) },
                { "durableMemory", durableMemoryJson ?? string.Empty }
            };

            IEnumerable<string> files = mPromptClassifierService.GetClassifierFiles("Classifier", "GenerateRASL", args, cancellationToken);
            // An empty result is logged as an error and turned into null, matching the other
            // exits.
            if (!files.Any())
            {
                mLogger.LogError<AutomationClassificationService>(StudioLoggerConsts.AUTOPILOT, "GetClassifierFiles prompt returned empty result.");
                return null;
            }
            // A cancellation raised during the classifier call discards the files already
            // returned.
            if (cancellationToken.IsCancellationRequested)
            {
                mLogger.LogInformation<AutomationClassificationService>(StudioLoggerConsts.AUTOPILOT, "Cancellation was requested during classified files retrieval. Aborting and returning null.");
                return null;
            }
            return files;
        }
    }
}
