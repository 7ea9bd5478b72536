/*
 * Supplies the design-time behaviour for an HTML button element. Initialize accepts only an
 * HtmlButtonElement and caches it, and GetControlType names BasicButton as the control to
 * generate. CreateControlMatchRules picks the match rules for finding the button again. It tries
 * them in priority order (element id, table schema row, button name, button type, element index)
 * and stops at the first helper that reports success. The name and index helpers read the cached
 * element directly, so Initialize must have run before rules are built.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Adapters.Web.Design;
using RaltaRix.Adapters.Web.MatchRules;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows;
using System;
using System.CodeDom;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// This class is the designer for an HTML button element.
	/// </summary>
	public class HtmlButtonElementDesigner : HtmlElementDesigner
	{
		#region Private Fields

		/// <summary>
		/// Null until Initialize succeeds. The name and form-index helpers dereference it without a
		/// null check.
		/// </summary>
		private HtmlButtonElement mHtmlButtonElement= null;

		#endregion

		#region Public  Properties

		/// <summary>
		/// Gets the adapter target that this designer is associated with.
		/// </summary>
		public new HtmlButtonElement HtmlButtonElement
		{
			get
			{
				return this.mHtmlButtonElement;
			}
		}
		#endregion

		#region Public  Methods

		/// <summary>
		/// This method initialiazes the designer with the corresponding button element.
		/// </summary>
		/// <param name="component">Component associated with this designer.</param>
		public override void Initialize(IComponent component)
		{
			// Any other component type gives null here and is rejected with an exception before
			// base initialisation runs.
			this.mHtmlButtonElement = component as HtmlButtonElement;

			//
			// Make sure it's an HTML buttonElement.
			//
			if (this.mHtmlButtonElement == null)
				throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlButtonElement.");

			base.Initialize(component);
		}

		/// <summary>
		/// Gets the type of adapter control that this designer is associated with.
		/// </summary>
		/// <returns>The type of the control this target designer creates.</returns>
		public override Type GetControlType()
		{
			return typeof(BasicButton);
		}

		/// <summary>
		/// Create the match rules that should be embedded in a source control class.
		/// </summary>
		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption) 
		{
			// Short-circuit order matters. The button type helper has no precondition of its own,
			// so the element index helper is reached only when CreateAndValidateMatchRule returned
			// false for the type rule as well as for every earlier rule.
			return this.CreateElementIdMatchRule(control, provider) 
				|| this.CreateTableSchemaRowMatchRule(control, provider)
				|| this.CreateButtonNameMatchRule(control, provider) 
				|| this.CreateButtonTypeMatchRule(control, provider)
				|| this.CreateElementIndexMatchRule(control, provider);
		}
		#endregion

		#region Virtual Members

		/// <summary>
		/// This method will create the button type match rule.
		/// </summary>
		/// <param name="control">The source control from interrogation mode.</param> 
		/// <param name="provider">The provider that provided the selected control.</param> 
		/// <returns>True if the match rule was created, false otherwise.</returns>
		protected virtual Boolean CreateButtonTypeMatchRule(IMatchControl control, ITargetProvider provider)
		{
			// There is no guard on the element here, so the result depends only on
			// CreateAndValidateMatchRule.
			return this.CreateAndValidateMatchRule(
				typeof(ButtonTypeMatchRule), 
				control,
				provider);
		}

		/// <summary>
		/// This method will create the button name match rule.
		/// </summary>
		/// <param name="control">The source control from interrogation mode.</param> 
		/// <param name="provider">The provider that provided the selected control.</param> 
		/// <returns>True if the match rule was created, false otherwise.</returns>
		protected virtual Boolean CreateButtonNameMatchRule(IMatchControl control, ITargetProvider provider)
		{
			// A null, empty or whitespace-only name leaves this false, so the chain continues with
			// the button type rule.
			Boolean retval = false;

			//
			// If the button has a name then create the name match rule.
			//
			if (this.mHtmlButtonElement.Name != null && 
				this.mHtmlButtonElement.Name.Trim() != "")
			{
				retval = this.CreateAndValidateMatchRule(
					typeof(ButtonNameMatchRule), 
					control, 
					provider);
			}

			return retval;
		}

		/// <summary>
		/// This method will create the button index match rule.
		/// </summary>
		/// <param name="control">The source control from interrogation mode.</param> 
		/// <param name="provider">The provider that provided the selected control.</param> 
		/// <returns>True if the match rule was created, false otherwise.</returns>
		protected virtual Boolean CreateButtonIndexMatchRule(IMatchControl control, ITargetProvider provider)
		{
			// The result is false whenever the button has no FormElement, so this rule is
			// attempted only for buttons inside a form.
			Boolean retval = false;

			//
			// If the HTMLform element is not null then create the next match rule in the tree.
			//
			if (this.mHtmlButtonElement.FormElement != null)
			{
				retval = this.CreateAndValidateMatchRule(
					typeof(ButtonIndexMatchRule), 
					control, 
					provider);
			}

			return retval;
		}

		#endregion
	}
}
