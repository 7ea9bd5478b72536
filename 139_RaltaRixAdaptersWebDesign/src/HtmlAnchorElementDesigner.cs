/*
 * Supplies the design-time behaviour for an HTML anchor. Initialize accepts only an
 * HtmlAnchorElement and caches it, and GetControlType names Link as the control to generate.
 * CreateControlMatchRules builds the match rules that let generated code find the anchor again. It
 * calls the rule helpers in a fixed priority order and stops once one of them reports success.
 * Every anchor-specific helper reads the cached element, so Initialize must have run before any
 * rules are built.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;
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
using Torrovio.Interop;
using System.Windows.Forms.Design;
using System.Diagnostics.CodeAnalysis;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// This class is the designer for an HTML anchor element.
	/// </summary>
	public class HtmlAnchorElementDesigner : HtmlElementDesigner
	{
		#region Private Fields

		/// <summary>
		/// Typed view of the component. It stays null until Initialize succeeds, and the anchor
		/// rule helpers dereference it through the HtmlAnchorElement property.
		/// </summary>
		private HtmlAnchorElement mHtmlAnchorElement= null;

		#endregion

		#region Public  Properties

		/// <summary>
		/// Gets the adapter target that this designer is associated with.
		/// </summary>
		public new HtmlAnchorElement HtmlAnchorElement
		{
			get
			{
				return this.mHtmlAnchorElement;
			}
		}
		#endregion

		#region Public  Methods

		/// <summary>
		/// This method initialiazes the designer with the corresponding anchor element.
		/// </summary>
		/// <param name="component">Component associated with this designer.</param>
		public override void Initialize(IComponent component)
		{
			// The as-cast gives null for any other component type, and the check below turns that
			// into an exception.
			this.mHtmlAnchorElement = component as HtmlAnchorElement;

			//
			// Make sure it's an HTML anchor element.
			//
			if (this.mHtmlAnchorElement == null)
				throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlAnchorElement.");

			// Base initialisation runs only after the type check, so a rejected component never
			// reaches it.
			base.Initialize(component);
		}

		/// <summary>
		/// Gets the type of adapter control that this designer is associated with.
		/// </summary>
		/// <returns>The type of the control this target designer creates.</returns>
		public override Type GetControlType()
		{
			return typeof(Link);
		}

		/// <summary>
		/// Create the match rules that should be embedded in a source control class.
		/// </summary>
		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption) 
		{
			// The || chain short-circuits, so order is priority: an element id rule wins over
			// everything, and the target helper is tried only when all five earlier helpers return
			// false. For example, if CreateInnerTextMatchRule returns true, the URL, name and
			// target helpers are never called.
			return this.CreateElementIdMatchRule(control, provider) 
				|| this.CreateTableSchemaRowMatchRule(control, provider)
				|| this.CreateInnerTextMatchRule(control, provider)
				|| this.CreateAnchorUrlMatchRule(control, provider)
				|| this.CreateAnchorNameMatchRule(control, provider) 
				|| this.CreateAnchorTargetMatchRule(control, provider);
		}
		#endregion

		#region Virtual Members
		/// <summary>
		/// This method will create the anchor target match rule.
		/// </summary>
		/// <param name="control">The source control from interrogation mode.</param> 
		/// <param name="provider">The provider that provided the selected control.</param> 
		/// <returns>True if the match rule was created, false otherwise.</returns>
		protected virtual Boolean CreateAnchorTargetMatchRule(IMatchControl control, ITargetProvider provider)
		{
			// The result stays false when the target is null, empty or only whitespace, so the
			// chain in CreateControlMatchRules ends without a rule from this helper.
			Boolean retval = false;

			// 
			// Add the target rule if needed.
			//
			if (this.HtmlAnchorElement.Target != null  &&
				this.HtmlAnchorElement.Target.Trim() != "")
			{
				// The flag returned by CreateAndValidateMatchRule is what decides whether the
				// chain in CreateControlMatchRules stops.
				retval = this.CreateAndValidateMatchRule(
					typeof(AnchorTargetMatchRule), 
					control, 
					provider);
			}

			return retval;
		}

		/// <summary>
		/// This method will create the anchor href match rule.
		/// </summary>
		/// <param name="control">The source control from interrogation mode.</param> 
		/// <param name="provider">The provider that provided the selected control.</param> 
		/// <returns>True if the match rule was created, false otherwise.</returns>
		protected virtual Boolean CreateAnchorUrlMatchRule(IMatchControl control, ITargetProvider provider)
		{
			Boolean retval = false;

			// 
			// Add the href rule if needed.
			//
			if (this.HtmlAnchorElement.Href != null)
			{
				// Only a null href is excluded here, unlike the name and target checks. An empty
				// href still attempts the URL rule.
				retval = this.CreateAndValidateMatchRule(
					typeof(AnchorUrlMatchRule), 
					control, 
					provider);
			}

			return retval;
		}

		/// <summary>
		/// This method will create the anchor name match rule.
		/// </summary>
		/// <param name="control">The source control from interrogation mode.</param> 
		/// <param name="provider">The provider that provided the selected control.</param> 
		/// <returns>True if the match rule was created, false otherwise.</returns>
		protected virtual Boolean CreateAnchorNameMatchRule(IMatchControl control, ITargetProvider provider)
		{
			Boolean retval = false;

			// 
			// Add the name rule if it needs to be added.
			//
			if (this.HtmlAnchorElement.Name != null && 
				this.HtmlAnchorElement.Name.Trim() != "")
			{
				// A name such as "  " trims to empty and is skipped, leaving the result false so
				// the chain moves on to the target rule.
				retval = this.CreateAndValidateMatchRule(
					typeof(AnchorNameMatchRule), 
					control, 
					provider);
			}

			return retval;
		}

		#endregion
	}
}
