/*
 * Declares a blocking wait on the updater; true means ready.
 */
namespace Torrovio.ProductLoader.Contracts
{
    public interface IUpdaterSyncController
    {
        bool WaitForReady();
    }
}
