/*
 * Declares EnsureLoaded, which reports its outcome as a boolean.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IQpdfLoaderService
    {
        bool EnsureLoaded();
    }
}
