/*
 * Rewrites automation design files so that calls to the Append, Contains, Join and RegexReplace
 * members use the new parameter names and types, and so that links into those calls follow the
 * renamed parameters. Run loads each automation file and collects its connectable methods and link
 * blocks. For each method it reads the member name and picks which helpers to apply. All helpers
 * edit the same in-memory XDocument, which is serialized and saved once per file. For Append the
 * order matters: UpdateParamsLength uses the flags returned by MoveDefaultValue and
 * UpdateLinkBlocks. A failure in one file is logged and turns the step result into Error, while
 * the remaining files are still processed.
 */
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Upgrades the Legacy Variables.
    /// </summary>
    [Service(typeof(ILegacyVariablesStep), ServiceType.Shared, SupportedContainers.All)]
    public class LegacyVariablesStep : BaseStep, ILegacyVariablesStep
    {
        /// <summary>
        /// Supplies the design component project files that Run filters and upgrades.
        /// </summary>
        private readonly IProjectHelper mProjectHelper;
        /// <summary>
        /// Loads and saves file contents by path; Run uses it once to read each file and once to
        /// write it back.
        /// </summary>
        private readonly IPersistenceService mPersistenceService;

        /// <summary>
        /// Defines the const LEGACY_APPEND_PARAM.
        /// </summary>
        private const string LEGACY_APPEND_PARAM = "stringAdd";

        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyVariablesStep" /> class.
        /// </summary>
        /// <param name="projectHelper">The project helper.</param>
        /// <param name="persistenceService">The persistence service.</param>
        /// <param name="logger">The logger.</param>
        public LegacyVariablesStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        /// <summary>
        /// Name of the Upgrade step.
        /// </summary>
        public override string Name => "Legacy Variables Upgrade";

        /// <summary>
        /// Description of the Upgrade step.
        /// </summary>
        public override string RunDescription => "Upgrades legacy variables.";

        /// <summary>
        /// Gets the options flag.
        /// </summary>
        /// <value>The options flag.</value>
        public override string OptionsFlag => "LegacyVariablesUpgrade";

        /// <summary>
        /// Entry point for the Upgrade step.
        /// </summary>
        /// <returns>StepResult.</returns>
        public override StepResult Run()
        {
            var result = true;
            // EndsWith with no comparison argument is case-sensitive, so only files whose suffix
            // matches the constant exactly are upgraded.
            var projectFiles = mProjectHelper.GetDesignComponentProjectFiles().Where(f => f.EndsWith(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION));
            foreach (var file in projectFiles)
            {
                try
                {
                    var content = mPersistenceService.Load(file);
                    var doc = new XDocument().Parse(content, false);
                    var displayNodes = doc.Root;

                    // The automator's Id becomes the first half of every connectable id built
                    // below; if there is no automator, elementId is null and interpolates as
                    // nothing before the backslash.
                    var automaterNode = displayNodes.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
                    var elementId = automaterNode?.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                    var connectableMethods = displayNodes.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD).ToList();
                    var linkBlocks = displayNodes.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.LINK_NODE).ToList();

                    // Files with neither methods nor links are left unsaved; any other file is
                    // serialized and saved even when no case in the switch matches.
                    if (!connectableMethods.Any() && !linkBlocks.Any())
                    {
                        continue;
                    }

                    foreach (var method in connectableMethods)
                    {
                        // First() throws when a connectable method has no Id attribute, which
                        // sends the whole file to the catch block and marks the step as failed.
                        var methodId = method.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First().Value;

                        var memberPrototypeNode = method.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_PROTOTYPE);
                        if (memberPrototypeNode == null)
                        {
                            continue;
                        }

                        var memberNameNode = memberPrototypeNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_NAME_NODE);
                        var memberNameValue = memberNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                        if (string.IsNullOrEmpty(memberNameValue))
                        {
                            continue;
                        }

                        // Must equal the ConnectableId attribute of a link's To node for
                        // UpdateLinkBlocks to touch it; for example, automator "A1" and method
                        // "M3" give "A1\M3".
                        var connectableId = $"{elementId}\\{methodId}";
                        switch (memberNameValue)
                        {
                            case "Append":
                                // The default value is moved before UpdateParamName rewrites the
                                // parameter types, because MoveDefaultValue only acts on a
                                // parameter whose type still reads as a string.
                                MoveDefaultValue(method, memberPrototypeNode, out var hasDefaultValue);
                                UpdateParamName(LEGACY_APPEND_PARAM, "list", memberPrototypeNode, "System.String[]");
                                // Links to the old stringAdd port are renamed to "list0", the same
                                // name as the child element MoveDefaultValue writes for the moved
                                // default.
                                var hasLinkBlock = UpdateLinkBlocks(LEGACY_APPEND_PARAM, "list0", linkBlocks, connectableId);
                                // The params length becomes 2 when a link or a moved default now
                                // feeds list0, otherwise 1, unless a positive length is already
                                // stored.
                                UpdateParamsLength(method, hasLinkBlock || hasDefaultValue);
                                break;
                            case "Contains":
                                UpdateParamName("val", "value", memberPrototypeNode);
                                UpdateLinkBlocks("val", "value", linkBlocks, connectableId);
                                break;
                            case "Join":
                                var paramPrototypes = memberPrototypeNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.PARAMETER_PROTOTYPE).ToList();
                                // A Join prototype with exactly two parameters gets "values", and
                                // any other count gets "stringList"; the same two-parameter test
                                // makes UpdateParamType leave its types alone.
                                var paramValue = paramPrototypes.Count() == 2 ? "values" : "stringList";
                                UpdateParamName("sep", "separator", memberPrototypeNode);
                                UpdateParamName("val", paramValue, memberPrototypeNode);
                                UpdateParamType(memberPrototypeNode, memberNameValue);
                                UpdateLinkBlocks("sep", "separator", linkBlocks, connectableId);
                                UpdateLinkBlocks("val", paramValue, linkBlocks, connectableId);
                                break;
                            case "RegexReplace":
                                UpdateParamName("startat", "startAt", memberPrototypeNode);
                                UpdateLinkBlocks("startat", "startAt", linkBlocks, connectableId);
                                break;
                        }
                    }

                    // The whole document is written back, including any method whose member name
                    // matched none of the cases.
                    content = doc.Serialize();
                    mPersistenceService.Save(file, content);
                    this.LogInformation($"Updated legacy variables for '{file}'");
                }
                catch (Exception)
                {
                    // Any exception in this file, from loading, parsing, editing or saving, only
                    // fails the step result; the loop goes on with the next file.
                    result = false;
                    this.LogError($"Error while updating legacy variables in '{file}'.");
                }
            }

            return result ? StepResult.Success : StepResult.Error;
        }

        /// <summary>
        /// Moves the default value of the 2nd param to a new param with the right name. It is not done while parsing as it is connected to the specific upgrade where params names change.
        /// </summary>
        /// <param name="methodNode">The method node.</param>
        /// <param name="memberPrototypeNode">The member prototype.</param>
        /// <param name="hasDefaultValue">The flag which indicates whether default value node is found and parsed.</param>
        private void MoveDefaultValue(XElement methodNode, XElement memberPrototypeNode, out bool hasDefaultValue)
        {
            // Stays false unless every check below passes and the new node is written.
            hasDefaultValue = false;
            // Reads the first parameter prototype found under the member prototype.
            var secondParam = memberPrototypeNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.PARAMETER_PROTOTYPE);
            if (secondParam == null)
            {
                return;
            }

            var defaultSetNode = secondParam.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DEFAULT_SET_NODE);
            var defaultSetValueAttribute = defaultSetNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
            // Continues only when the DefaultSet Value is exactly "True"; the comparison is
            // ordinal and case-sensitive.
            if (defaultSetValueAttribute?.Value != "True")
            {
                return;
            }

            var defaultValueNode = secondParam.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DEFAULT_VALUE_NODE);
            var defaultValue = defaultValueNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            if (defaultValue == null)
            {
                return;
            }

            var typeNameNode = secondParam.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE);
            var typeNameValue = typeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            // Only string-typed parameters are moved; the type check ignores case, and a missing
            // type node fails it.
            if (!DesignCompXmlConsts.STRING.Equals(typeNameValue, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The old default is switched off and its node deleted, so that the value exists only
            // in the new params default values element.
            defaultSetValueAttribute.SetValue("False");
            defaultValueNode.Remove();

            // Builds a params default values element with one list0 child, whose defaultValue
            // attribute carries the old default text.
            var paramsDefaultValuesNode = new XElement(DesignCompXmlConsts.PARAMS_DEFAULT_VALUES_NODE);
            var list0Node = new XElement("list0");
            list0Node.SetAttributeValue("defaultValue", defaultValue);
            paramsDefaultValuesNode.Add(list0Node);

            // Only direct children are searched; the new element goes right after the member
            // details node if there is one, otherwise it becomes the method's last child.
            var memberDetailsNode = methodNode.Elements().FirstOrDefault(e => e.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
            if (memberDetailsNode != null)
            {
                memberDetailsNode.AddAfterSelf(paramsDefaultValuesNode);
            }
            else
            {
                methodNode.Add(paramsDefaultValuesNode);
            }

            hasDefaultValue = true;
        }

        /// <summary>
        /// Renames every parameter prototype whose ParamName Value matches oldParamName, ignoring
        /// case. When typeNameValue is given, it overwrites the TypeName of every parameter
        /// prototype, renamed or not.
        /// </summary>
        private void UpdateParamName(string oldParamName, string newParamName, XElement memberPrototypeNode, string typeNameValue = null)
        {
            var paramPrototypes = memberPrototypeNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.PARAMETER_PROTOTYPE);
            foreach (var param in paramPrototypes)
            {
                var paramNameNode = param.Descendants().FirstOrDefault(n => n.Name.LocalName == "ParamName");
                if (paramNameNode != null)
                {
                    // Equals returns false on a null argument, so a ParamName without a Value
                    // attribute is left alone.
                    if (oldParamName.Equals(paramNameNode.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        paramNameNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, newParamName);
                    }
                }

                if (!string.IsNullOrWhiteSpace(typeNameValue))
                {
                    var typeName = param.Descendants().FirstOrDefault(n => n.Name.LocalName == "TypeName");
                    typeName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, typeNameValue);
                }
            }
        }

        /// <summary>
        /// Renames the port on links whose first To node targets connectableId and whose PortName
        /// equals oldParamName. The PortName comparison is ordinal and case-sensitive. Returns true
        /// if at least one link was changed.
        /// </summary>
        private bool UpdateLinkBlocks(string oldParamName, string newParamName, IEnumerable<XElement> linkBlocks, string connectableId)
        {
            var portRenamed = false;
            foreach (var linkBlock in linkBlocks)
            {
                var targetGuid = linkBlock.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.TO_NODE);
                if (targetGuid == null)
                {
                    continue;
                }

                var toVertexId = targetGuid.Attributes(DesignCompXmlConsts.CONNECTABLE_ID_ATTRIBUTE).FirstOrDefault()?.Value;
                if (toVertexId != connectableId)
                {
                    continue;
                }

                var portNameAttribute = targetGuid.Attributes(DesignCompXmlConsts.PORT_NAME_ATTRIBUTE).FirstOrDefault();
                if (portNameAttribute == null || portNameAttribute.Value != oldParamName)
                {
                    continue;
                }

                portNameAttribute.SetValue(newParamName);
                portRenamed = true;
            }

            return portRenamed;
        }

        /// <summary>
        /// Keeps an existing ParamsLength that parses as a positive integer. A missing,
        /// non-numeric, zero or negative value becomes 2 when a link or default feeds the list,
        /// otherwise 1. For example, "0" with a renamed link becomes "2".
        /// </summary>
        private void UpdateParamsLength(XElement method, bool linkOrDefaultValue)
        {
            var paramsLengthNode = method.Descendants().FirstOrDefault(n => n.Name.LocalName == "ParamsLength");
            if (paramsLengthNode == null)
            {
                return;
            }

            var paramsLengthValueAttribute = paramsLengthNode.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
            if (paramsLengthValueAttribute != null && int.TryParse(paramsLengthValueAttribute.Value, out var paramsLengthValue) && paramsLengthValue > 0)
            {
                return;
            }

            paramsLengthNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, linkOrDefaultValue ? 2 : 1);
        }

        /// <summary>
        /// Changes parameter types of System.String[] (any case) to System.Collections.IList. It
        /// does nothing when there are no parameter prototypes, or for Join when there are exactly
        /// two; memberNameValue is used only for that Join test.
        /// </summary>
        private void UpdateParamType(XElement memberPrototypeNode, string memberNameValue)
        {
            var paramPrototypes = memberPrototypeNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.PARAMETER_PROTOTYPE).ToList();

            if (!paramPrototypes.Any())
            {
                return;
            }

            if (memberNameValue == "Join" && paramPrototypes.Count() == 2)
            {
                return;
            }

            foreach (var param in paramPrototypes)
            {
                var typeNameNode = param.Descendants().FirstOrDefault(n => n.Name.LocalName == "TypeName");
                var typeNameValue = typeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                if (!string.IsNullOrWhiteSpace(typeNameValue) && typeNameValue.Equals("System.String[]", StringComparison.OrdinalIgnoreCase))
                {
                    typeNameNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, "System.Collections.IList");
                }
            }
        }
    }
}
