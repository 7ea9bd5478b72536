/*
 * Rewrites the assembly reference lists in each design-component project file so they match what
 * the file actually uses. Run loads each file and gathers every existing assembly element, whether
 * directly under the component-info element or inside the reference element, and detaches them.
 * ProcessAssemblyNodes rebuilds the list from per-type defaults plus the kept old entries.
 * GetMissingAssemblies then adds assemblies inferred from the component elements, and the result
 * goes under the reference element before the file is saved. Assembly-name lists from the upgrade
 * helper are fetched lazily once per instance and reused for every file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Xml.Linq;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps;

[Service(typeof(IAssemblyReferenceStep))]
public class AssemblyReferenceStep : BaseStep, IAssemblyReferenceStep
{
    public AssemblyReferenceStep(
        IUpgradeHelper upgradeHelper,
        IProjectHelper projectHelper,
        IPersistenceService persistenceService,
        ITypeResolutionService typeResolutionService,
        IConsoleLogger logger) : base(logger)
    {
        mUpgradeHelper = upgradeHelper;
        mProjectHelper = projectHelper;
        mPersistenceService = persistenceService;
        mTypeResolutionService = typeResolutionService;
    }

    #region Overrides of BaseStep

    public override string Name => "Assembly references Upgrade";

    public override string RunDescription => "Upgrades Assembly references in all project files";

    /// <summary>
    /// The step is skipped when no solution file is set, since the project files are only looked up
    /// during Run.
    /// </summary>
    public override bool ShouldRun()
    {
        return !string.IsNullOrEmpty(SolutionFile);
    }


    public override StepResult Run()
    {
        var projectFiles = mProjectHelper.GetDesignComponentProjectFiles();

        // One failed file does not stop the loop; the flag only turns the overall result into
        // Error once every file has been tried.
        var result = true;
        foreach(var file in projectFiles)
        {
            try
            {
                this.LogDebug($"Started assembly references update for '{file}'");

                var project = mPersistenceService.Load(file);
                var xDocument = new XDocument().Parse(project, false);
                var rootElement = xDocument.Root;
                // Elements are matched by local name, so namespace prefixes in the project XML are
                // ignored; First throws if a required element is missing, which the catch below
                // reports as a failed file.
                var componentsInfoElement = rootElement.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_INFO_NODE);

                var typeNodeElement = componentsInfoElement.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.TYPE_NODE);
                var typeNodeValue = typeNodeElement.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                var assemblyReferenceNode = componentsInfoElement.Elements().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_REF_NODE);
                var assemblyNodes = componentsInfoElement.Elements().Where(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_NODE).ToList();
               
                var assemblyNode = new XElement(DesignCompXmlConsts.ASSEMBLY_NODE);
                var assemblyNodeValue = GetAssemblyNodeValue(typeNodeValue);
                assemblyNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, assemblyNodeValue);
                // The inserted element names the root type's own assembly from mTypeAssembly; for
                // a type not in that map its value attribute is an empty string.
                typeNodeElement.AddAfterSelf(assemblyNode);

                if (assemblyReferenceNode == null)
                {
                    // A file without a reference element gets one right after the new assembly
                    // element, so later additions always have a parent.
                    assemblyReferenceNode = new XElement(DesignCompXmlConsts.ASSEMBLY_REF_NODE);
                    assemblyNode.AddAfterSelf(assemblyReferenceNode);
                }
                else
                {
                    // Assembly elements already inside the reference element join the list, so
                    // both old layouts are merged into one.
                    assemblyNodes.AddRange(assemblyReferenceNode.Elements().Where(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_NODE).ToList());
                }

                // Detaching every old element from the tree before re-adding the rebuilt list is
                // what keeps the file from holding duplicates.
                assemblyNodes.Remove();

                assemblyNodes = ProcessAssemblyNodes(assemblyNodes, typeNodeValue).ToList();

                // The component element's direct children are the components that
                // GetMissingAssemblies scans for further assembly names.
                var componentsElement = rootElement.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
                var componentNodes = componentsElement.Elements().ToList();

                assemblyNodes = GetMissingAssemblies(assemblyNodes, componentNodes).ToList();

                assemblyReferenceNode.Add(assemblyNodes);

                var updatedProjectContent = xDocument.Serialize();

                mPersistenceService.Save(file, updatedProjectContent);
                this.LogInformation($"Updated assembly references for '{file}'");
            }
            catch (Exception ex)
            {
                result = false;
                this.LogError(ex,$"Error while updating assembly references for '{file}'");
            }
        }
        if (!result)
        {
            return StepResult.Error;
        }

        return StepResult.Success;
    }

    #endregion

    /// <summary>
    /// Returns defaults first, then each kept old entry reduced to its bare name, skipping names
    /// already present. Example: "RaltaRix.Controls, Version=…" becomes "RaltaRix.Controls" and is
    /// kept only if the helper lists it as valid. Returns null when either argument is null.
    /// </summary>
    public IEnumerable<XElement> ProcessAssemblyNodes(IList<XElement> assemblyNodes, string typeNodeValue)
    {
        if (assemblyNodes == null || typeNodeValue == null)
        {
            return null;
        }

        // The valid-name list is loaded on first use and cached in a field, so later files reuse
        // it.
        if (mValidRaltaRixTorrovioAssemblyNames == null)
        {
            mValidRaltaRixTorrovioAssemblyNames = mUpgradeHelper.GetValidRaltaRixTorrovioAssemblies().ToList();
        }

        var finalAssemblyNodes = new List<XElement>();

        finalAssemblyNodes.AddRange(GetDefaultAssemblies(typeNodeValue));

        foreach (var assemblyNode in assemblyNodes)
        {
            var localAssemblyNode = assemblyNode.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).FirstOrDefault();
            if (localAssemblyNode == null || string.IsNullOrWhiteSpace(localAssemblyNode.Value))
            {
                // Old elements with no value attribute, or a blank one, are dropped rather than
                // carried over.
                continue;
            }

            // Only the text before the first comma is kept, which strips any version or culture
            // parts from a full assembly name.
            var processedAssemblyNodeValue = localAssemblyNode.Value
                .Split(',')[0];
            var genericAssemblyNode = CreateAssemblyNode(processedAssemblyNodeValue);

            // Names starting with RaltaRix or Torrovio survive only if they are in the valid list;
            // names with any other prefix are always kept.
            if ((processedAssemblyNodeValue.StartsWith("RaltaRix")
                 || processedAssemblyNodeValue.StartsWith("Torrovio"))
                && !mValidRaltaRixTorrovioAssemblyNames.Contains(processedAssemblyNodeValue))
            {
                continue;
            }


            // Duplicates are found by the first attribute, which for elements built by
            // CreateAssemblyNode is the value attribute.
            var existingAssemblyNode = finalAssemblyNodes.FirstOrDefault(n => n.FirstAttribute?.Value == processedAssemblyNodeValue);
            if (existingAssemblyNode == null)
            {
                finalAssemblyNodes.Add(genericAssemblyNode);
            }
        }

        return finalAssemblyNodes;
    }

    /// <summary>
    /// Every type gets System and RaltaRix; the switch adds further assemblies for known root
    /// types, and any other type gets only those two. An empty type yields null instead of a list.
    /// </summary>
    public IEnumerable<XElement> GetDefaultAssemblies(string typeValue)
    {
        if (string.IsNullOrEmpty(typeValue))
        {
            return null;
        }

        var assemblyNodes = new List<XElement>
        {
            CreateAssemblyNode("System"),
            CreateAssemblyNode("RaltaRix"),
        };
        switch (typeValue)
        {
            case "RaltaRix.Automation.Automator":
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Automation"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Controls"));
                break;
            case "RaltaRix.Design.DesignForm":
            case "RaltaRix.Design.DesignAppBar":
                assemblyNodes.Add(CreateAssemblyNode("System.Windows.Forms"));
                break;
            case "RaltaRix.Automation.GlobalContainer":
                assemblyNodes.Add(CreateAssemblyNode("mscorlib"));
                assemblyNodes.Add(CreateAssemblyNode("System.Windows.Forms"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Automation"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Controls"));
                break;
            case "RaltaRix.Adapters.Windows.WindowsAdapter":
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Windows"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.ApplicationFramework"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.OCR"));
                break;
            case "RaltaRix.Adapters.Web.WebAdapter":
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Windows"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Web"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.ApplicationFramework"));
                break;
            case "RaltaRix.Adapters.Web.Universal.UniversalWebAdapter":
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Windows"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Web.WebBase"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Web.Universal"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Virtual"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.ApplicationFramework"));
                break;
            case "RaltaRix.Adapters.Text.Console.ConsoleAdapter":
                assemblyNodes.Add(CreateAssemblyNode("mscorlib"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Text"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Text.Console"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Windows"));
                break;
            // These host adapter types share one set of extra assemblies.
            case "RaltaRix.Adapters.Text.Host.WinHllapi.WinHllapiAdapter":
            case "RaltaRix.Adapters.Text.Host.Milavia.Ctt.THllapi.CttTHllapiAdapter":
            case "RaltaRix.Adapters.Text.Host.Fujitsu.HostTalk.IclHllapi.HostTalkIclHllapiAdapter":
            case "RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection.WinHllapi.ReflectionWinHllapiAdapter":
            case "RaltaRix.Adapters.Text.Host.IBM.PComm.WinHllapi.PCommWinHllapiAdapter":
                assemblyNodes.Add(CreateAssemblyNode("mscorlib"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Text"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Text.Host"));
                assemblyNodes.Add(CreateAssemblyNode("RaltaRix.Adapters.Windows"));
                break;
        }

        return assemblyNodes;
    }

    /// <summary>
    /// An empty or null value yields an assembly element with no value attribute, which the
    /// duplicate checks never match, since they compare the first attribute.
    /// </summary>
    public XElement CreateAssemblyNode(string assemblyValue)
    {
        var assemblyNode = new XElement(DesignCompXmlConsts.ASSEMBLY_NODE);
        if (string.IsNullOrEmpty(assemblyValue))
        {
            return assemblyNode;
        }

        assemblyNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, assemblyValue);
        return assemblyNode;
    }

    /// <summary>
    /// Unknown or empty types map to an empty string rather than null.
    /// </summary>
    public string GetAssemblyNodeValue(string typeValue)
    {
        if (string.IsNullOrEmpty(typeValue))
        {
            return string.Empty;
        }

        return !mTypeAssembly.ContainsKey(typeValue) ? string.Empty : mTypeAssembly[typeValue];
    }

    /// <summary>
    /// Works in place: it adds to the list passed in and returns that same list. For each component
    /// it tries the resolved full type name, or the element name if resolution fails, then the
    /// element name again, plus nested names for designs, adapters and connectable elements.
    /// Returns null when the list is null.
    /// </summary>
    public IEnumerable<XElement> GetMissingAssemblies(IList<XElement> assemblyNodes, IList<XElement> elementNodes)
    {
        if (assemblyNodes == null)
        {
            return null;
        }

        // Both lists must be loaded before any call to GetAssemblyValue, which reads them without
        // a null check; they are cached for later files.
        if (mValidAssemblyNames == null)
        {
            mValidAssemblyNames = mUpgradeHelper.GetAllValidAssemblies().ToList();
        }

        if (mPublicAssemblyNames == null)
        {
            mPublicAssemblyNames = mUpgradeHelper.GetPublicAssemblies().ToList();
        }

        foreach (var componentElement in elementNodes)
        {
            var nodeName = componentElement.Name.LocalName;
            // The type resolution service may return null for names it cannot resolve, in which
            // case the element's own name is used instead.
            var nodeFullName = mTypeResolutionService.GetType(nodeName)?.FullName;
            var processedAssemblyNodeValue = GetAssemblyValue(nodeFullName ?? nodeName);
            AddAssemblyNode(assemblyNodes, processedAssemblyNodeValue);
            // Substring matching means any element whose name contains "Adapter" has the children
            // of its Items descendants scanned, with each child's element name mapped to an
            // assembly.
            if (nodeName.Contains("RaltaRix.Design.DesignForm") || nodeName.Contains("Adapter"))
            {
                var objectNodes = componentElement.Descendants().Where(n => n.Name.LocalName == "Items");
                
                foreach (var objectNode in objectNodes)
                {
                    var childNodes = objectNode.Elements();
                    foreach (var childNode in childNodes)
                    {
                        var childNodeName = childNode.Name.LocalName;
                        processedAssemblyNodeValue = GetAssemblyValue(childNodeName);
                        AddAssemblyNode(assemblyNodes, processedAssemblyNodeValue);
                    }
                }
            }

            // Connectable elements name their types in attributes rather than element names, so
            // the instance type and each type-name descendant's value attribute are mapped as
            // well.
            if (nodeName.Equals(DesignCompXmlConsts.CONNECTABLE_PROPERTIES)
                || nodeName.Equals(DesignCompXmlConsts.CONNECTABLE_METHOD)
                || nodeName.Equals(DesignCompXmlConsts.CONNECTABLE_EVENT))
            {
                var instanceTypeNode = componentElement.Elements().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
                // If the instance-type element is missing, the null-conditional passes null and
                // GetAssemblyValue returns empty, so nothing is added.
                processedAssemblyNodeValue = GetAssemblyValue(instanceTypeNode?.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value);
                AddAssemblyNode(assemblyNodes, processedAssemblyNodeValue);
                var typeNameNodes = componentElement.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.TYPE_NAME_ATTRIBUTE);

                foreach (var node in typeNameNodes)
                {
                    processedAssemblyNodeValue = GetAssemblyValue(node.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value);
                    AddAssemblyNode(assemblyNodes, processedAssemblyNodeValue);
                }
            }

            processedAssemblyNodeValue = GetAssemblyValue(nodeName);
            AddAssemblyNode(assemblyNodes, processedAssemblyNodeValue);
        }

        return assemblyNodes;
    }

    /// <summary>
    /// Adds an element only for a non-empty name not already in the list, so repeated hits across
    /// components leave one entry per assembly.
    /// </summary>
    public void AddAssemblyNode(IList<XElement> assemblyNodes, string processedAssemblyNodeValue)
    {
        if (assemblyNodes == null || string.IsNullOrEmpty(processedAssemblyNodeValue))
        {
            return;
        }

        var existingAssemblyNode = assemblyNodes.FirstOrDefault(n => n.FirstAttribute?.Value == processedAssemblyNodeValue);
        if (existingAssemblyNode != null)
        {
            return;
        }

        var assemblyNode = CreateAssemblyNode(processedAssemblyNodeValue);
        assemblyNodes.Add(assemblyNode);
    }

    /// <summary>
    /// Walks a dotted name up to the longest prefix found in the valid or public lists. Example:
    /// "RaltaRix.Adapters.Web.WebAdapter" is not listed, so "RaltaRix.Adapters.Web" is tried next
    /// and returned if listed. A name with no dot that is not listed yields an empty string.
    /// </summary>
    public string GetAssemblyValue(string nodeValue)
    {
        if (string.IsNullOrEmpty(nodeValue))
        {
            return string.Empty;
        }

        if (mValidAssemblyNames.Contains(nodeValue) || mPublicAssemblyNames.Contains(nodeValue))
        {
            return nodeValue;
        }

        if (!nodeValue.Contains('.'))
        {
            return string.Empty;
        }

        // Each step removes the last dot and everything after it, so the recursion ends either on
        // a listed name or on a name with no dot.
        nodeValue = nodeValue.Remove(nodeValue.LastIndexOf('.'));
        return GetAssemblyValue(nodeValue);
    }


    /// <summary>
    /// Maps each supported root type to the assembly that defines it; GetAssemblyNodeValue reads it
    /// to fill the assembly element placed after the type element.
    /// </summary>
    private readonly Dictionary<string, string> mTypeAssembly = new()
    {
        { "RaltaRix.Design.DesignForm", "RaltaRix" },
        { "RaltaRix.Design.DesignAppBar", "RaltaRix" },
        { "RaltaRix.Automation.Automator", "RaltaRix.Automation" },
        { "RaltaRix.Automation.GlobalContainer", "RaltaRix.Automation" },
        { "RaltaRix.Adapters.Windows.WindowsAdapter", "RaltaRix.Adapters.Windows" },
        { "RaltaRix.Adapters.Web.WebAdapter", "RaltaRix.Adapters.Web" },
        { "RaltaRix.Adapters.Web.Universal.UniversalWebAdapter", "RaltaRix.Adapters.Web.Universal" },
        { "RaltaRix.Adapters.Text.Console.ConsoleAdapter", "RaltaRix.Adapters.Text.Console" },
        { "RaltaRix.Adapters.Text.Host.WinHllapi.WinHllapiAdapter", "RaltaRix.Adapters.Text.Host" },
        { "RaltaRix.Adapters.Text.Host.Milavia.Ctt.THllapi.CttTHllapiAdapter", "RaltaRix.Adapters.Text.Host" },
        { "RaltaRix.Adapters.Text.Host.Fujitsu.HostTalk.IclHllapi.HostTalkIclHllapiAdapter", "RaltaRix.Adapters.Text.Host" },
        { "RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection.WinHllapi.ReflectionWinHllapiAdapter", "RaltaRix.Adapters.Text.Host" },
        { "RaltaRix.Adapters.Text.Host.IBM.PComm.WinHllapi.PCommWinHllapiAdapter", "RaltaRix.Adapters.Text.Host" }
    };

    private readonly IUpgradeHelper mUpgradeHelper;
    private readonly IProjectHelper mProjectHelper;
    private readonly IPersistenceService mPersistenceService;
    private readonly ITypeResolutionService mTypeResolutionService;

    /// <summary>
    /// These caches stay null until first needed and are then kept for the life of the instance.
    /// </summary>
    private List<string> mValidRaltaRixTorrovioAssemblyNames;
    private List<string> mValidAssemblyNames;
    private List<string> mPublicAssemblyNames;
}
