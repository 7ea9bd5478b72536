/*
 * Returns ScreenInfo for a window identified by an int handle.
 */
namespace Torrovio.Core.Shared.Services
{
    public interface IScreenHelperService
    {
        ScreenInfo GetScreenInfo(int windowHandle);
    }
}
