/*
 * Creates a new project through a modal wizard window. It fetches a template from the template
 * service and shows NewProjectWindow with that template and a mode flag. It then asks the
 * workspace creator to write the project to the chosen file name, and only then opens that file in
 * the workspace service. Both entry points follow this sequence, and the wizard entry point can
 * also start a recording afterwards. A cancelled dialog returns false without a message, a failed
 * creation shows an error and returns false, and a missing template throws.
 */
using System;

using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.UI.Windows;
using Torrovio.Studio.ViewModels;
using Torrovio.Studio.Workspace.Templates;

namespace Torrovio.Studio.Workspace {
    /// <summary>
    /// Provides the dialog for creating a new workspace.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class WorkspaceCreatorDialog : IWorkspaceCreatorDialog {
        private readonly IDialogService mDialogService;
        private readonly IWorkspaceCreator mWorkspaceCreator;
        private readonly ITemplateService mTemplateService;
        private readonly IMessageService mMessageService;
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IRecordingLauncherService mRecordingLauncherService;

        /// <summary>
        /// Constructs a new instance of the <see cref="WorkspaceCreatorDialog"/> class.
        /// </summary>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="workspaceCreator">The workspace creator service.</param>
        /// <param name="messageService">Used to show message boxes.</param>
        /// <param name="templateService">The template service.</param>
        /// <param name="workspaceService">The workspace service.</param>
        /// <param name="recordingLauncherService">The recording launcher service.</param>
        public WorkspaceCreatorDialog(IDialogService dialogService, IWorkspaceCreator workspaceCreator, IMessageService messageService, ITemplateService templateService, IWorkspaceService workspaceService, IRecordingLauncherService recordingLauncherService) {
            this.mDialogService = dialogService;
            this.mWorkspaceCreator = workspaceCreator;
            this.mTemplateService = templateService;
            this.mMessageService = messageService;
            this.mWorkspaceService = workspaceService;
            this.mRecordingLauncherService = recordingLauncherService;
        }

        /// <inheritdoc />
        public bool CreateDefaultWorkspace() {
            // A null template throws rather than returning false, so a caller can tell it apart
            // from a user cancel.
            var model = this.mTemplateService.GetDefaultWorkspaceTemplate(TemplateType.Project);
            if (model == null) {
                throw new ApplicationException("Failed to retrieve default project template.");
            }
            var result = this.mDialogService.ShowDialog<NewProjectWindow, ProjectWizardResult>(new object[] { model, NewProjectType.NewProject });

            // A null result and an empty file name both count as a cancel, and nothing is created
            // on disk in that case.
            if (result == null || string.IsNullOrEmpty(result.FileName)) {
                // The user cancelled.
                return false;
            }

            // The workspace is opened only after creation succeeds. On failure the error message
            // names the target file and nothing is opened.
            if (this.mWorkspaceCreator.CreateWorkspace(model, result.FileName)) {
                this.mWorkspaceService.Open(result.FileName);
            }
            else {
                this.mMessageService.ShowError($"Failed to create a new project:\r\n\r\n{result.FileName}");
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public bool CreateWizardWorkspace() {
            var model = this.mTemplateService.GetWorkspaceWizardTemplate();
            if (model == null) {
                throw new ApplicationException("Failed to retrieve wizard project template.");
            }

            var result = this.mDialogService.ShowDialog<NewProjectWindow, ProjectWizardResult>(new object[] { model, NewProjectType.Wizard });

            if (result == null || string.IsNullOrEmpty(result.FileName)) {
                // The user cancelled.
                return false;
            }

            // This passes result.Model, the model as returned by the dialog, to the creator,
            // whereas the default path passes the template it fetched.
            if (this.mWorkspaceCreator.CreateWorkspace(result.Model, result.FileName)) {
                this.mWorkspaceService.Open(result.FileName);
            }
            else {
                this.mMessageService.ShowError($"Failed to create a new project:\r\n\r\n{result.FileName}");
                return false;
            }

            // A recording starts only after the project was created and opened, because a failed
            // creation has already returned false.
            if (result.LaunchRecording) {
                this.mRecordingLauncherService.LaunchRecording();
            }

            return true;
        }
    }
}
