/*
 * Hook for objects that need to act after links are deserialized.
 */
namespace RaltaRix.Automation.Design
{
    public interface IPostLinkDeserialization
    {
        void OnLinksDeserialized();

    }
}
