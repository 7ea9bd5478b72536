/*
 * Adds a read-only Src string to the common element members for embed element targets.
 */
namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML embed element target.
    /// </summary>
    public interface IHtmlEmbedElementTarget : IHtmlElementTarget
    {
        string Src { get; }
    }
}
