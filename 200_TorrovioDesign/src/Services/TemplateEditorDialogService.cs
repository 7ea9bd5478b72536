/*
 * Opens the template selection window through the dialog service, passing the chosen mode as the
 * dialog's argument.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;

namespace Torrovio.Design.Services;

[Service(typeof(ITemplateEditorDialogService), ServiceType.Transient)]
public class TemplateEditorDialogService : ITemplateEditorDialogService
{
    private readonly IDialogService mDialogService;

    public TemplateEditorDialogService(IDialogService dialogService)
    {
        mDialogService = dialogService;
    }

    public void OpenSelectTemplateDialog(SelectTemplateDialogMode mode)
    {
        // The dialog's TemplateModel result is discarded, and this method returns nothing.
        mDialogService.ShowDialog<SelectTemplateWindow, Studio.Shared.Models.TemplateModel>(mode);
    }
}
