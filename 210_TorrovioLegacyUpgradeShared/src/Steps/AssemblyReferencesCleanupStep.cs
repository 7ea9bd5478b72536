/*
 * Normalizes the assembly reference lists of all design component project files. Run fetches a
 * name-to-value map of common GAC assemblies and the assembly names of the legacy solution's
 * projects once. For each file it parses the XML and takes the assembly nodes under the first
 * assembly reference node, removing duplicates and sorting them by name. GAC entries get their
 * first attribute rewritten from the map, entries that name legacy project assemblies are dropped,
 * and the rebuilt list is saved. Files without the node or without assembly nodes are skipped
 * unchanged; an error in one file is logged, the loop continues, and the step ends with Error.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps;

[Service(typeof(IAssemblyReferencesCleanupStep), ServiceType.ManagedSelfCreated, SupportedContainers.None)]
public class AssemblyReferencesCleanupStep : BaseStep, IAssemblyReferencesCleanupStep
{
    private readonly IPersistenceService mPersistenceService;
    private readonly IProjectHelper mProjectHelper;
    private readonly IUpgradeHelper mUpgradeHelper;
    private readonly ILegacySolutionParser mLegacySolutionParser;

    /// <summary>
    /// Initializes a new instance of the AssemblyReferencesCleanupStep class.
    /// </summary>
    /// <param name="persistenceService">Persistence service</param>
    /// <param name="logger">Logger</param>
    /// <param name="projectHelper">Project helper service</param>
    /// <param name="upgradeHelper">Upgrade helper service</param>
    /// <param name="legacySolutionParser">Legacy solution parser</param>
    public AssemblyReferencesCleanupStep(IPersistenceService persistenceService, IConsoleLogger logger, IProjectHelper projectHelper, IUpgradeHelper upgradeHelper, ILegacySolutionParser legacySolutionParser)
        : base(logger)
    {
        mPersistenceService = persistenceService;
        mProjectHelper = projectHelper;
        mUpgradeHelper = upgradeHelper;
        mLegacySolutionParser = legacySolutionParser;
    }

    public override string Name => "AssemblyReferences Cleanup";

    public override string RunDescription => "Clean up all DesignComponent files AssemblyReferences values.";

    public override string OptionsFlag => "AssemblyReferencesCleanup";

    public override StepResult Run()
    {
        var result = true;

        // Both lookups are done once before the loop and shared by every file.
        var gacAssemblies = mUpgradeHelper.GetCommonGacAssemblies();
        var legacyAssemblies = mLegacySolutionParser.GetLegacyProjectAssemblyNames(SolutionFile);

        var designComponentFiles = mProjectHelper.GetDesignComponentProjectFiles();

        foreach (string designComponentFile in designComponentFiles)
        {
            try
            {
                var project = mPersistenceService.Load(designComponentFile);
                var document = new XDocument().Parse(project);
                // Only the first assembly reference node in the document is processed.
                var assemblyRefNode = document.Root.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_REF_NODE);
                if (assemblyRefNode == null)
                {
                    this.LogInformation($"File doesn't have {DesignCompXmlConsts.ASSEMBLY_REF_NODE} node: '{designComponentFile}'");
                    continue;
                }

                // The assembly name is always read from the node's first attribute, so attribute
                // order matters. Grouping keeps the first node of each name, and sorting fixes the
                // order written back; nodes B, A, A, C become A, B, C.
                var assemblyNodes = assemblyRefNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_NODE)
                    /*workaround for .net 6 legacy projects that double reference*/.GroupBy(n => n.FirstAttribute.Value).Select(n => n.First()).OrderBy(n => n.FirstAttribute.Value).ToArray();
                if (assemblyNodes.Length == 0)
                {
                    this.LogInformation($"File doesn't have {DesignCompXmlConsts.ASSEMBLY_NODE} nodes: '{designComponentFile}'");
                    continue;
                }

                for (int i = 0; i < assemblyNodes.Length; i++)
                {
                    var assemblyName = assemblyNodes[i].FirstAttribute.Value;
                    // The GAC map is checked before the legacy list, so a name present in both is
                    // kept and rewritten rather than dropped.
                    if (gacAssemblies.ContainsKey(assemblyName))
                    {
                        assemblyNodes[i].FirstAttribute.Value = gacAssemblies[assemblyName];
                    }
                    else if (legacyAssemblies.Contains(assemblyName))
                    {
                        // Nulling the slot marks the node for removal without shifting the indices
                        // the loop still uses.
                        assemblyNodes[i] = null;
                    }
                }

                // Every child is removed, including any non-assembly content, and only the kept
                // nodes are added back in sorted order. Example: with A in the GAC map and C a
                // legacy project name, nodes B, A, A, C end up as A (rewritten) and B.
                assemblyRefNode.RemoveNodes();

                var convertedArray = assemblyNodes.Where(node => node != null).Cast<object>().ToArray();

                assemblyRefNode.Add(convertedArray);
                var updatedProject = document.Serialize();
                mPersistenceService.Save(designComponentFile, updatedProject);
            }
            catch (Exception ex)
            {
                this.LogError(ex, $"Error while cleaning up AssemblyReferences values for file '{designComponentFile}'");
                // Only this file is counted as failed; the remaining files are still processed.
                result = false;
            }
        }

        if (!result)
        {
            return StepResult.Error;
        }

        return StepResult.Success;
    }
}
