/*
 * Contract for creating auto-reset or manual-reset events, either initially set or not.
 */
namespace Torrovio.Shared
{
    public interface ISyncEventFactory
    {
        ISyncEvent CreateAutoResetEvent(bool initialState);
        ISyncEvent CreateManualResetEvent(bool initialState);
    }
}
