/*
 * Upgrades automation project files by finding ListLoop and ForLoop elements that have a flow line
 * wired into their "Break" port, and switching each one to its legacy loop type. Run walks every
 * design component project file, loads its XML through the persistence service, edits the parsed
 * tree in place and saves it back. Each file is handled independently. One failing file is logged
 * and only turns the final result into Error, so the remaining files are still processed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Registered as transient, so every resolution gets a fresh step holding no state between
    /// runs.
    /// </summary>
    [Service(typeof(IConvertToLegacyLoopStep), ServiceType.Transient)]
    public class ConvertToLegacyLoopStep : BaseStep, IConvertToLegacyLoopStep
    {
        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;
        private const string LEGACY_LIST_LOOP = "RaltaRix.Controls.LegacyListLoop";
        private const string LIST_LOOP = "RaltaRix.Controls.ListLoop";
        private const string LEGACY_FOR_LOOP = "RaltaRix.Controls.LegacyForLoop";
        private const string FOR_LOOP = "RaltaRix.Controls.ForLoop";

        public ConvertToLegacyLoopStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        public override string Name => "Convert Loops to LegacyLoop.";

        public override string RunDescription => "Convert Loops using input break port to LegacyLoop.";

        public override string OptionsFlag => "UpdateLegacyLoop";

        public override StepResult Run()
        {
            IEnumerable<string> projectFiles = mProjectHelper.GetDesignComponentProjectFiles();
            bool hasSucceeded = true;
            foreach (string projectFile in projectFiles)
            {
                try
                {
                    // The extension check is case-insensitive, so ".X" and ".x" both qualify; any
                    // other project file is skipped unchanged.
                    if (!Path.GetExtension(projectFile)
                .Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string fileContent = mPersistenceService.Load(projectFile);
                    XElement parsedProject = XElement.Parse(fileContent);
                    this.LogDebug($"Start updating ListLoops and ForLoops in file '{projectFile}'.");
                    // Both queries are lazy, so the Any call below rescans the whole document once
                    // per candidate loop.
                    IEnumerable<XElement> flowLinesWithBreak = parsedProject.Descendants()
                        .Where(n => n.Name.LocalName == "To" && n.Attribute("PortName")?.Value == "Break");
                    IEnumerable<XElement> forAndListLoops = parsedProject.Descendants()
                        .Where(n => n.Name.LocalName == LIST_LOOP ||
                                    n.Name.LocalName == FOR_LOOP);

                    foreach (XElement loop in forAndListLoops)
                    {
                        // A loop without an InstanceUniqueId Value cannot be matched to a flow
                        // line, so it stays unchanged.
                        string? loopId = loop.Element("InstanceUniqueId")?.Attribute("Value")?.Value;
                        if (loopId is null)
                        {
                            continue;
                        }

                        // A loop qualifies only if some "To" element with PortName "Break" names
                        // this loop's id in its ConnectableId attribute.
                        if (!flowLinesWithBreak.Any(i => i.Attribute("ConnectableId")?.Value == loopId))
                        {
                            continue;
                        }

                        string loopType = loop.Name.LocalName;
                        switch (loopType)
                        {
                            case LIST_LOOP:
                                // Assigning a plain string gives the element a name with no
                                // namespace; the earlier matching compared only local names.
                                loop.Name = LEGACY_LIST_LOOP;
                                // The type name attribute is rewritten only when it exists; a
                                // missing InstanceTypeName leaves just the element name changed.
                                loop.Element("InstanceTypeName")?.Attribute("Value")?.SetValue(LEGACY_LIST_LOOP);
                                break;
                            case FOR_LOOP:
                                loop.Name = LEGACY_FOR_LOOP;
                                loop.Element("InstanceTypeName")?.Attribute("Value")?.SetValue(LEGACY_FOR_LOOP);
                                break;
                            default:
                                break;
                        }
                    }

                    this.LogInformation($"Finished updating ListLoops and ForLoops. Saving new values to file '{projectFile}'.");
                    // The file is written back even when no loop was converted.
                    string xmlAsString = parsedProject.ToString();
                    mPersistenceService.Save(projectFile, xmlAsString);
                }
                catch (Exception e)
                {
                    // Marking failure here instead of returning lets the loop continue with the
                    // next project file.
                    hasSucceeded = false;
                    this.LogError(e, $"Error while updating ListLoops and ForLoops in file '{projectFile}'.");
                }
            }

            if (!hasSucceeded)
            {
                return StepResult.Error;
            }

            return StepResult.Success;
        }
    }
}
