namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML area element target (an area of an image map).
    /// </summary>
    public interface IHtmlAreaElementTarget : IHtmlElementTarget
    {
    }
}
