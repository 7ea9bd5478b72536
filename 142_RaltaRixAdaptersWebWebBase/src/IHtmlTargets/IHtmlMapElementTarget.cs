/*
 * Adds a read-only UseMapElement that returns another element target for a map element.
 */
namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML map element target.
    /// </summary>
    public interface IHtmlMapElementTarget : IHtmlElementTarget
    {
        IHtmlElementTarget UseMapElement { get; }
    }
}
