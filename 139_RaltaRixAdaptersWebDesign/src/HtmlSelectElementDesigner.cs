/*
 * Provides design-time support for select elements, whose proxy control type is always Select.
 * Initialize binds the component as a select element, and the match rule helpers read that
 * binding. Match rules are tried in priority order, and the first that is created and validated
 * wins. That order is id, schema row, name, form index, then size and multiple, which apply only
 * to list-box or multi-select elements. The friendly name comes from the base Element's name, then
 * its id, then its inner text.
 */
using System;
using System.ComponentModel.Design;

using Torrovio.Exceptions;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web.Design.Forms;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.Design.Forms;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.Design
{
    ///	<summary>
    ///	Designer class for the HtmlSelectElement class.
    ///	</summary>
    public class HtmlSelectElementDesigner : HtmlElementDesigner
    {

        /// <summary>
        /// Assigned only by Initialize; the rule helpers dereference it without a check.
        /// </summary>
        private HtmlSelectElement mHtmlSelectElement;

        /// <summary>
        /// Typed view of the component given to Initialize.
        /// </summary>
        public HtmlSelectElement HtmlSelectElement
        {
            get
            {
                return mHtmlSelectElement;
            }
        }

        #region Overridden Methods

        ///	<summary>
        ///	Initializes the designer with the element associated with it.
        ///	</summary>
        ///	<param name="component">The HtmlSelectElement to associate with this designer.</param>
        public override void Initialize(System.ComponentModel.IComponent component)
        {
            // A component of any other type yields null and is rejected before base.Initialize
            // runs.
            this.mHtmlSelectElement = component as HtmlSelectElement;
            if (this.mHtmlSelectElement == null)
                throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlSelectElement.");
            base.Initialize(component);
        }

        ///	<summary>
        ///	Returns the type for the proxy control associated with this designer.
        ///	</summary>
        public override System.Type GetControlType()
        {
            // Fixed for every select element.
            return typeof(RaltaRix.Adapters.Web.Controls.Select);
        }

        ///	<summary>
        ///	Creates default match rules for a proxy control.
        ///	</summary>
        ///	<param name="control">The control for which to create the match rules.</param>
        ///	<param name="provider">The target provider that provided the values to the match rules if a matching control was found.</param>
        /// <param name="matchRuleOption">Indicates whether to create all match rules or just those that will guarantee uniqueness.</param>
        ///	<returns>True if one or more match rules were created, false if none were created.</returns>
        public override bool CreateControlMatchRules(RaltaRix.Adapters.IMatchControl control, RaltaRix.Adapters.ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            // The chain stops at the first true result. A select with no id, no schema row and no
            // name, inside a form, gets the index rule. Size and multiple are reached only when
            // the index rule fails or the select is outside a form. matchRuleOption is not
            // consulted.
            return	this.CreateElementIdMatchRule(control, provider)
                || this.CreateTableSchemaRowMatchRule(control, provider)
                || this.CreateSelectNameMatchRule(control, provider)
                || this.CreateSelectIndexMatchRule(control, provider)
                || this.CreateSelectSizeMatchRule(control, provider)
                || this.CreateSelectMultipleMatchRule(control, provider);
        }

        /// <summary>
        /// Creates a match rule for the select name for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="IMatchControl"/> object that provides the indexes and configuration data to the match rule(s) when
        /// control creation occurs.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateSelectNameMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool hasId = false;
            // Null and whitespace-only names skip the rule.
            if ((this.HtmlSelectElement.Name != null) && (this.HtmlSelectElement.Name.Trim() != ""))
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.SelectNameMatchRule), control, provider);
            return hasId;
        }

        /// <summary>
        /// Creates a match rule for the index for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="IMatchControl"/> object that provides the indexes and configuration data to the match rule(s) when
        /// control creation occurs.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateSelectIndexMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool hasId = false;
            // Attempted only for a select that belongs to a form element.
            if (this.HtmlSelectElement.FormElement != null)
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.SelectIndexMatchRule), control, provider);
            return hasId;
        }

        /// <summary>
        /// Creates a match rule for the select size for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="IMatchControl"/> object that provides the indexes and configuration data to the match rule(s) when
        /// control creation occurs.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateSelectSizeMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool hasId = false;
            // Only sizes above one qualify. A drop-down with size 0 or 1 is skipped, while a list
            // box with size 5 attempts the rule.
            if (this.HtmlSelectElement.Size > 1)
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.SelectSizeMatchRule), control, provider);
            return hasId;
        }

        /// <summary>
        /// Creates a match rule for the multiple selection attribute for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="IMatchControl"/> object that provides the indexes and configuration data to the match rule(s) when
        /// control creation occurs.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateSelectMultipleMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool allowsMultiple = false;
            // Attempted only when the multiple attribute is set.
            if (this.HtmlSelectElement.Multiple)
                allowsMultiple = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.SelectMultipleMatchRule), control, provider);
            return allowsMultiple;
        }
        #endregion

        #region Overridden Protected Methods

        /// <summary>
        /// Creates a unique friendly name for the element.
        /// </summary>
        protected override string CreateUniqueName()
        {
            // Reads the base class's Element rather than the typed field. Name and id must be
            // non-empty to be used.
            if (!string.IsNullOrEmpty(Element.Name))
            {
                return this.CreateUniqueName(Element.Name);
            }
            else if (!string.IsNullOrEmpty(Element.Id))
            {
                return this.CreateUniqueName(Element.Id);
            }
            // Inner text is the final seed with no emptiness check, so the base class's default
            // naming is never reached here.
            return this.CreateUniqueName(Element.InnerText);
        }

        #endregion
    }
}
