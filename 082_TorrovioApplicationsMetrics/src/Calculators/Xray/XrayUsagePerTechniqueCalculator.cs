/*
 * For one adapter, works out what share of its interrogated ghosts each X-ray technique matched,
 * and returns the shares as a list of text lines. ComputeMetric checks its arguments and needs an
 * IXrayMetricManager to fetch the ghost lists. It only goes on for adapter components.
 * ComputeMetricInternal then counts the matching ghosts per technique across all ghost lists,
 * sorts the counts and turns each into a percentage through PercentUsed. The class is registered
 * as a singleton, so its fields are shared by every call and are only read during computation.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Xray;
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Applications.Metrics.Calculators.Xray;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Applications.Metrics.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using RaltaRixDesignComponentIdentity = global::RaltaRix.Design.ComponentIdentity;

namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    [Service(typeof(IXrayUsagePerTechniqueCalculator), ServiceType.Singleton, SupportedContainers.RaltaRix)]
    public class XrayUsagePerTechniqueCalculator : BaseXrayCalculator, IXrayUsagePerTechniqueCalculator
    {
        /// <summary>
        /// Never assigned here, so it keeps the enum default of zero. HasFlag(x) on zero is true
        /// only when x is itself zero, so only ghosts whose technique has numeric value zero are
        /// excluded.
        /// </summary>
        private readonly XrayTechniqueEnum mTechniquesToIgnore;

        /// <summary>
        /// Only these four techniques get an output row. Ghosts using any other technique still add
        /// to the total, so the listed percentages can sum to less than 100.
        /// </summary>
        private readonly XrayTechniqueEnum[] mTechniquesToList =
        [
            XrayTechniqueEnum.ControlId,
            XrayTechniqueEnum.AttributePath,
            XrayTechniqueEnum.Neighbors,
            XrayTechniqueEnum.RelativePosition
        ];

        private readonly IComponentDictionaryService mComponentDictionaryService;
        /// <summary>
        /// The base constructor receives the info service, calculator manager and logger, which
        /// this class later reads as mComponentInfoService and mLogger.
        /// </summary>
        public XrayUsagePerTechniqueCalculator(IComponentInfoService componentInfoService,
            ICalculatorManager calculatorManager, IComponentDictionaryService componentDictionaryService,
            ILogger logger) : base(componentInfoService, calculatorManager, logger)
        {
            mComponentDictionaryService = componentDictionaryService;
        }

        /// <summary>
        /// mTechForDescription comes from the base class and is appended directly after the fixed
        /// name.
        /// </summary>
        public override string DisplayName => CalculatorConsts.XRAY_USAGE_PER_TECHNIQUE_NAME + mTechForDescription;
        public override string DetailedDescription => CalculatorConsts.XRAY_USAGE_PER_TECHNIQUE_DESCRIPTION;
        public override int SortIndex => CalculatorConsts.XRAY_USAGE_PER_TECHNIQUE_INDEX;
        public override ComponentType ComponentType => ComponentType.Adapter;
        public override TechType TechnologySupported => TechType.DotNet;
        public override MetricDisplayValueType DisplayType => MetricDisplayValueType.List;

        /// <summary>
        /// Null checks come first and throw, while a wrong manager type or a non-adapter component
        /// is logged and returns null.
        /// </summary>
        public override Metric ComputeMetric(RaltaRixDesignComponentIdentity componentId, IMetricManager metricManager) 
        {
            if (RaltaRixDesignComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            if (metricManager == null)
            {
                throw new ArgumentNullException(nameof(metricManager));
            }

            if (metricManager is not IXrayMetricManager xrayMetricManager)
            {
                mLogger.LogError<XrayUsagePerTechniqueCalculator>(StudioLoggerConsts.XRAY,
                    "metricManager argument must be an IXrayMetricManager");
                return null;
            }
           

            // Ghost lists are requested for both DotNet and Web, and before the adapter check, so
            // they are fetched even when the method then returns null.
            var ghostListModels = xrayMetricManager.GetGhostListModels(componentId,TechType.DotNet | TechType.Web);

            if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
            {
                return ComputeMetricInternal(componentId, ghostListModels);
            }

            mLogger.LogWarning<XrayUsagePerTechniqueCalculator>(StudioLoggerConsts.XRAY,
                @"Can only be calculated at the Adapter level, not on an individual Control");
            return null;
        }

        private Metric ComputeMetricInternal(RaltaRixDesignComponentIdentity componentIdentity, ICollection<GhostListModel> ghostListModels)
        {
            var metric = new Metric();
            metric.DisplayType = DisplayType;
            // Every listed technique is seeded with zero, so all four rows appear even when no
            // ghost uses them; this also lets the later ContainsKey skip unlisted techniques.
            var pairedDict = new Dictionary<XrayTechniqueEnum, int>();
            var total = 0;

            foreach (XrayTechniqueEnum techniqueToList in mTechniquesToList)
            {
                pairedDict.Add(techniqueToList, 0);
            }

            // A fresh helper is built on every call from the injected dictionary service and
            // logger.
            var ghostHelperService = new GhostHelperService(mComponentDictionaryService, mLogger);

            foreach (GhostListModel ghostListModel in ghostListModels)
            {
                // Select is lazy, so each Contains call below walks the returned control list
                // again; the cost grows with ghosts times controls.
                var interrogatedTorrovioIds = ghostHelperService.GetInterrogatedControlsWithGhost(componentIdentity,ghostListModel.XrayDbFileName).Select(c => c.TorrovioId);

                if (ghostListModel.Ghosts != null)
                {
                    // A ghost is kept only if its technique is not ignored and its TorrovioId
                    // belongs to an interrogated control of this adapter and X-ray file.
                    List<Ghost> ghosts = ghostListModel.Ghosts.FindAll(g =>
                        !mTechniquesToIgnore.HasFlag(g.XrayTechniqueUsed) && interrogatedTorrovioIds.Contains(g.TorrovioId));

                    if (ghosts != null)
                    {
                        // The total includes ghosts of unlisted techniques, which is why it can
                        // exceed the sum of the four counts.
                        total += ghosts.Count();
                        foreach (Ghost ghost in ghosts)
                        {
                            if (pairedDict.ContainsKey(ghost.XrayTechniqueUsed))
                            {
                                pairedDict[ghost.XrayTechniqueUsed]++;
                            }
                        }
                    }
                }
                else
                {
                    // A single ghost list with null Ghosts ends the whole metric with the
                    // not-found message, discarding counts already gathered from earlier lists.
                    var until = new List<String>();
                    until.Add(CalculatorConsts.XRAY_NOT_FOUND_STRING);
                    metric.Value = until;
                    metric.ValueIncludingChildren = until;
                    return metric;
                }
            }

            var pairs = pairedDict.ToList();
            // Sorts by count, highest first, and breaks ties by the enum name's string order.
            // Example: ControlId 5, Neighbors 5, AttributePath 2 gives ControlId, Neighbors,
            // AttributePath.
            pairs.Sort((firstPair, nextPair) =>
            {
                if (firstPair.Value == nextPair.Value)
                {
                    return firstPair.Key.ToString().CompareTo(nextPair.Key.ToString());
                }

                return nextPair.Value.CompareTo(firstPair.Value);
            });

            var stringList = new List<string>();
            for (int i = 0; i < pairs.Count; i++)
            {
                var pair = pairs[i];
                var percent = PercentUsed(pair.Value, total);
                // Produces lines such as "ControlId: 62.5%", using the enum name as text.
                var outString = $"{pair.Key}: {percent}%";
                stringList.Add(outString);
            }

            metric.Value = stringList;
            metric.ValueIncludingChildren = stringList;
            return metric;
        }

        /// <summary>
        /// A zero denominator returns 0.0 instead of dividing, so an adapter with no matching
        /// ghosts lists every technique at 0%.
        /// </summary>
        private double PercentUsed(int numerator, int denominator)
        {
            if (denominator == 0)
            {
                return 0.0;
            }

            var precentValue = (double)numerator / (double)denominator;
            // Converts the ratio to a percentage with two decimals. For example, 5 of 8 gives
            // 0.625, which becomes 62.5, and 1 of 3 gives 33.33. Math.Round with no mode rounds
            // exact midpoints to even.
            precentValue = Math.Round(precentValue * 100, 2);
            return precentValue;
        }
    }
}
