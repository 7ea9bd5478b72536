/*
 * Provides design-time support for input elements, whose behavior depends on the input's Type.
 * Initialize binds the component, and every other member reads it. The type decides the friendly
 * name source and the proxy control class, for example Button, CheckBox, ImageButton or TextBox.
 * Match rule creation always attempts an input type rule, then tries identity rules in priority
 * order. Only when none of those succeeds does it add a rule suited to the proxy control's class:
 * value for buttons, source or alt text for image buttons, and size for text boxes.
 */
namespace RaltaRix.Adapters.Web.Design
{
    using System;
    using System.ComponentModel.Design;

    using Torrovio.Exceptions;

    using RaltaRix.Adapters;
    using RaltaRix.Adapters.Design;
    using RaltaRix.Adapters.Web.WebBase.Targets;
    using RaltaRix.Adapters.Web;
    using RaltaRix.Adapters.Web.Design.Forms;
    using RaltaRix.Diagnostics;
    /// <summary>
    /// Designer class for the HtmlInputElement class.
    /// </summary>
    public class HtmlInputElementDesigner : RaltaRix.Adapters.Web.Design.HtmlElementDesigner
    {

        /// <summary>
        /// Assigned only by Initialize. The other members dereference it without a check, so
        /// Initialize must come first.
        /// </summary>
        private RaltaRix.Adapters.Web.HtmlInputElement mHtmlInputElement;

        /// <summary>
        /// Typed view of the component given to Initialize.
        /// </summary>
        public RaltaRix.Adapters.Web.HtmlInputElement HtmlInputElement
        {
            get
            {
                return mHtmlInputElement;
            }
        }

        #region Overridden Methods

        /// <summary>
        /// Initializes the designer with the element associated with it.
        /// </summary>
        /// <param name="component">The HtmlInputElement to associate with this designer.</param>
        public override void Initialize(System.ComponentModel.IComponent component)
        {
            // Any other component type yields null and is rejected before the base class is
            // initialized.
            this.mHtmlInputElement = component as HtmlInputElement;
            if (this.mHtmlInputElement == null)
                throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlInputElement.");
            base.Initialize(component);
        }

        /// <summary>
        /// Creates a unique friendly name for the element.
        /// </summary>
        protected override string CreateUniqueName()
        {
            // Stays null when the type has no type-specific label or that label is empty, which
            // sends naming to the name, id and base fallbacks below.
            string friendlyName = null;

            // Types not listed in the cases, such as text inputs, get no type-specific name.
            switch (this.HtmlInputElement.Type)
            {
                case InputType.Button:
                case InputType.CheckBox:
                case InputType.Radio:
                case InputType.Reset:
                case InputType.Submit:
                    {
                        // For these types the value attribute is the visible caption, so a submit
                        // input with value "Save" is named from "Save".
                        if (!string.IsNullOrEmpty(this.HtmlInputElement.Value))
                        {
                            friendlyName = this.HtmlInputElement.Value;
                        }
                        break;
                    }
                case InputType.Image:
                    {
                        // An image input prefers alternate text and falls back to value when alt
                        // is null or empty.
                        if (!string.IsNullOrEmpty(this.HtmlInputElement.AlternateText))
                        {
                            friendlyName = this.HtmlInputElement.AlternateText;
                        }
                        else if (!string.IsNullOrEmpty(this.HtmlInputElement.Value))
                        {
                            friendlyName = this.HtmlInputElement.Value;
                        }
                        break;
                    }
            }
            // The fallback order is type-specific label, then name, then id, then the base
            // default. An unlabelled text input with name "q" is named from "q".
            if (friendlyName != null)
            {
                return this.CreateUniqueName(friendlyName);
            }
            else if (!string.IsNullOrEmpty(this.HtmlInputElement.Name))
            {
                return this.CreateUniqueName(this.HtmlInputElement.Name);
            }
            else if (!string.IsNullOrEmpty(this.HtmlInputElement.Id))
            {
                return this.CreateUniqueName(this.HtmlInputElement.Id);
            }
            else
            {
                // Reached only when no label, name or id is set.
                return base.CreateUniqueName();
}
    }

    /// <summary>
    /// Returns the type for the proxy control associated with this designer.
    /// </summary>
    public override System.Type GetControlType()
    {
        // Every type not listed in the cases, for example a text or password input, falls to
        // TextBox in the default branch, so the result is never null.
        System.Type controlType = null;
        switch (this.HtmlInputElement.Type)
        {
            case InputType.Button:
            // Reset and submit inputs share the Button proxy with plain buttons.
            case InputType.Reset:
            case InputType.Submit:
                {
                    controlType = typeof(RaltaRix.Adapters.Web.Controls.Button);
                    break;
                }
            case InputType.CheckBox:
                {
                    controlType = typeof(RaltaRix.Adapters.Web.Controls.CheckBox);
                    break;
                }
            case InputType.File:
                {
                    controlType = typeof(RaltaRix.Adapters.Web.Controls.FileUploadField);
                    break;
                }
            case InputType.Hidden:
                {
                    controlType = typeof(RaltaRix.Adapters.Web.Controls.HiddenField);
                    break;
                }
            case InputType.Image:
                {
                    controlType = typeof(RaltaRix.Adapters.Web.Controls.ImageButton);
                    break;
                }
            case InputType.Radio:
                {
                    controlType = typeof(RaltaRix.Adapters.Web.Controls.RadioButton);
                    break;
                }
            default:
                {
                    controlType = typeof(RaltaRix.Adapters.Web.Controls.TextBox);
                    break;
                }
        }
        return controlType;
    }

