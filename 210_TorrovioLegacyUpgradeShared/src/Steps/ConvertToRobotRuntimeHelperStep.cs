/*
 * Rewrites automation design files so that calls to RuntimeLoader's ShowRobotInspector become
 * calls to IRobotRuntimeHelperService's ShowForm. Run visits each design component project file
 * with the automation extension, loads and parses it, and then applies two independent rewrites to
 * the same in-memory XDocument: one for connectable method definitions and one for connection
 * blocks. The file is saved only when at least one of these rewrites reports a change. A failure
 * in one file is logged and does not stop the remaining files, but it turns the overall result
 * into an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Convert usages of RuntimeLoader.ShowRobotInspector to IRobotRuntimeHelperService.ShowForm.
    /// </summary>
    [Service(typeof(IConvertToRobotRuntimeHelperStep), ServiceType.Singleton)]
    public class ConvertToRobotRuntimeHelperStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : BaseStep(logger), IConvertToRobotRuntimeHelperStep
    {
        private readonly IProjectHelper mProjectHelper = projectHelper;
        private readonly IPersistenceService mPersistenceService = persistenceService;

        public override string Name => "Convert RobotInspector to RobotRuntimeHelper.";

        public override string RunDescription => "Convert usages of RuntimeLoader.ShowRobotInspector to IRobotRuntimeHelperService.ShowForm.";

        public override string OptionsFlag => "UpdateRobotInspector";

        public override StepResult Run()
        {
            // Every project file is listed, so files of other types are filtered out inside the
            // loop instead of beforehand.
            var files = mProjectHelper.GetDesignComponentProjectFiles();
            bool noErrorFlag = true;
            foreach (var file in files)
            {
                try
                {
                    // The extension comparison ignores case, so an extension that differs from the
                    // constant only in letter case is still processed.
                    if (!Path.GetExtension(file).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    var xmlDoc = mPersistenceService.Load(file);
                    XDocument document = new XDocument().Parse(xmlDoc);
                    XElement xmlRootNode = document.Root;
                    // Both rewrites are stored in variables before they are combined, so both
                    // always run; writing them inline as 'a || b' would skip the connection
                    // rewrite whenever the method rewrite had already changed something.
                    bool actionUpdated = UpdateConnectableMethod(xmlRootNode);
                    bool connectionUpdated = UpdateConnectionBlock(xmlRootNode);
                    // Unchanged files are never re-serialized or saved. For example, a file with
                    // one matching method and no matching connection gives true and false, and it
                    // is still saved.
                    if (actionUpdated || connectionUpdated)
                    {
                        var modifiedXmlDoc = document.Serialize();
                        mPersistenceService.Save(file, modifiedXmlDoc);
                        this.LogInformation<ConvertToRobotRuntimeHelperStep>("Completed Converting RobotInspector to RobotRuntimeHelper for '" + file + "'.");
                    }
                }
                catch (Exception e)
                {
                    // The loop carries on after an exception, so files processed earlier stay
                    // saved even when the step returns Error.
                    noErrorFlag = false;
                    this.LogError<ConvertToRobotRuntimeHelperStep>(e, "Error while converting RobotInspector to RobotRuntimeHelper for '" + file + "'.");
                }
            }
            return noErrorFlag ? StepResult.Success : StepResult.Error;
        }
        /// <summary>
        /// This method finds every connectable method element, at any depth, that refers to
        /// RuntimeLoader by component name or by instance type and whose display name is
        /// ShowRobotInspector. It rewrites that element's value attributes to point at the helper
        /// service's ShowForm. It returns true if any element was rewritten.
        /// </summary>
        private bool UpdateConnectableMethod(XContainer rootNode)
        {
            bool actionUpdated = false;
            IEnumerable<XElement> elements = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD);
            foreach (var element in elements)
            {
                // FirstOrDefault takes the first match in document order among all nested
                // descendants, not only among direct children.
                var componentSub = element.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                string? componentName = componentSub?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                var instanceSub = element.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                string? instanceType = instanceSub?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                if (componentName == "RaltaRix.Runtime.RuntimeLoader" || instanceType == "RaltaRix.Runtime.RuntimeLoader")
                {
                    var displaySub = element.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                    string? displayName = displaySub?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    if (displayName == "ShowRobotInspector")
                    {
                        // Missing component, instance, member-details or member-name nodes are
                        // skipped without error because of the null-conditional calls.
                        componentSub?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "RobotRuntimeHelper");
                        instanceSub?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "Torrovio.RobotRuntimeHelper.Services.IRobotRuntimeHelperService");
                        // displaySub cannot be null here, because a non-null displayName could
                        // only have been read from it.
                        displaySub!.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "ShowForm");
                        var memberDetailsSub = element.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
                        memberDetailsSub?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, ".ShowForm() Method");
                        var nameNodeSub = element.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_NAME_NODE);
                        nameNodeSub?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "ShowForm");
                        var idAttribute = element.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE);
                        // A missing id attribute is left as it is; otherwise every occurrence of
                        // the deprecated token in the id is replaced.
                        if (idAttribute?.Value != null)
                        {
                            idAttribute.Value = idAttribute.Value.Replace(DesignCompXmlConsts.DEPRECATED_NODE, DesignCompXmlConsts.CONNECTABLE_METHOD_NODE);
                        }

                        // Only attribute values change inside the loop, so the lazy Descendants
                        // query is not disturbed by added or removed elements.
                        actionUpdated = true;
                    }
                }
            }
            return actionUpdated;
        }

        /// <summary>
        /// This method applies the same conversion to connection elements. A connection matches
        /// only when its instance name is RuntimeLoader, and that instance name is set to the short
        /// interface name rather than the full type name.
        /// </summary>
        private bool UpdateConnectionBlock(XContainer rootNode)
        {
            bool connectionUpdated = false;
            IEnumerable<XElement> elements = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTION_NODE);
            foreach (var element in elements)
            {
                var componentSub = element.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_NAME_NODE);
                string? instanceName = componentSub?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                if (instanceName == "RaltaRix.Runtime.RuntimeLoader")
                {
                    var displaySub = element.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                    string? displayName = displaySub?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    if (displayName == "ShowRobotInspector")
                    {
                        componentSub?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "IRobotRuntimeHelperService");
                        displaySub!.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "ShowForm");
                        var connectableNameSub = element.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_ID_NODE);
                        string? connectableName = connectableNameSub?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                        // When the connectable id does not contain the deprecated token, Replace
                        // returns the same text and the value is written back unchanged.
                        if (connectableName != null)
                        {
                            var newConnectableName = connectableName.Replace(DesignCompXmlConsts.DEPRECATED_NODE, DesignCompXmlConsts.CONNECTABLE_METHOD_NODE);
                            connectableNameSub!.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, newConnectableName);
                        }
                        // The flag is set even if the connectable id was absent, because the
                        // instance and display names were already rewritten.
                        connectionUpdated = true;
                    }
                }
            }
            return connectionUpdated;
        }
    }
}
