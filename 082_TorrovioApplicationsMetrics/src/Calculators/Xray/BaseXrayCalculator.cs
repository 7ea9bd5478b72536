/*
 * Shared base for the X-ray metric calculators. It stores the component-info service, calculator
 * manager and logger passed up from derived constructors, and declares the descriptive members and
 * ComputeMetric that each calculator overrides. It also keeps a technology suffix that derived
 * DisplayName getters may append. Initialize registers the instance with the calculator manager.
 * Update rewrites the suffix from TechnologySupported, so display names reflect the latest Update
 * call.
 */
using Torrovio.Applications.Metrics.Services;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Core.ComponentServices;
using Torrovio.Shared;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// Base class for the X-ray metric calculators; derived classes implement the abstract members.
    /// </summary>
    public abstract class BaseXrayCalculator : IMetricCalculator, IStartupInitialization
    {
        #region Fields

        /// <summary>
        /// Holds information about the application including technology.
        /// </summary>
        protected readonly IComponentInfoService mComponentInfoService;

        /// <summary>
        /// The calculator manager this calculator registers with.
        /// </summary>
        protected readonly ICalculatorManager mCalculatorManager;

        /// <summary>
        /// The logger.
        /// </summary>
        protected readonly ILogger mLogger;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Dependency injected constructor
        /// </summary>
        /// <param name="componentInfoService">Holds information about the application including technology.</param>
        /// <param name="calculatorManager"/>
        /// <param name="logger">The logger.</param>
        public BaseXrayCalculator(IComponentInfoService componentInfoService, ICalculatorManager calculatorManager, ILogger logger)
        {
            // Stored exactly as passed. Derived classes call
            // mComponentInfoService.IsDesignComponentKind to decide between the adapter and
            // control paths.
            mComponentInfoService = componentInfoService;
            // Used only by Initialize to register this calculator.
            mCalculatorManager = calculatorManager;
            // Derived classes log through this logger for rejected calls and missing ghosts, then
            // return null or a message metric instead of throwing.
            mLogger = logger;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// How the calcultor will be displayed.
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// A more vebose description of what the value will indicate.
        /// </summary>
        public abstract string DetailedDescription { get; }

        /// <summary>
        /// Sorting index for where the value will show up.
        /// </summary>
        public abstract int SortIndex { get; }

        /// <summary>
        /// Is this calculator valid at the Application or Element level.
        /// </summary>
        public abstract ComponentType ComponentType { get; }

        /// <summary>
        /// The technologies this calculator applies to.
        /// </summary>
        public abstract TechType TechnologySupported { get; }

        /// <summary>
        /// If the calculator is a short values, such as X attributes with a better, worse or the same verdict, or list of values.
        /// </summary>
        public abstract MetricDisplayValueType DisplayType { get; }
        #endregion Properties

        /// <summary>
        /// Technology suffix appended to display names, set by Update.
        /// </summary>
        protected string mTechForDescription = "";

        /// <summary>
        /// This explicity implemented call back allows any classes in this set of calculators to register themselves.
        /// </summary>
        public void Initialize()
        {
            // Passes this, which is the concrete derived calculator. The manager therefore
            // receives the overridden DisplayName, ComputeMetric and other members. The base class
            // registers nothing by itself before this runs.
            mCalculatorManager.RegisterCalculator(this);
        }

        /// <summary>
        /// Computes the metric. The base calculator class relies on an overriden version of this method in the derived class.
        /// </summary>
        /// <param name="componentId">The element of violation on which to execute the calculator.</param>
        /// <param name="metricManager">The metric manager object parameter, which is Xray when these calculators are executing.</param>
        /// <returns></returns>
        public abstract Metric ComputeMetric(ComponentIdentity componentId, IMetricManager metricManager);

        /// <summary>
        ///     Updates calculator information that needs to vary based off the technology which the user selected to view metrics for
        /// </summary>
        /// <param name="includeTechDescription">Whether the technology suffix is added to the display name.</param>
        public void Update(bool includeTechDescription)
        {
            // False clears the suffix and returns early, so TechnologySupported is not consulted.
            if (includeTechDescription == false)
            {
                mTechForDescription = "";
                return;
            }
            // Exact equality is tested against the whole flag value. A combined value such as
            // DotNet | Web matches neither branch, and whatever suffix was set before stays in
            // place.
            if (TechnologySupported == TechType.DotNet)
            {
                // A DotNet calculator whose DisplayName appends the suffix then reads "… for
                // .NET".
                mTechForDescription = " for .NET";
            }
            else if (TechnologySupported == TechType.Web)
            {
                // Web calculators such as the two average calculators then end their names with "
                // for webpages".
                mTechForDescription = " for webpages";
            }
        }
    }
}
