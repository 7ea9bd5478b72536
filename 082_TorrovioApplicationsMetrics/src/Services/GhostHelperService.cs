/*
 * Looks up ghosts in ghost list models by id, by parent, or by the Torrovio id and Xray guid of a
 * match control, and finds the sibling controls that share an Xray file. Controls are resolved
 * through the component dictionary. A ghost list model belongs to a control when its Xray database
 * file name contains the control's XrayGuid, and a ghost belongs to a control when their
 * TorrovioIds are equal. GetInterrogatedGhosts combines these lookups, logging any failure and
 * returning null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualMatchRules;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Xray;

namespace Torrovio.Applications.Metrics.Services
{
    [Service(typeof(IGhostHelperService), Type = ServiceType.OnDemand, Containers = SupportedContainers.RaltaRix | SupportedContainers.Studio)]
    public class GhostHelperService : IGhostHelperService
    {
        private IComponentDictionaryService mComponentDictionaryService;
        private ILogger mLogger;

        public GhostHelperService(IComponentDictionaryService componentDictionaryService, ILogger logger)
        {
            mComponentDictionaryService = componentDictionaryService;
            mLogger = logger;
        }

        public IEnumerable<Ghost> GetChildGhosts(GhostListModel ghostList, Ghost parent)
        {
            if (ghostList == null)
            {
                throw new ArgumentNullException(nameof(ghostList));
            }
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }
            // Children are the ghosts whose ParentId equals the parent's TorrovioId. The result is
            // a new list, empty when none match.
            return ghostList.Ghosts.FindAll(ghost => ghost.ParentId == parent.TorrovioId);
        }

        public Ghost GetGhostById(GhostListModel ghostList, int torrovioId)
        {
            if (ghostList == null)
            {
                throw new ArgumentNullException(nameof(ghostList));
            }
            // Returns the first ghost with that id, or null when no ghost has it.
            return ghostList.Ghosts.FirstOrDefault(x => x.TorrovioId == torrovioId);
        }

        /// <summary>
        /// If a control is instrumented we may have multiple Xray Files to compare against.
        /// This method will look through the ghostListModel and try to find the particular ghost.
        /// </summary>
        public Ghost GetGhostByComponentId(ComponentIdentity componentId, ICollection<GhostListModel> ghostListModels)
        {
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }
            if (ghostListModels == null)
            {
                throw new ArgumentNullException(nameof(ghostListModels));
            }

            string xrayGuid = null;
            var torrovioId = -1;
            var control = mComponentDictionaryService.Get(componentId);
            if (control is IMatchControl matchControl)
            {
                xrayGuid = matchControl.XrayGuid;
                torrovioId = matchControl.TorrovioId;
            }
            // Anything other than a match control, or a control without an XrayGuid, yields null
            // without scanning the models.
            if (xrayGuid == null) return null;

            foreach (var ghostListModel in ghostListModels)
            {
                // The file name only has to contain the guid as a substring. Models are searched
                // in collection order, models with null Ghosts are skipped, and the first ghost
                // with the control's TorrovioId is returned even if a later model also holds one.
                if (ghostListModel.XrayDbFileName.Contains(xrayGuid))
                {
                    //Xray File found.  Begin Iterating.
                    if (ghostListModel.Ghosts != null)
                    {
                        foreach (var ghost in ghostListModel.Ghosts)
                        {
                            if (ghost.TorrovioId == torrovioId)
                            {
                                return ghost;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public IList<IMatchControl> GetInterrogatedControlsWithGhost(ComponentIdentity compId, string xrayFileName)
        {
            if (compId == null)
            {
                throw new ArgumentNullException(nameof(compId), "compId cannot be null.");
            }
            if (string.IsNullOrEmpty(xrayFileName))
            {
                throw new ArgumentNullException(nameof(xrayFileName), "xrayFileName cannot be null or empty.");
            }

            // Returns null, not an empty list, when the component, its site or its container is
            // missing.
            var component = mComponentDictionaryService.Get(compId);
            if (component == null) return null;

            var site = component.Site;
            if (site == null) return null;

            var container = site.Container;
            if (container == null) return null;

            // Scans every component in the same container and keeps match controls that have a
            // TorrovioId above 1000, a TorrovioIdMatchRule among their match rules, and an
            // XrayGuid contained in the given file name.
            return container.Components.OfType<IMatchControl>().Where(x => x.TorrovioId > 1000
                                                                           && x.MatchRules.FindFirst<TorrovioIdMatchRule>() !=
                                                                           null
                                                                           && x.XrayGuid != null && xrayFileName.Contains(x.XrayGuid)).ToList();
        }

        public IList<Ghost> GetInterrogatedGhosts(ComponentIdentity compId, GhostListModel ghostListModel)
        {
            if (compId == null)
            {
                throw new ArgumentNullException(nameof(compId), "compId cannot be null.");
            }
            if (ghostListModel == null)
            {
                throw new ArgumentNullException(nameof(ghostListModel), "ghostListModel cannot be null.");
            }
            if (ghostListModel.Ghosts == null) return null;
            try
            {
                // A null XrayDbFileName makes the called method throw, and a null return makes
                // Select throw ArgumentNullException. Both cases land in the catch below and
                // produce null.
                var torrovioIds = GetInterrogatedControlsWithGhost(compId, ghostListModel.XrayDbFileName).Select(c => c.TorrovioId);

                // The TorrovioId sequence is re-evaluated for each ghost, but it runs over a
                // control list that is already materialized.
                return ghostListModel.Ghosts.FindAll(x => torrovioIds.Contains(x.TorrovioId));
            }
            catch (Exception e)
            {
                mLogger.LogError(TraceCategory.XRAY, e, "GhostHelperService.GetInterrogatedGhosts: Exception while getting Interrogated Ghosts.");
                return null;
            }
        }
    }
}
