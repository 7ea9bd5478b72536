/*
 * Holds a single run-to target for the debugger: one automation id and the link part ids at which
 * execution should interrupt. SetLink targets one link, and SetBlock targets every link connected
 * to a block. Each first checks the target against the automation's open designer and then
 * replaces the previous target. ShouldInterrupt answers per link, and Clear drops the target.
 */
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using System.ComponentModel;

namespace Torrovio.Studio.Debugging.Services
{
    [ServiceAttribute(typeof(IRunToInterruptService), ServiceType.Silent, SupportedContainers.All)]
    public class RunToInterruptService : IRunToInterruptService
    {
        private ComponentIdentity? mAutomationId;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        /// <summary>
        /// Link part ids of the current target. The list is empty after Clear, so ShouldInterrupt
        /// returns false until a new target is set.
        /// </summary>
        private readonly List<int> mInterruptLinks = [];

        public RunToInterruptService(IComponentDictionaryService componentDictionaryService)
        {
            mComponentDictionaryService = componentDictionaryService;
        }

        public void Clear()
        {
            mAutomationId = null;
            mInterruptLinks.Clear();
        }

        public void SetLink(ComponentIdentity automationId, int linkPartId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // GetDesigner throws when the automation is unknown or not open, before any state
            // changes.
            IAutomationDesigner designer = GetDesigner(automationId);

            IAutomationLink? link = designer.GetLink(linkPartId);
            if (link == null)
            {
                throw new ApplicationException($"Link not found with id: {linkPartId}.");
            }

            // State is replaced only after the link is found, so a failed call keeps the old
            // target.
            mAutomationId = automationId;
            mInterruptLinks.Clear();
            mInterruptLinks.Add(linkPartId);
        }

        public void SetBlock(ComponentIdentity automationId, ComponentIdentity hostId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (ComponentIdentity.IsNullOrEmpty(hostId))
            {
                throw new ArgumentNullException(nameof(hostId));
            }

            IAutomationDesigner designer = GetDesigner(automationId);

            // Only the first block returned for the host is used.
            IConnectionBlock? block = designer.GetBlocks(hostId).FirstOrDefault();
            if (block == null)
            {
                throw new ApplicationException($"Block not found for id: {hostId}.");
            }

            // The list is cleared before the emptiness check. An unconnected block therefore
            // throws after the old links are gone, while mAutomationId keeps its old value.
            mInterruptLinks.Clear();
            mInterruptLinks.AddRange(block.ConnectedLinks.Select(l => l.LinkPartId));
            if (!mInterruptLinks.Any())
            {
                throw new ApplicationException($"Cannot set interrupt on unconnected block, id: {hostId}.");
            }

            mAutomationId = automationId;
        }

        public bool ShouldInterrupt(ComponentIdentity automationId, int linkPartId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (automationId != mAutomationId)
            {
                return false;
            }

            // For example, after SetBlock on a block joined to links 4 and 7, a query for link 7
            // in the same automation returns true and a query for link 5 returns false.
            return mInterruptLinks.Contains(linkPartId);
        }

        private IAutomationDesigner GetDesigner(ComponentIdentity automationId)
        {
            if (!mComponentDictionaryService.TryGet(automationId, out IComponent? comp))
            {
                throw new ApplicationException($"Automation with id: {automationId} does not exist.");
            }

            // A component with no Site or no designer service throws the closed-automation error.
            return comp.Site?.GetService<IAutomationDesigner>(false) ?? throw new ApplicationException($"Error - Cannot set interrupt for the closed automation '{automationId}'.");
        }
    }
}
