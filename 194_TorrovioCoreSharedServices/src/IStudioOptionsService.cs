using Torrovio.Studio;

namespace Torrovio.Core.Shared
{
    /// <summary>
    /// Reads and writes the studio's options.
    /// </summary>
    public interface IStudioOptionsService
    {
        StudioOptions GetOptions();

        void SetOptions(StudioOptions options);
    }
}
