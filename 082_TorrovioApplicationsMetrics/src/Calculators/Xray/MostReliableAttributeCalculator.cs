/*
 * Lists up to five attribute names that appear most often among the top-level attributes of
 * interrogated ghosts under an adapter. ComputeMetric validates its inputs, requires an
 * IXrayMetricManager, fetches the ghost lists for DotNet and Web, and passes them on only for
 * adapters. ComputeMetricInternal counts the keys of each ghost's AttributeCollectionDictionary
 * and keeps a running top-five using the same threshold scheme as the least-reliable calculator.
 * It returns the names in a NumberedList metric built fresh on each call, ordered by count
 * descending and then alphabetically.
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
    /// This metric identifies the top attributes that are commonly used in this domain to identify a control
    /// </summary>
    [Service(typeof(IMostReliableAttributeCalculator), ServiceType.Singleton, SupportedContainers.RaltaRix)]
    public class MostReliableAttributeCalculator : BaseXrayCalculator, IMostReliableAttributeCalculator
    {
        private readonly Moment mComponentDictionaryService;
        private readonly IGhostHelperService mGhostHelperService;

        /// <summary>
        /// Default CTOR
        /// </summary>
        /// <param name="componentInfoService"></param>
        public MostReliableAttributeCalculator(IComponentInfoService componentInfoService, ICalculatorManager calculatorManager, IComponentDictionaryService componentDictionaryService, IGhostHelperService ghostHelperService, ILogger logger)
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
            get { return "Most reliable attribute" + mTechForDescription; }
        }

        /// <summary>
        /// Human-readable description for the calculated metric.
        /// </summary>
        public override string DetailedDescription
        {
            get { return "These attributes are often used to identify controls in this application.  This metric only tracks webpage attributes."; }
        }

        /// <summary>
        /// Integer used to determine the display order of this Calculator
        /// </summary>
        public override int SortIndex
        {
            get { return 0; }
        }

        /// <summary>
        /// The ComponentType determines the valid selection(s) in the Component Data drop down within Metrics Panel
        /// There are many possible values (i.e. Application, Adapter, Control) which can be OR'd together.
        /// The MostReliableAttribute Calculator calculates data for adapters only. 
        /// </summary>
        public override ComponentType ComponentType
        {
            get
            {
                return ComponentType.Adapter;
            }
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
            // A wrong manager type yields null from the cast and is logged at the end of the
            // method, after the argument checks.
            var metricManagerTyped = metricManager as IXrayMetricManager;
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException("componentId");
            }

            if (metricManager == null)
            {
                throw new ArgumentNullException("metricManager");
            }

            // The positive check wraps the whole normal path, and the error log plus null return
            // below handle only the wrong-type case.
            if (metricManagerTyped != null)
            {
                var ghostListResult = metricManagerTyped.GetGhostListModels(componentId, TechType.DotNet|TechType.Web);

                // Controls receive null with a warning, because counting spans every ghost under
                // the adapter.
                if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
                {
                    return ComputeMetricInternal(componentId, ghostListResult);
                }
                mLogger.LogWarning<MostReliableAttributeCalculator>( XRAY,"Can only be calculated at the Adapter level, not on an individual Control");
                return null;
            }
            mLogger.LogError<MostReliableAttributeCalculator>(XRAY, "metricManager argument must be an IXrayMetricManager");
            return null;

        }

        private Metric ComputeMetricInternal(ComponentIdentity componentIdentity, ICollection<GhostListModel> ghostListModels)
        {
            // Created fresh per call, so nothing carries over between requests.
            Metric returnValue = new Metric();
            // Maps each attribute name to the number of interrogated ghosts whose top-level
            // attributes contain it. Dictionary keys are unique, so each ghost adds at most one
            // per name.
            Dictionary<string, int> csDictionary = new Dictionary<string, int>();
            // Assumes that there are Xray results for every display,
            // so this only works for display specific analysis.
            foreach (var xrayInfo in ghostListModels)
            {
                var interrogatedGhosts = mGhostHelperService.GetInterrogatedGhosts(componentIdentity, xrayInfo);
                if (interrogatedGhosts != null)
                {
                    foreach (var ghost in interrogatedGhosts)
                    {
                        // the top level attributes. 
                        foreach (var csname in ghost.Attributes.AttributeCollectionDictionary.Keys)
                        {
                            // The count starts at 1 on first sight and is incremented afterwards.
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
            // Admission threshold. It stays 0 until the list overflows past five, and then holds
            // the smallest kept count. A name tied with that value is never added, so dictionary
            // enumeration order settles ties at the boundary.
            int maxValue = 0;

            List<KeyValuePair<string, int>> csDictList = new List<KeyValuePair<string, int>>();
            foreach (var csname in csDictionary.Keys)
            {
                if (csDictionary[csname] > maxValue)
                {
                    csDictList.Add(new KeyValuePair<string, int>(csname, csDictionary[csname]));
                    // For example, with counts id9 name7 class7 href3 title2 and then type4, the
                    // six entries sort ascending to title2 href3 type4 class7 name7 id9. Removing
                    // title leaves href3 as the smallest, so maxValue becomes 3.
                    if (csDictList.Count > 5)
                    {
                        // OrderBy is stable, so among equal lowest counts the entry added earliest
                        // is removed.
                        csDictList = csDictList.OrderBy(kvp => kvp.Value).ToList();
                        csDictList.RemoveAt(0);
                        var element = csDictList[0];
                        // From here on, only names counted more often than the current fifth place
                        // can enter.
                        maxValue = element.Value;

                    }
                }
            }
            // The logged total covers every distinct attribute seen, not only the five kept.
            mLogger.LogInformation(XRAY, $"{typeof(MostReliableAttributeCalculator).Name}.{nameof(ComputeMetricInternal)} Total number of unique tracked Attributes: {csDictionary.Keys.Count}");
            List<string> elements = new List<string>();
            // sorts alphabetically, then by count. 
            List<KeyValuePair<string, int>> elementsLinq = csDictList.OrderBy(kvp => kvp.Key).OrderByDescending(kvp => kvp.Value).ToList();
            // The stable sort above leaves the result in descending count order with ties in
            // alphabetical order. For example, id9, class7, name7, type4 and href3 come out in
            // that order.
            foreach (var kvp in elementsLinq)
            {
                elements.Add(kvp.Key);
            }
            if (elements.Count == 0)
            {
                elements.Add("<none>");
            }
            returnValue.DisplayType = this.DisplayType;
            // One list instance is shared by both Value and ValueIncludingChildren.
            returnValue.Value = elements;
            returnValue.ValueIncludingChildren = elements;
            return returnValue;

        }

    }
}
