/*
 * Carries test data forward between automations created in the same computer-use session.
 * GetMatchingParamNames reads the entry-point parameters from a RASL script and collects parameter
 * names from each session automation's latest test data. It then runs a prompt to pair the two
 * lists, returning null on any gap or error. UpdateAutomationTestData uses those pairs to build an
 * argument array for the new automation's entry point. It fills each parameter with the first
 * matching non-null value found in earlier automations, newest first, and stores the array as test
 * data. Missing data leads to an early return instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.DynamicMembers;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.AI.Models;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Torrovio.Shared;
using Torrovio.Autopilot.Design.Capabilities.Automate;

namespace Torrovio.Autopilot.Design
{
    [Service(typeof(ITestDataManager), ServiceType.Instance, SupportedContainers.VisualStudio | SupportedContainers.RaltaRixDesigner | SupportedContainers.Studio)]
    public class TestDataManager : ITestDataManager
    {
        private readonly ITestDataService mTestDataService;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IParser mParser;
        private readonly ILogger mLogger;
        private readonly IAutopilotPromptEngine mAutopilotPromptEngine;

        public TestDataManager(ITestDataService testDataService,
            IComponentDictionaryService componentDictionary,
            IParser parser,
            ILogger logger,
            IAutopilotPromptEngine autopilotPromptEngine)
        {
            mTestDataService = testDataService;
            mComponentDictionary = componentDictionary;
            mParser = parser;
            mLogger = logger;
            mAutopilotPromptEngine = autopilotPromptEngine;
        }

        public void UpdateAutomationTestData(ComponentIdentity automationId, ParameterMatchesResponse matchingParams, IComputerUseSession session)
        {
            if (matchingParams == null || !matchingParams.Parameters.Any())
            {
                return;
            }

            var automator = mComponentDictionary.GetDesignComponent<IAutomator>(automationId, true);
            // Only a dynamic entry point has the DynamicParameterInfo parameters needed below;
            // otherwise no test data is stored.
            var methodInfo = automator.GetEntryPointMethodInfo() as DynamicMethodInfo;
            if (methodInfo == null)
            {
                return;
            }

            // Leaves out the automation being updated and reverses creation order, so the most
            // recently created automations are searched first. For example, with files [A,B,C] and
            // C current, B is searched before A. The query is lazy and runs again for each
            // parameter.
            var lastAutomationFiles = session.CreatedAutomationFiles.Where(f => f.Id != automationId.ToString()).Reverse().Select(f => new ComponentIdentity(f.Id));

            if (!lastAutomationFiles.Any())
            {
                return;
            }

            var dynamicParams = new List<object>();

            // One array slot per dynamic parameter, in declaration order, so the stored array
            // lines up by position with the entry point. Out parameters get null.
            foreach (var dynamicParameter in methodInfo.GetParameters().OfType<DynamicParameterInfo>())
            {
                if (dynamicParameter.IsOut)
                {
                    dynamicParams.Add(null);
                    continue;
                }

                // The alias wins over the name and is compared case-insensitively with
                // CurrentParameter. MatchedParameter is the name to look for in earlier test data.
                var paramName = dynamicParameter.AliasName ?? dynamicParameter.Name;
                var currentParam = matchingParams.Parameters
                    .Where(p => p.CurrentParameter.EqualsIgnoreCase(paramName))
                    .Select(p => p.MatchedParameter).FirstOrDefault();

                if (string.IsNullOrWhiteSpace(currentParam))
                {
                    dynamicParams.Add(null);
                    continue;
                }

                object testData = null;

                // Only each automation's most recently used test data set is consulted. The first
                // non-null value wins; a matching entry whose value is null does not stop the
                // search.
                foreach (var automationIdentity in lastAutomationFiles)
                {
                    var lastTestData = mTestDataService.GetAllTestData(automationIdentity).OrderByDescending(d => d.LastUsedTime).FirstOrDefault();

                    if (lastTestData != null)
                    {
                        foreach (var paramTestData in lastTestData.ParamTestDataEntries)
                        {
                            var paramTestDataName = paramTestData.AliasName ?? paramTestData.Name;
                            if (currentParam.Equals(paramTestDataName, StringComparison.OrdinalIgnoreCase))
                            {
                                testData = paramTestData.Value;
                                if (testData != null)
                                {
                                    break;
                                }
                            }
                        }

                        if (testData != null)
                        {
                            break;
                        }
                    }
                }

                dynamicParams.Add(testData);
            }

            try
            {
                // A failure to store is logged as a warning and not passed to the caller.
                mTestDataService.AddTestData(automationId, dynamicParams.ToArray(), null);
            }
            catch (Exception ex)
            {
                mLogger.LogWarning<TestDataManager>(StudioLoggerConsts.AUTOPILOT, ex, $"Error updating test data for newly created automation: {automationId}");
            }
        }

        public ParameterMatchesResponse GetMatchingParamNames(string rasl, IEnumerable<ComponentIdentity> sessionAutomationIds)
        {
            // An empty ID list returns null before any parsing happens.
            if (!sessionAutomationIds.Any())
            {
                return null;
            }

            IEnumerable<string> raslParamNames;
            try
            {
                // Any parse failure is caught below and turned into null, the same as a script
                // with no entry point or no parameters.
                var automationSyntax = mParser.Parse(rasl, true);
                var entryPoint = automationSyntax.SyntaxParts.OfType<EntryPointSyntax>().FirstOrDefault();
                if (entryPoint?.ParameterList == null)
                {
                    return null;
                }

                var parameterDeclarations = entryPoint.ParameterList.SyntaxParts.OfType<ParameterDeclarationSyntax>();
                if (!parameterDeclarations.Any())
                {
                    return null;
                }

                // Only declarations without a modifier keyword are offered for matching.
                raslParamNames = parameterDeclarations.Where(p => p.ModifierKeyword == null).Select(p => p.ParameterName.Value);
            }
            catch
            {
                return null;
            }

            if (raslParamNames == null || !raslParamNames.Any())
            {
                return null;
            }

            // Names are collected across all session automations and deduplicated
            // case-insensitively, keeping the first spelling seen; blank names are skipped.
            var testDataParamNames = new List<string>();

            foreach (var sessionAutomationId in sessionAutomationIds)
            {
                var allTestData = mTestDataService.GetAllTestData(sessionAutomationId);

                var lastTestData = allTestData.OrderByDescending(d => d.LastUsedTime).FirstOrDefault();
                if (lastTestData == null)
                {
                    continue;
                }

                foreach (var paramTestData in lastTestData.ParamTestDataEntries)
                {
                    var name = paramTestData.AliasName ?? paramTestData.Name;
                    if (string.IsNullOrWhiteSpace(name) || testDataParamNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    testDataParamNames.Add(name);
                }
            }

            if (!testDataParamNames.Any())
            {
                return null;
            }

            // Both lists go to the prompt as comma-separated strings, for example "CustomerId,
            // Amount".
            var promptData = new PromptData()
            {
                Area = "Autopilot",
                PromptKey = "GetParameterNames",
                Placeholders = new Dictionary<string, string>
                {
                    {"raslParamNames", string.Join(", ", raslParamNames) }, {"testDataParamNames", string.Join(", ", testDataParamNames) }
                }
            };

            try
            {
                // Prompt errors are logged and returned as null, so callers handle a failure the
                // same way as no match.
                return mAutopilotPromptEngine.ExecutePrompt<ParameterMatchesResponse>(promptData, new PromptExecutionOptions() { ShowInternalError = false });
            }
            catch (Exception ex)
            {
                mLogger.LogError<TestDataManager>(StudioLoggerConsts.AUTOPILOT, ex, "Error trying to find matching param names.");
                return null;
            }
        }
    }
}
