/*
 * Turns generated RASL and a name into a new automation file in the workspace. It first asks the
 * validator whether the RASL parses and which single component it includes. That result picks the
 * folder: an explicit target, the component's folder, or the project folder. It then finds a name
 * not already indexed there, creates and indexes the file, stores its summary and hands the RASL
 * to the automation update service. Invalid RASL still produces a file: when the RaslFile switch
 * is on, the raw text goes to a side file and "{}" is added instead, and an error is shown unless
 * suppressed.
 */
namespace Torrovio.Autopilot.Design.Services
{
    using System;
    using System.IO;
    using System.Linq;

    using Torrovio.Core.Shared;
    using Torrovio.Design;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using Torrovio.Studio.Exports;
    using Torrovio.Studio.Shared;

    using global::RaltaRix.Design;

    /// <summary>
    /// A service that handles creating automations with RASL, including adding the automation to the design time
    /// environment, determining where the automation should be saved as well as ensuring RASL is valid before
    /// saving the file.
    /// </summary>
    [Service(typeof(IRaslAutomationManager), ServiceType.Session, SupportedContainers.Studio)]
    public class RaslAutomationManager : IRaslAutomationManager
    {
        #region Member Variables

        /// <summary>
        /// All dependencies are injected once by the constructor and never reassigned, and the
        /// class keeps no per-call state, so each AddAutomation call works only from its arguments
        /// and these services.
        /// </summary>
        private readonly ILogger mLogger;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IFileService mFileService;
        private readonly IWorkspaceFileCreator mWorkspaceFileCreator;
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IFileInformationService mFileInformationService;
        private readonly IMessageService mMessageService;
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IAutomationUpdateService mAutomationUpdateService;
        private readonly IWorkspaceContainerService mWorkspaceContainerService;
        private readonly IFeatureSwitchService mFeatureSwitchService;
        private readonly IRaslAutomationValidator mRaslAutomationValidator;
        #endregion Member Variables

        #region Constructor

        /// <summary>
        /// Constructs a new instance of the <see cref="RaslAutomationManager"/> with the specified services.
        /// </summary>
        /// <param name="logger">A service that logs information to the Studio console.</param>
        /// <param name="workspaceFileCreator">A service that adds new files into a workspace.</param>
        /// <param name="workspaceIndexService">A service that indexes all the files in the workspace.</param>
        /// <param name="fileService">A service that reads and writes files.</param>
        /// <param name="capabilitiesService">A service that exposes configuration settings for Studio.</param>
        /// <param name="fileInformationService">A service that saves information about a file in the workspace.</param>
        /// <param name="messageService">A service that broadcasts messages sent from one part of the system to another.</param>
        /// <param name="projectInformationService">A service that saves information about the current project in the workspace.</param>
        /// <param name="automationUpdateService">A service that notifies Studio that an automation should be added or updated.</param>
        /// <param name="workspaceContainerService">A service that notifies containers in the workspace that they should update their state.</param>
        /// <param name="featureSwitchService">A service that determines which features are enabled.</param>
        /// <param name="raslAutomationValidator">A service that ensures automations are written in valid RASL.</param>
        public RaslAutomationManager(
            ILogger logger,
            IWorkspaceFileCreator workspaceFileCreator,
            IWorkspaceIndexService workspaceIndexService,
            IFileService fileService,
            ICapabilitiesService capabilitiesService,
            IFileInformationService fileInformationService,
            IMessageService messageService,
            IProjectInformationService projectInformationService,
            IAutomationUpdateService automationUpdateService,
            IWorkspaceContainerService workspaceContainerService,
            IFeatureSwitchService featureSwitchService,
            IRaslAutomationValidator raslAutomationValidator)
        {
            mLogger = logger;
            mWorkspaceIndexService = workspaceIndexService;
            mFileService = fileService;
            mWorkspaceFileCreator = workspaceFileCreator;
            mCapabilitiesService = capabilitiesService;
            mFileInformationService = fileInformationService;
            mMessageService = messageService;
            mProjectInformationService = projectInformationService;
            mAutomationUpdateService = automationUpdateService;
            mWorkspaceContainerService = workspaceContainerService;
            mFeatureSwitchService = featureSwitchService;
            mRaslAutomationValidator = raslAutomationValidator;
        }

        #endregion

        #region IRaslAutomationManager Implementation

        /// <summary>
        /// Adds an automation to the system based on the specified RASL and name.
        /// </summary>
        /// <param name="automationName">The name of the automation to add. If an automation with the same name already exists,
        /// the automation name will be changed to not conflict with any existing automation within the system.</param>
        ///
        /// <param name="rasl">The RASL that defines this automation.</param>
        ///
        /// <param name="summary">The summary that should be shown for this automation in the Explore dialog.</param>
        ///
        /// <param name="suppressErrorMessage">Flag suppressing error message.</param>
        ///
        /// <returns>A fileinformation for the automation that was created.</returns>
        public FileInformation AddAutomation(string automationName, string rasl, string summary, bool suppressErrorMessage = false)
        {
            // Delegates with a null target directory, so the folder is chosen from the container
            // the validator finds in the RASL, or the project folder when there is none.
            return AddAutomation(automationName, rasl, summary, null, suppressErrorMessage);
        }

