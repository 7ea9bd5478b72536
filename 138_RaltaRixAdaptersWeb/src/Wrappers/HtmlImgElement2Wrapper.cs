/*
 * Declares an empty BaseWrapper subclass implementing IHTMLImgElement2.
 */
namespace RaltaRix.Adapters.Web.Wrappers
{
    using mshtml;
    using RaltaRix;

    public class HtmlImgElement2Wrapper : BaseWrapper, mshtml.IHTMLImgElement2
    {
    }
}
