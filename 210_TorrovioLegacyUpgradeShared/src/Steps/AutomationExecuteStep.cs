/*
 * Adds parameter names to the Execute calls made on automations, using the files whose names end
 * with the automation extension. For each such file, it finds connectable methods whose member
 * details read ".Execute() Method" and that have no ParamName yet. It then finds the automation
 * being run, first by instance id through an id-to-file map and then by matching the component
 * name to a file name. It reads the named params of that automation's entry block and writes one
 * ParamName into each parameter prototype. A file is saved only if some method in it was changed.
 * An exception in one file marks the step as failed, but the remaining files are still processed.
 */
using System.IO;
using System.Xml.Linq;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps;

[Service(typeof(IAutomationExecuteStep), ServiceType.Singleton, SupportedContainers.All)]
public class AutomationExecuteStep : BaseStep, IAutomationExecuteStep
{
    private readonly IProjectHelper mProjectHelper;
    private readonly IPersistenceService mPersistenceService;

    public AutomationExecuteStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
    {
        mProjectHelper = projectHelper;
        mPersistenceService = persistenceService;
    }

    public override string Name { get => "Automation Execute Upgrade"; }

    public override string RunDescription => "Upgrades automation execute methods.";

    public override string OptionsFlag => "AutomationExecuteUpgrade";

    public override StepResult Run()
    {
        bool success = true;

        List<string> automationFiles = mProjectHelper.GetDesignComponentProjectFiles()
            .Where(f => f.EndsWith(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION))
            .ToList();

        // Stays null until a method with an instance id needs it, so every automation file is
        // reread at most once per Run and only when required.
        Dictionary<string, string>? automationIdLocationMap = null;

        foreach (var file in automationFiles)
        {
            try
            {
                // Tracked per file and set only after a method passes every check, so files whose
                // methods were all skipped are never rewritten.
                bool changed = false;
                string xmlFile = mPersistenceService.Load(file);
                XDocument doc = XDocument.Parse(xmlFile);
                XElement root = doc.Root!;

                List<XElement> connectableMethods = [.. root.Descendants()
                    .Where(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_METHOD)];

                if (!connectableMethods.Any())
                {
                    continue;
                }

                foreach (var method in connectableMethods)
                {
                    var memberDetailsNode = method.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.MEMBER_DETAILS_NODE);
                    var memberName = memberDetailsNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                    // A method with no member details node yields a null name and is skipped like
                    // any other non-Execute method.
                    if (memberName != ".Execute() Method")
                    {
                        continue;
                    }

                    var argumentVariations = method.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.PARAMETER_PROTOTYPE).ToList();
                    // If any prototype already carries a ParamName, the whole method is left
                    // alone, so running the step again adds no second ParamName.
                    if (argumentVariations.Descendants().Any(n => n.Name.LocalName == "ParamName"))
                    {
                        continue;
                    }

                    this.LogInformation($"Found an automation execute method in '{file}' which needs to be updated.");

                    string? automationId = null;
                    string? componentNameValue = null;

                    var instanceIdNode = method.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                    var instanceId = instanceIdNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                    if (!string.IsNullOrWhiteSpace(instanceId))
                    {
                        // The map is built from the saved files in persistence, not from the
                        // in-memory document being edited.
                        automationIdLocationMap ??= BuildAutomationIdLookup(automationFiles);
                        // An unknown id leaves automationId null, which lets the component-name
                        // fallback below run.
                        automationIdLocationMap!.TryGetValue(instanceId!, out automationId);
                    }

                    var componentNameNode = method.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);
                    componentNameValue = componentNameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                    if (automationId is null && componentNameValue is not null)
                    {
                        // This fallback compares the component name with each file name without
                        // its extension, so a component "Orders" matches a path ending in "Orders"
                        // plus the extension. Either way, automationId ends up holding a file
                        // path.
                        automationId = automationFiles.FirstOrDefault(i => componentNameValue == Path.GetFileNameWithoutExtension(i));
                    }

                    // Used only in log text, with missing values shown as EMPTY.
                    string mNameElementValue = $"ComponentName: {componentNameValue ?? "EMPTY"}, InstanceUniqueId: {instanceId ?? "EMPTY"}";
                    if (automationId is null)
                    {
                        this.LogWarning($"Unable to find automation '{mNameElementValue}'. The execute method in '{file}' cannot be updated.");
                        this.LogWarning($"Please confirm the '{mNameElementValue}' automation is part of the solution being upgraded.");
                        continue;
                    }

                    this.LogInformation($"Found the automation being executed: '{automationId}'");
                    // The target automation is only read here and is never saved.
                    var automationXml = mPersistenceService.Load(automationId!);
                    var automationDoc = XDocument.Parse(automationXml);
                    var automationRoot = automationDoc.Root!;

                    var automator = automationRoot.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
                    XElement? entrypointParameters = null;
                    if (automator is not null)
                    {
                        // Only the first automator is searched, and only the first dynamic method
                        // info whose blockTypeName equals the entry block type is used.
                        entrypointParameters = automator.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DYNAMIC_METHOD_INFO && n.Attribute("blockTypeName")?.Value == DesignCompXmlConsts.ENTRY_BLOCK_TYPE_NAME);
                    }

                    if (entrypointParameters is null)
                    {
                        this.LogWarning($"No EntryPoint parameters found for execute method in '{automationId}'.");
                        continue;
                    }

