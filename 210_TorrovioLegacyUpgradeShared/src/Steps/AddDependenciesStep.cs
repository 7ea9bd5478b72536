/*
 * Rewrites the dependency list of every automation file in the project and swaps one try-host type
 * name for another. Run selects project files by the automation extension, loads each through the
 * persistence service and parses it as XML. It collects the parent ids of all instance-id nodes
 * whose parent is not the automation itself, replaces the dependencies node under the component
 * info node with a freshly built one, and saves the serialized text back. A failure in one file is
 * logged and the loop continues, but the step then reports Error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using RaltaRix;
using RaltaRix.Design;

using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Extensions;
using Torrovio.Core.Shared;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using IPersistenceService = Torrovio.Shared.IPersistenceService;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps;

[Service(typeof(IAddDependenciesStep), ServiceType.ManagedSelfCreated, SupportedContainers.None)]
public class AddDependenciesStep : BaseStep, IAddDependenciesStep
{
    private readonly IProjectHelper mProjectHelper;

    private readonly IPersistenceService mPersistenceService;

    private readonly IDesignComponentHelperService mDesignComponentHelperService;

    /// <summary>
    /// Matched as plain text in the serialized XML, so every occurrence is replaced, wherever in
    /// the document it appears.
    /// </summary>
    private const string LEGACY_TRY_HOST = "RaltaRix.Automation.Design.TryHost";
    private const string TORROVIO_TRY_HOST = "RaltaRix.Automation.TryHost";

    public AddDependenciesStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IDesignComponentHelperService designComponentHelperService, IConsoleLogger logger)
        : base(logger)
    {
        mProjectHelper = projectHelper;
        mPersistenceService = persistenceService;
        mDesignComponentHelperService = designComponentHelperService;
    }

    public override string Name
    {
        get
        {
            return "Add Dependencies";
        }
    }

    public override string RunDescription
    {
        get
        {
            return "Add dependencies to automations";
        }
    }

    public override string OptionsFlag
    {
        get
        {
            return "AddDependencies";
        }
    }

    public override StepResult Run()
    {
        // The extension comparison ignores case.
        var automationFiles = mProjectHelper.GetProjectFiles().Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase));

        var result = true;

        foreach (var automationFile in automationFiles)
        {
            try
            {
                this.LogDebug($"Started dependencies update for '{automationFile}'");

                var content = mPersistenceService.Load(automationFile);
                var xDocument = new XDocument().Parse(content);
                var rootNode = xDocument.Root;

                // The query is lazy and only runs when parentIds is enumerated below, still inside
                // the try, so a node without the value attribute fails only this file. Identities
                // built from the value "EMPTY" are excluded.
                var instanceIds = rootNode.Descendants().Where(e => e.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE).Select(e => new global::RaltaRix.Design.ComponentIdentity(e.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE).Value)).Except(new List<global::RaltaRix.Design.ComponentIdentity> { new global::RaltaRix.Design.ComponentIdentity("EMPTY") });

                var automationHeaderNodeId = mDesignComponentHelperService.GetFileComponentId(automationFile);

                // A null id ends the whole step with Error at once, bypassing the catch, so the
                // remaining files are not processed.
                if (automationHeaderNodeId == null)
                {
                    this.LogError("Unable to get automation id for '" + automationFile + "'");
                    return StepResult.Error;
                }

                // Parents that differ from the automation's own id are kept once each; for
                // example, parents A, A, B give the list A, B.
                var parentIds = instanceIds.Where(id => id.ParentId != automationHeaderNodeId).Select(id => id.ParentId).Distinct();

                // First throws when there is no component info node; the catch then marks this
                // file as failed.
                var componentInfoNode = rootNode.Descendants().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_INFO_NODE);

                var dependenciesNode = componentInfoNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DEPENDENCIES_NODE);

                // Dropping the old node rebuilds the list from scratch, so repeated runs don't
                // accumulate stale or duplicate entries.
                dependenciesNode?.Remove();

                dependenciesNode = new XElement(DesignCompXmlConsts.DEPENDENCIES_NODE);

                foreach (var parentId in parentIds)
                {
                    // Every generated dependency is marked as used and identified by the parent
                    // id's string form.
                    var depNode = new XElement(DesignCompXmlConsts.DEPENDENCY_NODE, new XAttribute(DesignCompXmlConsts.IS_USED_ATTRIBUTE, true), new XAttribute(DesignCompXmlConsts.ID_ATTRIBUTE, parentId.ToString()));

                    dependenciesNode.Add(depNode);
                }

                // The new node becomes the last child of the component info node, even when it has
                // no dependency children.
                componentInfoNode.Add(dependenciesNode);

                var updatedContent = xDocument.Serialize();

                if (updatedContent.Contains(LEGACY_TRY_HOST))
                {
                    updatedContent = updatedContent.Replace(LEGACY_TRY_HOST, TORROVIO_TRY_HOST);
                    LogInformation($"Updated try host for '{automationFile}'");
                }

                mPersistenceService.Save(automationFile, updatedContent);

                this.LogInformation($"Updated dependencies for '{automationFile}'");
            }
            catch (Exception)
            {
                // A failure does not stop the loop; it only turns the final result into Error
                // after every file has been tried.
                result = false;
                this.LogError($"Error while adding dependencies for '{automationFile}'.");
            }
        }

        if (!result)
        {
            return StepResult.Error;
        }

        return StepResult.Success;
    }
}
