/*
 * Clears or loads a replay; the LoadReplay flag selects playback of the last session.
 */
namespace Torrovio.Studio.Runtime.Services
{
    public interface IReplayManager
    {
        void ClearReplay();
        void LoadReplay(bool playbackLastSession);
    }
}
