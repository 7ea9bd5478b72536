/*
 * Supplies ElementIndexMatchRule with the collection in which a select element's position is
 * measured: the elements of its enclosing form.
 */
using System.Collections;
using System.ComponentModel;


namespace RaltaRix.Adapters.Web.MatchRules
{
    ///<summary>
    /// rule that checks index of control on page
    ///</summary>
    [Description("Select Index Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
        MatchRule(typeof(HtmlSelectElement))]
    public class SelectIndexMatchRule : ElementIndexMatchRule
    {
        protected override ICollection GetCollection(IControl control, ITarget target)
        {
            // Stays null when the target is not a select element or the select has no form, so no
            // collection is offered in those cases.
            ICollection collection = null;
            HtmlSelectElement selectElement = target as HtmlSelectElement;
            if (selectElement != null)
            {
                HtmlFormElement form = selectElement.FormElement;
                if (form != null)
                {
                    collection = form.Elements;
                }
            }

            return collection;
        }
    }
}