    /// <summary>
    /// Creates default match rules for a proxy control.
    /// </summary>
    /// <param name="control">The control for which to create the match rules.</param>
    /// <param name="provider">The target provider that provided the values to the match rules if a matching control was found.</param>
    /// <param name="matchRuleOption">Indicates whether to create all match rules or just those that will guarantee uniqueness.</param>
    /// <returns>True if one or more match rules were created, false if none were created.</returns>
    public override bool CreateControlMatchRules(RaltaRix.Adapters.IMatchControl control, RaltaRix.Adapters.ITargetProvider provider, MatchRuleOption matchRuleOption)
    {
        // Tracks only the identity chain and the type-specific fallback. The type rule is kept
        // apart so that it cannot stop the fallback from running.
        bool rulesCreated = false;

        // Attempted first and unconditionally, so every input gets a type rule when it validates,
        // whatever else is created.
        bool typeRuleCreated = this.CreateInputTypeMatchRule(control, provider);
        // Because rulesCreated starts false, |= acts as a plain assignment. The || chain stops at
        // the first success: id, then schema row, then name, then form index.
        rulesCreated |= this.CreateElementIdMatchRule(control, provider)
            || this.CreateTableSchemaRowMatchRule(control, provider)
            || this.CreateInputNameMatchRule(control, provider)
            || this.CreateInputIndexMatchRule(control, provider);

        // The fallback runs only when no identity rule succeeded. A submit button with no id, no
        // schema row, no name and no form reaches here and gets a value rule.
        if (!rulesCreated)
        {
            // Dispatch is on the proxy control's class, not on the input type. A check box and a
            // radio input both use the value rule.
            if ((control is RaltaRix.Adapters.Web.Controls.Button) ||
                (control is RaltaRix.Adapters.Web.Controls.CheckBox) ||
                (control is RaltaRix.Adapters.Web.Controls.RadioButton))
            {
                rulesCreated = this.CreateInputValueMatchRule(control, provider);
            }
            else if (control is RaltaRix.Adapters.Web.Controls.ImageButton)
            {
                // Source is tried before alt text; alt is attempted only when the source rule
                // fails.
                rulesCreated = this.CreateImageButtonSourceMatchRule(control, provider)
                    || this.CreateImageButtonAltTextMatchRule(control, provider);
            }
            else if (control is RaltaRix.Adapters.Web.Controls.TextBox)
            {
                rulesCreated = this.CreateInputSizeMatchRule(control, provider);
            }
        }

        // True if any rule was made. An input whose only successful rule is the type rule still
        // reports success.
        return rulesCreated || typeRuleCreated;

    }

    /// <summary>
    /// Creates a match rule for the name attribute for an associated proxy control.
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
    virtual protected bool CreateInputNameMatchRule(IMatchControl control, ITargetProvider provider)
    {
        bool hasId = false;
        // Null and whitespace-only names skip the rule.
        if ((this.HtmlInputElement.Name != null) && (this.HtmlInputElement.Name.Trim() != ""))
            hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.InputNameMatchRule), control, provider);
        return hasId;
    }

    /// <summary>
    /// Creates a match rule for the value attribute for an associated proxy control.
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
    virtual protected bool CreateInputValueMatchRule(IMatchControl control, ITargetProvider provider)
    {
        bool hasId = false;
        // Null and whitespace-only values skip the rule, so an unlabelled button gets no value
        // rule from the fallback.
        if ((this.HtmlInputElement.Value != null) && (this.HtmlInputElement.Value.Trim() != ""))
            hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.InputValueMatchRule), control, provider);
        return hasId;
    }

    /// <summary>
    /// Creates a match rule for the index attribute for an associated proxy control.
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
    virtual protected bool CreateInputIndexMatchRule(IMatchControl control, ITargetProvider provider)
    {
        bool hasId = false;
        // Attempted only when the input sits inside a form element.
        if (this.HtmlInputElement.FormElement != null)
            hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.InputIndexMatchRule), control, provider);
        return hasId;
    }

    /// <summary>
    /// Creates a match rule for the image source for an associated proxy control.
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
    virtual protected bool CreateImageButtonSourceMatchRule(IMatchControl control, ITargetProvider provider)
    {
        bool hasId = false;
        // Only null is rejected; an empty source still attempts the rule.
        if (this.HtmlInputElement.Source != null)
            hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.ImageButtonSourceMatchRule), control, provider);
        return hasId;
    }

    /// <summary>
    /// Creates a match rule for the alternate text of the image for an associated proxy control.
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
    virtual protected bool CreateImageButtonAltTextMatchRule(IMatchControl control, ITargetProvider provider)
    {
        bool hasId = false;
        // Requires non-blank alt text.
        if ((this.HtmlInputElement.AlternateText != null) && (this.HtmlInputElement.AlternateText.Trim() != ""))
            hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.ImageButtonAltTextMatchRule), control, provider);
        return hasId;
    }

    /// <summary>
    /// Creates a match rule for the input type for an associated proxy control.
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
    virtual protected bool CreateInputTypeMatchRule(IMatchControl control, ITargetProvider provider)
    {
        // Has no precondition, so the outcome depends entirely on validation.
        return this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.InputTypeMatchRule), control, provider);
    }

    /// <summary>
    /// Creates a match rule for the input size for an associated proxy control.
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
    virtual protected bool CreateInputSizeMatchRule(IMatchControl control, ITargetProvider provider)
    {
        // Unconditional, like the type rule. A TextBox that reaches the fallback always attempts
        // it.
        return this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.InputSizeMatchRule), control, provider);
    }

    #endregion

}
}
