/*
 * Declares showing and hiding a remote splash screen, with settable names for the show and hide
 * events.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IRuntimeSplashScreenService
    {
        string RemoteShowEventName { get; set; }

        string RemoteHideEventName { get; set; }

        void ShowRemoteSplashScreen();

        void HideRemoteSplashScreen();
    }
}
