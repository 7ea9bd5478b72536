/*
 * Upgrades design component files by applying every embedded XSLT transformation whose version is
 * newer than the Version attribute on the file's root. Initialize loads the step's own assembly,
 * and Run depends on it. Run gathers the .xslt resources into a sorted list and turns them into
 * TransformationData entries. For each file it then applies the qualifying transformations in list
 * order, saves the result and stamps the legacy transformation version. The step is also its own
 * IProjectUpgradeLogger, using per-file flags so that the start and completion lines appear only
 * for files that logged messages.
 */
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Tools.Services;
using Torrovio.Core.Extensions;
using Torrovio.Core.AssemblyServices;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.Shared;
using Torrovio.Core.ComponentServices;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Step classes encapsulate individual steps for legacy design component project upgrade from 4x to 5x. 
    /// StepRunger will create these classes and run
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(ITransformStep), ServiceType.Transient, SupportedContainers.All)]
    public class TransformStep : BaseStep, ITransformStep, IProjectUpgradeLogger
    {
        private readonly IProjectHelper mProjectHelper;
        private readonly IAssemblyLoaderService mAssemblyLoaderService;
        private readonly IXslTransformationService mXslTransformationService;
        private readonly IDesignComponentHelperService mDesignComponentHelperService;
        private readonly IPersistenceService mPersistenceService;
        /// <summary>
        /// Filled by LoadTransformations during Run, in the key order of the sorted resource list;
        /// that order is also the order in which transformations are applied.
        /// </summary>
        private readonly List<TransformationData> mTransformations = new List<TransformationData>(10);
        private IAssembly mTransformAssembly;
        private string mProjectFile = string.Empty;
        /// <summary>
        /// Per-file flags reset at the top of each iteration. mIsMsgWritten makes the debug start
        /// line appear once per file, and mIsDefaultMsg lets UpgradeProcessCompleted log only when
        /// LogMessage ran for that file.
        /// </summary>
        private bool mIsDefaultMsg = false, mIsMsgWritten = false;

        public TransformStep(IProjectHelper projectHelper, IConsoleLogger logger,
            IAssemblyLoaderService assemblyLoaderService,
            IXslTransformationService xslTransformationService, IPersistenceService persistenceService, IDesignComponentHelperService designComponentHelperService)
            : base(logger)
        {
            mProjectHelper = projectHelper;
            mXslTransformationService = xslTransformationService;
            mAssemblyLoaderService = assemblyLoaderService;
            mPersistenceService = persistenceService;
            mDesignComponentHelperService = designComponentHelperService;
        }

        /// <summary>
        /// Name of the step
        /// </summary>
        public override string Name => "Transformation step.";

        /// <summary>
        /// Description of the current from in Reporting
        /// </summary>
        public override string RunDescription => "Transformation step for design documents.";

        /// <summary>
        /// Flag used to filter out the steps
        /// </summary>
        public override string OptionsFlag => "Transform";

        /// <summary>
        /// Initializes the transformation step
        /// </summary>
        /// <param name="options">Options flags passed to the project by using command line.</param>
        public override void Initialize(UpgradeOptions options)
        {
            base.Initialize(options);
            // Loads the assembly that contains this class, because the .xslt transformations are
            // embedded there as resources; LoadResources reads from it.
            mTransformAssembly = mAssemblyLoaderService.LoadByName(GetType().Assembly.GetName().Name);
        }

        /// <summary>
        ///Transforms for all the files in the project.
        /// </summary>
        public override StepResult Run()
        {
            var files = mProjectHelper.GetDesignComponentProjectFiles();
            // Read once before the loop, so every file that is saved gets stamped with this same
            // version.
            var legacyDesComponentVersion = mXslTransformationService.GetLegacyTransformationVersion();
            bool isSuccess = true;
            // Keys are full resource names ordered by TransformationResourceComparer, and values
            // are the version strings taken from those names. Both loads run outside the per-file
            // try, so a resource name that is not a valid version throws out of Run.
            var resources = new SortedList(new TransformationResourceComparer(), 20);
            LoadResources(resources);
            LoadTransformations(resources);
            foreach (var file in files)
            {
                try
                {
                    mIsMsgWritten = false;
                    mIsDefaultMsg = false;

                    mProjectFile = file;
                    var content = mPersistenceService.Load(file);
                    var fileDocument = new XDocument().Parse(content);
                    //Get Version of the file.
                    var designCompVersion = GetVersion(fileDocument.Root);
                    // Files whose root has no Version attribute are skipped; continue also
                    // bypasses the completion message and leaves isSuccess unchanged.
                    if (string.IsNullOrWhiteSpace(designCompVersion)) {
                        continue;
                    }
                    // Version.Parse throws on text such as '4.x', and the outer catch then marks
                    // only this file as failed.
                    System.Version desVersion = System.Version.Parse(designCompVersion);
                    // The file is parsed a second time into an XmlDocument for the XSLT service;
                    // each transformation's output replaces it and becomes the input to the next
                    // one.
                    var document = new XmlDocument();
                    document.LoadXml(content);
                    LogMessage($"Processing Transformation for '{file}' having version {desVersion}.");
                    // For a file at 4.2 with transformations 4.1, 4.3 and 5.0 loaded, 4.3 and 5.0
                    // run in list order and 4.1 is skipped.
                    foreach (var transformation in mTransformations.Where(data => this.ShouldTransform(data, desVersion)))
                    {
                        try
                        {
                            LogMessage($"Applying xslt transformation '{transformation.Version}'.");
                            document = mXslTransformationService.ApplyTransformation(document, transformation);
                        }
                        catch (System.Exception ex)
                        {
                            this.LogWarning($"Error applying transformation for {transformation.Version}. {ex.Message}.");
                            // Rethrowing stops the remaining transformations for this file, so the
                            // file is not saved and its version is not updated.
                            throw;
                        }
                    }

                    // The file is rewritten and its version updated only when the transformed
                    // document has content.
                    if (!string.IsNullOrEmpty(document.InnerXml))
                    {
                        mPersistenceService.Save(file, document.InnerXml);
                        //Update Design Component version
                        mDesignComponentHelperService.UpdateDesignComponentVersion(file, legacyDesComponentVersion);
                    }
                }
                catch (System.Exception ex)
                {
                    isSuccess = false;
                    this.LogError(ex, $"Error in Xsl transformation step for '{file}'.");
                }
                // Reached after both success and a caught failure, but it logs only if LogMessage
                // was called for this file.
                UpgradeProcessCompleted($"Completed Xsl transformation for '{file}'");
            }
            //Return result as success only if all the files were processed.
            return isSuccess ? StepResult.Success : StepResult.Error;
        }

        /// <summary>
        /// The comparison is strictly greater, so a transformation whose version equals the file's
        /// version is not applied.
        /// </summary>
        private bool ShouldTransform(TransformationData transformData, System.Version version)
        {
            return transformData.Version > version;
        }

        private string GetVersion(XElement rootNode)
        {
            var attribute = rootNode?.Attribute("Version");
            return attribute?.Value;
        }

        private void LoadResources(IDictionary resources)
        {
            var resourceNames = mTransformAssembly.GetResourceNames();
            foreach (var resourceName in resourceNames)
            {
                if (resourceName.StartsWith("Torrovio.LegacyUpgrade.Shared.Transformations.", System.StringComparison.OrdinalIgnoreCase) && resourceName.EndsWith(".xslt", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Removes TRANSFORMATION_PREFIX from the front and then the .xslt extension,
                    // so the remaining text must be a version. With a prefix as long as the one
                    // filtered above, 'Torrovio.LegacyUpgrade.Shared.Transformations.4.5.0.xslt'
                    // yields '4.5.0'.
                    var tempResourceName = resourceName.Substring(DesignCompXmlConsts.TRANSFORMATION_PREFIX.Length, resourceName.Length - DesignCompXmlConsts.TRANSFORMATION_PREFIX.Length);
                    string sDesignCompVersion = Path.GetFileNameWithoutExtension(tempResourceName);
                    resources[resourceName] = sDesignCompVersion;
                }
            }
        }
        private void LoadTransformations(IDictionary resources)
        {
            foreach (string key in resources.Keys)
            {
                string designCompVersion = resources[key] as string;
                if (designCompVersion != null)
                {
                    System.Version version = new System.Version(designCompVersion);
                    var transformData = new TransformationData(key, designCompVersion, version, mTransformAssembly);
                    mTransformations.Add(transformData);
                }
            }
        }

        /// <summary>
        /// Implementing the IProjectUpgradeLogger.LogMessage.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        public void LogMessage(string message)
        {
            // Any message marks the file as having output, and the debug start line naming
            // mProjectFile is written before the first message only.
            mIsDefaultMsg = true;
            if (!mIsMsgWritten)
            {
                this.LogDebug($"Started xsl transformation for '{mProjectFile}'");
                mIsMsgWritten = true;
            }
            this.LogInformation(message);
        }

        /// <summary>
        /// Implementing the IProjectUpgradeLogger.UpgradeProcessCompleted.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        public void UpgradeProcessCompleted(string message)
        {
            if (mIsDefaultMsg)
            {
                this.LogInformation(message);
            }
        }
    }
}
