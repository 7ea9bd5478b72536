/*
 * Designer for HTML text area elements that checks the component type, maps the element to the
 * TextArea control, and builds match rules for it. Rule creation tries element id, table schema
 * row, name, form index and size in that order and stops at the first one that succeeds.
 */
using System;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Adapters.Web.MatchRules;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// Summary description for HtmlTextAreaElementDesigner.
	/// </summary>
	public class HtmlTextAreaElementDesigner : HtmlElementDesigner
	{
		private HtmlTextAreaElement mHtmlTextAreaElement;
		public HtmlTextAreaElement HtmlTextAreaElement
		{ get { return mHtmlTextAreaElement; } }

		public override void Initialize(System.ComponentModel.IComponent component)
		{
			mHtmlTextAreaElement = component as HtmlTextAreaElement;
			if (mHtmlTextAreaElement == null)
				throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlTextAreaElement.");

			base.Initialize (component);
		}

		public override Type GetControlType()
		{
			return typeof(TextArea);
		}

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
			return
				CreateElementIdMatchRule(control, provider) ||
				CreateTableSchemaRowMatchRule(control, provider) ||
				CreateTextAreaNameMatchRule(control, provider) ||
				CreateTextAreaIndexMatchRule(control, provider) ||
				CreateTextAreaSizeMatchRule(control, provider);
		}

		protected virtual bool CreateTextAreaNameMatchRule(IMatchControl control, ITargetProvider provider)
		{
			bool got = false;
			// A null, empty or whitespace-only name such as "  " skips the name rule, and the
			// chain moves on to the index rule.
			if (HtmlTextAreaElement.Name != null && HtmlTextAreaElement.Name.Trim() != "")
			got =
				CreateAndValidateMatchRule(typeof(TextAreaNameMatchRule), control, provider);
			return got;
		}

		protected virtual bool CreateTextAreaIndexMatchRule(IMatchControl control, ITargetProvider provider)
		{
			bool got = false;
			// The index rule is tried only when the text area sits inside a form.
			if (HtmlTextAreaElement.FormElement != null)
			got =
				CreateAndValidateMatchRule(typeof(TextAreaIndexMatchRule), control, provider);
			return got;
		}

		/// <summary>
		/// Size has no precondition, so it is always attempted once every earlier rule in the chain
		/// has failed.
		/// </summary>
		protected virtual bool CreateTextAreaSizeMatchRule(IMatchControl control, ITargetProvider provider)
		{ return CreateAndValidateMatchRule(typeof(TextAreaSizeMatchRule), control, provider); }

	}
}
