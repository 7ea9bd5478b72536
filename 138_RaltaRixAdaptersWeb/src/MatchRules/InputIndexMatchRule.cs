/*
 * Supplies the collection that the inherited index matching uses for input elements: the Elements
 * of the form that owns the input. All other behavior comes from ElementIndexMatchRule.
 */
using System;
using System.Collections;
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates if an HtmlInput element matches a particular zero-based index.
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlInputElement))][Description("Input Index Match Rule")]
	public class InputIndexMatchRule : ElementIndexMatchRule
	{
		/// <summary>
		/// Retrieves the underlying collection of input fields from the HtmlInput's FormElement.
		/// </summary>
		/// <param name="control">Control body.</param>
		/// <param name="target">Target element.</param>
		/// <returns>Underlying index collection.</returns>
		protected override System.Collections.ICollection GetCollection(IControl control, ITarget target)
		{
			// Null is returned for non-input targets and for inputs that belong to no form.
			ICollection result = null;
			HtmlInputElement input = target as HtmlInputElement;
			if (input != null && input.FormElement != null)
			{
				// The index is therefore counted within this form's Elements collection.
				result = input.FormElement.Elements;
			}
			return result;
		}
	}
}
