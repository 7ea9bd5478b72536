/*
 * Adds inner text access to list item targets, where reading takes a maximum text length.
 */
namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML list item element target.
    /// </summary>
    public interface IHtmlListItemElementTarget : IHtmlElementTarget
    {
        string GetInnerText(int maxTextLength);

        void SetInnerText(string text);
    }
}
