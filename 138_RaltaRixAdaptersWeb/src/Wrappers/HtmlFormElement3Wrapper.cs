namespace RaltaRix.Adapters.Web.Wrappers
{
    using mshtml;
    using RaltaRix;

    /// <summary>
    /// Added to support the batch selector <see cref="RaltaRix.Adapters.Web.Mutators.RefreshWebControlSelector"/>
    /// to enable changes to the elements in the form that have happened without the use of the submit javascript function and without the form refreshing.
    /// </summary>
    public class HtmlFormElement3Wrapper : BaseWrapper, mshtml.IHTMLFormElement3
    {
    }
}
