using mshtml;

namespace RaltaRix.Adapters.Web.Wrappers
{
    /// <summary>
    /// <see cref="IHTMLSelectElement2"/>
    /// </summary>
    public partial class HtmlSelectElement2Wrapper : BaseWrapper, IHTMLSelectElement2
    {
    }
}
