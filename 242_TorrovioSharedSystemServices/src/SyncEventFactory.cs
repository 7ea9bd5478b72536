using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Shared.System.Services
{
    [ExcludeFromCodeCoverage]
    public class SyncEventFactory : ISyncEventFactory
    {
        public ISyncEvent CreateAutoResetEvent(bool initialState)
        {
            return new AutoResetSynchEvent(initialState);
        }

        public ISyncEvent CreateManualResetEvent(bool initialState)
        {
            return new ManualResetSynchEvent(initialState);
        }
    }
}
