/*
 * This step upgrades LabelHost elements in every automation project file. It sets their
 * ComponentName, AliasName, InstanceType and InstanceID values, and for each param of a
 * LabelHost's DynamicMethodInfo it rewrites the type references and appends a generated
 * HiddenTypeProxy block to the LabelHost's Controls content items. It then rewrites TypeName and
 * TypeAssemblyName values under JumpHosts in the same file and saves the document. The fields
 * mIsDefaultMsg, mIsDebugMsg and mAutomationFile are reset per file and read by LogMessage and
 * UpgradeProcessCompleted, so a debug header and a completion line appear only for files where
 * content was added. An error in one file marks the step failed without stopping the rest.
 */
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    [Service(typeof(ILabelHostStep))]
    public class LabelHostStep : BaseStep, ILabelHostStep, IProjectUpgradeLogger
    {
        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;
        private readonly IDesignComponentHelperService mDesignComponentHelperService;
        private readonly IUpdateTypeReference mUpdateTypeReference;
        /// <summary>
        /// Set by LogMessage once anything was added to the current file; UpgradeProcessCompleted
        /// logs only when this is true.
        /// </summary>
        private bool mIsDefaultMsg = false;
        /// <summary>
        /// Ensures the debug header is written at most once per file, on the first LogMessage call.
        /// </summary>
        private bool mIsDebugMsg = false;
        private const string HIDDEN_TYPE_PROXY = "HiddenTypeProxy";
        private const string COMPONENT_REFERENCE = "ComponentReference";
        private const string CONTROL_ATTRIBUTE = "Controls";
        private const string CONTENT_NODE = "Content";
        private const string ALIAS_NAME = "AliasName";
        private const string LABEL_HOST_ITEMS = "Items";
        /// <summary>
        /// Path of the file currently being processed, used in the header, error and completion
        /// messages.
        /// </summary>
        private string mAutomationFile = string.Empty;

        public LabelHostStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger, IDesignComponentHelperService designComponentHelperService, IUpdateTypeReference updateTypeReference) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
            mDesignComponentHelperService = designComponentHelperService;
            mUpdateTypeReference = updateTypeReference;
        }

        public override string Name => "Update Label parameters.";

        public override string RunDescription => "Update Label parameters of automation files.";

        public override string OptionsFlag => "UpdateLabelParameter";

        /// <summary>
        /// Replaces the below parameters with hidden type proxy
        /// paramType="RaltaRix.Runtime.RaltaRixMessageDetails" with paramType="RaltaRix.Runtime.MessageDetails" and paramTypeAssembly="RaltaRix.Runtime"
        ///  RaltaRix.ApplicationFramework, controls, automation, endpoints, window, element
        /// </summary>
        public override StepResult Run()
        {
            // Path.GetExtension returns only the final extension, compared case-insensitively;
            // unlike JumpHostStep, this draws from all project files rather than only design
            // component files.
            var files = mProjectHelper.GetProjectFiles()
                .Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase));
            var isSucess = true;

            foreach (var file in files)
            {
                try
                {
                    mIsDebugMsg = false;
                    mIsDefaultMsg = false;
                    mAutomationFile = file;

                    // Without the automation id no InstanceID can be built, so the file is left
                    // untouched and the whole step reports Error.
                    var automationId = mDesignComponentHelperService.GetFileComponentId(file);
                    if (automationId == null)
                    {
                        this.LogError($"Unable to get automation id for '{file}'");
                        isSucess = false;
                        continue;
                    }

                    var fileContent = mPersistenceService.Load(file);
                    var labelHostDoc = new XDocument().Parse(fileContent);

                    // Get all LabelHost nodes.
                    var labelHostNodes = labelHostDoc.Root.Descendants().Where(e => e.Name.LocalName == DesignCompXmlConsts.LABEL_HOST);

                    if (!labelHostNodes.Any())
                    {
                        continue;
                    }
                    var logicalNameExtHostNodes = labelHostDoc.Root.Descendants().Where(e => e.Name.LocalName == DesignCompXmlConsts.HIDDEN_PROXY);

                    // New proxy names continue after the number of HIDDEN_PROXY elements already
                    // in the file; for example, two existing proxies make the first new one
                    // HiddenTypeProxy3. The counter is shared across all LabelHosts of the file.
                    var hiddenProxyLabelCounter = logicalNameExtHostNodes.Count() + 1;

                    foreach (XElement labelHost in labelHostNodes)
                    {
                        var nameValue = labelHost.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                        var idValue = labelHost.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;

                        // Runs for every LabelHost, including those skipped below because they
                        // have no dynamic params.
                        UpdateLabelHostNode(labelHost, automationId, idValue);

                        //Get the Content Name = Controls
                        var contentControlsNode = labelHost.Descendants().FirstOrDefault(n => n.Name.LocalName == CONTENT_NODE && n.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value == CONTROL_ATTRIBUTE);
                        // Get the DynamicMethodInfo.
                        var dynamicInfo = labelHost.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DYNAMIC_METHOD_INFO);
                        //Now we want the descendants that are params.
                        var dynamicParams = dynamicInfo?.Descendants().Where(n => n.Name.LocalName == "param");

                        // LabelHosts without DynamicMethodInfo params get neither a Controls
                        // content node nor proxy blocks.
                        if (dynamicParams == null || !dynamicParams.Any())
                        {
                            continue;
                        }

                        //If there no controls content, create a new one and add that to the label.
                        if (contentControlsNode == null)
                        {
                            // The new Content carries Name="Controls" and an empty Items child, so
                            // the lookup below finds it.
                            var content = new XElement(CONTENT_NODE, new XAttribute(DesignCompXmlConsts.NAME_ATTRIBUTE, CONTROL_ATTRIBUTE));
                            content.Add(new XElement(LABEL_HOST_ITEMS));
                            labelHost.Add(content);

                            LogMessage("Added content name - controls nodes inside label host block");
                        }

                        //Get the LabelHost content controls items.
                        var contentControls = labelHost.Descendants().FirstOrDefault(n => n.Name.LocalName == CONTENT_NODE && n.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value == CONTROL_ATTRIBUTE)?.Descendants().FirstOrDefault(n => n.Name.LocalName == LABEL_HOST_ITEMS);

                        // Can still be null when an existing Controls Content has no Items
                        // descendant; that LabelHost then gets no proxies.
                        if (contentControls != null)
                        {
                            foreach (XElement param in dynamicParams)
                            {
                                // The param's aliasName becomes the proxy's AliasName value and
                                // may be null when the attribute is absent.
                                var paramName = param.Attribute("aliasName")?.Value;

                                //Replace paramType="RaltaRix.Runtime.RaltaRixMessageDetails" with paramType="RaltaRix.Runtime.MessageDetails" 
                                mUpdateTypeReference.ReplaceTypeValue(param.Attribute("paramType"), DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS, DesignCompXmlConsts.MESSAGE_DETAILS);

                                //Replace paramTypeAssembly="RaltaRix.ApplicationFramework, Version=19.1.0.0" with RaltaRix.Runtime"
                                mUpdateTypeReference.ReplaceTypeValue(param.Attribute("paramTypeAssembly"), "RaltaRix.ApplicationFramework, Version=19.1.0.0", DesignCompXmlConsts.TORROVIO_CONTROLS_ASSEMBLY);

                                //ParamType now will be RaltaRix.Runtime.MessageDetails
                                var paramType = param.Attribute("paramType")?.Value;

                                var automationHiddenTypeProxy = new AutomationHiddenTypeProxy();

                                // One proxy per param, each parented by the LabelHost name, so a
                                // LabelHost with three params adds three blocks with consecutive
                                // numbers.
                                CreateHiddenTypeProxyBlock(automationHiddenTypeProxy, hiddenProxyLabelCounter, paramName, paramType, nameValue);

                                contentControls.Add(SerializeToXElement(automationHiddenTypeProxy));
                                hiddenProxyLabelCounter++;
                                LogMessage($"Added hiddenproxy block inside LabelHost node -'{nameValue}'.");
                            }
                        }
                    }
                    // Updates TypeName and TypeAssemblyName values of JumpHosts.
                    var jumpHosts = labelHostDoc.Root.Descendants().Where(e => e.Name.LocalName == DesignCompXmlConsts.JUMP_HOST);

                    foreach (var jumpHost in jumpHosts)
                    {
                        // Both element kinds are matched at any depth under the JumpHost, and each
                        // keeps its text in the VALUE_ATTRIBUTE attribute that ReplaceTypeValue
                        // rewrites.
                        IEnumerable<XElement> attributes = jumpHost.Descendants().Where(e => e.Name.LocalName == DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE
                                                                                            || e.Name.LocalName == "TypeAssemblyName");
                        foreach (var attribute in attributes)
                        {
                            if(attribute.Name.LocalName.Equals("TypeAssemblyName", StringComparison.OrdinalIgnoreCase))
                            {
                                mUpdateTypeReference.ReplaceTypeValue(attribute.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE), "RaltaRix.ApplicationFramework", DesignCompXmlConsts.TORROVIO_CONTROLS_ASSEMBLY);
                            }
                            else if (attribute.Name.LocalName.Equals("TypeName", StringComparison.OrdinalIgnoreCase))
                            {
                                mUpdateTypeReference.ReplaceTypeValue(attribute.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE), DesignCompXmlConsts.RALTARIX_MESSAGE_DETAILS, DesignCompXmlConsts.MESSAGE_DETAILS);
                            }
                        }
                    }

                    // Every file containing a LabelHost is saved, even when none of the steps
                    // above changed anything.
                    var updatedContent = labelHostDoc.Serialize();
                    mPersistenceService.Save(file, updatedContent);
                }
                catch (Exception ex)
                {
                    isSucess = false;
                    this.LogError(ex, $"Error while updating the label parameters for '{mAutomationFile}'.");
                }
                // Reached after both success and a caught error, but not after the continue
                // statements above; it logs only when LogMessage ran for this file.
                UpgradeProcessCompleted($"Completed updating the label parameters for '{mAutomationFile}'.");
            }

            return isSucess ? StepResult.Success : StepResult.Error;
        }

        /// <summary>
        /// Each call records that the current file was changed and logs the message; the first call
        /// for a file also writes the debug header.
        /// </summary>
        public void LogMessage(string message)
        {
            mIsDefaultMsg = true;

            if (!mIsDebugMsg)
            {
                this.LogDebug($"Started updating label parameters for - {mAutomationFile}.");
                mIsDebugMsg = true;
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
        /// Copies the DisplayName value into ComponentName and AliasName, creating AliasName as the
        /// last child when missing. It sets InstanceType to the LABEL_HOST constant and InstanceID
        /// to "&lt;automationId&gt;\&lt;labelHostId&gt;"; for example, id A and label id L give
        /// "A\L", and a missing label id gives "A\".
        /// </summary>
        private void UpdateLabelHostNode(XElement labelHostNode, ComponentIdentity automationId, string labelHostId)
        {
            var displayName = labelHostNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE)?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

            // An empty or absent display name leaves ComponentName and AliasName unchanged.
            if (!string.IsNullOrEmpty(displayName))
            {
                var componentName = labelHostNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                componentName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, displayName);

                var aliasName = labelHostNode.Descendants().FirstOrDefault(n => n.Name.LocalName == ALIAS_NAME);
                if (aliasName == null)
                {
                    labelHostNode.Add(new XElement(ALIAS_NAME, new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, displayName)));
                }
                else
                {
                    aliasName.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, displayName);
                }
            }

            var instanceType = labelHostNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
            instanceType?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, DesignCompXmlConsts.LABEL_HOST);

            // The caller has already rejected a null id; an id that prints as blank leaves
            // InstanceID unchanged.
            if (string.IsNullOrWhiteSpace(automationId.ToString()))
            {
                return;
            }

            var instanceID = labelHostNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
            var identity = $"{automationId}\\{labelHostId}";
            instanceID?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, $"{identity}");
        }

        /// <summary>
        /// Fills the serializable proxy model. Name and Id both derive from "HiddenTypeProxy" plus
        /// the counter, for example HiddenTypeProxy3. Parent points at the LabelHost by name, and
        /// ProxiedTypeName and the hidden Instance property both use the already rewritten
        /// paramType.
        /// </summary>
        private void CreateHiddenTypeProxyBlock(AutomationHiddenTypeProxy hiddenTypeProxyNode, int counter, string aliasName, string paramType, string name)
        {
            hiddenTypeProxyNode.Name = HIDDEN_TYPE_PROXY + counter;
            hiddenTypeProxyNode.Id = ComponentIdentity.Generate(HIDDEN_TYPE_PROXY + counter).ToString();
            hiddenTypeProxyNode.AliasName = new AliasName() { Value = aliasName };
            hiddenTypeProxyNode.Parent = new Parent() { Value = COMPONENT_REFERENCE, Name = name };
            hiddenTypeProxyNode.ProxiedTypeName = new ProxiedTypeName() { Value = paramType };
            hiddenTypeProxyNode.Scope = new Scope() { Value = "Local", Extended = "True" };
            hiddenTypeProxyNode.UseAlias = new UseAlias() { Value = "True" };
            var dynamicPropertyInfoNode = new DynamicPropertyInfo()
            {
                DynamicType = "Property",
                Name = "Instance",
                CanRead = "True",
                CanWrite = "True",
                Type = paramType,
                AliasName = "Instance",
                ShouldSerialize = "False",
                Visibility = "AlwaysHidden",
                Source = string.Empty,
                BlockTypeName = string.Empty
            };
            hiddenTypeProxyNode.Content = new Content()
            {
                Name = "DynamicMembers",
                Items = new Items() { DynamicPropertyInfo = dynamicPropertyInfoNode }
            };
        }

        private XElement SerializeToXElement<T>(T value)
        {
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from emitting
            // its default xsi and xsd namespace declarations on the element.
            var namespaces = new XmlSerializerNamespaces(new[] { new XmlQualifiedName("", "") });
            var serializer = new XmlSerializer(value.GetType());
            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = STEP_RUN_LOGGING_MARGIN,
                OmitXmlDeclaration = true,
                CheckCharacters = false
            };

            using (var stringWriter = new StringWriter())
            using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
            {
                serializer.Serialize(xmlWriter, value, namespaces);
                // The XML text is parsed again so the caller receives a LINQ to XML element it can
                // add to the document.
                return new XDocument().Parse(stringWriter.ToString()).Root;
            }
        }
    }
}
