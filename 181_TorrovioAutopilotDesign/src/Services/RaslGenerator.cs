/*
 * Builds prompts that ask an AI prompt engine to generate, update, combine and orchestrate RASL
 * automations, and turns the JSON replies into response objects. Each public method gathers its
 * inputs into PromptData placeholders: serialized steps, application JSON, control type prompts,
 * classifier-chosen files and include lines. It runs the prompt and passes the raw result to
 * InternalDeserialize. That method retries after collapsing doubled backslashes, then ValidateRasl
 * parses the RASL field and may apply an over-escaped-quote repair, keeping it only if the
 * repaired text parses. All fields are readonly injected services or a constant, so calls share no
 * mutable state. Several paths return null on cancellation or empty input instead of throwing.
 */
using Torrovio.AI.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.RASL.Parser.Services;
using Torrovio.Shared;
using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Torrovio.Design;
using Torrovio.Design.Models;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Autopilot.Design.Services
{
    /// <summary>
    /// Registered as a singleton, so one instance serves every caller, which works only because no
    /// per-call data is kept in fields.
    /// </summary>
    [Service(typeof(IRaslGenerator), ServiceType.Singleton, SupportedContainers.Automation)]
    public class RaslGenerator : IRaslGenerator
    {
        private readonly IAutopilotPromptEngine mAutopilotPromptEngine;
        private readonly IAutomationAIHelper mAutomationAIHelper;
        private readonly ISerializerService mSerializerService;
        private readonly IComponentInfoService mCompInfoService;
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
        private readonly IControlTypePromptService mControlTypePromptService;
        private readonly IPromptClassifierService mPromptClassifierService;
        private readonly IParser mParser;
        private readonly ILogger mLogger;
        /// <summary>
        /// Characters that may legally follow the closing quote of a string literal.
        /// FixOverEscapedQuotes leaves a doubled backslash plus quote alone when the next character
        /// is in this set, as in a ; after the quote. Any other following character, such as a
        /// letter, triggers the repair.
        /// </summary>
        private const string POST_STRING_LITERAL_CHARS = ";),\t\n\r +=.[]{}:<>";

        public RaslGenerator(IAutopilotPromptEngine autopilotPromptEngine, IAutomationAIHelper automationAIHelper, ISerializerService serializerService, IComponentInfoService compInfoService, IStudioScopedAutomationHelper scopedAutomationHelper, IControlTypePromptService controlTypePromptService, IPromptClassifierService promptClassifierService, IParser parser, ILogger logger)
        {
            mAutopilotPromptEngine = autopilotPromptEngine;
            mAutomationAIHelper = automationAIHelper;
            mSerializerService = serializerService;
            mCompInfoService = compInfoService;
            mScopedAutomationHelper = scopedAutomationHelper;
            mControlTypePromptService = controlTypePromptService;
            mPromptClassifierService = promptClassifierService;
            mParser = parser;
            mLogger = logger;
        }

        /// <summary>
        /// Passes an empty durable memory and null includes and component task, so appName falls
        /// back to the first application step found in the steps.
        /// </summary>
        public ComputerUseResponse GenerateRasl(IEnumerable<BaseAutomationStep> steps, string stepReasoning, IEnumerable<string> classifierFiles, CancellationToken cancellationToken)
        {
            // Checked here because InternalGenerateRasl serializes and walks the steps and would
            // fail later with a less clear error.
            if (steps == null) { throw new ArgumentNullException(nameof(steps)); }
            return InternalGenerateRasl(steps, stepReasoning, classifierFiles, string.Empty, cancellationToken, null, null);
        }

        /// <summary>
        /// When includes is non-null it replaces the first-application-step lookup for the appName
        /// placeholder. A null durableMemory is sent as an empty string.
        /// </summary>
        public ComputerUseResponse GenerateRasl(IEnumerable<BaseAutomationStep> steps, string stepReasoning, IEnumerable<string> classifierFiles, string durableMemory, CancellationToken cancellationToken, IEnumerable<string> includes = null, ComponentTask componentTask = null)
        {
            if (steps == null) { throw new ArgumentNullException(nameof(steps)); }
            return InternalGenerateRasl(steps, stepReasoning, classifierFiles, durableMemory, cancellationToken, includes, componentTask);
        }

        /// <summary>
        /// containerId comes back non-null only in the exclusive case, where every automation
        /// belongs to the same single scoped container.
        /// </summary>
        public ComputerUseResponse GenerateOrchestrationRasl(IEnumerable<ComponentIdentity> automationIds, CancellationToken cancellationToken, out ComponentIdentity containerId)
        {
            return InternalGenerateOrchestrationRasl(automationIds, cancellationToken, out containerId);
        }

        /// <summary>
        /// Recording variant: it uses no classifier, no cancellation token and no container logic.
        /// Includes are taken from automation names, and the method list from each automation's
        /// RASL.
        /// </summary>
        public ComputerUseResponse GenerateOrchestrationRasl(Torrovio.RASL.Design.Recording.Models.Recording recording)
        {
            if (recording == null) { throw new ArgumentNullException(nameof(recording)); }

            // An empty automation list yields null rather than a prompt, so callers must handle a
            // null response.
            if (!recording.Analysis.AutomationAnalysis.Automations.Any())
            {
                return null;
            }

            // Gives the method list 1-based step numbers.
            int methodCntr = 0;
            // Starts as null. C# string concatenation treats null as empty, so the first append
            // works, but if every name is empty the placeholder stays null.
            string includes = null;
            var methodListDesc = string.Empty;
            // Distinct uses the default case-sensitive comparer, so "Login" and "login" produce
            // two include lines while a repeated "Login" produces one. Empty or null names are
            // skipped.
            foreach (var name in recording.Analysis.AutomationAnalysis.Automations.Select(a => a.Name).Distinct())
            {
                if (!string.IsNullOrEmpty(name))
                {
                    includes += "include " + name + ";" + Environment.NewLine; //$NON-NLS-1$ //$NON-NLS-2$
                }
            }

            // Walks every automation rather than the distinct names. Three automations with two
            // sharing a name give two include lines but Steps 1 to 3.
            foreach (var automation in recording.Analysis.AutomationAnalysis.Automations)
            {
                methodCntr++;
                methodListDesc += $"Step {methodCntr}: Call - {this.mAutomationAIHelper.GetEntryPointMethodDescription(automation.RASL)}" + Environment.NewLine;
            }

            var prompt = new PromptData
            {
                Area = "Autopilot", //$NON-NLS-1$ //$NON-NLS-2$
                PromptKey = "OrchestrationAutomation", //$NON-NLS-1$ //$NON-NLS-2$
                Placeholders = new Dictionary<string, string>
                {
                    { "includes", includes }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "methodList", methodListDesc } //$NON-NLS-1$ //$NON-NLS-2$
                }
            };

            // Runs without a cancellation token or execution options, unlike the other
            // orchestration path.
            var result = mAutopilotPromptEngine.ExecutePrompt(prompt);
            return this.InternalDeserialize<ComputerUseResponse>(result);
        }

        /// <summary>
        /// Rewrites existing RASL to match a new summary. The classifier runs before the main
        /// prompt so its chosen files can be attached to it.
        /// </summary>
        public UpdateRaslResponse UpdateRasl(IEnumerable<ComponentIdentity> applicationIds, string originalRasl, string originalDescription, string newDescription, string newDetails)
        {
            if (applicationIds == null) { throw new ArgumentNullException(nameof(applicationIds)); }

            // Either a description or details with text is enough; only both blank is rejected.
            if (string.IsNullOrWhiteSpace(newDescription)
                && string.IsNullOrWhiteSpace(newDetails))
            {
                throw new ApplicationException("Description or details must contain text."); //$NON-NLS-1$
            }

            var applicationsJson = GetApplicationsJson(applicationIds);
            var controlTypePrompt = mControlTypePromptService.GetControlTypePrompt(applicationIds, false);
            // ToArray runs the classifier once here so its selection is fixed before the prompt is
            // built.
            var classifierFiles = ExecuteModifyAutomationClassifier(applicationIds, originalRasl, originalDescription, newDescription).ToArray();

            var prompt = new PromptData
            {
                Area = "Autopilot", //$NON-NLS-1$ //$NON-NLS-2$
                PromptKey = "ModifyAutomationSummary", //$NON-NLS-1$ //$NON-NLS-2$
                ClassifierFiles = classifierFiles, //$NON-NLS-1$ //$NON-NLS-2$
                Placeholders = new Dictionary<string, string>
                {
                    { "oldRasl", originalRasl }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "oldSummary", originalDescription }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "newSummary", newDescription }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "applicationsJson", applicationsJson }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "controlTypePrompt", controlTypePrompt }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "newDetails", newDetails } //$NON-NLS-1$ //$NON-NLS-2$
                }
            };

            var result = mAutopilotPromptEngine.ExecutePrompt(prompt);
            return this.InternalDeserialize<UpdateRaslResponse>(result);
        }

        /// <summary>
        /// Edits RASL from the user's request, optionally scoped to a selected block, using
        /// classifier files chosen from the same inputs.
        /// </summary>
        public UpdateAutomationResponse UpdateRaslFromContext(IEnumerable<ComponentIdentity> applicationIds, string currentRasl, string selectedBlockRasl, string userRequest, CancellationToken cancellationToken)
        {
            if (applicationIds == null) { throw new ArgumentNullException(nameof(applicationIds)); }
            if (string.IsNullOrWhiteSpace(userRequest))
            {
                throw new ApplicationException("User request must contain text.");
            }

            var applicationsJson = GetApplicationsJson(applicationIds);
            var controlTypePrompt = mControlTypePromptService.GetControlTypePrompt(applicationIds, false);
            // The classifier is a separate call that may take time, so cancellation is checked
            // right after it.
            var classifierFiles = ExecuteClassifier(applicationIds, currentRasl, selectedBlockRasl, userRequest, cancellationToken).ToArray();
            // Cancellation returns null instead of throwing, so callers must treat null as an
            // aborted request.
            if (cancellationToken.IsCancellationRequested) { return null; }

            var prompt = new PromptData
            {
                Area = "Autopilot", //$NON-NLS-1$ //$NON-NLS-2$
                PromptKey = "UpdateAutomation", //$NON-NLS-1$ //$NON-NLS-2$
                ClassifierFiles = classifierFiles, //$NON-NLS-1$ //$NON-NLS-2$
                Placeholders = new Dictionary<string, string>
                {
                    { "currentRasl", currentRasl }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "selectedBlockRasl", selectedBlockRasl }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "userRequest", userRequest }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "applicationsJson", applicationsJson }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "controlTypePrompt", controlTypePrompt } //$NON-NLS-1$ //$NON-NLS-2$
                }
            };

            var result = mAutopilotPromptEngine.ExecutePrompt(prompt, cancellationToken);
            // A result that arrives after cancellation is discarded and null is returned.
            if (cancellationToken.IsCancellationRequested) { return null; }
            return this.InternalDeserialize<UpdateAutomationResponse>(result);
        }

        public RaslResponse CombineRasl(string firstRasl, string secondRasl)
        {
            // An empty string is rejected with ArgumentNullException as well, not only null.
            if (string.IsNullOrEmpty(firstRasl)) { throw new ArgumentNullException(nameof(firstRasl)); }
            if (string.IsNullOrEmpty(secondRasl)) { throw new ArgumentNullException(nameof(secondRasl)); }

            var prompt = new PromptData
            {
                Area = "Autopilot", //$NON-NLS-1$ //$NON-NLS-2$
                PromptKey = "CombineAutomation", //$NON-NLS-1$ //$NON-NLS-2$
                Placeholders = new Dictionary<string, string>
                {
                    { "firstRasl", firstRasl }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "secondRasl", secondRasl }, //$NON-NLS-1$ //$NON-NLS-2$
                }
            };

            var result = mAutopilotPromptEngine.ExecutePrompt(prompt);

            var response = this.InternalDeserialize<RaslResponse>(result);
            // Must strip off the ".pal" if it was included because the name should reference an automation
            if (response != null)
            {
                // GetFileNameWithoutExtension also drops any directory part, so "Flows/Login.pal"
                // becomes "Login". A null name stays null.
                response.AutomationName = Path.GetFileNameWithoutExtension(response.AutomationName);
            }
            return response;
        }

        private ComputerUseResponse InternalGenerateRasl(IEnumerable<BaseAutomationStep> steps, string stepReasoning, IEnumerable<string> classifierFiles, string durableMemory, CancellationToken cancellationToken, IEnumerable<string> includes = null, ComponentTask componentTask = null)
        {
            // Serialized with AutomationStepJsonConverter so the steps go into the prompt as JSON
            // text.
            var stepsJson = mSerializerService.Serialize(steps, new[] { new AutomationStepJsonConverter() });

            // With no includes, the app name comes from the first application step found
            // depth-first, or is empty. With includes, it is the comma-joined distinct names, so
            // ["Crm", "crm", ""] gives "Crm".
            var includedApplication = includes == null 
                ? FindFirstApplicationStep(steps)?.ApplicationName ?? string.Empty
                : BuildIncludedApplications(includes);
            mLogger.LogInformation<RaslGenerator>(StudioLoggerConsts.AUTOPILOT, "RASL generation IncludedApplication resolved to: '" + includedApplication + "'");
            var controlTypePrompt = mControlTypePromptService.GetControlTypePrompt(steps, false);
            // An empty string rather than null keeps the taskDescription placeholder filled when
            // no component task is given.
            var componentTaskJson = componentTask != null ? mSerializerService.Serialize(componentTask) : string.Empty;
            var prompt = new PromptData
            {
                Area = "Autopilot", //$NON-NLS-1$ //$NON-NLS-2$
                PromptKey = "GenerateRASL", //$NON-NLS-1$ //$NON-NLS-2$
                ClassifierFiles = classifierFiles.ToArray(), //$NON-NLS-1$ //$NON-NLS-2$
                Placeholders = new Dictionary<string, string>
                {
                    { "appName", includedApplication }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "stepsJson", stepsJson }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "controlTypePrompt", controlTypePrompt }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "durableMemory", durableMemory ?? string.Empty }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "taskDescription", componentTaskJson }, //$NON-NLS-1$ //$NON-NLS-2$
                }
            };

            // Passes the cancellation token and options with ShowInternalError set to false.
            var result = mAutopilotPromptEngine.ExecutePrompt(prompt, cancellationToken, new PromptExecutionOptions
            {
                ShowInternalError = false
            });

            return this.InternalDeserialize<ComputerUseResponse>(result);
        }
        
        private ComputerUseResponse InternalGenerateOrchestrationRasl(IEnumerable<ComponentIdentity> automationIds, CancellationToken cancellationToken, out ComponentIdentity containerId)
        {
            // The out parameter gets its default first so every early return leaves it null. Only
            // the exclusive branch sets it.
            containerId = null;
            if (automationIds == null) { throw new ArgumentNullException(nameof(automationIds)); }

            if (!automationIds.Any())
            {
                return null;
            }

            if (cancellationToken.IsCancellationRequested) { return null; }

            // Need to extract container info so all IDs are either the container or are not part of any container
            var simpleAutomationIds = automationIds.Where(id => !mScopedAutomationHelper.IsScopedContainer(id.ToString()));
            // Holds one entry per simple ID that has a container, duplicates included. Its count
            // is later compared with the simple ID count to check that every simple ID had a
            // container.
            var containerIdSet = new List<ComponentIdentity>();
            foreach (var simpleId in simpleAutomationIds)
            {
                var containerIdString = mScopedAutomationHelper.GetScopedContainerId(simpleId.ToString());
                if (!string.IsNullOrEmpty(containerIdString))
                {
                    containerIdSet.Add(new ComponentIdentity(containerIdString));
                }
            }

            var distinctContainerIds = containerIdSet.Distinct();
            // Except removes every simple ID and returns distinct results, so this holds only the
            // IDs that IsScopedContainer reported as scoped containers.
            var nonContainerIds = automationIds.Except(simpleAutomationIds);
            // Exclusive means exactly one distinct container, no container IDs passed directly,
            // and every simple ID resolved to a container. For A and B both in C, the set is [C,
            // C], with one distinct entry and 2 equal to 2, so it is exclusive. If B has no
            // container, 1 differs from 2, so it is not.
            bool isExclusive = distinctContainerIds.Count() == 1 && !nonContainerIds.Any() && containerIdSet.Count == simpleAutomationIds.Count();

            string includes = null;

            // Add non-container includes first
            foreach (var id in nonContainerIds)
            {
                var name = this.mCompInfoService.GetName(id);
                includes += "include " + name + ";" + Environment.NewLine; //$NON-NLS-1$ //$NON-NLS-2$
            }

            // In the exclusive case the container is reported through containerId and each
            // automation is included by its own name; the container itself gets no include line.
            if (isExclusive)
            {
                containerId = distinctContainerIds.First();
                foreach (var id in simpleAutomationIds)
                {
                    var name = this.mCompInfoService.GetName(id);
                    includes += "include " + name + ";" + Environment.NewLine; //$NON-NLS-1$ //$NON-NLS-2$
                }
            }
            else
            { 
                // In the non-exclusive case each distinct container is included once, and a simple
                // automation is included directly only when it has no container.
                foreach (var distinctId in distinctContainerIds) //Collect the container IDs
                {
                    var name = this.mCompInfoService.GetName(distinctId);
                    includes += "include " + name + ";" + Environment.NewLine; //$NON-NLS-1$ //$NON-NLS-2$
                }
                // Collect the non-container automations
                foreach (var id in simpleAutomationIds)
                {
                    var containerIdString = mScopedAutomationHelper.GetScopedContainerId(id.ToString());
                    if (string.IsNullOrEmpty(containerIdString))
                    {
                        var name = this.mCompInfoService.GetName(id);
                        includes += "include " + name + ";" + Environment.NewLine; //$NON-NLS-1$ //$NON-NLS-2$
                    }
                }
            }

            // Starts null like includes. Each entry is a "-  " line from
            // GetEntryPointMethodDescription, in the original ID order.
            string methodListDesc = null;
            foreach(var id in automationIds)
            {
                // True for an automation reached through its container outside the exclusive case.
                // The description helper receives this flag with the ID.
                bool isContainerMethod = !isExclusive && simpleAutomationIds.Contains(id) && !string.IsNullOrEmpty(mScopedAutomationHelper.GetScopedContainerId(id.ToString()));
                methodListDesc += "-  " + this.mAutomationAIHelper.GetEntryPointMethodDescription(id, isContainerMethod) + Environment.NewLine;
            }

            //dynamic classifier: use the orchestration classifier to pick relevant chunks
            //based on the method list
            var hintReplacements = new Dictionary<string, string>
            {
                { "methodList", methodListDesc }
            };
            // The method list is the hint the orchestration classifier uses to choose which files
            // are attached to the OrchestrationAutomation prompt.
            var orchClassifierFiles = mPromptClassifierService.GetClassifierFiles("OrchestrationClassifier", "OrchestrationAutomation", hintReplacements, cancellationToken);

            if (cancellationToken.IsCancellationRequested) { return null; }

            // The null-coalesce lets the log line be written when the classifier returns no list.
            mLogger.LogDebug<RaslGenerator>(StudioLoggerConsts.AUTOPILOT, "Orchestration classifier selected files: " + string.Join(", ", orchClassifierFiles ?? Array.Empty<string>()));

            var prompt = new PromptData
            {
                Area = "Autopilot", //$NON-NLS-1$ //$NON-NLS-2$
                PromptKey = "OrchestrationAutomation", //$NON-NLS-1$ //$NON-NLS-2$
                ClassifierFiles = orchClassifierFiles != null ? orchClassifierFiles.ToArray() : null, //$NON-NLS-1$ //$NON-NLS-2$
                Placeholders = new Dictionary<string, string>
                {
                    { "includes", includes }, //$NON-NLS-1$ //$NON-NLS-2$
                    { "methodList", methodListDesc } //$NON-NLS-1$ //$NON-NLS-2$
                }
            };

            var result = mAutopilotPromptEngine.ExecutePrompt(prompt, cancellationToken);
            return this.InternalDeserialize<ComputerUseResponse>(result);
        }

        /// <summary>
        /// Puts two line breaks before each component's JSON and concatenates them. No IDs gives an
        /// empty string.
        /// </summary>
        private string GetApplicationsJson(IEnumerable<ComponentIdentity> applicationIds)
        {
            var applicationsJson = new StringBuilder();
            foreach (var designComponent in applicationIds)
            {
                applicationsJson.AppendLine();
                applicationsJson.AppendLine();
                applicationsJson.Append(mAutomationAIHelper.GetDesignComponentJson(designComponent));
            }

            return applicationsJson.ToString();
        }

        /// <summary>
        /// Tries up to four times. After each failure, every pair of backslashes is replaced by
        /// one, so four backslashes become two and then one. Any exception from ValidateRasl inside
        /// the try also counts as a failure and triggers the next attempt.
        /// </summary>
        private T InternalDeserialize<T>(string json)
        {
            // Null or empty text returns the default, which is null for these response classes,
            // without logging.
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }

            Exception lastEx = null;
            for (int attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    T result = this.mSerializerService.Deserialize<T>(json);
                    return ValidateRasl(result);
                }
                catch (Exception e)
                {
                    lastEx = e;

                    // The fourth attempt is the last, so no further rewrite is made.
                    if (attempt == 3)
                    {
                        break;
                    }

                    string newJson = json.Replace(@"\\", @"\");
                    // If no doubled backslashes remain, another attempt would fail the same way,
                    // so the loop stops early.
                    if (json == newJson)
                    {
                        break;
                    }

                    json = newJson;
                }
            }

            // Logs the last exception with the text of the last attempt, then returns the default,
            // so callers see null rather than an exception.
            this.mLogger.LogError<RaslGenerator>(StudioLoggerConsts.AUTOPILOT, lastEx, "Error deserializing the RASL after unescaping the json to the following string: " + json); //$NON-NLS-1$
            return default(T);
        }

        private T ValidateRasl<T>(T response)
        {
            // The LLM sometimes over-escapes a quote inside a rasl string field, so after json deserialization
            // a literal contains \\" where \" was meant, which closes the string early and breaks the RASL.
            // The repair is only attempted when the RASL fails to parse, and only kept when the repaired RASL parses.
            string rasl = GetRasl(response);
            // Response types other than RaslResponse and ComputerUseResponse, such as
            // UpdateRaslResponse, give null here and are returned unchanged, as is blank RASL.
            if (string.IsNullOrWhiteSpace(rasl)) { return response; }

            string fixedRasl;
            // The && order matters: a repair is tried only when the original fails to parse (Parse
            // returns null), and it is kept only when the repaired text then parses.
            if (mParser.Parse(rasl, false) == null && FixOverEscapedQuotes(rasl, out fixedRasl) && mParser.Parse(fixedRasl, false) != null)
            {
                SetRasl(response, fixedRasl);
            }

            return response;
        }

        /// <summary>
        /// Only these two response types expose a Rasl property that is validated.
        /// </summary>
        private string GetRasl<T>(T response)
        {
            if (response is RaslResponse rr) { return rr.Rasl; }
            if (response is ComputerUseResponse cu) { return cu.Rasl; }
            return null;
        }

        /// <summary>
        /// Other response types are ignored, matching GetRasl returning null for them.
        /// </summary>
        private void SetRasl<T>(T response, string rasl)
        {
            if (response is RaslResponse rr) { rr.Rasl = rasl; }
            else if (response is ComputerUseResponse cu) { cu.Rasl = rasl; }
        }

        /// <summary>
        /// Scans the double-quoted literals of the RASL text for a doubled backslash followed by a quote.
        /// When the character after that quote cannot follow the end of a string literal, the quote was meant
        /// as literal content, so the sequence is replaced by an escaped quote and the literal continues.
        /// Returns true and the repaired text when anything was changed; otherwise false and null.
        /// </summary>
        private bool FixOverEscapedQuotes(string rasl, out string result)
        {
            // A single pass with a flag for being inside a literal. In "a\\"b", the quote is
            // followed by b, which is not in POST_STRING_LITERAL_CHARS, so the text becomes "a\"b"
            // and the literal stays open until the final quote.
            var sb = new StringBuilder(rasl.Length);
            bool inQuote = false;
            int i = 0;
            bool fixed_ = false;
            while (i < rasl.Length)
            {
                char c = rasl[i];
                if (!inQuote)
                {
                    if (c == '"')
                    {
                        inQuote = true;
                    }
                    sb.Append(c);
                    i++;
                    continue;
                }

                // Inside a quoted token.
                if (c == '\\' && i + 1 < rasl.Length)
                {
                    char n1 = rasl[i + 1];
                    if (n1 == '\\' && i + 2 < rasl.Length && rasl[i + 2] == '"')
                    {
                        // A doubled backslash and quote at the very end of the text has no
                        // following character, so it is left unchanged.
                        char? n2 = (i + 3 < rasl.Length) ? rasl[i + 3] : (char?)null;
                        if (n2.HasValue && POST_STRING_LITERAL_CHARS.IndexOf(n2.Value) < 0)
                        {
                            // The quote cannot close the literal here, so it is emitted escaped.
                            sb.Append('\\');
                            sb.Append('"');
                            // Three input characters (two backslashes and a quote) become two, and
                            // inQuote stays true because the quote is now content.
                            i += 3;
                            fixed_ = true;
                            continue;
                        }
                    }
                    // Reached for ordinary escapes and for a doubled backslash whose quote is
                    // followed by a terminator. In that case both backslashes are copied and the
                    // quote, read on the next pass, closes the literal.
                    sb.Append(c);
                    sb.Append(n1);
                    i += 2;
                    continue;
                }

                // An unescaped quote ends the literal.
                if (c == '"')
                {
                    inQuote = false;
                }
                sb.Append(c);
                i++;
            }

            // Null is returned when nothing changed, so ValidateRasl skips the second parse.
            result = fixed_ ? sb.ToString() : null;
            return fixed_;
        }

        /// <summary>
        /// Feeds the current RASL, selected block, user request and application technologies to the
        /// update classifier, which returns the file names to attach to the UpdateAutomation
        /// prompt.
        /// </summary>
        private IEnumerable<string> ExecuteClassifier(IEnumerable<ComponentIdentity> applicationIds, string currentRasl, string selectedBlockRasl, string userRequest, CancellationToken cancellationToken)
        {
            var applicationTechnologies = GetApplicationTechnologies(applicationIds);
            var hintReplacements = new Dictionary<string, string>
            {
                { "applicationTechnologies", applicationTechnologies }, //$NON-NLS-1$ //$NON-NLS-2$
                { "currentRasl", currentRasl }, //$NON-NLS-1$ //$NON-NLS-2$
                { "userRequest", userRequest }, //$NON-NLS-1$ //$NON-NLS-2$
                { "selectedBlockRasl", selectedBlockRasl } //$NON-NLS-1$ //$NON-NLS-2$
            };

            return mPromptClassifierService.GetClassifierFiles("UpdateAutomationClassifier", "UpdateAutomation", hintReplacements, cancellationToken);
        }

        private IEnumerable<string> ExecuteModifyAutomationClassifier(IEnumerable<ComponentIdentity> applicationIds, string originalRasl, string oldSummary, string newSummary)
        {
            var applicationTechnologies = GetApplicationTechnologies(applicationIds);
            var hintReplacements = new Dictionary<string, string>
            {
                { "applicationTechnologies", applicationTechnologies }, //$NON-NLS-1$ //$NON-NLS-2$
                { "oldRasl", originalRasl }, //$NON-NLS-1$ //$NON-NLS-2$
                { "oldSummary", oldSummary }, //$NON-NLS-1$ //$NON-NLS-2$
                { "newSummary", newSummary } //$NON-NLS-1$ //$NON-NLS-2$
            };

            // UpdateRasl takes no token, so the classifier runs with CancellationToken.None and
            // cannot be cancelled.
            return mPromptClassifierService.GetClassifierFiles("ModifyAutomationSummaryClassifier", "ModifyAutomationSummary", hintReplacements, CancellationToken.None);
        }

        private string GetApplicationTechnologies(IEnumerable<ComponentIdentity> applicationIds)
        {
            // A case-insensitive set, so several Windows applications add "Windows" once. IE and
            // Web adapters both map to "Web".
            var applicationTechnologyList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Checks run in order and the first match wins. IDs of any other kind add nothing, and
            // no matches give an empty string.
            foreach (var applicationId in applicationIds)
            {
                if (mCompInfoService.IsDesignComponentKind(applicationId, DesignComponentKind.Adapter, DesignComponentSubKind.WindowsAdapter))
                {
                    applicationTechnologyList.Add("Windows"); //$NON-NLS-1$
                }
                else if (mCompInfoService.IsDesignComponentKind(applicationId, DesignComponentKind.Adapter, DesignComponentSubKind.IEAdapter) || mCompInfoService.IsDesignComponentKind(applicationId, DesignComponentKind.Adapter, DesignComponentSubKind.WebAdapter))
                {
                    applicationTechnologyList.Add("Web"); //$NON-NLS-1$
                }
                else if (mCompInfoService.IsDesignComponentKind(applicationId, DesignComponentKind.Adapter, DesignComponentSubKind.TextAdapter))
                {
                    applicationTechnologyList.Add("Text"); //$NON-NLS-1$
                }
            }

            return string.Join(", ", applicationTechnologyList); //$NON-NLS-1$
        }

        /// <summary>
        /// Searches depth-first in step order. A step that is itself an application step is
        /// returned before any nested steps are searched, and null is returned if none exists at
        /// any depth.
        /// </summary>
        private BaseApplicationStep FindFirstApplicationStep(IEnumerable<BaseAutomationStep> steps)
        {
            foreach (var step in steps)
            {
                if (step is BaseApplicationStep applicationStep)
                {
                    return applicationStep;
                }

                if (step is INestedStep nestedStep)
                {
                    BaseApplicationStep nested = FindFirstApplicationStep(nestedStep.GetAllNestedSteps());
                    if (nested != null) return nested;
                }
            }

            return null;
        }

        // Resolve the IncludedApplication value from the distinct, non-empty include names.
        private string BuildIncludedApplications(IEnumerable<string> includes)
        {
            // InternalGenerateRasl calls this only with non-null includes, but the guard keeps the
            // method usable on its own.
            if (includes == null) return string.Empty;

            // The first spelling seen is kept and later case variants are dropped, e.g. "Crm" then
            // "CRM" gives "Crm".
            var unique = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var include in includes)
            {
                if (!string.IsNullOrEmpty(include))
                {
                    unique.Add(include);
                }
            }
            return string.Join(", ", unique);
        }
    }
}
