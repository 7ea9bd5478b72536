/*
 * Reports two flags about listening to Ie: whether it will listen, and whether listening was
 * skipped.
 */
namespace RaltaRix.Adapters
{
    public interface IUwaInfoProvider
    {
        bool WillListenToIe();
        bool SkippedListeningToIe();
    }
}
