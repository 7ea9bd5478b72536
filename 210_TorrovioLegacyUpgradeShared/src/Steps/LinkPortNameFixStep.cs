/*
 * Repairs link endpoints in automation files whose PortName or ParentMemberName holds "This",
 * replacing it with the member name of the element the endpoint connects to. Run loads each file
 * and requires an entry point node. It then walks the From and To nodes of every Link and
 * DecisionEventLink and resolves the connected element through the ConnectableId. An endpoint is
 * rewritten only when a hidden proxy under the entry point matches that element's instance unique
 * id. A file is saved only if at least one endpoint changed, and an exception in one file is
 * logged and makes the step return Error while later files still run.
 */
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Fixes the For invalid Link PortName value.
    /// </summary>
    [Service(typeof(ILinkPortNameFixStep), ServiceType.Shared, SupportedContainers.All)]
    public class LinkPortNameFixStep : BaseStep, ILinkPortNameFixStep
    {
        /// <summary>
        /// Supplies the design component project files that Run filters by extension.
        /// </summary>
        private readonly IProjectHelper mProjectHelper;
        /// <summary>
        /// Loads each file's text and saves it back only when an endpoint was rewritten.
        /// </summary>
        private readonly IPersistenceService mPersistenceService;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkPortNameFixStep"/> class.
        /// </summary>
        /// <param name="projectHelper">The project helper.</param>
        /// <param name="persistenceService">The persistence service.</param>
        /// <param name="logger">The logger.</param>
        public LinkPortNameFixStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        /// <summary>
        /// Name of the Upgrade step.
        /// </summary>
        public override string Name => "Fix Link To and From PortName and ParentMemberName values.";

        /// <summary>
        /// Description of the Upgrade step.
        /// </summary>
        public override string RunDescription => "Fix PortName and ParentMemberName attributes value of Link To and From elements in automation files.";

        /// <summary>
        /// Gets the options flag.
        /// </summary>
        /// <value>The options flag.</value>
        public override string OptionsFlag => "LinkPortName";

        /// <summary>
        /// Entry point for the Upgrade step.
        /// </summary>
        /// <returns>StepResult.</returns>
        public override StepResult Run()
        {
            // Path.GetExtension returns the extension including its dot, and the comparison
            // ignores case, unlike the suffix check in LegacyVariablesStep.
            var projectFiles = mProjectHelper.GetDesignComponentProjectFiles().Where(file => Path.GetExtension(file).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase));
            var result = true;
            foreach (var fileName in projectFiles)
            {
                try
                {
                    var content = mPersistenceService.Load(fileName);
                    var doc = new XDocument().Parse(content, false);
                    var displayNodes = doc.Root;
                    // Files without an entry point are skipped, because the hidden proxy lookup
                    // below searches only beneath it.
                    var entryPointNode = displayNodes.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.ENTRY_POINT);
                    if (entryPointNode == null)
                    {
                        continue;
                    }

                    var linkNodes = displayNodes.Descendants().Where(element => element.Name.LocalName == "Link" || element.Name.LocalName == "DecisionEventLink");
                    var isDirty = false;
                    foreach (var linkNode in linkNodes)
                    {
                        var childNodes = linkNode.Descendants().Where(n => n.Name.LocalName == "From" || n.Name.LocalName == "To");
                        foreach (var childNode in childNodes)
                        {
                            var portNameAttribute = childNode.Attribute("PortName");
                            var parentMemberNameAttribute = childNode.Attribute("ParentMemberName");
                            // Since && binds tighter than ||, the node is skipped when both
                            // attributes are missing or when neither one equals "This", ignoring
                            // case.
                            if (portNameAttribute == null && parentMemberNameAttribute == null || !"This".Equals(portNameAttribute?.Value, StringComparison.OrdinalIgnoreCase) && !"This".Equals(parentMemberNameAttribute?.Value, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            var connectableIdAttribute = childNode.Attribute("ConnectableId");
                            if (connectableIdAttribute == null || string.IsNullOrWhiteSpace(connectableIdAttribute.Value))
                            {
                                continue;
                            }

                            // The ordinal search finds where the connectable properties part of
                            // the id starts; ids without it are skipped.
                            var startIndex = connectableIdAttribute.Value.IndexOf("ConnectableProperties", StringComparison.Ordinal);
                            if (startIndex < 0)
                            {
                                continue;
                            }

                            // Keeps the text from that marker to the end; for example,
                            // "X\ConnectableProperties\P1" becomes "ConnectableProperties\P1".
                            var linkConnectableId = connectableIdAttribute.Value.Substring(startIndex, connectableIdAttribute.Value.Length - startIndex);
                            // Takes the first element anywhere in the document whose Id matches
                            // the trimmed id, ignoring case.
                            var transform = displayNodes.Descendants().FirstOrDefault(element => element.Attribute("Id") != null && linkConnectableId.Equals(element.Attribute("Id").Value, StringComparison.OrdinalIgnoreCase));
                            if (transform == null)
                            {
                                continue;
                            }

                            // The member name's Value must be present and not blank, since it
                            // becomes the new attribute text.
                            var memberNameNode = transform.Descendants().FirstOrDefault(element => element.Name.LocalName == "MemberName");
                            if (memberNameNode == null || memberNameNode.Attribute("Value") == null || string.IsNullOrWhiteSpace(memberNameNode.Attribute("Value").Value))
                            {
                                continue;
                            }

                            var instanceUniqueIdNode = transform.Descendants().FirstOrDefault(i => i.Name.LocalName == "InstanceUniqueId");
                            var instanceUniqueIdValue = instanceUniqueIdNode?.Attribute("Value")?.Value;
                            if (instanceUniqueIdValue == null)
                            {
                                continue;
                            }

                            // A hidden proxy matches when its Id occurs as an ordinal substring of
                            // the instance unique id, not only when it is equal to it.
                            var missingNode = entryPointNode.Descendants().FirstOrDefault(e =>
                            {
                                if (e.Name.LocalName != DesignCompXmlConsts.HIDDEN_PROXY)
                                {
                                    return false;
                                }

                                var missingNodeAttribute = e.Attribute("Id")?.Value;
                                return missingNodeAttribute != null && instanceUniqueIdValue.Contains(missingNodeAttribute);
                            });
                            if (missingNode == null)
                            {
                                continue;
                            }

                            // Each attribute is replaced on its own and only when it holds "This",
                            // so an endpoint with one "This" keeps its other value.
                            if ("This".Equals(portNameAttribute?.Value, StringComparison.OrdinalIgnoreCase))
                            {
                                portNameAttribute.Value = memberNameNode.Attribute("Value").Value;
                            }

                            if ("This".Equals(parentMemberNameAttribute?.Value, StringComparison.OrdinalIgnoreCase))
                            {
                                parentMemberNameAttribute.Value = memberNameNode.Attribute("Value").Value;
                            }

                            isDirty = true;
                        }
                    }

                    // Files with no rewritten endpoint are left untouched on disk.
                    if (isDirty)
                    {
                        this.LogInformation($"Successfully fixed Link PortName value in file '{fileName}'.");
                        var toSave = doc.Serialize();
                        mPersistenceService.Save(fileName, toSave);
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                    // Unlike LegacyVariablesStep, the exception and its message are written to the
                    // log along with the file name.
                    this.LogError(ex, $"Error while fixing Link PortName value in file '{fileName}'. {ex.Message}");
                }
            }

            return result ? StepResult.Success : StepResult.Error;
        }
    }
}
