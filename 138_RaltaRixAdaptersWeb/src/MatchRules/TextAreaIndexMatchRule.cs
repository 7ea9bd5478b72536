/*
 * Supplies the candidate collection for index-based matching of text areas: the elements of the
 * form that contains the textarea. The base ElementIndexMatchRule does the index work, and this
 * class only decides which collection is indexed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections;

namespace RaltaRix.Adapters.Web.MatchRules
{
    [MatchRuleAttribute(typeof(HtmlTextAreaElement))]
    [ToolboxItem(false)]
    [Description("TextArea Index Rule")]
    [System.ComponentModel.DesignerCategory("Code")]
    public class TextAreaIndexMatchRule : ElementIndexMatchRule
    {
        /// <summary>
        /// Called by the base class ElementIndexMatchRule.IsMatch to obtain the collection from which an element should be selected.
        /// </summary>
        /// <param name="control">The adapter proxy associated with the element being considered for matching.</param>
        /// <param name="target">The candidate element for matching.</param>
        /// <returns>The collection from which elements should be retrieved for a match, or null if the collection could not be determined.</returns>
        protected override ICollection GetCollection(IControl control, ITarget target)
        {
            ICollection collection = null;

            // Pattern matching rejects null and non-textarea targets. A textarea with no
            // containing form also leaves the collection null, which the base class receives as an
            // undetermined collection.
            if (target is HtmlTextAreaElement textarea && textarea.FormElement != null)
            {
                collection = textarea.FormElement.Elements;
            }

            return collection;
        }
    }
}
