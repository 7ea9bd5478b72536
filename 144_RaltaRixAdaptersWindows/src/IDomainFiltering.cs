/*
 * Decides whether a URL is accepted and whether frame content documents are also filtered.
 */
namespace RaltaRix.Adapters.Windows
{
    public interface IDomainFiltering
    {
        bool IsDomainAccepted(string url);

        bool ShouldApplyDomainToFrameContentDoc();
    }
}
