/*
 * Declares one UI update call whose two flags select synchronous execution and dispatcher-loop
 * processing.
 */
namespace Torrovio.Core.Shared.Services
{
    public interface IExtendedApplicationUIService
    {
        void UpdateUI(bool synchronously, bool dispatcherLoop);
    }
}
