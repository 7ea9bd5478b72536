using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using Torrovio.ProjectOverview.Models;
using Torrovio.Studio.Shared;

namespace Torrovio.ProjectOverview.Services
{
    /// <summary>
    /// Builds the overview of an automation from its analysis model: an <see cref="OperationModel"/> for each of its blocks
    /// (made by the operation creators), linked as the blocks are, starting from its startup blocks (events, entry point, labels).
    /// </summary>
    [Service(typeof(IAutomationOverviewFactory), ServiceType.Transient, SupportedContainers.Studio)]
    public class AutomationOverviewFactory : IAutomationOverviewFactory
    {
        #region Fields

        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IAutomationModelCreator mAutomationModelCreator;
        private readonly IOperationModelFactory mOperationModelFactory;
        private readonly ILinkOverviewModelFactory mLinkOverviewModelFactory;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor.
        /// </summary>
        public AutomationOverviewFactory(IWorkspaceIndexService workspaceIndexService, IAutomationModelCreator automationModelCreator,
            IOperationModelFactory operationModelFactory, ILinkOverviewModelFactory linkOverviewModelFactory)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mAutomationModelCreator = automationModelCreator;
            mOperationModelFactory = operationModelFactory;
            mLinkOverviewModelFactory = linkOverviewModelFactory;
        }

        #endregion

        #region IAutomationOverviewFactory Implementation

        /// <summary>
        /// Creates the overview of the automation <paramref name="automationId"/>, or returns <see langword="null"/> when the
        /// workspace holds no such automation. With <paramref name="eventsOnly"/>, only its event blocks are read, without links.
        /// </summary>
        public AutomationOverviewModel Create(ComponentIdentity automationId, bool eventsOnly)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            FileInformation fileInfo = mWorkspaceIndexService.GetFileById(automationId.ToString());
            if (fileInfo == null)
            {
                return null;
            }

            AutomationModel automation = mAutomationModelCreator.GetModelFromFile(fileInfo, eventsOnly);
            var result = new AutomationOverviewModel
            {
                AutomationId = automationId,
                Name = automation.Name,
            };

            // Blocks whose connectable was not found in the file carry no connectable id: they make no operation.
            var operations = new Dictionary<ConnectionBlockModel, OperationModel>();
            foreach (ConnectionBlockModel block in automation.Blocks.Where(b => !ComponentIdentity.IsNullOrEmpty(b.ConnectableId)))
            {
                OperationModel operation = mOperationModelFactory.CreateOperationModel(block);
                if (operation == null)
                {
                    continue;
                }

                // The operations of this automation belong to its overview; one that calls another automation keeps none until
                // that automation's overview is made.
                if (operation.AutomationId == automationId)
                {
                    operation.AutomationOverviewModel = result;
                }

                operations[block] = operation;
            }

            foreach (KeyValuePair<ConnectionBlockModel, OperationModel> from in operations)
            {
                foreach (LinkModel link in from.Key.OutputLinks)
                {
                    if (link.ToBlock == null || !operations.TryGetValue(link.ToBlock, out OperationModel to))
                    {
                        continue;
                    }

                    LinkOverviewModel linkOverviewModel = mLinkOverviewModelFactory.CreateLinkOverviewModel(link, from.Value, to);
                    from.Value.OutputLinks.Add(linkOverviewModel);
                    to.InputLinks.Add(linkOverviewModel);
                }
            }

            result.StartingOperations.AddRange(automation.StartupBlocks.Where(operations.ContainsKey).Select(b => operations[b]));
            return result;
        }

        #endregion
    }
}
