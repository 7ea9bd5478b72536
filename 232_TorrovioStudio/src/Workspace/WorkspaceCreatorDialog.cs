/*
 * Creates a new workspace from a template. It looks up a template, shows the new-project window
 * with it, hands the chosen file name to the workspace creator, then opens the result through the
 * workspace service. Both entry points follow the same order (template, dialog, create, open) and
 * return false when the user cancels or creation fails, so callers know whether a workspace is now
 * open. The wizard path instead builds from the model the dialog returns, and it may start a
 * recording once the workspace is open.
 */
using System;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.UI.Windows;
using Torrovio.Studio.ViewModels;
using Torrovio.Shared;

namespace Torrovio.Studio.Workspace;

/// <summary>
/// Registered as a singleton; its fields are readonly services set once in the constructor, so
/// repeated calls share no mutable state.
/// </summary>
[Registration(RegistrationType.Singleton)]
public class WorkspaceCreatorDialog : IWorkspaceCreatorDialog
{
    private readonly IDialogService mDialogService;
    private readonly IWorkspaceCreator mWorkspaceCreator;
    private readonly ITemplateService mTemplateService;
    private readonly IMessageService mMessageService;
    private readonly IWorkspaceService mWorkspaceService;
    private readonly IRecordingLauncherService mRecordingLauncherService;

    public WorkspaceCreatorDialog(IDialogService dialogService, IWorkspaceCreator workspaceCreator, IMessageService messageService, ITemplateService templateService, IWorkspaceService workspaceService, IRecordingLauncherService recordingLauncherService)
    {
        mDialogService = dialogService;
        mWorkspaceCreator = workspaceCreator;
        mTemplateService = templateService;
        mMessageService = messageService;
        mWorkspaceService = workspaceService;
        mRecordingLauncherService = recordingLauncherService;
    }

    public bool CreateDefaultWorkspace()
    {
        var templateModel = mTemplateService.GetDefaultWorkspaceTemplate(TemplateType.Default);
        if (templateModel == null)
        {
            throw new ApplicationException("Failed to retrieve default project template.");
        }

        // The dialog receives the template and project type as positional arguments; a null result
        // or an empty file name counts as cancellation, and nothing is created.
        var projectWizardResult = mDialogService.ShowDialog<NewProjectWindow, ProjectWizardResult>(new object[] { templateModel, NewProjectType.NewProject });
        if (projectWizardResult == null || string.IsNullOrEmpty(projectWizardResult.FileName))
        {
            return false;
        }

        // This path builds from the template it looked up itself, not from any model the dialog
        // returns; the workspace is opened only when creation reports success.
        if (mWorkspaceCreator.CreateWorkspace(templateModel, projectWizardResult.FileName))
        {
            mWorkspaceService.Open(projectWizardResult.FileName);
        }
        else
        {
            mMessageService.ShowError($"Failed to create a new project:\r\n\r\n{projectWizardResult.FileName}");
            return false;
        }

        return true;
    }

    public bool CreateWizardWorkspace()
    {
        var templateModel = mTemplateService.GetTemplate("200");
        if (templateModel == null)
        {
            throw new ApplicationException("Failed to retrieve wizard project template.");
        }

        var projectWizardResult = mDialogService.ShowDialog<NewProjectWindow, ProjectWizardResult>(new object[] { templateModel, NewProjectType.Wizard });
        if (projectWizardResult == null || string.IsNullOrEmpty(projectWizardResult.FileName))
        {
            return false;
        }

        // Unlike the default path, this builds from the model returned by the dialog, so choices
        // made in the wizard take effect.
        if (mWorkspaceCreator.CreateWorkspace(projectWizardResult.Model, projectWizardResult.FileName))
        {
            mWorkspaceService.Open(projectWizardResult.FileName);
        }
        else
        {
            mMessageService.ShowError($"Failed to create a new project:\r\n\r\n{projectWizardResult.FileName}");
            return false;
        }

        // Recording starts only after creation and opening both went through, because a failed
        // creation has already returned false.
        if (projectWizardResult.LaunchRecording)
        {
            mRecordingLauncherService.LaunchRecording();
        }

        return true;
    }
}
