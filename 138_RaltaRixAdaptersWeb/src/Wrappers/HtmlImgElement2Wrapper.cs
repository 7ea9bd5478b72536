namespace RaltaRix.Adapters.Web.Wrappers
{
    using mshtml;
    using RaltaRix;
    using RaltaRix.Utilities.Extensions;
    using RaltaRix.Adapters.Win32.Wrappers;
    using MSAA = Accessibility;

    public class HtmlImgElement2Wrapper : BaseWrapper, mshtml.IHTMLImgElement2
    {
    }
}
