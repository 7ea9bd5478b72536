/*
 * Shows the application's About box.
 */
namespace RaltaRix.Services
{
    public interface IUIDialogsService
    {
        void ShowAboutBox();
    }
}
