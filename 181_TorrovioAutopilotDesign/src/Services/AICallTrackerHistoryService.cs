/*
 * Keeps an in-memory log of autopilot traffic: each prompt and each non-empty response reported by
 * the autopilot monitor becomes an AICallTrackerMessageModel, is appended in arrival order and is
 * announced through Changed. When the workspace index closes, the log is cleared and Changed fires
 * once more. Nothing is recorded until Initialize attaches the three handlers, and Dispose
 * detaches them again. AIModels builds a fixed model list the first time it is read and marks the
 * entry whose request name matches the configured model. Both collection properties hand out array
 * copies rather than the live lists.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.AI;
using Torrovio.AI.Design.Models;
using Torrovio.AI.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IAICallTrackerHistoryService), ServiceType.Singleton)]
    public class AICallTrackerHistoryService(
        ISerializerService serializerService,
        IConfigurationService configurationService,
        IFileService fileService,
        IProjectInformationService projectInformationService,
        IAutopilotMonitor autopilotMonitor,
        IAutopilotConfigurationService autopilotConfigurationService,
        IWorkspaceIndexService workspaceIndexService
    ) : IAICallTrackerHistoryService
    {
        private readonly ISerializerService mSerializerService = serializerService;
        private readonly IConfigurationService mConfigurationService = configurationService;
        private readonly IFileService mFileService = fileService;
        private readonly IProjectInformationService mProjectInformationService = projectInformationService;
        private IAutopilotMonitor? mAutopilotMonitor = autopilotMonitor;
        private readonly IAutopilotConfigurationService mAutopilotConfigurationService = autopilotConfigurationService;
        private IWorkspaceIndexService? mWorkspaceIndexService = workspaceIndexService;

        private const string CALL_TRACKER_FILENAME = "AI-CallTrackerHistory";
        private const string FILE_EXTENSION = ".json";

        /// <summary>
        /// The shared log written by both monitor handlers and emptied by the closing handler;
        /// entries stay in the order the events arrived.
        /// </summary>
        protected internal readonly List<AICallTrackerMessageModel> mAICallsTrackerHistory = [];

        /// <summary>
        /// Cache behind AIModels, empty until that property is first read.
        /// </summary>
        private readonly List<AIModel> mAIModels = [];

        /// <summary>
        /// Must run before any traffic is logged. Each call adds another set of subscriptions, so
        /// calling it twice would record every prompt and response twice.
        /// </summary>
        public void Initialize()
        {
            mAutopilotMonitor.Prompted += AutopilotMonitor_Prompted;
            mAutopilotMonitor.Responded += AutopilotMonitor_Responded;
            mWorkspaceIndexService.Closing += WorkspaceIndexService_Closing;
        }

        public event EventHandler<AutopilotHistoryChangedEventArgs>? Changed;

        /// <summary>
        /// ToArray gives callers a snapshot, so later additions or a clear do not change a sequence
        /// they are already enumerating.
        /// </summary>
        public IEnumerable<AICallTrackerMessageModel> AICallsTrackerHistory => mAICallsTrackerHistory.ToArray();

        public IEnumerable<AIModel> AIModels
        {
            get
            {
                // The list is filled only while empty, so it is built once and the selected flag
                // reflects the configured model at that moment; later configuration changes are
                // not picked up here.
                if (mAIModels.Count == 0)
                {
                    mAIModels.AddRange([
                        new AIModel
                        {
                            Name = "4o",
                            RequestName = "gpt-4o",
                        },
                        new AIModel
                        {
                            Name = "4o Mini",
                            RequestName = "gpt-4o-mini",
                        },
                        new AIModel
                        {
                            Name = "Claude",
                            RequestName = "claude",
                        },
                        new AIModel
                        {
                            Name = "Gemini",
                            RequestName = "gemini",
                        },
                    ]);

                    // The match on RequestName ignores case; if the configured model matches no
                    // entry, no model is marked selected.
                    AIModel? selectedModel = mAIModels.FirstOrDefault(m => m.RequestName.Equals(mAutopilotConfigurationService.Model, StringComparison.OrdinalIgnoreCase));
                    if (selectedModel is not null)
                    {
                        selectedModel.IsSelected = true;
                    }
                }

                // The array is new on every read, but it holds the same AIModel objects, so
                // changes to IsSelected on them are seen by every caller.
                return mAIModels.ToArray();
            }
        }

        /// <summary>
        /// The null checks and the nulling of both references make a second Dispose call do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (mAutopilotMonitor is not null)
            {
                mAutopilotMonitor.Prompted -= AutopilotMonitor_Prompted;
                mAutopilotMonitor.Responded -= AutopilotMonitor_Responded;
                mAutopilotMonitor = null;
            }
            if (mWorkspaceIndexService is not null)
            {
                mWorkspaceIndexService.Closing -= WorkspaceIndexService_Closing;
                mWorkspaceIndexService = null;
            }
        }

        /// <summary>
        /// Prompts are logged unconditionally, even an empty one, with the fixed sender "Prompt".
        /// </summary>
        private void AutopilotMonitor_Prompted(object? sender, AutopilotPromptEventArgs e)
        {
            AICallTrackerMessageModel callTracker = new()
            {
                Sender = "Prompt",
                Message = e.Prompt,
            };

            mAICallsTrackerHistory.Add(callTracker);

            Changed?.Invoke(this, new AutopilotHistoryChangedEventArgs(callTracker));
        }

        private void AutopilotMonitor_Responded(object? sender, AutopilotResponseEventArgs e)
        {
            // A response is dropped only when both parts are missing; Response counts as missing
            // when it is whitespace, but RawResponse only when it is null or empty.
            if (string.IsNullOrWhiteSpace(e.Response) && string.IsNullOrEmpty(e.RawResponse))
            {
                return;
            }

            // Sender is the configured model name read when the response event arrives.
            AICallTrackerMessageModel callTracker = new()
            {
                Sender = mAutopilotConfigurationService.Model,
                Message = string.IsNullOrEmpty(e.RawResponse) ? e.Response : e.RawResponse,
            };

            mAICallsTrackerHistory.Add(callTracker);

            Changed?.Invoke(this, new AutopilotHistoryChangedEventArgs(callTracker));
        }

        private void WorkspaceIndexService_Closing(object? sender, EventArgs e)
        {
            // Returning early means no Changed event is raised when there was nothing to clear.
            if (!mAICallsTrackerHistory.Any())
            {
                return;
            }

            mAICallsTrackerHistory.Clear();

            // No single entry is involved in a clear, so the event carries
            // AutopilotHistoryChangedEventArgs.Empty instead of a message.
            Changed?.Invoke(this, AutopilotHistoryChangedEventArgs.Empty);
        }

        private class AICallTrackerDateTimeConverter : IsoDateTimeConverter, ISerializerConverter
        {
            public AICallTrackerDateTimeConverter()
            {
                base.DateTimeFormat = "M/d/yyyy hh:mm:ss tt";
            }
        }
    }
}
