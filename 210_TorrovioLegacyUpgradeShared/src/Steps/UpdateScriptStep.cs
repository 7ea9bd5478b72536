/*
 * Run upgrades script references in a project in four passes over its files, and any per-file
 * exception or missing container ID turns the final result into Error while the remaining files
 * are still processed. The first pass reads globals files and maps each script ID to a new name
 * built from its container ID. The second pass rewrites type and assembly names that match
 * Dynamic.Script_ in globals and automation files. The third parses script code files to collect
 * method signatures, and the fourth repairs ParamsLength on matching script method calls in
 * automation files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Services;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps;

[Service(typeof(IUpdateScriptStep))]
public class UpdateScriptStep : BaseStep, IUpdateScriptStep
{
    /// <summary>
    /// Marks an automation node as belonging to a script instance; pass two compares it ignoring
    /// case, while pass four requires an exact ordinal match.
    /// </summary>
    private const string SCRIPT_INSTANCE_TYPE_NAME = "RaltaRix.Script.Custom.Script";
    /// <summary>
    /// Lookbehind pattern that takes the first run of word characters directly after a dot, e.g.
    /// "Script.Run" gives "Run" and "A.B.C" gives "B"; a value with no dot gives an empty match.
    /// </summary>
    private const string MEMBER_DETAILS_PATTERN = @"(?<=\.)\w+";

    /// <summary>
    /// Injected services used only by Run: the project helper lists files, persistence loads and
    /// saves file text, and the compilation service parses script source into a syntax tree.
    /// </summary>
    private readonly IProjectHelper mProjectHelper;
    private readonly IPersistenceService mPersistenceService;
    private readonly ICompilationService mCompilationService;

    #region Constructors

    public UpdateScriptStep(IProjectHelper projectHelper, IPersistenceService persistenceService,
        ICompilationService compilationService, IConsoleLogger logger) : base(logger)
    {
        mProjectHelper = projectHelper;
        mPersistenceService = persistenceService;
        mCompilationService = compilationService;
    }
    #endregion

    #region IUpdateScriptStep properties
    public override string Name => "Update Scripts";

    public override string RunDescription => "Update script components related values.";

    public override string OptionsFlag => "UpdateScripts";
    #endregion

    #region IUpdateScriptStep methods
    /// <summary>
    /// The passes depend on each other in order: the scriptsInfo map from the first pass drives the
    /// second, and the method list from the third drives the fourth.
    /// </summary>
    public override StepResult Run()
    {
        // Materialized once because passes one, two and four each enumerate it; pass three uses
        // the wider GetProjectFiles list instead.
        var projectFiles = mProjectHelper.GetDesignComponentProjectFiles().ToList();
        var errorFree = true;

        // Get all 'script' components indexed by 'script' name with 'container' name as prefix
        var scriptsInfo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var filePath in projectFiles)
        {
            try
            {
                // Only globals files declare script components, so pass one ignores every other
                // extension.
                if (!Path.GetExtension(filePath).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                LogDebug($"Start gathering scripts in globals file '{filePath}'.");

                var xmlString = mPersistenceService.Load(filePath);
                var xdoc = new XDocument().Parse(xmlString, false);
                var rootElement = xdoc.Root!;

                // Only the first container element is read, so every script in the file is
                // prefixed with that container's ID.
                var containerElement = rootElement.Descendants()
                    .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.GLOBAL_CONTAINER);
                var containerId = containerElement?.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                // Without a container ID the file's scripts are never mapped, so their references
                // stay unchanged in pass two, and the run is reported as an error.
                if (string.IsNullOrWhiteSpace(containerId))
                {
                    errorFree = false;
                    LogWarning($"No valid ID found for '{DesignCompXmlConsts.GLOBAL_CONTAINER}' in globals file '{filePath}'.");
                    continue;
                }

                var scriptsInFile = rootElement.Descendants()
                    .Where(n => n.Name.LocalName == DesignCompXmlConsts.SCRIPT);
                foreach (var scriptNode in scriptsInFile)
                {
                    var scriptName = scriptNode.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
                    if (!string.IsNullOrWhiteSpace(scriptName))
                    {
                        // Example: container "Globals-1" and script "Script-Main" store key
                        // "Script-Main" with value "Globals_1_Script_Main"; keys ignore case and a
                        // repeated script ID keeps the last value found.
                        scriptsInfo[scriptName] = $"{containerId.Replace('-', '_')}_{scriptName.Replace('-', '_')}";
                        LogDebug($"Found script '{scriptName}' from container '{containerId}'.");
                    }
                }
            }
            catch (Exception exp)
            {
                errorFree = false;
                LogError(exp, $"Error while gathering scripts in globals file '{filePath}'.");
            }
        }

        // Returning here also skips passes three and four, so ParamsLength is never repaired in a
        // project without mapped scripts.
        if (scriptsInfo.Count == 0)
        {
            LogDebug("No valid script component found in project.");
            return errorFree ? StepResult.Success : StepResult.Error;
        }

        // Update 'script' components related values
        var regex = new Regex(@"Dynamic\.Script_(.+)\.(.*)", RegexOptions.IgnoreCase);
        foreach (var filePath in projectFiles)
        {
            try
            {
                // Pass two edits both globals and automation files, reloading each from disk
                // because pass one kept only the script map.
                var extension = Path.GetExtension(filePath);
                if (!extension.Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase) &&
                    !extension.Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var xmlString = mPersistenceService.Load(filePath);
                var xdoc = new XDocument().Parse(xmlString, false);
                var rootElement = xdoc.Root!;

                LogDebug($"Start updating TypeProxy section script related values in file '{filePath}'.");

                // TypeProxy section
                var scriptTypeProxyNodeList = rootElement.Descendants()
                    .Where(n => n.Name.LocalName == DesignCompXmlConsts.TYPE_PROXY);
                foreach (var tpNode in scriptTypeProxyNodeList)
                {
                    var proxiedTypeNameNode = tpNode.Descendants().FirstOrDefault(n =>
                        n.Name.LocalName == DesignCompXmlConsts.PROXIED_TYPE_NAME_NODE);
                    var proxiedTypeNameValueAttribute = proxiedTypeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);
                    var proxiedTypeNameValue = proxiedTypeNameValueAttribute?.Value;

                    // Get new script name
                    if (proxiedTypeNameValue != null && regex.Match(proxiedTypeNameValue) is var match && match.Success
                        && proxiedTypeNameValue.IndexOf(", ", StringComparison.OrdinalIgnoreCase) is var idx && idx >= 0)
                    {
                        // Example: "Dynamic.Script_Main.Foo, OldAsm" gives group 1 "Main", so the
                        // lookup key is "Script-Main"; the value is cut at ", " and becomes
                        // "Dynamic.Script_Main.Foo, Globals_1_Script_Main", and a value without ",
                        // " is left alone.
                        var scriptName = $"Script-{match.Groups[1].Value}";
                        if (scriptsInfo.ContainsKey(scriptName))
                        {
                            proxiedTypeNameValueAttribute!.Value = proxiedTypeNameValue.Remove(idx) + ", " + scriptsInfo[scriptName];
                            LogDebug($"Replace old '{DesignCompXmlConsts.PROXIED_TYPE_NAME_NODE}' value '{proxiedTypeNameValue}' with new value '{proxiedTypeNameValueAttribute.Value}'.");
                        }
                    }
                }

                LogDebug($"Start updating DynamicPropertyInfo section script related values in file '{filePath}'.");

                // DynamicPropertyInfo section
                var scriptDynamicPropertyNodeList = rootElement.Descendants()
                    .Where(n => n.Name.LocalName == DesignCompXmlConsts.DYNAMIC_PROPERTY_INFO);
                foreach (var dpiNode in scriptDynamicPropertyNodeList)
                {
                    // Both attributes must be present; only the assembly attribute is rewritten,
                    // while the type attribute is just read for the regex match.
                    var typeAttribute = dpiNode.Attribute(DesignCompXmlConsts.TYPE_ATTRIBUTE);
                    var typeAssemblyAttribute = dpiNode.Attribute(DesignCompXmlConsts.TYPE_ASSEMBLY_ATTRIBUTE);
                    var typeValue = typeAttribute?.Value;
                    var typeAssemblyValue = typeAssemblyAttribute?.Value;

                    if (typeValue != null && typeAssemblyValue != null)
                    {
                        // Get new script name
                        if (regex.Match(typeValue) is var match && match.Success)
                        {
                            var scriptName = $"Script-{match.Groups[1].Value}";
                            if (scriptsInfo.ContainsKey(scriptName))
                            {
                                typeAssemblyAttribute!.Value = scriptsInfo[scriptName] + ", Version=0.0.0.0, Culture=neutral, PublicKeyToken=null";
                                LogDebug($"Replace old '{DesignCompXmlConsts.TYPE_ASSEMBLY_ATTRIBUTE}' value '{typeAssemblyValue}' with new value '{typeAssemblyAttribute!.Value}'.");
                            }
                        }
                    }
                }

                // Connectable methods, properties and events all carry member prototypes whose
                // type references are updated the same way.
                var script2RaltaRixAutomationNodeList = rootElement.Descendants().Where(n =>
                    n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD
                    || n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_PROPERTIES
                    || n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_EVENT);

                foreach (var raltaRixAutomationNode in script2RaltaRixAutomationNodeList)
                {
                    // If a details or instance-type node exists without a value attribute, this
                    // dereference throws, the catch below logs it and the file is not saved.
                    var memberName = raltaRixAutomationNode.Descendants().FirstOrDefault(n =>
                        n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE)?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)!.Value;
                    var instanceTypeName = raltaRixAutomationNode.Descendants().FirstOrDefault(n =>
                        n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE)?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)!.Value;

                    string? newMemberName = null;
                    if (!string.IsNullOrWhiteSpace(memberName) && !string.IsNullOrWhiteSpace(instanceTypeName))
                    {
                        // The shortened member name is computed once per connectable node and
                        // applied to each of its prototypes below.
                        newMemberName = Regex.Match(memberName, MEMBER_DETAILS_PATTERN).Value;
                    }

                    var memberPrototypeNodeList = raltaRixAutomationNode.Descendants().Where(n =>
                        n.Name.LocalName == DesignCompXmlConsts.MEMBER_PROTOTYPE);
                    foreach (var memberPrototypeNode in memberPrototypeNodeList)
                    {
                        // The TYPE_NAME_ATTRIBUTE constant is used here as an element name, not an
                        // attribute name.
                        var typeNameNode = memberPrototypeNode.Descendants().FirstOrDefault(n =>
                            n.Name.LocalName == DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE);
                        var typeNameValueAttribute = typeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);

                        var assemblyTypeNameNode = memberPrototypeNode.Descendants().FirstOrDefault(n =>
                            n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_TYPE_NAME);
                        var assemblyTypeNameValueAttribute = assemblyTypeNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE);

                        var typeValue = typeNameValueAttribute?.Value;
                        var assemblyTypeNameValue = assemblyTypeNameValueAttribute?.Value;

                        if (typeValue != null && assemblyTypeNameValue != null)
                        {
                            // Get new script name
                            if (regex.Match(typeValue) is var match && match.Success)
                            {
                                var scriptName = $"Script-{match.Groups[1].Value}";
                                if (scriptsInfo.ContainsKey(scriptName))
                                {
                                    // Unlike the DynamicPropertyInfo section, this stores only the
                                    // bare mapped name with no version suffix.
                                    assemblyTypeNameValueAttribute!.Value = scriptsInfo[scriptName];
                                    LogDebug($"Replaced old '{DesignCompXmlConsts.ASSEMBLY_TYPE_NAME}' value '{assemblyTypeNameValue}' with new value '{assemblyTypeNameValueAttribute!.Value}'.");
                                }
                            }
                        }

                        // for scripts, change member name value for dynamic properties
                        if (!string.IsNullOrWhiteSpace(newMemberName) &&
                            instanceTypeName!.Equals(SCRIPT_INSTANCE_TYPE_NAME, StringComparison.OrdinalIgnoreCase))
                        {
                            // Runs only when the instance type equals the script type name and a
                            // non-empty member name was extracted; each prototype is expected to
                            // contain a member-name node.
                            var memberNameNode = memberPrototypeNode.Descendants().FirstOrDefault(n =>
                                n.Name.LocalName == DesignCompXmlConsts.MEMBER_NAME_NODE);

                            memberNameNode!.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, newMemberName);
                        }
                    }
                }

                LogInformation($"Finished updating script related values. Saving new values to file '{filePath}'.");

                // The file is always written back in this pass, even when no value matched.
                var newXmlString = xdoc.Serialize();
                mPersistenceService.Save(filePath, newXmlString);
            }
            catch (Exception exp)
            {
                errorFree = false;
                LogError(exp, $"Error while updating script related values in file '{filePath}'.");
            }
        }

        // Update automation style script blocks
        // gather all script component method names and method params number from the script code
        var scriptMethodsInfo = new Dictionary<string, List<ParamsMethodInfo>>();
        // Method info is keyed by script name with the default case-sensitive comparer, unlike the
        // case-insensitive scriptsInfo.
        foreach (var filePath in mProjectHelper.GetProjectFiles())
        {
            try
            {
                if (!Path.GetExtension(filePath).Equals(UpgradeConsts.TORROVIO_SCRIPT_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                LogDebug($"Start gathering script methods in file '{filePath}'.");

                var codeString = mPersistenceService.Load(filePath);
                var tempScriptFileTree = mCompilationService.Parse(codeString);
                var tempScriptFileTreeRoot = tempScriptFileTree.GetRoot();

                foreach (var methodDeclaration in
                    tempScriptFileTreeRoot.DescendantNodes().OfType<MethodDeclarationSyntax>())
                {
                    // Auto-gen functions have at least one 'out' param; skip them
                    if (methodDeclaration.ParameterList.Parameters.Any(i => i.Modifiers.Any(j => j.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.OutKeyword))))
                    {
                        continue;
                    }

                    // The script name is the part after the last dot of the file name without
                    // extension, e.g. "App.Scripts.Main.ext" gives "Main"; with no dot,
                    // LastIndexOf returns -1 and the whole name is kept.
                    var fileNameWoExt = Path.GetFileNameWithoutExtension(filePath);
                    var scriptName = fileNameWoExt[(fileNameWoExt.LastIndexOf(".") + 1)..];
                    // An entry is created only once a method qualifies, so a script file whose
                    // methods all have out parameters adds nothing.
                    if (!scriptMethodsInfo.ContainsKey(scriptName))
                    {
                        scriptMethodsInfo[scriptName] = [];
                    }

                    // Parameter names are kept in declaration order for the exact sequence
                    // comparison in pass four, and overloads are stored as separate entries.
                    var methodInfo = new ParamsMethodInfo { MethodName = methodDeclaration.Identifier.Text };
                    foreach (var param in methodDeclaration.ParameterList.Parameters)
                        methodInfo.ParamNames.Add(param.Identifier.Text);
                    scriptMethodsInfo[scriptName].Add(methodInfo);
                }
            }
            catch (Exception exp)
            {
                errorFree = false;
                LogError(exp, $"Error while processing methods in '{filePath}'.");
            }
        }

        // Set method 'ParamsLength' attribute value from the 'ParamsDefaultValues' element when it is 0
        if (scriptMethodsInfo.Any())
        {
            // Pass four reads automation files only, parses them with XElement directly, and saves
            // a file only when at least one script method node was accepted.
            foreach (var filePath in projectFiles)
            {
                try
                {
                    if (!Path.GetExtension(filePath).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    LogDebug($"Start gathering script automation blocks in '{filePath};.");

                    var updatedFile = false;
                    var codeString = mPersistenceService.Load(filePath);
                    var root = XElement.Parse(codeString);
                    foreach (var raltaRixAutomationNode in
                        root.Descendants().Where(n => n.Name.LocalName == "RaltaRix.Automation.ConnectableMethod"))
                    {
                        var instanceTypeName =
                            raltaRixAutomationNode.Element("InstanceTypeName")?.Attribute("Value")?.Value;
                        // Here the comparison is exact and case-sensitive, so a differently cased
                        // instance type is skipped.
                        if (instanceTypeName != SCRIPT_INSTANCE_TYPE_NAME)
                        {
                            continue;
                        }

                        var instanceUniqueId = raltaRixAutomationNode.Element("InstanceUniqueId")?.Attribute("Value")?.Value;
                        if (instanceUniqueId == null)
                        {
                            continue;
                        }

                        // Example: "Folder\Main" gives "Main"; with no backslash, LastIndexOf
                        // returns -1 and the whole ID is used.
                        var scriptName = instanceUniqueId.Substring(instanceUniqueId.LastIndexOf("\\", StringComparison.Ordinal) + 1);

                        if (!scriptMethodsInfo.ContainsKey(scriptName))
                        {
                            continue;
                        }

                        // method name
                        var methodName = raltaRixAutomationNode.Descendants()
                            .FirstOrDefault(i => i.Name.LocalName == "MemberName")?.Attribute("Value")?.Value;
                        // Method names must match case-sensitively; a missing MemberName yields
                        // null, which never matches.
                        if (!scriptMethodsInfo[scriptName].Any(i => i.MethodName == methodName))
                        {
                            continue;
                        }

                        // method param names
                        IEnumerable<string?>? methodParamNames = raltaRixAutomationNode.Descendants()
                            .Where(i => i.Name.LocalName == "ParamName")?.Select(i => i.Attribute("Value")?.Value);
                        // Names must match in both order and count; a node with no ParamName
                        // elements matches only a parameterless method.
                        if (!scriptMethodsInfo[scriptName].Any(i => i.ParamNames.SequenceEqual(methodParamNames!)))
                        {
                            continue;
                        }

                        // param default values
                        var pdvLen = 0;
                        var methodParamsDefaultValuesElement =
                            raltaRixAutomationNode.Descendants().FirstOrDefault(i =>
                                i.Name.LocalName == "ParamsDefaultValues");
                        if (methodParamsDefaultValuesElement != null)
                        {
                            // Counts every nested element, not only direct children, so nested
                            // structure inside a default value adds to the total.
                            pdvLen = methodParamsDefaultValuesElement.Descendants().Count();
                        }

                        // params length attribute
                        var methodParamsLenAttribute = raltaRixAutomationNode.Element("ParamsLength")
                            ?.Attribute("Value");
                        // Example: ParamsLength "0" with two default-value descendants becomes 3;
                        // a nonzero or unparsable value is left unchanged.
                        if (methodParamsLenAttribute?.Value != null &&
                            int.TryParse(methodParamsLenAttribute.Value, out var methodParamsLen) &&
                            methodParamsLen == 0)
                        {
                            // only change 'ParamsLength' value if it's 0
                            methodParamsLenAttribute.SetValue(1 + pdvLen);
                        }

                        // Set for every accepted node, even when ParamsLength was not zero, so the
                        // file is rewritten anyway.
                        updatedFile = true;
                    }

                    if (!updatedFile)
                    {
                        continue;
                    }

                    var newXmlString = root.ToString();
                    mPersistenceService.Save(filePath, newXmlString);

                    LogDebug($"Updated script automation blocks in '{filePath};.");
                }
                catch (Exception exp)
                {
                    errorFree = false;
                    LogError(exp, $"Error while gathering script automation blocks in '{filePath}'.");
                }
            }
        }

        // Success only if no file threw during any pass and every globals file in pass one had a
        // container ID.
        return errorFree ? StepResult.Success : StepResult.Error;
    }
    #endregion

    #region Private class
    /// <summary>
    /// One entry per parsed method without out parameters; ParamNames is get-only and filled after
    /// construction.
    /// </summary>
    private class ParamsMethodInfo
    {
        public string? MethodName { get; set; }
        public List<string> ParamNames { get; } = [];
    }
    #endregion
}
