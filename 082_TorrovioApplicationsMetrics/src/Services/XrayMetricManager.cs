/*
 * Computes Xray-based metrics for adapters and match controls, and resolves which Xray ghost list
 * files apply to a component. At startup it registers itself with the application metric manager,
 * which then calls AreMetricsSupported and ComputeMetrics during each run. ComputeMetrics picks
 * calculators from the calculator manager by component and tech type and runs each one in a fresh
 * MetricContainer, passing this instance as the metric manager. GetGhostListModels finds the Xray
 * content bridge through the adapter, picks one usable file per database, preferring a staging
 * copy over the gz one, and loads each file into a GhostListModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RaltaRix.Adapters.Xray;
using RaltaRix.Services;
using RaltaRix.Utils.Extensions;
using Torrovio.Applications.Metrics.Calculators;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Xray;
using IAdapter = RaltaRix.Adapters.IAdapter;
using IMatchControl = RaltaRix.Adapters.IMatchControl;
using RaltaRix.Design;

namespace Torrovio.Applications.Metrics.Services
{

	[Service(typeof(IXrayMetricManager), Type = ServiceType.Service, Containers = SupportedContainers.RaltaRix)]
	public class XrayMetricManager : IXrayMetricManager, IMetricManager, IStartupInitialization
	{
		protected IApplicationMetricManager mApplicationMetricManager;
		protected IComponentDictionaryService mComponentDictionaryService;
		protected IXrayFileResolverService mXrayFileResolverService;
		protected ICalculatorManager mCalculatorManager;
		protected IGhostListJsonUtilityService mGhostListJsonUtilityService;
		protected ILogger mLogger;
		protected TechType mTechTypeSupported = TechType.DotNet | TechType.Web;

		public XrayMetricManager(IApplicationMetricManager metricManager, IComponentDictionaryService componentDictionaryService, IXrayFileResolverService xrayFileResolverService, ICalculatorManager calculatorManager, IGhostListJsonUtilityService ghostListJsonUtilityService, ILogger logger)
		{
			mApplicationMetricManager = metricManager;
			mComponentDictionaryService = componentDictionaryService;
			mXrayFileResolverService = xrayFileResolverService;
			mCalculatorManager = calculatorManager;
			mGhostListJsonUtilityService = ghostListJsonUtilityService;
			mLogger = logger;
		}

		public ICollection<MetricContainer> ComputeMetrics(ComponentIdentity componentId, ComponentType componentType, TechType techType)
		{
			if (ComponentIdentity.IsNullOrEmpty(componentId)) throw new ArgumentNullException(nameof(componentId));
			ICollection<MetricContainer> metrics = new List<MetricContainer>();
			var validCalculators = mCalculatorManager.GetCalculatorsForTypes(componentType, techType);
			foreach (var calculator in validCalculators)
			{
				// The tech description is requested only when the request covers both DotNet and
				// Web and the calculator's ComponentType is exactly Adapter. A calculator whose
				// ComponentType combines several flags does not qualify.
				var specifyTechDescription = techType == (TechType.DotNet | TechType.Web) && calculator.ComponentType == ComponentType.Adapter;
				// A new container per calculator, computed once, means PreviousValue is always
				// null in the returned containers.
				var metricContainer = new MetricContainer(calculator, componentId, specifyTechDescription);
				mLogger.LogDebug(StudioLoggerConsts.XRAY, "Computing metric for " + calculator.DisplayName + ".");
				metricContainer.ComputeMetric(this);
				mLogger.LogDebug(StudioLoggerConsts.XRAY, "Finished computing metric for " + calculator.DisplayName + ".");

				var returnString = "null.";
				if (metricContainer.CurrentValue != null)
				{
					returnString = "a value.";
				}
				mLogger.LogDebug(StudioLoggerConsts.XRAY, calculator.DisplayName + " calculator returned " + returnString);
				metrics.Add(metricContainer);
			}
			return metrics;
		}

		public ICollection<GhostListModel> GetGhostListModels(ComponentIdentity componentId, TechType techTypes) 
		{
			if (ComponentIdentity.IsNullOrEmpty(componentId)) throw new ArgumentNullException(nameof(componentId));

			var comp = mComponentDictionaryService.Get(componentId);
            IProjectXrayContentBridgeService xrayService = null;
            var isRunning = false;
            // A component that is neither an adapter nor a control leaves the service null and
            // isRunning false, and both are passed on unchanged.
            if (comp is IAdapter adapter)
            {
                xrayService = adapter.Site.GetService<IProjectXrayContentBridgeService>(true);
                isRunning = adapter.IsRunning;
            }
            else if (comp is IMatchControl matchControl)
            {
                xrayService = matchControl.Adapter.Site.GetService<IProjectXrayContentBridgeService>(true);
                isRunning = matchControl.Adapter.IsRunning;
            }

			var ghostListModels = new List<GhostListModel>();

			try
			{
				foreach (var xrayFile in GetGhostListFiles(componentId, techTypes, isRunning, xrayService))
				{
					var model = new GhostListModel();
					model.XrayDbFileName = xrayFile;
					model.Ghosts = mGhostListJsonUtilityService.InitializeGhostList(xrayService, xrayFile);
					ghostListModels.Add(model);
				}
			}
			catch (System.IO.IOException e)
			{
				// An IOException on any file discards the models already built and returns an
				// empty list; other exceptions propagate.
				mLogger.LogError(StudioLoggerConsts.XRAY, e, "Could not create all GhostListModels.");
				return new List<GhostListModel>();
			}

			return ghostListModels;
		}

		public bool AreMetricsSupported(ComponentIdentity componentId)
		{
			if (ComponentIdentity.IsNullOrEmpty(componentId)) throw new ArgumentNullException(nameof(componentId));
			var comp = mComponentDictionaryService.Get(componentId);

			var xrayEnabled = false;
			// Adapters depend on their Xray vision setting, controls on being matched by Torrovio
			// ID, and any other component is unsupported.
			if (comp is IAdapter adapter)
			{
				xrayEnabled = adapter.EnableXrayVision;
			}
			else
			{
				//Ignore controls that are not matched and are unable to be identified.      
				var matchControl = comp as IMatchControl;
				if (matchControl != null)
				{
					xrayEnabled = matchControl.IsMatchedWithTorrovioID;
				}
			}
			return xrayEnabled;
		}

		public ICollection<IMetricCalculator> GetCalculators(ComponentType componentType, TechType techType)
		{
			ICollection<IMetricCalculator> validCalculators = new List<IMetricCalculator>();
			// TechType.None returns an empty list without consulting the calculator manager.
			if(techType != TechType.None) validCalculators = GetValidCalculators(componentType, techType);
			return validCalculators;
		}

		public IEnumerable<IMetricCalculator> GetCalculators()
		{
			return mCalculatorManager.GetCalculators();
		}
		private List<IMetricCalculator> GetValidCalculators(ComponentType componentType, TechType xrayType)
		{
			var validCalculators = mCalculatorManager.GetCalculatorsForTypes(componentType, xrayType).ToList();
			return validCalculators;
		}

		private List<string> GetGhostListFiles(ComponentIdentity componentId, TechType techTypes, bool isRunning, IProjectXrayContentBridgeService xrayContentBridgeService)
		{
			var ghostListFiles = new List<string>();

			// Any other combination, such as TechType.None, matches no case and yields no files.
			switch (techTypes)
			{
				case TechType.DotNet | TechType.Web:
					ghostListFiles.AddRange(mXrayFileResolverService.GetXrayFiles(componentId, isRunning));
					break;
				case TechType.DotNet:
					ghostListFiles.AddRange(mXrayFileResolverService.GetFilteredXrayFiles(componentId, isRunning, false));
					break;
				case TechType.Web:
					ghostListFiles.AddRange(mXrayFileResolverService.GetFilteredXrayFiles(componentId, isRunning, true));
					break;
			}

			// Only files ending in xrayDb.staging or xrayDb.gz are kept; everything else the
			// resolver returns is dropped.
			var stagingFiles = ghostListFiles.Where(file => file.EndsWith("xrayDb.staging"));
			var gzFiles = ghostListFiles.Where(file => file.EndsWith("xrayDb.gz"));

			var usableGhostListFiles = new List<string>();
			// The key is the file name after the last backslash, up to its first dot:
			// C:\data\abc.xrayDb.gz gives abc. Two files of the same kind with the same key make
			// ToDictionary throw ArgumentException.
			var stagingDictionary = stagingFiles.ToDictionary(x => x.Split('\\').Last().Split('.')[0], x => x);
			var gzDictionary = gzFiles.ToDictionary(x => x.Split('\\').Last().Split('.')[0], x => x);

			// When staging files exist, each gz key is replaced by the staging file that shares
			// it, so gz abc plus staging abc yields only the staging file. A staging file with no
			// gz partner is never returned. Without any staging files, all gz files are used as
			// they are.
			if (stagingFiles.Any())
			{
				foreach (var gzKey in gzDictionary.Keys)
				{
					if(stagingDictionary.ContainsKey(gzKey))
					{
						usableGhostListFiles.Add(stagingDictionary[gzKey]);
					}
					else
						usableGhostListFiles.Add(gzDictionary[gzKey]);						
				}
			}
			else
				usableGhostListFiles = gzFiles.ToList();

			return usableGhostListFiles;
		}

        /// <summary>
        /// Must run before the application manager's ComputeMetrics; otherwise this manager is not
        /// in its list and contributes no metrics.
        /// </summary>
        public void Initialize()
        {
            mApplicationMetricManager.RegisterManager(this);
        }
    }
}
