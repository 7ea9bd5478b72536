/*
 * Links a label target to a form element target through its read-only FormElement property.
 */
namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML label element target.
    /// </summary>
    public interface IHtmlLabelElementTarget : IHtmlElementTarget
    {
        IHtmlFormElementTarget FormElement { get; }
    }
}
