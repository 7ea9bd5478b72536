/*
 * Provides design-time support for a frame element. Initialize binds the component as a frame
 * element, and every other member reads that binding. The designer derives a friendly name,
 * reports Frame as the proxy control type and builds match rules by trying candidates in a fixed
 * priority order, keeping the first that succeeds. It also adds a "View Source" verb, which reads
 * the HTML source through the frame's browser document and shows it in a dialog through the UI
 * service.
 */
namespace RaltaRix.Adapters.Web.Design
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;

    using Torrovio.Exceptions;

    using RaltaRix.Adapters;
    using RaltaRix.Adapters.Design;
    using RaltaRix.Adapters.Web.Design.Forms;
    using RaltaRix.Adapters.Web;
    using RaltaRix.Adapters.Web.Design.Forms;
    using RaltaRix.Diagnostics;

    /// <summary>
    /// Designer class for the HtmlFrameElement class.
    /// </summary>
    public class HtmlFrameElementDesigner : RaltaRix.Adapters.Web.Design.HtmlElementDesigner
    {

        /// <summary>
        /// Assigned only by Initialize and null until then. CreateUniqueName and the match rule
        /// helpers dereference it without a check, so Initialize must run before them.
        /// </summary>
        private RaltaRix.Adapters.Web.HtmlFrameElement mHtmlFrameElement;

        /// <summary>
        /// Typed view of the component given to Initialize.
        /// </summary>
        public RaltaRix.Adapters.Web.HtmlFrameElement HtmlFrameElement
        {
            get
            {
                return mHtmlFrameElement;
            }
        }

        #region Overridden Methods

        /// <summary>
        /// Creates a unique friendly name for the element.
        /// </summary>
        protected override string CreateUniqueName()
        {
            // Only null is tested here, so a blank name is still passed on as the naming seed. The
            // name match rule, by contrast, rejects blank names.
            if (this.HtmlFrameElement.Name != null)
            {
                return this.CreateUniqueName(this.HtmlFrameElement.Name);
            }

            return base.CreateUniqueName();
        }

        /// <summary>
        /// Initializes the designer with the element associated with it.
        /// </summary>
        /// <param name="component">The HtmlFrameElement to associate with this designer.</param>
        public override void Initialize(System.ComponentModel.IComponent component)
        {
            // The as cast gives null for any other component type, and the next line turns that
            // into an exception before base.Initialize runs, so the base class never sees a
            // component of the wrong type.
            this.mHtmlFrameElement = component as HtmlFrameElement;
            if (this.mHtmlFrameElement == null)
                throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlFrameElement.");
            base.Initialize(component);
        }

        /// <summary>
        /// Returns the type for the proxy control associated with this designer.
        /// </summary>
        public override System.Type GetControlType()
        {
            // Fixed for every frame, whatever its attributes.
            return typeof(RaltaRix.Adapters.Web.Controls.Frame);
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
            // The || chain short-circuits, so only the first rule that succeeds is created. A
            // frame with an element id gets just the id rule. A frame with no id and no schema row
            // but the name "main" gets the frame name rule. The element path rule is the last
            // resort. matchRuleOption is not consulted.
            return this.CreateElementIdMatchRule(control, provider)
                || this.CreateTableSchemaRowMatchRule(control, provider)
                || this.CreateFrameNameMatchRule(control, provider)
                || this.CreateFrameSourceMatchRule(control, provider)
                || this.CreateElementPathMatchRule(control, provider);

        }

        /// <summary>
        /// Creates a match rule for the frame name for an associated proxy control.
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
        virtual protected bool CreateFrameNameMatchRule(IMatchControl control, ITargetProvider provider)
        {
            // Stays false unless a rule is both created and validated, which lets the caller's
            // chain fall through to the next candidate.
            bool hasId = false;
            // The name must be non-null and not all whitespace; a name of "  " skips the rule.
            if ((this.HtmlFrameElement.Name != null) && (this.HtmlFrameElement.Name.Trim() != ""))
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.FrameNameMatchRule), control, provider);
            return hasId;
        }

        /// <summary>
        /// Creates a match rule for the frame source for an associated proxy control.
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
        virtual protected bool CreateFrameSourceMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool hasId = false;
            // Only null is rejected, so an empty source still attempts the rule.
            if (this.HtmlFrameElement.Source != null)
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.FrameSourceMatchRule), control, provider);
            return hasId;
        }

        /// <summary>
        /// Appends zero or more designer verbs to the list.
        /// </summary>
        /// <param name="verbs">The list to which to add the verbs.</param>
        protected override void AddVerbs(IList<DesignerVerb> verbs)
        {
            // The base verbs go in first, so View Source follows them in the list.
            base.AddVerbs(verbs);
            verbs.Add(
            // View Source
            new DesignerVerb("View Source", new EventHandler(this.OnViewSource)));
        }

        /// <summary>
        /// Invoked when View Source has been selected from the designer.
        /// </summary>
        protected void OnViewSource(object sender, EventArgs args)
        {
            // Each link of the chain is checked, so a frame whose browser or document is not
            // available shows the error message instead of throwing.
            if ((this.HtmlFrameElement != null) &&
                (this.HtmlFrameElement.FrameBrowser != null) &&
                (this.HtmlFrameElement.FrameBrowser.Document != null))
            {
                HtmlDocument doc = this.HtmlFrameElement.FrameBrowser.Document;
                try
                {
                    // Reading the source and opening the dialog both sit inside the try, so any
                    // failure is published to diagnostics and reported to the user rather than
                    // escaping the verb handler.
                    string source = doc.Source;
                    ViewSourceForm form = new ViewSourceForm(source);
                    this.UIService.ShowDialog(form);
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                    this.UIService.ShowMessage("Unable to view source.", "Error");
                }
            }
            else
            {
                this.UIService.ShowMessage("Unable to view source.", "Error");
            }
        }

        #endregion
    }
}
