/*
 * Decides whether a workspace file may become a template and opens the save-template window for
 * it. Both methods throw ArgumentNullException for a null or empty file name and look the file up
 * by name in the workspace index. A file can be saved only when the index knows it and its
 * component identity, built from the file id, is of the Automation design kind.
 */
using System;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services;

[Service(typeof(ITemplateEditorService), ServiceType.Singleton)]
public class TemplateEditorService : ITemplateEditorService
{
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IDialogService mDialogService;

    public TemplateEditorService(
        IComponentInfoService componentInfoService, 
        IWorkspaceIndexService workspaceIndexService,
        IDialogService dialogService)
    {
        mComponentInfoService = componentInfoService;
        mWorkspaceIndexService = workspaceIndexService;
        mDialogService = dialogService;
    }

    public bool CanSaveTemplate(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentNullException(nameof(fileName));
        }

        // A file missing from the index makes this method return false instead of throwing, unlike
        // SaveTemplate.
        var fileInfo = mWorkspaceIndexService.GetFile(fileName);

        // Only files whose component kind is RaltaRixComponent can be saved as a template.
        return fileInfo != null
               && mComponentInfoService.IsDesignComponentKind(new global::RaltaRix.Design.ComponentIdentity(fileInfo.Id),
                   DesignComponentKind.Automation);
    }

    public void SaveTemplate(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentNullException(nameof(fileName));
        }

        var fileInfo = mWorkspaceIndexService.GetFile(fileName);
        // SaveTemplate does not call CanSaveTemplate, so here the file only has to be present in
        // the index; its component kind is not checked.
        if (fileInfo is null)
        {
            throw new InvalidOperationException($"File not found in workspace: {fileName}");
        }

        // The file information is passed as the dialog's argument, and the dialog's bool result is
        // discarded.
        mDialogService.ShowDialog<SaveTemplateWindow, bool>(fileInfo);
    }
}
