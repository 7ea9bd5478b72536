/*
 * Adds a StartAtRuntime element with a Value of True or False to the component info node of every
 * design component file in the project. Each file is loaded through the persistence service,
 * parsed, changed according to its extension, then serialized and saved back to the same path.
 * Globals and application files always get True. Winform files copy the value of an existing
 * ShowOnStartup element. Automation files get True only when a connectable event exists, and their
 * public automation nodes are also renamed. A file that throws is logged and counted as a failure,
 * and the loop moves on to the next file.
 */
using System.Linq;
using System.IO;
using System.Xml.Linq;
using Torrovio.RaltaRix;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.Tools.Services;
using Torrovio.Core.Extensions;
using Torrovio.Shared;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Registered as a transient IStartAtRuntimeStep, so each resolution gets a new instance with
    /// no state beyond its injected services.
    /// </summary>
    [Service(typeof(IStartAtRuntimeStep), ServiceType.Transient, SupportedContainers.All)]
    public class StartAtRuntimeStep : BaseStep, IStartAtRuntimeStep
    {
        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;
        const string TRUE = "True";
        const string FALSE = "False";
        /// <summary>
        /// START_AT_RUNTIME serves both as the name of the element added to each file and as the
        /// OptionsFlag that selects this step.
        /// </summary>
        const string START_AT_RUNTIME = @"StartAtRuntime";
        const string SHOW_ON_STARTUP = @"ShowOnStartup";
        public StartAtRuntimeStep(IProjectHelper projectHelper, IPersistenceService persistenceService,
                                    IConsoleLogger logger) 
            :base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }
        /// <summary>
        /// Name of the step
        /// </summary>
        public override string Name => "Start at Runtime";

        /// <summary>
        /// Description of the current from in Reporting
        /// </summary>
        public override string RunDescription => "Add start at runtime flag to design component files.";

        /// <summary>
        /// Flag used to filter out the steps
        /// </summary>
        public override string OptionsFlag => START_AT_RUNTIME;

        /// <summary>
        /// Adds the flags to components
        /// </summary>
        public override StepResult Run()
        {
            var files = mProjectHelper.GetDesignComponentProjectFiles();
            bool isSuccess = true;
            foreach (var file in files)
            {
                try
                {
                    this.LogDebug($"Started start at runtime update for '{file}'");
                    var content = mPersistenceService.Load(file);
                    var fileDocument = new XDocument().Parse(content);
                    var rootNode = fileDocument.Root;
                    // First throws when the file has no component info node; the catch below then
                    // marks the file as failed, and nothing is saved for it.
                    var designComponentInfoNode = rootNode.Descendants()
                        .First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_INFO_NODE);
                    //Check for the ext and add flag.
                    //Ext-- Globals, Application Configuration.
                    var wmFlagElement = new XElement(START_AT_RUNTIME);
                    // Extension checks are case-insensitive, so .EXT and .ext take the same
                    // branch. A file matching none of the branches gets no flag but is still
                    // re-serialized and saved.
                    if (Path.GetExtension(file).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION,System.StringComparison.OrdinalIgnoreCase))
                    {
                        wmFlagElement.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, TRUE);
                        designComponentInfoNode.Add(wmFlagElement);                      
                    }
                    else if (Path.GetExtension(file).Equals(UpgradeConsts.TORROVIO_APPLICATION_EXTENSION, System.StringComparison.OrdinalIgnoreCase)
                        || Path.GetExtension(file).Equals(UpgradeConsts.TORROVIO_TEXT_APPLICATION_EXTENSION, System.StringComparison.OrdinalIgnoreCase))
                    {
                        wmFlagElement.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, TRUE);
                        designComponentInfoNode.Add(wmFlagElement);
                    }
                    //Ext-- Torrovio NET, Torrovio XPF.
                    else if (Path.GetExtension(file).Equals(UpgradeConsts.TORROVIO_WINFORM_EXTENSION, System.StringComparison.OrdinalIgnoreCase))
                    {
                        //For Net and XPF, see if there is an existing flag to set
                        var showOnStartupNode = rootNode.Descendants()
                       .FirstOrDefault(n => n.Name.LocalName == SHOW_ON_STARTUP);
                        // Takes the first Value attribute of the first ShowOnStartup element.
                        // flagValue stays null when there is no such element, but an element
                        // without a Value attribute makes First throw and fails the file.
                        var flagValue = showOnStartupNode?.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE)
                            .Select(s => s.Value).First();
                        // A missing ShowOnStartup defaults to True, 'false' in any case gives
                        // False, and 'TRUE' gives True. Any other text leaves the new element
                        // without a Value attribute, and the element is still added.
                        if (flagValue == null)
                            wmFlagElement.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, TRUE);
                        else if (flagValue.Equals(FALSE, System.StringComparison.OrdinalIgnoreCase))
                            wmFlagElement.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, FALSE);
                        else if (flagValue.Equals(TRUE, System.StringComparison.OrdinalIgnoreCase))
                            wmFlagElement.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, TRUE);
                        designComponentInfoNode.Add(wmFlagElement);
                    }
                    //Ext-- Torrovio RaltaRix, Torrovio Msoffice.
                    else if (Path.GetExtension(file).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, System.StringComparison.OrdinalIgnoreCase))
                    {
                        //For RaltaRix and Msoffice, the flag is existing connectable event, rename public automation node as automator, add IsExternal flag
                        var publicAutomationNodes = rootNode.Descendants()
                             .Where(n => n.Name.LocalName == DesignCompXmlConsts.PUBLIC_AUTOMATION);
                        // Each matched element is renamed in place and gets an IsExternal child
                        // whose Value is True, and one information line is logged per renamed
                        // node.
                        foreach (var node in publicAutomationNodes)
                        {
                            node.Name = DesignCompXmlConsts.AUTOMATOR;
                            node.Add(new XElement("IsExternal", new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, TRUE)));
                            this.LogInformation($"Updated public automation from '{DesignCompXmlConsts.PUBLIC_AUTOMATION}' to '{DesignCompXmlConsts.AUTOMATOR}'");
                        }
                        var connectableEvent = rootNode.Descendants()
                       .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.CONNECTABLE_EVENT);
                        // A fresh StartAtRuntime element is built here. Its value is True when a
                        // connectable event element exists anywhere in the file, and False
                        // otherwise.
                        wmFlagElement = new XElement(START_AT_RUNTIME);
                        wmFlagElement.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, connectableEvent != null ? TRUE : FALSE);
                        designComponentInfoNode.Add(wmFlagElement);
                    }
                    // The whole document is serialized and written over the original path, so a
                    // file is saved only after every change to it succeeded.
                    var updatedFile = fileDocument.Serialize();
                    mPersistenceService.Save(file, updatedFile);
                    this.LogInformation($"Updated start at runtime for '{file}'");
                }
                catch (System.Exception)
                {
                    // The failure is recorded but not rethrown, so later files are still processed
                    // and Run returns Error at the end.
                    isSuccess = false;
                    this.LogError($"Error while updating start at runtime for '{file}'.");
                }

            }
            //Return result as success only if all the files were processed.
            return isSuccess ? StepResult.Success : StepResult.Error;

        }
    }
}