                    var entryPointParamNames = new List<string>();
                    // Names are kept in document order, because their index is matched against
                    // prototype positions below. Params without a name attribute are dropped,
                    // which can cause the count check to fail.
                    foreach (var param in entrypointParameters.Descendants().Where(i => i.Name.LocalName == "param"))
                    {
                        string? paramName = param.Attribute("name")?.Value;
                        if (paramName is not null)
                        {
                            entryPointParamNames.Add(paramName);
                        }
                    }

                    // The counts must match exactly. On a mismatch the method is left untouched
                    // and does not set changed.
                    if (entryPointParamNames.Count != argumentVariations.Count)
                    {
                        this.LogWarning($"Number of parameters in EntryPoint does not match number of parameters in Execute method in '{file}'.");
                        continue;
                    }

                    // This is set before any prototype is written, so the file is saved even if
                    // every prototype is later skipped.
                    changed = true;

                    // Positions in the method may not be contiguous,
                    // so claim any valid positions up front and use the spare entry points
                    // for prototypes with missing or out-of-range positions.
                    var claimedPositions = new HashSet<int>();
                    // The first pass claims the valid positions. For example, with 3 entry params
                    // and prototypes at positions "0", "2" and "x", the claimed set is {0,2}, the
                    // spare queue is [1], and the "x" prototype later gets name index 1.
                    foreach (var argumentVariation in argumentVariations)
                    {
                        var positionValue = argumentVariation.Elements().FirstOrDefault(e => e.Name.LocalName == "Position")
                            ?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                        if (int.TryParse(positionValue, out int existingPosition)
                            && existingPosition >= 0 && existingPosition < entryPointParamNames.Count)
                        {
                            claimedPositions.Add(existingPosition);
                        }
                    }

                    // The queue hands out unclaimed positions in ascending order, so prototypes
                    // without a valid position take the spare names in the order they appear.
                    var unusedPositions = new Queue<int>(Enumerable.Range(0, entryPointParamNames.Count).Where(i => !claimedPositions.Contains(i)));

                    foreach (var argumentVariation in argumentVariations)
                    {
                        var positionValue = argumentVariation.Elements().FirstOrDefault(e => e.Name.LocalName == "Position")
                            ?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;

                        int index;
                        if (!int.TryParse(positionValue, out index) || index < 0 || index >= entryPointParamNames.Count)
                        {
                            // The counts are equal, so this only happens when two prototypes
                            // claimed the same valid position and left too few spares.
                            if (unusedPositions.Count == 0)
                            {
                                this.LogWarning($"Skipping parameter prototype. Failed to get its position");
                                continue;
                            }
                            index = unusedPositions.Dequeue();
                        }

                        var argName = new XElement("ParamName");
                        argName.SetAttributeValue("Value", entryPointParamNames[index]);
                        // If a DefaultValue is present, the new element is placed right after it.
                        // Otherwise it is added at the end of the prototype.
                        var defaultValue = argumentVariation.Elements().FirstOrDefault(e => e.Name.LocalName == "DefaultValue");
                        if (defaultValue is not null)
                        {
                            defaultValue.AddAfterSelf(argName);
                        }
                        else
                        {
                            argumentVariation.Add(argName);
                        }
                    }

                    this.LogInformation($"Updated '{mNameElementValue}' Execute method in '{file}'");
                }

                // If no method qualified, the file is left exactly as it was on disk.
                if (!changed)
                {
                    continue;
                }

                // The whole edited document is written back to the same path it was loaded from.
                var serialized = XDocumentExtensions.Serialize(doc);
                mPersistenceService.Save(file, serialized);
            }
            catch (Exception ex)
            {
                // An error stops work on the current file, and that file is not saved if the error
                // came before Save. The loop still goes on to the next file.
                success = false;
                this.LogError(ex, $"Error while updating automation Execute methods in '{file}'.");
            }
        }

        // Errors in individual files add up to Error rather than ErrorAbort, so later steps can
        // still run.
        if (!success)
        {
            return StepResult.Error;
        }

        return StepResult.Success;
    }

    /// <summary>
    /// Builds a map of automator Id -> automation file by reading each automation file once.
    /// </summary>
    private Dictionary<string, string> BuildAutomationIdLookup(List<string> automationFiles)
    {
        // Maps each automator's id attribute to its file path.
        var idMap = new Dictionary<string, string>();

        foreach (var file in automationFiles)
        {
            try
            {
                var xml = mPersistenceService.Load(file);
                var doc = XDocument.Parse(xml);
                var root = doc.Root;
                // Only the first automator element in a file supplies the id.
                var automator = root?.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.AUTOMATOR);
                var id = automator?.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;

                // Files with a missing or blank id are logged and left out of the map.
                if (string.IsNullOrWhiteSpace(id))
                {
                    this.LogWarning($"Unable to read automator Id from '{file}'");
                    continue;
                }

                if (idMap.ContainsKey(id))
                {
                    this.LogWarning($"Duplicate automator Id '{id}' found in '{file}'. Overwriting previous entry '{idMap[id]}'.");
                }
                // With duplicate ids, the file read last wins.
                idMap[id] = file;
            }
            catch (Exception ex)
            {
                // Read or parse failures here are only warnings, so they never change the step's
                // result. An affected file is just missing from the map.
                this.LogWarning($"{ex.GetType().FullName} reading automator Id from '{file}': {ex.Message}");
            }
        }

        // The counts differ when files had no id, failed to parse, or shared an id with another
        // file.
        if (idMap.Count != automationFiles.Count)
        {
            this.LogWarning($"There are {automationFiles.Count} automation files but we only found {idMap.Count} automation IDs.");
        }

        return idMap;
    }
}