        /// <summary>
        /// Adds an automation to the system based on the specified RASL and name.
        /// </summary>
        /// <param name="automationName">The name of the automation to add. If an automation with the same name already exists,
        /// the automation name will be changed to not conflict with any existing automation within the system.</param>
        ///
        /// <param name="rasl">The RASL that defines this automation.</param>
        ///
        /// <param name="summary">The summary that should be shown for this automation in the Explore dialog.</param>
        ///
        /// <param name="targetDirectory">The directory where the automation should be added. If null, a default directory will be determined based on the selected component.</param>
        ///
        /// <param name="suppressErrorMessage">Flag suppressing error message.</param>
        ///
        /// <returns>A fileinformation for the automation that was created.</returns>
        public FileInformation AddAutomation(string automationName, string rasl, string summary, string targetDirectory, bool suppressErrorMessage = false)
        {
            // Empty names and empty RASL are both rejected before any file work, and both raise
            // ArgumentNullException even when the string is empty rather than null.
            if (string.IsNullOrEmpty(automationName))
            {
                throw new ArgumentNullException(nameof(automationName));
            }

            if (string.IsNullOrEmpty(rasl))
            {
                throw new ArgumentNullException(nameof(rasl));
            }

            // Validation runs first because its out container ID drives both the default folder
            // and the tree notification below; with the validator in this document a failed
            // validation leaves containerId null, so invalid RASL without a target directory lands
            // in the project folder.
            var isRaslError = !mRaslAutomationValidator.TryValidateRasl(rasl, out var containerId);
            string directoryName;
            // An explicit target directory wins over anything derived from the RASL, and the
            // choice is logged so the location can be traced.
            if (!string.IsNullOrEmpty(targetDirectory))
            {
                directoryName = targetDirectory;
                mLogger.LogInformation<RaslAutomationManager>(StudioLoggerConsts.AUTOPILOT, $"Using specified target directory for automation: {directoryName}");
            }
            else
            {
                if (ComponentIdentity.IsNullOrEmpty(containerId))
                {
                    // If there is no container ID, the automation is not associated with a component
                    // so we should just use the project directory.
                    directoryName = Path.GetDirectoryName(mProjectInformationService.ProjectPath);
                }
                else
                {
                    // The component's own file location gives the folder, so the automation is
                    // created next to the component the RASL includes.
                    var selectedComponent = mWorkspaceIndexService.GetFileById(containerId.ToString());
                    directoryName = Path.GetDirectoryName(selectedComponent.Path);
                }
            }

            // The candidate path combines the folder, the requested name and the configured
            // automation extension; the index is asked whether a file already exists there.
            var newFilePath = Path.Combine(directoryName, automationName + mCapabilitiesService.GetAutomationExtension());
            var fileInformation = mWorkspaceIndexService.GetFile(newFilePath);
            if (fileInformation != null)
            {
                // Numbering starts at 1 and is appended to the original name, not to the previous
                // attempt: if "Login" and "Login1" are both taken, the loop tries "Login2" and
                // stops at the first path the index does not know.
                var automationNameNumber = 1;
                var newAutomationName = automationName;
                while (fileInformation != null)
                {
                    newAutomationName = $"{automationName}{automationNameNumber++}";
                    newFilePath = Path.Combine(directoryName, newAutomationName + mCapabilitiesService.GetAutomationExtension());
                    fileInformation = mWorkspaceIndexService.GetFile(newFilePath);
                }

                // Only the final free name is kept; when there was no conflict the requested name
                // is used unchanged.
                automationName = newAutomationName;
            }

            // The file creator makes the file in the chosen folder and its returned path replaces
            // the candidate; the index is queried again so fileInformation refers to the new file
            // rather than the null left by the conflict loop.
            newFilePath = mWorkspaceFileCreator.CreateFile("1080", automationName + mCapabilitiesService.GetAutomationExtension(), directoryName);
            fileInformation = mWorkspaceIndexService.GetFile(newFilePath);

            // When suggesting automations against a components, the automation should be shown in the component
            // tree view as well as in the IDE as a tab so the developer can start working on it right away.
            // When suggesting automations during coordinate recording (no container is known) we don't show
            // the automation in the component tree view (because there isn't one).
            if (string.IsNullOrEmpty(targetDirectory) && !ComponentIdentity.IsNullOrEmpty(containerId))
            {
                // The component is looked up again because the earlier lookup only ran on the same
                // condition; the container is told about its new child only when the automation
                // was placed next to that component, not when a target directory was given.
                var selectedComponent = mWorkspaceIndexService.GetFileById(containerId.ToString());
                mWorkspaceContainerService.NotifyContainerItemAdded(selectedComponent.Path, newFilePath);
            }

            // The summary is stored as the description of the created path, so it follows the
            // possibly renumbered name.
            mFileInformationService.SetFileDescription(newFilePath, summary);

            // With the RaslFile switch on, invalid RASL is kept beside the automation in a file
            // named after the final name plus "-error.rasl", and the automation itself receives
            // "{}"; with the switch off the invalid text is passed on unchanged.
            if (isRaslError && mFeatureSwitchService.IsEnabled("RaslFile"))
            {
                var errorFilePath = Path.Combine(Path.GetDirectoryName(newFilePath), automationName + "-error.rasl");
                mFileService.WriteAllText(errorFilePath, rasl);
                rasl = "{}";
            }

            // The automation is registered under the identity of the indexed file, which is why
            // this runs only after the file has been created and looked up.
            mAutomationUpdateService.AddAutomation(new ComponentIdentity(fileInformation.Id), rasl);

            // The error message depends only on the validation result and the suppress flag, not
            // on the feature switch, and the created file is returned in every case.
            if (isRaslError && !suppressErrorMessage)
            {
                mMessageService.ShowError("Encountered an error generating automation.");
            }

            return fileInformation;
        }
        #endregion
    }
}
