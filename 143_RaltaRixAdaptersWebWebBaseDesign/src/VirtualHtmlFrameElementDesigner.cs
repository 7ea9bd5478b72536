/*
 * Designer for frame elements. Along with the type check and Frame control creation, it adds a
 * "View Source" designer verb that opens a dialog showing the source of the framed document. Match
 * rules depend on where the control sits. Under a queryable ancestor the last resort is an indexed
 * element-path rule; otherwise it is a plain element-path rule.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.Design.Forms;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlFrameElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Set in Initialize. OnViewSource checks it for null again before using it.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlFrameElementTarget mFrameElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mFrameElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlFrameElementTarget;
	        
	        if (mFrameElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlFrameElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.Frame);
	    }

	    protected override void AddVerbs(IList<System.ComponentModel.Design.DesignerVerb> verbs)
		{
			// The base verbs are added first, so View Source is appended after them in the verb
			// list.
			base.AddVerbs(verbs);
            verbs.Add(new System.ComponentModel.Design.DesignerVerb("View Source", new EventHandler(OnViewSource)));
		}

        /// <summary>
        /// Verb handler. It reads the frame's content document source and shows it in a modal
        /// ViewSourceForm. If the frame has no content document, it only shows an error message.
        /// Any exception from reading the source or showing the form is published to diagnostics
        /// and reported as a generic error, so nothing escapes the handler.
        /// </summary>
        protected void OnViewSource(object sender, EventArgs args)
        {
            if (mFrameElementTarget != null && mFrameElementTarget.ContentDocument != null)
            {
                VirtualHtmlDocumentTarget framedDocument = mFrameElementTarget.ContentDocument;

                try
                {
                    string pageSource = framedDocument.Source;

                    ViewSourceForm viewSourceForm = new ViewSourceForm(pageSource);

                    UIService.ShowDialog(viewSourceForm);
                }
                catch (Exception e)
                {
                    Diagnostic.PublishException(e);
                    UIService.ShowMessage("Exception thrown while trying to view source.", "Error");
                }
            }
            else UIService.ShowMessage("Unable to view source: Document not found.", "Error");
        }

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
		    // Both branches run the same first four rules. They differ only in the final fallback:
		    // the indexed element-path rule under a queryable control, the plain element-path rule
		    // otherwise.
		    if (IsDescendantOfQueryableControl(control))
		    {
                if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true;
                if (CreateBasicElementMatchRules(control, provider)) return true;
                if (CreateElementNameMatchRule(control, provider)) return true;
                if (CreateFrameSourceMatchRule(control, provider)) return true;
                if (CreateIndexedElementPathMatchRule(control, provider)) return true;
		    }
            else
            {
                if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true; 
                if (CreateBasicElementMatchRules(control, provider)) return true;
                if (CreateElementNameMatchRule(control, provider)) return true;
                if (CreateFrameSourceMatchRule(control, provider)) return true;
                if (CreateElementPathMatchRule(control, provider)) return true;
            }

    		return false;
		}

        /// <summary>
        /// Property rule on the frame's src attribute, tried before either path rule.
        /// </summary>
        protected virtual bool CreateFrameSourceMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("src", control, provider, false);
        }
	}
}
