/*
 * Shows the What's New window through the dialog service's ShowDialog; it takes no argument and
 * returns no result.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Design.UI.Windows;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Services;

[Service(typeof(IWhatsNewDialogService), ServiceType.Transient)]
public class WhatsNewDialogService : IWhatsNewDialogService
{
    private readonly IDialogService mDialogService;

    public WhatsNewDialogService(IDialogService dialogService)
    {
        mDialogService = dialogService;
    }

    public void ShowWhatsNewDialog()
    {
        mDialogService.ShowDialog<WhatsNewDialogWindow>();
    }
}
