/*
 * Describes, as a list of strings, the X-ray technique used to match one control. ComputeMetric
 * checks its arguments, needs an IXrayMetricManager for ghost list models, rejects adapters, and
 * asks the ghost helper service for the component's ghost. ComputeMetricInternal switches on the
 * ghost's technique to set a title and fills the list with one helper per technique. These give
 * attribute path segments, control ID pairs, the controls before and after it by relative
 * position, or its neighbors on four sides. A missing ghost gives a metric holding a retry hint,
 * and an unknown technique gives null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Applications.Metrics.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Xray;

namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// Registered as the IXrayTechniqueDetailsCalculator service for the design-time container.
    /// </summary>
    [Service(typeof(IXrayTechniqueDetailsCalculator), SupportedContainers = SupportedContainers.DesignTime)]
    public class XrayTechniqueDetailsCalculator : BaseXrayCalculator, IXrayTechniqueDetailsCalculator
    {
        /// <summary>
        /// Gets the display name of the Calculator
        /// </summary>
        public override string DisplayName => "Technique details";

        /// <summary>
        /// Gets the detailed description
        /// </summary>
        public override string DetailedDescription => "Shows data that describes the X-ray Vision technique being used to match this control.";

        /// <summary>
        /// Gets the sort order of this calculator
        /// </summary>
        public override int SortIndex => 4;

        /// <summary>
        /// Gets the type of the component.
        /// </summary>
        /// <value>
        /// The type of the component.
        /// </value>
        public override ComponentType ComponentType => ComponentType.Control;

        /// <summary>
        /// Gets the technology the Calculator is supported in
        /// </summary>
        public override TechType TechnologySupported => TechType.DotNet;
        /// <summary>
        /// Every technique helper returns a collection of strings, which this display type expects.
        /// </summary>
        public override MetricDisplayValueType DisplayType => MetricDisplayValueType.List;

        private readonly IComponentDictionaryService mComponentDictionaryService;
        /// <summary>
        /// Resolves the component identity to its ghost within the fetched ghost list models.
        /// </summary>
        private readonly IGhostHelperService mGhostHelperService;

        public XrayTechniqueDetailsCalculator(IComponentInfoService componentInfoService,
            IComponentDictionaryService componentDictionary, ICalculatorManager calculatorManager,
            IGhostHelperService ghostHelperService,
            ILogger logger) 
            : base(componentInfoService, calculatorManager, logger)
        {
            this.mComponentDictionaryService = componentDictionary;
            this.mGhostHelperService = ghostHelperService;
        }

        /// <inheritdoc />
        public override Metric ComputeMetric(ComponentIdentity componentId,
            IMetricManager metricManager)
        {
            // validate arguments
            if (ComponentIdentity.IsNullOrEmpty(componentId))
                throw new ArgumentNullException(nameof(componentId));

            // A null manager throws, but a manager of the wrong type only logs and returns null
            // below.
            if (metricManager == null)
                throw new ArgumentNullException(nameof(metricManager));

            if (metricManager is IXrayMetricManager xrayMetricManager)
            {
                var ghostListModels = xrayMetricManager.GetGhostListModels(componentId, TechType.DotNet | TechType.Web);
                // The reverse of the file list calculator: adapters are refused here and only
                // controls go on.
                if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
                {
                    mLogger.LogWarning<XrayTechniqueDetailsCalculator>(StudioLoggerConsts.XRAY, "can only be calculated at the Control level, not on an Adapter");
                    return null;
                }

                // This can return null; ComputeMetricInternal handles that with a retry message
                // rather than an exception.
                Ghost ghost = mGhostHelperService.GetGhostByComponentId(componentId, ghostListModels);

                return ComputeMetricInternal(ghost);
            }
            else
            {
                mLogger.LogWarning<XrayTechniqueDetailsCalculator>(StudioLoggerConsts.XRAY, "MetricManager argument must be an XrayMetricManager");
                return null;
            }
        }

        private Metric ComputeMetricInternal(Ghost ghost)
        {
            Metric metric = new Metric();
            metric.DisplayType = this.DisplayType;

            if (ghost != null)
            {
                // Each case sets a title naming the technique and fills Value from the matching
                // helper.
                switch (ghost.XrayTechniqueUsed)
                {
                    case XrayTechniqueEnum.AttributePath:
                        metric.InnerListTitle = "Attribute path technique";
                        metric.Value = ComputeAttributePath(ghost);
                        break;

                    case XrayTechniqueEnum.ControlId:
                        metric.InnerListTitle = "Control ID technique";
                        metric.Value = ComputeControlId(ghost);
                        break;

                    case XrayTechniqueEnum.RelativePosition:
                        metric.InnerListTitle = "Relative position technique";
                        metric.Value = ComputeRelativePosition(ghost);
                        break;

                    case XrayTechniqueEnum.Neighbors:
                        metric.InnerListTitle = "Neighbors technique";
                        metric.Value = ComputeNeighbors(ghost);
                        break;

                    // Techniques not listed give a null metric, so nothing is shown for them.
                    default:
                        return null;
                }
            }
            else
            {
                // With no ghost, Value and ValueIncludingChildren both refer to one single-entry
                // list holding the retry hint.
                mLogger.LogError<XrayTechniqueDetailsCalculator>(StudioLoggerConsts.XRAY, "Ghost is null.");
                var list = new List<string>();
                list.Add("Results not found. Try saving application and hit Refresh.");
                metric.Value = list;
                metric.ValueIncludingChildren = list;
                return metric;
            }

            // Per-control details have no children, so the included value is the same list.
            metric.ValueIncludingChildren = metric.Value;
            return metric;
        }

        /// <summary>
        /// RelativePositionDirectionUsed 0 to 3 selects the left, right, top or bottom position;
        /// any other value leaves -1 and the method returns null.
        /// </summary>
        private List<string> ComputeRelativePosition(Ghost ghost)
        {
            List<string> retVal = null;
            int technique = ghost.RelativePositionDirectionUsed;

            int value = -1;

            switch (technique)
            {
                case 0:
                    value = ghost.LeftRelativePosition.Value;
                    break;

                case 1:
                    value = ghost.RightRelativePosition.Value;
                    break;

                case 2:
                    value = ghost.TopRelativePosition.Value;
                    break;

                case 3:
                    value = ghost.BottomRelativePosition.Value;
                    break;
            }

            // -1 means no position was chosen or the chosen position itself was -1, and then no
            // before and after lines are built.
            if (value != -1)
            {
                retVal = new List<string>();
                string text = "";

                // Looks up the sibling under the same parent one step earlier in the same
                // direction; for example position 3 asks for 2 here and 4 below, and a null result
                // means this control is first or last.
                Ghost ghostBefore = GhostList.GetGhostByRelativePosition(ghost.Parent, technique, value - 1);
                text = ghostBefore == null ? "Before: This control is first." : "Before: " + ghostBefore.DefaultLabel;
                retVal.Add(text);

                Ghost ghostAfter = GhostList.GetGhostByRelativePosition(ghost.Parent, technique, value + 1);
                text = ghostAfter == null ? "After: This control is last." : "After: " + ghostAfter.DefaultLabel;
                retVal.Add(text);
            }

            return retVal;
        }

        /// <summary>
        /// Adds one line per side, in the order above, right, below, left, only for neighbors that
        /// exist and are not -1; the list is empty when none do.
        /// </summary>
        private List<string> ComputeNeighbors(Ghost ghost)
        {
            var retVal = new List<string>();
            string neighborDisplay = "";

            if (ghost.TopNeighbor != null && ghost.TopNeighbor.Value != -1)
            {
                neighborDisplay = ("Above: " + GhostList.GetGhost(ghost.TopNeighbor.Value).DefaultLabel);
                retVal.Add(neighborDisplay);
            }

            if (ghost.RightNeighbor != null && ghost.RightNeighbor.Value != -1)
            {
                neighborDisplay = ("Right: " + GhostList.GetGhost(ghost.RightNeighbor.Value).DefaultLabel);

                retVal.Add(neighborDisplay);
            }

            if (ghost.BottomNeighbor != null && ghost.BottomNeighbor.Value != -1)
            {
                neighborDisplay = ("Below: " + GhostList.GetGhost(ghost.BottomNeighbor.Value).DefaultLabel);

                retVal.Add(neighborDisplay);
            }

            if (ghost.LeftNeighbor != null && ghost.LeftNeighbor.Value != -1)
            {
                neighborDisplay = ("Left: " + GhostList.GetGhost(ghost.LeftNeighbor.Value).DefaultLabel);

                retVal.Add(neighborDisplay);
            }

            return retVal;
        }

        /// <summary>
        /// Pairs the framework's semicolon-separated identifier names by index with the ghost's
        /// semicolon-separated values, for example "Name;Type" and "btnOk;Button" give "Name:
        /// btnOk" and "Type: Button". The values need at least as many parts as the names, or the
        /// index throws IndexOutOfRangeException.
        /// </summary>
        private ICollection<string> ComputeControlId(Ghost ghost)
        {
            var identifierValues = ControlIdTechniqueConfig.GetIdentifierValues(ghost.FrameworkName).Split(';');
            var values = ghost.ContainerControlIdentifier.Value.Split(';');
            for (int i = 0; i < identifierValues.Length; i++)
            {
                identifierValues[i] = identifierValues[i] + ": " + values[i];
            }

            // The names array is changed in place and returned, since an array satisfies
            // ICollection<string>.
            return identifierValues;
        }

        /// <summary>
        /// Each path segment is cut at its first '═' and the text before it is kept; a segment
        /// without that character is kept whole.
        /// </summary>
        private List<string> ComputeAttributePath(Ghost ghost)
        {
            var retVal = new List<string>();
            var nodes = Graph.GetAttributePathSegments(ghost.AttributePath).ToList();

            foreach (var node in nodes)
            {
                retVal.Add(node.Split('═')[0]);
            }

            return retVal;
        }
    }
}
