/*
 * Adds a read-only usemap string to the common element members for object elements.
 */
namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML object element target.
    /// </summary>
    public interface IHtmlObjectElementTarget : IHtmlElementTarget
    {
        string UseMap { get; }
    }
}
