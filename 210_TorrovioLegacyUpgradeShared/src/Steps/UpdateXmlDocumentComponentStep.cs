/*
 * Upgrade step that loads every design-component project file, parses it as XML, and in automation
 * files renames the ids of ConnectableProperties and ConnectableMethod blocks that point at the
 * XML document component, then serializes and saves each parsed file. Run drives the per-file
 * loop, while DeprecatedThisPropertiesBlock and UpdateConnectableMethod edit the parsed tree in
 * place and report each change through LogMessage. mProjectFile, mIsDefaultMsg and mIsMsgWritten
 * are instance state shared across all files, and the two flags are never reset during a run. An
 * exception in one file is logged, the loop moves on, and the step returns Error at the end.
 */
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.LegacyUpgrade.Shared.Steps;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using static Torrovio.Core.Extensions.XDocumentExtensions;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    [Service(typeof(IUpdateXmlDocumentComponentStep))]
    public class UpdateXmlDocumentComponentStep : BaseStep, IUpdateXmlDocumentComponentStep
    {
        /// <summary>
        /// Each name is matched case-insensitively as a substring of the MemberDetails value, so a
        /// value such as "validationerrors" matches both "Valid" and "ValidationErrors".
        /// </summary>
        private readonly List<string> mDeprecatedProperties = ["SchemaProvider", "Valid", "ValidationErrors", "XmlSchemaProviderType"];
        /// <summary>
        /// Holds the file currently being processed so that LogMessage can name it in its one-time
        /// header.
        /// </summary>
        string mProjectFile = string.Empty;
        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;
        private bool mIsDefaultMsg = false;
        private bool mIsMsgWritten = false;
        public override string Name => "Update XmlDocumentComponent.";

        public override string RunDescription => "Update Xml document components related values.";

        public override string OptionsFlag => "UpdateXmlDocumentComponents";

        public UpdateXmlDocumentComponentStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger)
            : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        public override StepResult Run()
        {
            // Ordering by a boolean descending puts files that end with the globals extension
            // (true) before all others. Because the sort is stable, the remaining files keep the
            // order the helper returned them in.
            var designComponentProjectFiles = mProjectHelper.GetDesignComponentProjectFiles().OrderByDescending(f => f.EndsWith(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION));
            bool result = true;
            foreach (var projectFile in designComponentProjectFiles)
            {
                try
                {
                    // This is set before any edit so that log messages raised further down refer
                    // to this file.
                    mProjectFile = projectFile;
                    var xmlContent = mPersistenceService.Load(projectFile);
                    var xDocument = new XDocument().Parse(xmlContent, false);
                    var rootElement = xDocument.Root;
                    // Only automation files are edited. Every other file is still parsed,
                    // re-serialized and saved unchanged.
                    if (Path.GetExtension(projectFile).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        List<string> connectableProperties = [];
                        List<string> connectableMethodCollection = [];
                        DeprecatedThisPropertiesBlock(rootElement, connectableProperties);
                        UpdateConnectableMethod(rootElement, connectableMethodCollection);
                    }
                    // The save happens whether or not any block was changed.
                    var updatedContent = xDocument.Serialize();
                    mPersistenceService.Save(projectFile, updatedContent);

                }
                catch (Exception ex)
                {
                    // A failure only clears the overall result. The loop continues, so the
                    // remaining files are still upgraded.
                    result = false;
                    this.LogError(ex, $"Error while updating Xml document component properties and methods for '{projectFile}'.");
                }
                // This runs after both success and failure. It prints only if some change has been
                // logged at any point earlier in the run.
                UpgradeProcessCompleted($"Completed updating xml document compoments for '{projectFile}'");

            }

            if (!result)
            {
                return StepResult.Error;
            }
            return StepResult.Success;
        }

        /// <summary>
        /// Logs a change. On its very first call it also writes a header naming mProjectFile.
        /// Because mIsMsgWritten stays true afterwards, later files get no header.
        /// </summary>
        public void LogMessage(string message)
        {
            // Once set, this flag makes UpgradeProcessCompleted print its message for this file
            // and for every later file.
            mIsDefaultMsg = true;
            if (!mIsMsgWritten)
            {
                this.LogInformation($"Started Updating Xml document component for '{mProjectFile}'");
                mIsMsgWritten = true;
            }
            this.LogInformation(message);
        }

        public void UpgradeProcessCompleted(string message)
        {
            if (mIsDefaultMsg)
            {
                this.LogInformation(message);

            }
        }
        /// <summary>
        /// This method updates the deprecated properties block from the Xml document component.
        /// </summary>
        /// <param name="rootNode">The root node</param>
        /// <param name="connectablePropertiesCollection">The connectable properties collection.</param>
        private void DeprecatedThisPropertiesBlock(XElement rootNode, List<string> connectablePropertiesCollection)
        {
            // Matching is on the local name, so these blocks are found whatever XML namespace they
            // are in.
            var blocks = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES);
            foreach (var propertyItem in blocks)
            {
                var instanceType = propertyItem.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var instanceValue = instanceType?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                var memberDetails = propertyItem.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
                var memberDetailsValue = memberDetails?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                // The InstanceType test is a case-sensitive substring match, while the
                // deprecated-name test is case-insensitive. For example, MemberDetails
                // "schemaprovider" on an XML document component instance qualifies.
                if (!string.IsNullOrWhiteSpace(instanceValue)
                    && !string.IsNullOrWhiteSpace(memberDetailsValue)
                    && instanceValue.Contains(DesignCompXmlConsts.XML_DOCUMENT_COMPONENT)
                    && mDeprecatedProperties.Any(item => memberDetailsValue.IndexOf(item, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    var connectablePropertiesId = propertyItem.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                    // A qualifying block without an id attribute is left untouched and nothing is
                    // logged for it.
                    if (!string.IsNullOrWhiteSpace(connectablePropertiesId))
                    {
                        LogMessage("'This properties' ConnectableProperties Block is Deprecated");
                        connectablePropertiesCollection.Add(connectablePropertiesId);
                        // Replace swaps every occurrence of the connectable-properties token in
                        // the id for the deprecated token. If the token is absent, the id is
                        // rewritten to the same value, but the change is still logged.
                        var deprecatedId = connectablePropertiesId.Replace(DesignCompXmlConsts.CONNECTABLE_PROPERTIES_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
                        propertyItem?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, deprecatedId);
                    }
                }
            }
        }

        /// <summary>
        /// This method updates the connectable method block from the Xml document component.
        /// </summary>
        /// <param name="rootNode">The root node</param>
        /// <param name="connectableMethodCollection">The connectable method collection.</param>
        private void UpdateConnectableMethod(XContainer rootNode, List<string> connectableMethodCollection)
        {
            // The matching elements are copied into an array first, so the loop walks a fixed
            // snapshot while attributes are edited.
            XElement?[] children = [.. rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD)];
            foreach (var child in children)
            {
                var instanceTypeNode = child.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                var instanceTypeValue = instanceTypeNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                // This is an exact, case-sensitive equality test, unlike the substring test used
                // for properties blocks.
                if (!string.IsNullOrWhiteSpace(instanceTypeValue) && instanceTypeValue == DesignCompXmlConsts.XML_DOCUMENT_COMPONENT)
                {
                    var connectableMethodId = child.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                    var componentName = child.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                    var instanceUniqueId = child.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                    var displayName = child.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                    var displayNameValue = displayName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    // Only connectable methods whose DisplayName is exactly "ViewSchema" are
                    // changed. Other methods on the component keep their ids and values.
                    if (!string.IsNullOrEmpty(displayNameValue) && displayNameValue == "ViewSchema")
                    {
                        // The id is renamed first, and then the component name and instance id are
                        // rewritten. Both helpers add the original id, so the collection holds it
                        // twice.
                        SetDeprecatedConnectableMethod(connectableMethodCollection, connectableMethodId, child, displayNameValue);
                        UpdateConnectableMethodBlock(connectableMethodCollection, connectableMethodId, instanceUniqueId, displayNameValue, componentName);
                    }
                }
            }

        }
        private void SetDeprecatedConnectableMethod(List<string> connectableMethodCollection, string? connectableMethodId, XElement? connectableMethod, string displayNameValue)
        {
            // When the id is null, deprecatedId is null too, and SetAttributeValue with null
            // removes the attribute, which was already absent.
            var deprecatedId = connectableMethodId?.Replace(DesignCompXmlConsts.CONNECTABLE_METHOD_NODE, DesignCompXmlConsts.DEPRECATED_NODE);
            connectableMethod?.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, deprecatedId);
            if (connectableMethodId != null)
            {
                connectableMethodCollection.Add(connectableMethodId);
            }
            LogMessage($"Updating Deprecated Id for '{displayNameValue}' ConnectableMethod block");
        }

        private void UpdateConnectableMethodBlock(List<string> connectableMethodCollection, string? connectableMethodId, XElement? instanceUniqueId, string displayNameValue, XElement? componentName)
        {
            if (connectableMethodId != null)
            {
                connectableMethodCollection.Add(connectableMethodId);
            }
            // The InstanceUniqueId value is replaced with the literal text "EMPTY", not with an
            // empty string.
            instanceUniqueId?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "EMPTY");
            // ComponentName is set to the XML document component constant, the same value the
            // InstanceType check above compared against.
            componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, DesignCompXmlConsts.XML_DOCUMENT_COMPONENT);
            LogMessage($"Updating ComponentName for '{displayNameValue}()' Connectable Method block to '{DesignCompXmlConsts.XML_DOCUMENT_COMPONENT}' and InstanceUniqueId to 'EMPTY'");
        }

    }
}
