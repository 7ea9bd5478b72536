/*
 * Provides design-time support for an image element. Initialize binds the component as an image
 * element, and every other member depends on that binding. The friendly name prefers alternate
 * text, then the name, then the base default. The proxy control type is always Image. Match rules
 * are tried in a fixed priority order, and the first that is created and validated ends the
 * search.
 */
namespace RaltaRix.Adapters.Web.Design
{
    using System;
    using System.ComponentModel.Design;

    using Torrovio.Exceptions;

    using RaltaRix.Adapters;
    using RaltaRix.Adapters.Design;
    using RaltaRix.Adapters.Web.Design.Forms;
    using RaltaRix.Adapters.Web;
    using RaltaRix.Adapters.Web.Design.Forms;
    using RaltaRix.Diagnostics;
    /// <summary>
    /// Designer class for the HtmlImageElement class.
    /// </summary>
    public class HtmlImageElementDesigner : RaltaRix.Adapters.Web.Design.HtmlElementDesigner
    {

        /// <summary>
        /// Assigned only by Initialize and null before it. CreateUniqueName and the rule helpers
        /// dereference it without a check, so they need Initialize to have run.
        /// </summary>
        private RaltaRix.Adapters.Web.HtmlImageElement mHtmlImageElement;

        /// <summary>
        /// Typed view of the component given to Initialize.
        /// </summary>
        public RaltaRix.Adapters.Web.HtmlImageElement HtmlImageElement
        {
            get
            {
                return mHtmlImageElement;
            }
        }

        #region Overridden Methods

        /// <summary>
        /// Creates a unique friendly name for the element.
        /// </summary>
        protected override string CreateUniqueName()
        {
            // Alternate text wins over the name. An image with alt "Logo" and name "img1" is named
            // from "Logo". Only null is tested, so an empty alt text still wins over a name.
            if (this.HtmlImageElement.AlternateText != null)
            {
                return this.CreateUniqueName(this.HtmlImageElement.AlternateText);
            }
            else if (this.HtmlImageElement.Name != null)
            {
                return this.CreateUniqueName(this.HtmlImageElement.Name);
            }

            // Reached only when both alternate text and name are null.
            return base.CreateUniqueName();
        }

        /// <summary>
        /// Initializes the designer with the element associated with it.
        /// </summary>
        /// <param name="component">The HtmlImageElement to associate with this designer.</param>
        public override void Initialize(System.ComponentModel.IComponent component)
        {
            // A component of any other type gives null here and is rejected before base.Initialize
            // sees it.
            this.mHtmlImageElement = component as HtmlImageElement;
            if (this.mHtmlImageElement == null)
                throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlImageElement.");
            base.Initialize(component);
        }

        /// <summary>
        /// Returns the type for the proxy control associated with this designer.
        /// </summary>
        public override System.Type GetControlType()
        {
            return typeof(RaltaRix.Adapters.Web.Controls.Image);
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
            // The chain stops at the first true result. An image with no id, no schema row and no
            // name, but with a source, gets only the source rule. Alt text is the last candidate
            // here, although it ranks first for naming. matchRuleOption is not consulted.
            return this.CreateElementIdMatchRule(control, provider)
                || this.CreateTableSchemaRowMatchRule(control, provider)
                || this.CreateImageNameMatchRule(control, provider)
                || this.CreateImageSourceMatchRule(control, provider)
                || this.CreateImageAltTextMatchRule(control, provider);

        }

        /// <summary>
        /// Creates a match rule for the image name for an associated proxy control.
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
        virtual protected bool CreateImageNameMatchRule(IMatchControl control, ITargetProvider provider)
        {
            // False unless the rule is created and validated, so a failed validation lets the
            // chain continue.
            bool hasId = false;
            // Blank or whitespace-only names are skipped as well as null ones.
            if ((this.HtmlImageElement.Name != null) && (this.HtmlImageElement.Name.Trim() != ""))
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.ImageNameMatchRule), control, provider);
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
        virtual protected bool CreateImageSourceMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool hasId = false;
            // Only null is rejected, so an empty source still attempts the rule.
            if (this.HtmlImageElement.Source != null)
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.ImageSourceMatchRule), control, provider);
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
        virtual protected bool CreateImageAltTextMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool hasId = false;
            // Requires non-blank alt text; alt "   " skips the rule.
            if ((this.HtmlImageElement.AlternateText != null) && (this.HtmlImageElement.AlternateText.Trim() != ""))
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.ImageAltTextMatchRule), control, provider);
            return hasId;
        }

        #endregion

    }
}
