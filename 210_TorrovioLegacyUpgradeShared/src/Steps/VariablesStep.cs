/*
 * Upgrades variable declarations, and the connectable members that refer to them, in saved
 * design-component projects as one step of the legacy upgrade. Run reads every project twice: the
 * first pass converts variables in globals files, and the second converts variables in automation
 * files and then rewrites the type of connectable properties, methods and events whose instance
 * points at a converted variable. UpgradeVariables renames each old variable element to a
 * Torrovio.Controls.Variables type and records its composite ID and new type name in a shared
 * dictionary. The second pass reads that dictionary to rewrite references, with GetVariableType
 * mapping CLR type names and GetId extracting the instance part of a reference path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using RaltaRix.Automation;
using Torrovio.Controls.Variables;

using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Upgrades variables in RaltaRix Studio project
    /// </summary>
    [Service(typeof(IVariablesStep), ServiceType.Isolated, SupportedContainers.Any)]
    public class VariablesStep : BaseStep, IVariablesStep
    {
        /// <summary>
        /// Element local name of the old string variable; it is also replaced as plain text across
        /// the whole serialized automation XML before saving.
        /// </summary>
        private const string OLD_STRING_VARIABLE = "RaltaRix.Controls.StringVariable";
        /// <summary>
        /// Element local name of the generic connectable variable, and also the text swapped inside
        /// the instance type attribute of connectable members.
        /// </summary>
        private const string RALTARIX_CONNECTABLE_VARIABLE = "RaltaRix.Automation.ConnectableVariable";
        /// <summary>
        /// Namespace prefix joined with one of the type names below, e.g.
        /// Torrovio.Controls.Variables.IntegerVariable.
        /// </summary>
        private const string TORROVIO_VARIABLES = "Torrovio.Controls.Variables";
        /// <summary>
        /// New variable type names; GetVariableType returns one of these, and they are stored as
        /// the values in idType.
        /// </summary>
        private const string STRING_VARIABLE = "StringVariable";
        private const string CHAR_VARIABLE = "CharVariable";
        private const string BOOL_VARIABLE = "BooleanVariable";
        private const string INT_VARIABLE = "IntegerVariable";
        private const string DOUBLE_VARIABLE = "DoubleVariable";
        private const string DECIMAL_VARIABLE = "DecimalVariable";
        private const string DATETIME_VARIABLE = "DateTimeVariable";
        private const string FONT_VARIABLE = "FontVariable";
        private const string COLOR_VARIABLE = "ColorVariable";
        private const string RICH_TEXT_VARIABLE = "RichTextVariable";
        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;
        private readonly IUpgradeHelper mUpgradeHelper;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="projectHelper"></param>
        /// <param name="persistenceService"></param>
        /// <param name="upgradeHelper"></param>
        /// <param name="logger"></param>
        public VariablesStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IUpgradeHelper upgradeHelper, Tools.Services.IConsoleLogger logger)
            : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
            mUpgradeHelper = upgradeHelper;
        }


        /// <summary>
        /// Variables upgrade name
        /// </summary>
        public override string Name => "Variables Upgrade";

        /// <summary>
        /// Variables upgrade description
        /// </summary>
        public override string RunDescription => "Upgrades variables.";

        /// <summary>
        /// Variables upgrade OptionsFlag
        /// </summary>
        public override string OptionsFlag => "VariablesUpgrade";

        /// <summary>
        /// Parses the projects and upgrades their variables.
        /// </summary>
        /// <returns></returns>
        public override StepResult Run()
        {
            // Materialised once so both passes walk the same list of files.
            var projects = mProjectHelper.GetDesignComponentProjectFiles().ToList();
            var result = true;
            // Maps "componentId-variableId" to the new type name. It is shared across all files
            // and both passes, so entries from globals files are present before any automation
            // file is examined.
            var idType = new Dictionary<string, string>();
            foreach (var project in projects)
            {
                try
                {
                    // Load XML
                    string savedProject = mPersistenceService.Load(project);
                    // Every project is loaded and parsed before its extension is checked, so a
                    // file that cannot be loaded or parsed fails this step in both passes.
                    XDocument xmlDoc = new XDocument().Parse(savedProject, false);

                    var rootNode = xmlDoc.Root;

                    // Upgrade project data only if the project type is globals
                    if (System.IO.Path.GetExtension(project).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Get ID
                        var globalContainerNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.GLOBAL_CONTAINER);
                        // If the container or its ID attribute is missing, pId is null and the
                        // recorded keys become "-" followed by the variable ID.
                        var pId = globalContainerNode?.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                        this.LogDebug<VariablesStep>($"Started variables update for '{project }'");

                        // Updates variables if any exists
                        this.UpgradeVariables(ref rootNode, idType, pId);

                        // Update the project XML with the new XML structure
                        string xmlString = xmlDoc.Serialize();
                        // Saving happens only after UpgradeVariables returns; if that throws, the
                        // file stays unchanged, but idType keeps any entries added before the
                        // exception.
                        mPersistenceService.Save(project, xmlString);
                        this.LogInformation<VariablesStep>($"Updated variables for '{project }'");
                    }
                }
                catch (Exception)
                {
                    // A failure in one project is logged and the loop moves on to the next; the
                    // step reports Error at the end rather than stopping.
                    result = false;
                    this.LogError<VariablesStep>($"Error while updating variables in '{project }'.");
                }
            }

            // Second pass, run only after every globals file has been handled; globals files are
            // reloaded here but skipped by the extension check.
            foreach (var project in projects)
            {
                try
                {
                    // Load XML
                    string savedProject = mPersistenceService.Load(project);
                    XDocument xmlDoc = new XDocument().Parse(savedProject, false);

                    var rootNode = xmlDoc.Root;

                    // Upgrade project data only if the project type is automation
                    if (System.IO.Path.GetExtension(project).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Get ID
                        var globalContainerNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
                        // Used as the prefix both when recording this file's variables and when
                        // building lookup keys for its connectable members, so a member matches
                        // only entries recorded under the same ID prefix.
                        var automationID = globalContainerNode?.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                        this.LogDebug<VariablesStep>($"Started variables update for '{project }'");

                        // Updates variables if any exists
                        this.UpgradeVariables(ref rootNode, idType, automationID);

                        // Fetches the reference of all the Connectable properties present in automation project
                        var connectablePropertiesNode= rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES).ToList();

                        // Fetches the reference of all the Connectable methods present in automation project
                        var connectableMethodsNode = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD).ToList();

                        // Fetches the reference of all the Connectable events present in automation project
                        var connectableEventsNode = rootNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_EVENT).ToList();

                        // With no connectable members there is nothing to retarget, but the file
                        // is still saved with the plain-text string-variable rename applied;
                        // continue skips the save at the end of this block.
                        if ( !connectablePropertiesNode.Any() && !connectableMethodsNode.Any() && !connectableEventsNode.Any() )
                        {
                            // Save the upgraded variables even when there are no connectable members to update
                            mPersistenceService.Save(project, xmlDoc.Serialize().Replace(OLD_STRING_VARIABLE, "Torrovio.Controls.Variables.StringVariable"));
                            continue;
                        }

                        // Loop through all the connectable properties and update its variableTypeName attribute with the new namespace String like Before "RaltaRix.Automation.ConnectableVariable" and after "Torrovio.Controls.Variables.StringVariable"
                        foreach(var connectablePropertyNode in connectablePropertiesNode)
                        {
                            // First throws if a member has no instance ID element, which fails the
                            // whole file through the catch below.
                            var propertyIdNode = connectablePropertyNode.Descendants().First(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);

                            // Fetch the instanceID by splitting the path like automationID
                            var instanceId = GetId(propertyIdNode.FirstAttribute.Value, '\\');

                            // Concat the automationID with the instanceID to compare with the IDs retrieved from VariableNode
                            var idToSearchVariableNode = automationID + "-" + instanceId;
                            // Members whose key has no entry keep their old type text, including
                            // those whose path GetId could not split. E.g. automation ID "A1" and
                            // path "Page\V7" give key "A1-V7".
                            if (idType.ContainsKey(idToSearchVariableNode))
                            {
                                // Update variableTypeName node of the connectableProperty. the new Value will be Namespace + variableType like "Torrovio.Controls.Variables.StringVariable"
                                var connectablePropertyVariableType = connectablePropertyNode.Descendants().First(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                                // Only the connectable-variable substring of the first attribute
                                // is replaced. E.g. "RaltaRix.Automation.ConnectableVariable" with
                                // idType value "IntegerVariable" becomes
                                // "Torrovio.Controls.Variables.IntegerVariable"; any other text in
                                // the value is kept.
                                connectablePropertyVariableType.FirstAttribute.Value = connectablePropertyVariableType.FirstAttribute.Value.Replace(RALTARIX_CONNECTABLE_VARIABLE, TORROVIO_VARIABLES + "." + idType[idToSearchVariableNode]);

                                // Get connectableProperty name
                                var connectablePropertyNameNode = connectablePropertyNode.Descendants().First(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);

                                // Get the name of the connectableProperty node
                                var connectablePropertyName = connectablePropertyNameNode.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                                // The display name is read only for this log line, yet a missing
                                // display name element or value attribute makes First throw and
                                // fails the file.
                                this.LogInformation<VariablesStep>($"Updated connectable property '{connectablePropertyName}'");
                            }
                        }

                        // Loop through all the connectable methods and update its variableTypeName attribute with the new namespace
                        foreach (var connectableMethodNode in connectableMethodsNode)
                        {
                            // Same lookup and rewrite as for properties above, applied to
                            // connectable methods.
                            var methodIdNode = connectableMethodNode.Descendants().First(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);

                            // Fetch the instanceID by splitting the path like automationID
                            var instanceId = GetId(methodIdNode.FirstAttribute.Value, '\\');
                            var idToSearchVariableNode = automationID + "-" + instanceId;

                            // Concat the automationID with the instanceID to compare with the IDs retrieved from VariableNode
                            if (idType.ContainsKey(idToSearchVariableNode))
                            {
                                // Update variableTypeName node of the connectableMethod
                                var connectableMethodVariableType = connectableMethodNode.Descendants().First(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                                connectableMethodVariableType.FirstAttribute.Value = connectableMethodVariableType.FirstAttribute.Value.Replace(RALTARIX_CONNECTABLE_VARIABLE, TORROVIO_VARIABLES + "." + idType[idToSearchVariableNode]);

                                // Get connectableMethod name
                                var connectableMethodNameNode = connectableMethodNode.Descendants().First(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                                var connectableMethodName = connectableMethodNameNode.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                                this.LogInformation<VariablesStep>($"Updated connectable method '{connectableMethodName}'");
                            }
                        }

                        // Loop through all the connectable events and update its variableTypeName attribute with the new namespace
                        foreach(var connectableEventNode in connectableEventsNode)
                        {
                            // Events follow the same pattern; all three member kinds edit the same
                            // in-memory document before a single save.
                            var eventIdNode = connectableEventNode.Descendants().First(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);

                            // Fetch the instanceID by splitting the path like automationID
                            var instanceId = GetId(eventIdNode.FirstAttribute.Value, '\\');

                            // Concat the automationID with the instanceID to compare with the IDs retrieved from VariableNode
                            var idToSearchVariableNode = automationID + "-" + instanceId;
                            if (idType.ContainsKey(idToSearchVariableNode))
                            {
                                // Update variableTypeName node of the connectableEvent
                                var connectableEventVariableType = connectableEventNode.Descendants().First(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                                connectableEventVariableType.FirstAttribute.Value = connectableEventVariableType.FirstAttribute.Value.Replace(RALTARIX_CONNECTABLE_VARIABLE, TORROVIO_VARIABLES + "." + idType[idToSearchVariableNode]);

                                // Get connectableEvent name
                                var connectableEventNameNode = connectableEventNode.Descendants().First(n => n.Name.LocalName == DesignCompXmlConsts.DISPLAY_NAME_NODE);
                                var connectableEventName = connectableEventNameNode.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                                this.LogInformation<VariablesStep>($"Updated connectable event '{connectableEventName}'");
                            }
                        }

                        // Serialize the updated project after the connectable properties, events and methods are updated
                        var AutomationXmlString = xmlDoc.Serialize();

                        // Few connectable properties and methods in new project file have StringVariable as the variableType DisplayName like StringVariable.
                        // So replace the StringVariable with the newPath (Torrovio.Controls.Variables.StringVariable)
                        AutomationXmlString = AutomationXmlString.Replace(OLD_STRING_VARIABLE, "Torrovio.Controls.Variables.StringVariable");

                        // Save the project to file
                        mPersistenceService.Save(project, AutomationXmlString);
                        // Logged even when no member matched an idType entry, since the file is
                        // saved regardless.
                        this.LogInformation<VariablesStep>($"Updated properties,methods and events of variables for '{project }'");
                    }
                }
                catch (Exception)
                {
                    result = false;
                    this.LogError<VariablesStep>($"Error while updating variables in '{project }'.");
                }
            }
            // Any file failing in either pass turns the whole step into Error, while files that
            // succeeded stay saved.
            return result ? StepResult.Success : StepResult.Error;
        }

        /// <summary>
        /// Maps the type name held by the element to the name of the matching new variable type
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public string GetVariableType(XElement element) 
        {
            if (element == null) 
            {
                throw new ArgumentNullException(nameof(element));
            }

            // The type name is read from the element's first attribute, whatever that attribute is
            // called.
            var variableType = element.FirstAttribute.Value;
            // Comparisons use CLR full names and are exact and case-sensitive. E.g.
            // "System.String" gives StringVariable, "System.Int32" gives IntegerVariable, and
            // "System.Drawing.Color" gives ColorVariable.
            if (variableType == typeof(string).FullName)
            {
                return STRING_VARIABLE;
            }
            if (variableType == typeof(bool).FullName)
            {
                return BOOL_VARIABLE;
            }
            if (variableType == typeof(int).FullName)
            {
                return INT_VARIABLE;
            }
            if (variableType == typeof(double).FullName)
            {
                return DOUBLE_VARIABLE;
            }
            if (variableType == typeof(decimal).FullName)
            {
                return DECIMAL_VARIABLE;
            }
            if (variableType == typeof(DateTime).FullName)
            {
                return DATETIME_VARIABLE;
            }
            if (variableType == typeof(char).FullName)
            {
                return CHAR_VARIABLE;
            }
            if (variableType == typeof(System.Drawing.Color).FullName)
            {
                return COLOR_VARIABLE;
            }
            if (variableType == typeof(System.Drawing.Font).FullName)
            {
                return FONT_VARIABLE;
            }
            if (variableType == typeof(RichText).FullName)
            {
                return RICH_TEXT_VARIABLE;
            }
            // Any other type yields an empty string, which leaves the caller with no type suffix
            // after the namespace prefix and records an empty type name in idType.
            return string.Empty;
        }

        /// <summary>
        /// fetch the variables in the project file, match the old and new variables namespace and update the project with the new
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="idType"></param>
        /// <param name="designComponentId"></param>
        public void UpgradeVariables(ref XElement rootNode, IDictionary<string, string> idType, string designComponentId)
        {
            // List all old windows variables in the page file
            var oldVariables = rootNode.Descendants().Where(n => n.Name.LocalName == OLD_STRING_VARIABLE).ToList();

            // List all new connectable variables in the page file
            var newConnectableVariables = rootNode.Descendants().Where(n => n.Name.LocalName == RALTARIX_CONNECTABLE_VARIABLE).ToList();
            // Returning here also skips adding the Torrovio.Controls assembly reference, so the
            // reference is added only to files that contain variables to convert.
            if (!newConnectableVariables.Any() && !oldVariables.Any())
            {
                return; // no old and new connectable variables to process
            }

            // Add Torrovio.Controls.dll reference if variables have to be updated
            mUpgradeHelper.AddAssemblyReference(ref rootNode, "Torrovio.Controls");

            // Update all String-based variables in the page file
            foreach (var oVariable in oldVariables)
            {
                // Update variable
                var variableName = oVariable.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).First().Value;
                // Assigning a string gives the element a name without an XML namespace. E.g.
                // RaltaRix.Controls.StringVariable becomes
                // Torrovio.Controls.Variables.StringVariable.
                oVariable.Name = oVariable.Name.LocalName.Replace(OLD_STRING_VARIABLE, TORROVIO_VARIABLES + "." + STRING_VARIABLE);

                // Get variable ID
                var variableId = oVariable.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First();
                this.LogDebug<VariablesStep>($"Updating variable '{variableName}' with Name {oVariable.Name} and ID : {variableId}");

                // Add variable ID to dictionary
                var finalId = designComponentId + "-" + variableId.Value;
                // Old string variables are always recorded as StringVariable. Add throws if the
                // same composite ID was already recorded, and the caller's catch then fails that
                // project without saving it.
                idType.Add(finalId, STRING_VARIABLE);
                this.LogInformation<VariablesStep>($"Updated variable '{variableName}'");
            }

            // Update all new connectable variables in the page file
            foreach (var nVariable in newConnectableVariables)
            {
                // Get VariableTypeName Node
                var variableTypeNameNode = nVariable.Descendants().First(n => n.Name.LocalName == "VariableTypeName");

                // Get VariableTypeName value using GetVariableType method
                var variableType = GetVariableType(variableTypeNameNode);
                // The name and ID attributes are required; First throws when either is missing.
                var variableName = nVariable.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).First().Value;

                // Get variable ID
                var variableId = nVariable.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First();

                // Update variable
                nVariable.Name = nVariable.Name.LocalName.Replace(RALTARIX_CONNECTABLE_VARIABLE, TORROVIO_VARIABLES + "." + variableType);

                // Remove child elements
                var scopeNode = nVariable.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.SCOPE_ATTRIBUTE);
                // Scope is optional, but ValueText is required, and First throws without it.
                var valueTextNode = nVariable.Descendants().First(n => n.Name.LocalName == "ValueText");

                // Rename ValueText as Value
                valueTextNode.Name = valueTextNode.Name.LocalName.Replace("ValueText", DesignCompXmlConsts.VALUE_ATTRIBUTE);

                // Removes every descendant element, including any child elements of the scope and
                // value nodes. Those two keep their attributes and text and, now detached, are
                // added back as the only child elements; a null scope is ignored by Add.
                nVariable.Descendants().Remove(); // CodeQL [M5130] This is for bulk clean up
                nVariable.Add(scopeNode);
                nVariable.Add(valueTextNode);
                this.LogDebug<VariablesStep>($"Updating variable '{variableName}' with Name {nVariable.Name} and ID : {variableId}");

                // Add variable ID to dictionary
                var finalId = designComponentId + "-" + variableId.Value;
                // Records the mapped type, so connectable members that reference this variable
                // later get the matching typed name.
                idType.Add(finalId, variableType);
                this.LogInformation<VariablesStep>($"Updated variable '{variableName}'");
            }
        }
        /// <summary>
        /// Splits the automation project ID with "\" and take the last element of it.
        /// </summary>
        protected internal string GetId(string id, char split)
        {
            // Example: "Page\V7" splits into two tokens, so the method returns "V7".
            string[] tokens = id.Split(split);
            var result = string.Empty;
            // Only exactly two tokens with a non-empty second one count; "V7", "A\B\V7" and
            // "Page\" all return an empty string.
            if (tokens.Length == 2 && !string.IsNullOrEmpty(tokens[1]))
                result = tokens[1];
            return result;
        }
    }
}
