/*
 * Contract for completing or cancelling a wait that is identified by its name.
 */
namespace Torrovio.Shared
{
    public interface IWaitCompleteController
    {
        void CompleteWait(string name);

        void CancelWait(string name);
    }
}
