/*
 * Builds a list metric that names the X-ray files belonging to an adapter component. ComputeMetric
 * checks its arguments, needs an IXrayMetricManager to fetch ghost list models for DotNet and Web,
 * and continues only for adapter components. ComputeMetricInternal then looks the adapter up in
 * the component dictionary and uses IsUWA to choose a path. The web path lists document controls
 * from the adapter's container that have a matching ghost list. The non-web path walks the
 * comma-separated XrayMasterNames and opens each master file through the X-ray master service.
 * Both paths put the folder of the first match into InnerListTitle and return distinct names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using RaltaRix.Adapters;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Services;
using Torrovio.Applications.Metrics.Models;
using Torrovio.Applications.Metrics.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Xray;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Applications.Metrics.Calculators.Xray
{
    /// <summary>
    /// Registered as the IXrayFileListCalculator service for the design-time container.
    /// </summary>
    [Service(typeof(IXrayFileListCalculator), SupportedContainers = SupportedContainers.DesignTime)]
    public class XrayFileListCalculator : BaseXrayCalculator, IXrayFileListCalculator
    {
        /// <summary>
        /// Set once in the constructor and used by ComputeMetricInternal to turn the component
        /// identity into the adapter object.
        /// </summary>
        private IComponentDictionaryService mComponentDictionaryService;
        /// <summary>
        /// Opens each X-ray master file named on a non-web adapter.
        /// </summary>
        private IXrayMasterService mXrayMasterService;
        public override string DisplayName => "X-ray Vision files";

        public override string DetailedDescription =>
            "Where to find the X-ray files associated with this application.";

        /// <summary>
        /// Position among calculators; the technique details calculator uses 4 and the technique
        /// used calculator uses 6.
        /// </summary>
        public override int SortIndex => 5;
        /// <summary>
        /// Matches the adapter-only check in ComputeMetric.
        /// </summary>
        public override ComponentType ComponentType => ComponentType.Adapter;
        public override TechType TechnologySupported => TechType.DotNet | TechType.Web;
        /// <summary>
        /// Both paths set Value to a List&lt;string&gt;, which this display type expects.
        /// </summary>
        public override MetricDisplayValueType DisplayType => MetricDisplayValueType.List;

        public XrayFileListCalculator(IComponentInfoService componentInfoService, ICalculatorManager calculatorManager, IComponentDictionaryService componentDictionaryService, IXrayMasterService xrayMasterService, ILogger logger) : base(componentInfoService, calculatorManager, logger)
        {
            mComponentDictionaryService = componentDictionaryService;
            mXrayMasterService = xrayMasterService;
        }

        /// <inheritdoc />
        public override Metric ComputeMetric(ComponentIdentity componentId,
            IMetricManager metricManager)
        {
            // validate arguments
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                // An empty identity also throws ArgumentNullException, not only a null one.
                throw new ArgumentNullException(nameof(componentId));
            }

            if (metricManager == null)
            {
                throw new ArgumentNullException(nameof(metricManager));
            }

            // Any other manager type gets a logged warning and a null metric instead of an
            // exception.
            if (metricManager is IXrayMetricManager xrayMetricManager)
            {
                // The ghost list models are fetched before the adapter check, so this call also
                // runs for controls that are then rejected.
                var ghostListModels = xrayMetricManager.GetGhostListModels(componentId, TechType.DotNet | TechType.Web);
                if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
                {
                    return ComputeMetricInternal(componentId, ghostListModels);
                }

                // Controls fall through to here and the method returns null.
                mLogger.LogWarning<XrayFileListCalculator>(StudioLoggerConsts.XRAY, "Can only be calculated at the Adapter level, not on an individual Control");
            }
            else
            {
                mLogger.LogWarning<XrayFileListCalculator>(StudioLoggerConsts.XRAY, "MetricManager argument must be an XrayMetricManager");
            }

            return null;
        }

        /// <summary>
        /// Returns null when the dictionary entry is not an IAdapter.
        /// </summary>
        private Metric ComputeMetricInternal(ComponentIdentity componentId, ICollection<GhostListModel> ghostListModels)
        {
            Metric metric = null;

            var component = mComponentDictionaryService.Get(componentId);
            if (component is IAdapter adapter)
            {
                if (adapter is IAdapter)
                {
                    // IsUWA adapters get the document-based web listing; all others go through
                    // their X-ray master names.
                    if (adapter.IsUWA)
                    {
                        metric = CalculateMetricWeb(adapter, ghostListModels);
                    }
                    else
                    {
                        metric = CalculateMetricNonWeb(adapter, ghostListModels);
                    }

                    if (metric != null)
                    {
                        // The list describes the adapter as a whole, so the value including
                        // children is the same list.
                        metric.ValueIncludingChildren = metric.Value;
                    }
                }
            }

            return metric;
        }

        private Metric CalculateMetricWeb(IAdapter adapter, ICollection<GhostListModel> ghostListModels)
        {
            Metric metric = new Metric
            {
                DisplayType = this.DisplayType
            };

            List<string> documentNames = new List<string>();
            List<IMatchControl> docs = new List<IMatchControl>();

            // Default title with no folder; it stays this way when there are no documents or no
            // ghost list models.
            metric.InnerListTitle = "All files can be found at:";

            //get the documents under the adapter
            docs = this.GetDocumentsUnderAdapter(adapter);

            //there are documents to link it to
            if (docs.Count > 0 && ghostListModels.Count > 0)
            {
                // The folder is appended right after the colon with no space, for example a ghost
                // file "X\abc.db" gives a title ending ":X".
                metric.InnerListTitle = "All files can be found at:" + Path.GetDirectoryName(ghostListModels.First().XrayDbFileName);
            }

            documentNames.AddRange(this.GetDocumentNames(docs, ghostListModels));


            //if there are no xray files, then put a <none> in
            if (documentNames.Count == 0)
            {
                // Placeholder so the web list is never empty.
                documentNames.Add("<none>");
            }

            // Distinct removes repeats when several documents produce the same name and file.
            metric.Value = documentNames.Distinct().ToList();
            return metric;
        }

        private Metric CalculateMetricNonWeb(IAdapter adapter, ICollection<GhostListModel> ghostListModels)
        {
            Metric metric = new Metric { DisplayType = this.DisplayType };
            var documentNames = new List<string>();

            metric.InnerListTitle = "All files can be found at:";

            if (adapter.XrayMasterNames == null)
            {
                mLogger.LogWarning<XrayFileListCalculator>(StudioLoggerConsts.XRAY, "No xray master names associated with adapter.");
                documentNames.Add("<none>");
                metric.Value = documentNames;
                return metric;
            }

            //get the list of xray master files (storage info) for this adapter
            var bridgeService = adapter.Site.GetService<IProjectXrayContentBridgeService>(true);

            // For example "g1.m,g2.m" gives the entries "g1.m" and "g2.m", and the guid for the
            // first is "g1".
            string[] xrayMasterNameArray = adapter.XrayMasterNames.Split(',');
            foreach (var xrayMasterName in xrayMasterNameArray)
            {
                // Entries containing "WebPage" are listed through the document controls, as in the
                // web path.
                if (!xrayMasterName.Contains("WebPage"))
                {
                    // The text before the first dot is used as the guid and matched against the
                    // ghost list file names.
                    string guid = xrayMasterName.Split('.')[0];

                    //find the ghostList file
                    GhostListModel ghostList =
                        ghostListModels
                            .Where(x => x.XrayDbFileName.Contains(guid))
                            .FirstOrDefault();

                    // An entry with no matching ghost list is skipped and adds nothing to the
                    // list.
                    if (ghostList == null)
                    {
                        continue;
                    }

                    // Looks in the ghost list's folder for the first file whose path contains the
                    // full master name; this gives null when no file matches, and that value goes
                    // to Open unchanged.
                    string xrayMasterNameFile = Directory.GetFiles(Path.GetDirectoryName(ghostList.XrayDbFileName))
                        .FirstOrDefault(p => p.Contains(xrayMasterName));

                    XrayMaster xm = mXrayMasterService.Open(bridgeService, xrayMasterNameFile, false);

                    if (xm == null)
                    {
                        mLogger.LogWarning<XrayFileListCalculator>(StudioLoggerConsts.XRAY,
                            $"Failed to open xray master file: \"{xrayMasterNameFile}\".");
                        // Each master that fails to open adds an "<error>" entry, which Distinct
                        // later merges into one.
                        documentNames.Add("<error>");
                        continue;
                    }

                    // The title takes a folder only while the list is still empty, so after an
                    // "<error>" or document names it keeps its earlier text.
                    if (documentNames.Count == 0)
                    {
                        metric.InnerListTitle = "All files can be found at:" +
                                                Path.GetDirectoryName(ghostList.XrayDbFileName);
                    }


                    var xmFileName = xm.FileName;
                    // For example a master whose FileName is "dir\Main.xm", found under guid "g1",
                    // is listed as "Main (g1)".
                    documentNames.Add(Path.GetFileNameWithoutExtension(xmFileName) + " (" + guid + ")");
                }
                else
                {
                    // Each "WebPage" entry rebuilds the same document list, and the final Distinct
                    // drops the repeats.
                    List<IMatchControl> docs = this.GetDocumentsUnderAdapter(adapter);
                    var names = this.GetDocumentNames(docs, ghostListModels);

                    documentNames.AddRange(names);
                }
            }

            metric.Value = documentNames.Distinct().ToList();
            return metric;
        }

        /// <summary>
        /// Gets the documents under the adapter: doesn't matter where on the ghost tree
        /// </summary>
        private List<IMatchControl> GetDocumentsUnderAdapter(IAdapter adapter)
        {
            // Scans every component in the adapter's site container, wherever it sits, and keeps
            // match controls whose TargetType text contains "Document".
            List<IMatchControl> retVal = new List<IMatchControl>();

            foreach (IComponent control in adapter.Site.Container.Components)
            {
                if (control is IMatchControl matchControl)
                {
                    if (matchControl.TargetType.ToString().Contains("Document"))
                    {
                        retVal.Add(matchControl);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Pairs each document with the first ghost list model whose file name contains its
        /// XrayGuid; documents with no guid or no match are left out.
        /// </summary>
        private List<string> GetDocumentNames(List<IMatchControl> documents, ICollection<GhostListModel> ghostListModels)
        {
            string name = "";
            List<string> retVal = new List<string>();
            foreach (var document in documents)
            {
                var ghostList = ghostListModels
                    .FirstOrDefault(x => document.XrayGuid != null && x.XrayDbFileName.Contains(document.XrayGuid));
                if (ghostList == null)
                {
                    continue;
                }
                // The cast requires each document to also implement IControl, otherwise it throws
                // InvalidCastException.
                name = ((IControl)document).Name;
                // Two extensions are removed, for example "dir\abc.ghost.db" becomes "abc", giving
                // "Doc1 (abc)".
                retVal.Add(name + " (" + Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(ghostList.XrayDbFileName)) + ")");
            }

            return retVal;
        }
    }
}
