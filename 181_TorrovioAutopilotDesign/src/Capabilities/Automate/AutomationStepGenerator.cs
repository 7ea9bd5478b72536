/*
 * Asks the prompt engine for the steps of the session's current component task and turns the reply
 * into a cleaned-up step list. GetAutomationSteps first gathers the component's hierarchy, method
 * and interrogated JSON from the hierarchy provider, and may rewrite the user's request through a
 * "what's wrong" prompt. It then fills the GetAutomationSteps prompt with those strings plus
 * session state such as goal history, completed step summaries and durable memory. The JSON reply
 * is deserialized, a trailing wait step is dropped and connector steps are fixed up. When both
 * hierarchy JSON and an application model exist, the steps are also fixed against that model and
 * passed through best practices. Cancellation and an empty reply end the call with null instead of
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.AI.Models;
using Torrovio.AI.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Threading;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Capabilities.Models;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IAutomationStepGenerator))]
    public class AutomationStepGenerator : IAutomationStepGenerator
    {
        private readonly ISerializerService mSerializerService;
        private readonly IStepHelper mStepHelper;
        private readonly ILogger mLogger;
        private readonly IAutopilotPromptEngine mAutopilotPromptEngine;
        private readonly IAutopilotLogicHelper mAutopilotLogicHelper;
        private readonly IPromptMapService mPromptMapService;
        private readonly IAutopilotHierarchyProvider mHierarchyProvider;
        private readonly IDurableMemoryService mDurableMemoryService;

        public AutomationStepGenerator(ISerializerService serializerService, IStepHelper stepHelper, ILogger logger,
            IAutopilotPromptEngine autopilotPromptEngine, IAutopilotLogicHelper autopilotLogicHelper,
            IPromptMapService promptMapService, IAutopilotHierarchyProvider hierarchyProvider,
            IDurableMemoryService durableMemoryService)
        {
            mSerializerService = serializerService;
            mStepHelper = stepHelper;
            mLogger = logger;
            mAutopilotPromptEngine = autopilotPromptEngine;
            mAutopilotLogicHelper = autopilotLogicHelper;
            mPromptMapService = promptMapService;
            mHierarchyProvider = hierarchyProvider;
            mDurableMemoryService = durableMemoryService;
        }

        public CreateStepsResponse GetAutomationSteps(IComputerUseSession session, DetectStepsRequest detectStepsRequest,
            DateTime? testExecutionStopTime, CancellationToken cancellationToken)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }
            if (detectStepsRequest == null)
            {
                throw new ArgumentNullException(nameof(detectStepsRequest));
            }

            // The result depends on the current component task and the optional test stop time.
            // Both prompts below reuse its strings, any of which may be null; the debug log
            // reports whether the hierarchy JSON and the model are present.
            var hierarchyResult = mHierarchyProvider.GetComponentHierarchy(session.CurrentComponentTask, testExecutionStopTime);
            var appModel = hierarchyResult.ApplicationModel;
            var componentName = hierarchyResult.ComponentName;
            var componentId = hierarchyResult.ComponentId;
            var hierarchyJson = hierarchyResult.HierarchyJson;
            var methodJson = hierarchyResult.MethodJson;
            var interrogatedHierarchyJson = hierarchyResult.InterrogatedHierarchyJson;
            var technology = hierarchyResult.Technology;

            mLogger.LogDebug<AutomationStepGenerator>(StudioLoggerConsts.AUTOPILOT, $"Step generation context: ComponentName='{componentName}', Technology='{technology}', HasHierarchyJson={hierarchyJson != null}, HasApplicationModel={appModel != null}.");

            var requestPrompt = detectStepsRequest.RequestPrompt;
            // The rewrite prompt only runs for a WhatsWrong request that has pending step text. In
            // every other case the caller's prompt is used as it is.
            if (detectStepsRequest.RequestType == DetectStepsRequestType.WhatsWrong && !string.IsNullOrEmpty(detectStepsRequest.PendingStepsText))
            {
                var whatsWrongPromptData = new PromptData
                {
                    Area = "Autopilot",
                    PromptKey = "WhatsWrongWithSteps",
                    Placeholders = new Dictionary<string, string>
                    {
                        {"appName", componentName},
                        {"appId", componentId},
                        {"appHierarchy", hierarchyJson},
                        {"pendingStepsText", detectStepsRequest.PendingStepsText},
                        {"requestPrompt", detectStepsRequest.RequestPrompt},
                        {"interrogatedHierarchy", interrogatedHierarchyJson}
                    }
                };

                try
                {
                    var whatsWrongResult = mAutopilotPromptEngine.ExecutePrompt(whatsWrongPromptData, cancellationToken);
                    // The engine's answer replaces the request prompt, so the step prompt below
                    // works from this answer instead of the raw request.
                    requestPrompt = whatsWrongResult;
                }
                catch (Exception ex)
                {
                    mLogger.LogWarning<AutomationStepGenerator>(StudioLoggerConsts.AUTOPILOT, ex, "Error determining what was wrong with steps. Falling back to simple prompt");

                    // A failure here is not fatal. It is logged as a warning and the original
                    // request prompt is kept.
                    requestPrompt = detectStepsRequest.RequestPrompt;
                }
            }

            // Checked after the optional rewrite so that a cancelled request stops before the step
            // prompt is built and sent.
            if (cancellationToken.IsCancellationRequested)
            {
                mLogger.LogInformation<AutomationStepGenerator>(StudioLoggerConsts.AUTOPILOT, "Cancellation was requested during step generation. Aborting and returning null.");
                return null;
            }

            // Classifier files are chosen by prompt key and by the technology reported by the
            // hierarchy, so different technologies can get different files.
            var stepFiles = mPromptMapService.GetClassifierFilesByAppType("GetAutomationSteps", technology).ToArray();
            // Every placeholder is a string. For that reason, goal history and durable memory are
            // serialized, and completed step summaries are joined one per line.
            var promptData = new PromptData
            {
                Area = "Autopilot",
                PromptKey = "GetAutomationSteps",
                ClassifierFiles = stepFiles,
                Placeholders = new Dictionary<string, string>
                {
                    {"appId", componentId},
                    {"appName", componentName},
                    {"appHierarchy", hierarchyJson},
                    {"currentTask", session.CurrentTask},
                    {"promptToGenSteps", requestPrompt},
                    {"goalHistory", mSerializerService.Serialize(session.GoalHistory)},
                    {"completedSteps", string.Join(Environment.NewLine, session.CurrentComponentTask.CompletedStepSummaries)},
                    {"durableMemory", mDurableMemoryService.Serialize(session.DurableMemory)},
                    {"componentType", session.CurrentComponentTask.ComponentType.ToString()},
                    {"methodHierarchy", methodJson},
                    {"interrogatedHierarchy", interrogatedHierarchyJson}
                }
            };
            // An empty or whitespace reply is logged as an error and yields null, the same result
            // as cancellation.
            var promptResult = mAutopilotPromptEngine.ExecutePrompt(promptData, cancellationToken);
            if (string.IsNullOrWhiteSpace(promptResult))
            {
                mLogger.LogError<AutomationStepGenerator>(StudioLoggerConsts.AUTOPILOT, "GetSteps prompt returned empty result.");
                return null;
            }

            // Cancellation is checked again after the prompt returns, so a reply that arrives
            // after cancellation is discarded.
            if (cancellationToken.IsCancellationRequested)
            {
                mLogger.LogInformation<AutomationStepGenerator>(StudioLoggerConsts.AUTOPILOT, "Cancellation was requested during step retrieval. Aborting and returning null.");
                return null;
            }

            // The step JSON converter is supplied to the deserializer so that the step entries in
            // the reply can be read into the response's step list.
            var stepsResponse = mSerializerService.Deserialize<CreateStepsResponse>(promptResult, new[] { new AutomationStepJsonConverter() });

            // Only the final step is inspected; if its name starts with Wait, ignoring case, it is
            // removed. For example, Open, Click, WaitForClose becomes Open, Click, while a Wait
            // step in the middle stays.
            if (stepsResponse.Steps.Any() && stepsResponse.Steps[stepsResponse.Steps.Count - 1].StepName.StartsWith("Wait", StringComparison.OrdinalIgnoreCase))
            {
                stepsResponse.Steps.RemoveAt(stepsResponse.Steps.Count - 1);
            }

            // Connector fixup runs on every reply, before any model-based fixup. The number of
            // steps that then have an ApplicationType is logged.
            mStepHelper.FixupConnectorSteps(stepsResponse.Steps, session.CurrentComponentTask);

            mLogger.LogDebug<AutomationStepGenerator>(StudioLoggerConsts.AUTOPILOT, $"FixupConnectorSteps completed for component '{session.CurrentComponentTask.ComponentName}'. Steps with ApplicationType set: {stepsResponse.Steps.Count(s => !string.IsNullOrEmpty(s.ApplicationType))}");

            // Model fixup and best practices need both hierarchy JSON and an application model.
            // Without either, the steps are returned after connector fixup only.
            if (!string.IsNullOrWhiteSpace(hierarchyJson) && appModel != null)
            {
                mAutopilotLogicHelper.FixupAutomationSteps(stepsResponse.Steps, appModel);
                // ToList copies the list after the model fixup. StepsBeforeBestPractices therefore
                // keeps that set and order of steps even though the live list is cleared and
                // refilled below.
                stepsResponse.StepsBeforeBestPractices = stepsResponse.Steps.ToList();

                var updatedSteps = mStepHelper.ApplyBestPractices(stepsResponse.Steps);
                // Clearing and refilling keeps the same Steps list instance instead of assigning a
                // new one.
                stepsResponse.Steps.Clear();
                stepsResponse.Steps.AddRange(updatedSteps);
            }
            else
            {
                // An empty list, never null, marks that no best-practice pass took place.
                stepsResponse.StepsBeforeBestPractices = new List<BaseAutomationStep>();
            }

            return stepsResponse;
        }
    }
}
