using System.ComponentModel;

namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Marks components as matched or unmatched during playback.
    /// </summary>
    public interface IPlaybackMatchingService
    {
        void Matched(IComponent component);

        void UnMatched(IComponent component);
    }
}
