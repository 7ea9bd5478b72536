/*
 * Lists up to five attribute names that appear most often in the EliminatedAttributes of
 * interrogated ghosts under an adapter. ComputeMetric validates the arguments and the manager
 * type, fetches the ghost lists for DotNet and Web, and passes them on only for adapters. Controls
 * get null. ComputeMetricInternal counts each name across all ghosts, keeps a running top-five,
 * and returns the names ordered by count descending and then alphabetically. The result is a fresh
 * NumberedList metric built on each call, with no state shared between calls.
 */
namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    using Torrovio.Applications.Metrics.Models;
    using Torrovio.Applications.Metrics.Services;
    using Torrovio.Core.ComponentServices;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using Torrovio.Xray;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::RaltaRix.Design;
    using static Torrovio.Design.StudioLoggerConsts;

    using Moment = Torrovio.Core.ComponentServices.IComponentDictionaryService;

    /// <summary>
    /// This metric identifies 5 attributes which are very rarely used to identify a control
    /// </summary>
    [Service(typeof(ILeastReliableAttributeCalculator), ServiceType.Singleton, SupportedContainers.RaltaRix)]
    public class LeastReliableAttributeCalculator : BaseXrayCalculator, ILeastReliableAttributeCalculator
    {
        private readonly Moment mComponentDictionaryService;
        private readonly IGhostHelperService mGhostHelperService;
        /// <summary>
        /// Default CTOR
        /// </summary>
        /// <param name="componentInfoService">Used to gather information about this component.</param>
        /// <param name="calculatorManager"> Performs all the metric calculations on specific components </param>
        /// <param name="componentDictionaryService">Used to look up components.</param>
        public LeastReliableAttributeCalculator(IComponentInfoService componentInfoService, ICalculatorManager calculatorManager, IComponentDictionaryService componentDictionaryService, IGhostHelperService ghostHelperService, ILogger logger)
            : base(componentInfoService, calculatorManager, logger)
        {
            mComponentDictionaryService = componentDictionaryService;
            mGhostHelperService = ghostHelperService;

        }

        /// <summary>
        /// Human-readable name for the calculated metric.
        /// </summary>
        public override string DisplayName
        {
            // The text in mTechForDescription from the base class is appended to the fixed label.
            get { return "Least reliable attribute" + mTechForDescription; }
        }

        /// <summary>
        /// Human-readable description for the calculated metric.
        /// </summary>
        public override string DetailedDescription
        {
            get { return "These attributes are rarely used to identify controls in this application.  This metric only tracks webpage attributes."; }
        }

        /// <summary>
        /// Integer used to determine the display order of this Calculator
        /// </summary>
        public override int SortIndex
        {
            get { return 1; }
        }

        /// <summary>
        /// The ComponentType determines the valid selection(s) in the Component Data drop down within Metrics Panel
        /// There are many possible values (i.e. Application, Adapter, Control) which can be OR'd together.
        /// The leastReliableAttribute Calculator calculates data for adapters only. 
        /// </summary>
        public override ComponentType ComponentType
        {
            get { return ComponentType.Adapter; }
        }

        /// <summary>
        /// The TechType determines when this calculator is most relevant.
        /// Other TechTypes can be added as well; e.g. Java, Flex, WinForms, Forms, Legacy
        /// </summary>
        public override TechType TechnologySupported
        {
            get { return TechType.Web; }
        }

        /// <summary>
        /// The format in which to present the data.  Other options include NumberedList, ShortValue...
        /// For example, NumberList displays values with a suggested viewing order first - e.g. 1, 2, 3...
        /// </summary>
        public override MetricDisplayValueType DisplayType
        {
            get { return MetricDisplayValueType.NumberedList; }
        }

        /// <summary>
        /// Core method of each calculator.
        /// We utilize the ghost helper service here to get the information we need for the componentID.
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns> Metric </returns>
        public override Metric ComputeMetric(ComponentIdentity componentId, IMetricManager metricManager)
        {
            // A non-X-ray manager passes the null checks and is then logged and turned into a null
            // result, not an exception.
            var metricManagerTyped = metricManager as IXrayMetricManager;
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException("componentId");
            }

            if (metricManager == null)
            {
                throw new ArgumentNullException("metricManager");
            }

            if (metricManagerTyped == null)
            {
                mLogger.LogError<LeastReliableAttributeCalculator>(XRAY, "metricManager argument must be an IXrayMetricManager");
                return null;
            }

            var ghostListModels = metricManagerTyped.GetGhostListModels(componentId, TechType.DotNet | TechType.Web);

            // Any component kind other than Adapter returns null after a warning.
            if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
            {
                return ComputeMetricInternal(componentId, ghostListModels);
            }
            mLogger.LogWarning<LeastReliableAttributeCalculator>(XRAY, "Can only be calculated at the Adapter level, not on an individual Control");
            return null;
        }

        private Metric ComputeMetricInternal(ComponentIdentity componentIdentity, ICollection<GhostListModel> ghostListModels)
        {
            // Built locally on each call, unlike the calculators that reuse a field.
            Metric returnValue = new();
            // Maps each attribute name to the number of times it appears in an
            // EliminatedAttributes list, counting across all ghost lists and all interrogated
            // ghosts. A name listed twice in one ghost counts twice.
            Dictionary<string, int> csDictionary = [];
            // Assumes that there are Xray results for every display,
            // so this only works for display specific analysis.
            foreach (var xrayInfo in ghostListModels)
            {
                var interrogatedGhosts = mGhostHelperService.GetInterrogatedGhosts(componentIdentity, xrayInfo);
                if (interrogatedGhosts != null)
                {
                    foreach (Ghost ghost in interrogatedGhosts)
                    {
                        foreach (string csname in ghost.EliminatedAttributes)
                        {
                            // First sighting inserts 1, and later sightings increment the count.
                            if (csDictionary.ContainsKey(csname))
                            {
                                csDictionary[csname] = csDictionary[csname] + 1;
                            }
                            else
                            {
                                csDictionary.Add(csname, 1);
                            }
                        }
                    }
                }
            }
            // maxValue acts as an admission threshold. It stays 0 until six names have been added,
            // and afterwards it holds the smallest count kept. A name is added only if its count
            // is strictly greater, so a name tied with the current smallest is skipped. Keys are
            // visited in dictionary enumeration order, which decides those ties.
            int maxValue = 0;
            List<KeyValuePair<string, int>> csDictList = [];
            foreach (string csname in csDictionary.Keys)
            {
                if (csDictionary[csname] > maxValue)
                {
                    csDictList.Add(new KeyValuePair<string, int>(csname, csDictionary[csname]));
                    // Once a sixth entry arrives, the list is sorted ascending and the smallest is
                    // dropped. For example, with counts a3 b1 c4 d2 e5 followed by f2, the sorted
                    // list is b1 d2 f2 a3 c4 e5. Dropping b leaves d2 f2 a3 c4 e5, and maxValue
                    // becomes 2, so a later g1 is skipped.
                    if (csDictList.Count > 5)
                    {
                        csDictList = [.. csDictList.OrderBy(kvp => kvp.Value)];
                        // OrderBy is stable, so among equal smallest counts the entry added first
                        // is the one removed.
                        csDictList.RemoveAt(0);
                        KeyValuePair<string, int> element = csDictList[0];
                        maxValue = element.Value;
                    }
                }
            }
            // The logged total counts every distinct eliminated name, not just the five kept.
            mLogger.LogInformation(XRAY, $"{nameof(LeastReliableAttributeCalculator)}.{nameof(ComputeMetricInternal)} Total number of unique eliminated Attributes: {csDictionary.Keys.Count}");
            List<string> elements = [];
            // OrderBy is stable, so sorting by key and then by descending value gives count order
            // with ties in alphabetical order. For example, a3, d2 and f2 become a, d, f, while e5
            // and c4 come first.
            List<KeyValuePair<string, int>> elementsLinq = [.. csDictList.OrderBy(kvp => kvp.Key).OrderByDescending(kvp => kvp.Value)];
            foreach (KeyValuePair<string, int> kvp in elementsLinq)
            {
                elements.Add(kvp.Key);
            }
            if (elements.Count == 0)
            {
                elements.Add("<none>");
            }
            returnValue.DisplayType = DisplayType;
            // The same List<string> instance is assigned to both Value and ValueIncludingChildren.
            returnValue.Value = elements;
            returnValue.ValueIncludingChildren = elements;
            return returnValue;
        }
    }

}
