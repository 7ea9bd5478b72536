/*
 * Declares a single call that shows the what's new dialog.
 */
namespace Torrovio.Design.Services;

public interface IWhatsNewDialogService
{
    void ShowWhatsNewDialog();
}
