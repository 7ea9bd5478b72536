/*
 * Acts as the design-time designer for a virtual HTML document target. Initialize must run first,
 * because it stores the document that every other member reads. The designer decides the parent
 * target of the WebPage control recorded for the document and names it from the page title. It
 * adds View Source and Highlight verbs and builds property match rules from the document's host,
 * URL path and title. For hit-testing it maps a screen point to an element in the document and
 * descends into frame content documents, so the innermost document's designer answers. In
 * match-debugging modes it instead picks a designer whose control type fits the control selected
 * in the debugger.
 */
using RaltaRix.Design;
using Torrovio.RaltaRix.Design;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.Design.Forms;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.MatchRules;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Xray;
using RaltaRix.Diagnostics;
using System.Threading;

using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	/// <summary>
	/// DocumentDesigner for HtmlElements in Web Applications.
	/// </summary>
	public class VirtualHtmlDocumentDesigner : VirtualObjectDesigner, IExtendedTargetDesigner
	{
        /// <summary>
        /// AddVerbs also uses this text to find and drop the Highlight verb added by the base
        /// class, so both must match exactly.
        /// </summary>
        private const string HIGHLIGHT_VERB = "&Highlight";
        private const string VIEW_SOURCE_VERB = "View Source";
        private const string USE_ELEMENT_ID_DEBUG_MATCH_WARNING_MESSAGE = "The selected web control {0} cannot be match-debugged while its UseElementID property is set to True.";
        #region Fields

        /// <summary>
        /// Assigned only in Initialize and stays null until then.
        /// </summary>
        private VirtualHtmlDocumentTarget	mDocument;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Exposes the same object as mDocument; OnViewSource checks it for null before reading the
		/// page source.
		/// </summary>
		public VirtualHtmlDocumentTarget Document{get {return mDocument;}}

		#endregion Properties

		#region Overrides

		/// <summary>
		/// AllowSelection compares against this type: a selected debug control passes only when its
		/// type is WebPage or a base type of WebPage.
		/// </summary>
		public override Type GetControlType()
		{
			return typeof(WebPage);
		}

		/// <summary>
		/// Returns null unless the control is a WebPage. As a side effect it sets the page's
		/// IsGlobal flag from the interrogation service setting. A non-global frame content
		/// document is parented to its frame element. Any other document is parented to its virtual
		/// control container, except when that container is a dynamic browser form, where there is
		/// no parent.
		/// </summary>
		protected override ITarget GetParentTarget(IControl control)
		{
            ITarget parentTarget = null;

            if (control is WebPage)
            {
                bool createGlobalWebPage = InterrogationService.CreateGlobalWebPage;
                ((WebPage)control).IsGlobal = createGlobalWebPage;
                if (!createGlobalWebPage)
                {
                    if (Document.IsFrameContentDocument)
                    {
                        parentTarget = Document.FrameElement;
                    }
                    else
                    {
                        parentTarget = ((VirtualObject)mDocument).VirtualControlContainer;
                        if (parentTarget is VirtualBrowserDynamicFormTarget)
                        {
                            //no parent for document w/in dynamic form
                            parentTarget = null;
                        }
                    }
                }
                else
                {
                    if (!(((VirtualObject)mDocument).VirtualControlContainer is VirtualBrowserDynamicFormTarget))
                    {
                        parentTarget = ((VirtualObject)(mDocument)).VirtualControlContainer;
                    }
                }
            }
            else
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("VirtualHtmlDocumentDesigner.GetParentTarget: Control type {0} is unexpected.  Should be type WebPage", control.GetType()));
            }
			return parentTarget;
		}

		/// <summary>
		/// A non-empty title is passed to the base overload that makes it unique. A null or empty
		/// title falls back to the default name built by the base class.
		/// </summary>
		protected override string CreateUniqueName()
		{
			string result = mDocument.Title;
			if (!String.IsNullOrEmpty(result))
			{
				//create names from the title rather than the class name
				result = CreateUniqueName(result).ToString();
			}
			else
			{
				result = base.CreateUniqueName();
			}
			return result;
		}
        /// <summary>
        /// Initializes this TargetDesigner instance with the component parameter.
        /// </summary>
        /// <param name="component">The System.ComponentModel.IComponent containing information related to this  design session.</param>
        public override void Initialize(IComponent component)
        {
            // Rejects any other component type by throwing before anything is stored, so mDocument
            // is never left holding a foreign type.
            if (!(component is VirtualHtmlDocumentTarget))
            {
                throw new BaseApplicationException("Component is not a VirtualHtmlDocumentTarget (type=" + component.GetType());
            }
            // The document field is set before base.Initialize runs.
            mDocument = component as VirtualHtmlDocumentTarget;
            base.Initialize(component);
        }

        /// <summary>
        /// The base verbs are added first. Then only the first Highlight verb is removed, and the
        /// search runs over a ToList snapshot so the list can change during the loop. Highlight is
        /// then added back last, after View Source, and excluded from grouping.
        /// </summary>
        protected override void AddVerbs(IList<DesignerVerb> verbs)
        {
            base.AddVerbs(verbs);

            //remove highlight verb so we can remove it and add it back for toold like Select Actvitiy and undo.
            foreach (DesignerVerb verb in verbs.Where(verb => verb.Text == HIGHLIGHT_VERB).ToList())
            {
                verbs.Remove(verb);
                break;
            }

            verbs.Add(new DesignerVerb(VIEW_SOURCE_VERB, OnViewSource));
            verbs.Add(new ExtendedDesignerVerb(HIGHLIGHT_VERB, FlashHighlight) { ShouldBeGrouped = false });
        }

		/// <summary>
		/// Delegates to the event-handler overload with no sender or arguments, so the verb and
		/// direct calls flash the same way.
		/// </summary>
		public override void FlashHighlight()
		{
			FlashHighlight(null,null);
		}

		public override void Highlight()
		{
			mDocument.Highlight();
		}

		public override void UnHighlight()
		{
			mDocument.UnHighlight();
		}

        /// <summary>
        /// Brings the browser window to the front when one is found; when none is found, it still
        /// flashes. Each of three cycles highlights for 500 ms and clears for 200 ms. That blocks
        /// the calling thread for about 3 × 700 = 2100 ms.
        /// </summary>
        protected virtual void FlashHighlight(object sender, EventArgs args)
        {
            IBrowserWindow browserWnd = mDocument.Browser.GetBrowserWindow(mDocument);
            if (browserWnd != null)
            {
                browserWnd.Activate();
            }

            // flash three times
            for (int i = 0; i < 3; i++)
            {
                // highlight
                Highlight();
                // delay
                Thread.Sleep(500);
                // unhighlight
                UnHighlight();
                // delay
                Thread.Sleep(200);
            }
        }

		/// <summary>
		/// Reading Source and showing the dialog both sit inside the try block. Any exception from
		/// either is published and reported to the user as a message, never rethrown.
		/// </summary>
		protected void OnViewSource(object sender, EventArgs args)
		{
            if (Document != null)
            {
                try
                {
                    string src = Document.Source;
                    ViewSourceForm form = new ViewSourceForm(src);
                    UIService.ShowDialog(form);
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                    UIService.ShowMessage("Exception thrown while trying to view source.", "Error");
                }
            }
            else
            {
                UIService.ShowMessage("Unable to view source: Document not found.", "Error");
            }
		}
        #endregion Overrides

        #region IExtendedMatchRuleDesigner implementation

        /// <summary>
        /// The single | operators evaluate all three rule builders even after one succeeds, so each
        /// rule gets its chance to be created. The result is true when at least one rule was
        /// created. No URL rule is built here.
        /// </summary>
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            var hostMatchRuleCreated = CreateDocumentHostMatchRule(control, provider);
            var urlPathMatchRuleCreated = CreateDocumentUrlPathMatchRule(control, provider);
            var titleMatchRuleCreated = CreateDocumentTitleMatchRule(control, provider);

            //Mark target for xray deserialization
            if (((IXrayHost)Adapter).EnableXrayVision)
            {
                Document.StartXrayDeserialization();
            }

            return hostMatchRuleCreated | urlPathMatchRuleCreated | titleMatchRuleCreated;
        }

        protected virtual bool CreateDocumentHostMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("host", control, provider);
        }

        protected virtual bool CreateDocumentUrlPathMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("urlpath", control, provider);
        }

        /// <summary>
        /// Passes the validation flag explicitly, with the same value as the default, so an empty
        /// URL property yields no rule.
        /// </summary>
        protected virtual bool CreateDocumentUrlMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("url", control, provider, skipPropertyValidation: false);
        }

        protected virtual bool CreateDocumentTitleMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("title", control, provider);
        }

        #endregion

        #region IInterrogationProvider implementation

        /// <summary>
        /// The two match-debugging modes look for a designer whose control fits the selected debug
        /// control. Every other mode does a plain hit test through child frames and elements.
        /// </summary>
        public override IInterrogationTargetDesigner GetDesignerAtPoint(Point point, string mode)
        {
            IInterrogationTargetDesigner targetDesigner = null;

            if (mode == "Debug Matching" || mode == "Replace Control")
            {
                targetDesigner = GetControlDesignerAtPoint(point);
            }
            else
            {
                targetDesigner = GetChildDesignerAtPoint(point, mode);
            }

            return targetDesigner;
        }

        /// <summary>
        /// Unless skipPropertyValidation is set, a null or empty property value on the target means
        /// no rule is made and the result is false. While recording, the rule is only initialized,
        /// not validated, and counts as created. Otherwise the outcome of
        /// InitializeAndValidateMatchRule decides the result.
        /// </summary>
        protected bool CreatePropertyMatchRule(string propertyName, IMatchControl control, ITargetProvider provider, bool skipPropertyValidation = false)
        {
            bool result = false;
            if (skipPropertyValidation || !HtmlUtilities.IsPropertyNullOrEmpty(propertyName, Target))
            {
                VirtualPropertyMatchRule rule = new VirtualPropertyMatchRule(propertyName);
                if (Adapter.RecordingEnabled)
                {
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS, Adapter, null, $"{nameof(VirtualHtmlDocumentDesigner)}.{nameof(CreatePropertyMatchRule)}: Skipping validation for {propertyName} property match rule while recording");
                    InitializeMatchRule(rule, control);
                    result = true;
                }
                else
                {
                    result = InitializeAndValidateMatchRule(rule, control, provider);
                }
            }
            return result;
        }

        #endregion

        #region IExtendedMatchRuleDesigner Implementation

        /// <summary>
        /// True for VirtualPropertyMatchRule itself or any base type or interface it implements,
        /// since the check runs from the requested type toward the rule type.
        /// </summary>
        public bool HasMatchRuleDesigner(Type matchRuleType)
        {
            return matchRuleType.IsAssignableFrom(typeof(VirtualPropertyMatchRule));
        }

        /// <summary>
        /// Offers the target's property names as choices for the requested rule type.
        /// </summary>
        public ICollection<object> ShowMatchRuleDesigner(Type matchRuleType)
        {
            return MatchRuleDesigner.GetPropertyNames(Target, matchRuleType);
        }

        /// <summary>
        /// Accepts only the exact VirtualPropertyMatchRule type and uses matchRuleInfo's string
        /// form as the property name. Any other type is traced as an error and yields null.
        /// </summary>
        public IMatchRule CreateExtendedMatchRule(Type matchRuleType, object matchRuleInfo)
        {
            IMatchRule rule = null;

            if (matchRuleType == typeof(VirtualPropertyMatchRule))
            {
                rule = new VirtualPropertyMatchRule(matchRuleInfo.ToString());
            }
            else
            {
                Diagnostic.TraceError(String.Format("VirtualHtmlDocumentDesigner.CreateMatchRule: Match rule type {0} not expected. Can't create match rule", matchRuleType));
            }

            return rule;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The point is passed by value, so the frame lookup's coordinate changes never reach this
        /// method. When no frame answered but an element was hit, that element's designer is asked
        /// with the original point. When nothing was hit, the result is null.
        /// </summary>
        private IInterrogationTargetDesigner GetChildDesignerAtPoint(Point point, string mode)
        {
            //Check  child frame targets
            VirtualHtmlElementTarget target;
            var designer = GetDesignerFromChildFrame(mode, point, out target);
            if (designer == null)
            {
                if (target != null)
                {
                    //get the target designer so we can get the child designer
                    designer = (IInterrogationTargetDesigner)TargetDesignerContainer.GetDesigner(target);
                    if (designer != null)
                    {
                        designer = ((IInterrogationTargetProvider)designer).GetDesignerAtPoint(point, mode);
                    }
                }
            }
            return designer;
        }

        /// <summary>
        /// In the match-debugging modes, selection needs a selected debug control whose type is
        /// compatible with WebPage; other modes always allow it.
        /// </summary>
        protected override bool AllowSelection(string mode)
        {
            bool allowSelection = false;

            if (mode == "Debug Matching" || mode == "Replace Control")
            {
                IControl control = MatchRuleDebuggerService.SelectedControl;
                if ((control != null) && (control.GetType().IsAssignableFrom(GetControlType())))
                {
                    allowSelection = true;
                }
            }
            else
            {
                allowSelection = true;
            }

            return allowSelection;
        }

        /// <summary>
        /// Changes the caller's point through ref. For a top-level document, the document's screen
        /// origin is subtracted before scaling is undone. For example, (500, 300) with the document
        /// at (100, 50) becomes (400, 250) before scaling. A frame content document receives a
        /// point that is already relative to it.
        /// </summary>
        protected virtual VirtualHtmlElementTarget GetElementFromPoint(ref Point point)
        {
            //Html elements hung off a screen document are all at 0,0 and have an empty window.Size.  The confusion comes 
            //       when html elements align with the upper left corner of the document.  Elements (e.g., frames) on the track
            //       inside a document will be aligned with the document but still have a real window.Size and they are real objects
            //so,
            if (!Document.IsFrameContentDocument)
            {
                //adjust point for document res change
                Rectangle r = Document.Browser.GetScreenRectangle(Document);
                //convert to document relative
                point.Offset(-r.X, -r.Y);
                WindowHelper.ReduceByScalingFactor(ref point, false);
            }

            //Get Element
            return mDocument.GetElementFromPointParentRelative(point);
        }

        /// <summary>
        /// Always sets the out element to whatever was hit, even when it is not a frame. For a
        /// frame with a content document, the point is shifted by the frame's client origin. The
        /// content document's designer is then asked recursively, which can descend through nested
        /// frames. Exceptions are published rather than thrown.
        /// </summary>
        private IInterrogationTargetDesigner GetDesignerFromChildFrame(string mode, Point point, out VirtualHtmlElementTarget element)
        {
            IInterrogationTargetDesigner targetDesigner = null;

            element = GetElementFromPoint(ref point);
            VirtualHtmlFrameElementTarget frame = element as VirtualHtmlFrameElementTarget;
            if (frame != null)
            {
                try
                {
                    VirtualHtmlDocumentTarget childdoc = frame.ContentDocument;
                    if (childdoc != null)
                    {
                        //adjust point back to frame
                        Rectangle r = frame.ClientRectangle;
                        point.X = point.X - r.X;
                        point.Y = point.Y - r.Y;
                        //get document designer so we can call get designer at point
                        targetDesigner = (IInterrogationTargetDesigner)TargetDesignerContainer.GetDesigner(frame.ContentDocument);
                        //get the child element einside hte frame
                        targetDesigner = ((IInterrogationTargetProvider)(targetDesigner)).GetDesignerAtPoint(point, mode);
                    }
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                }
            }
            return targetDesigner;
        }

        /// <summary>
        /// Returns null when the debugger has no selected control. A designer found inside a frame
        /// takes precedence over every case below.
        /// </summary>
        private IInterrogationTargetDesigner GetControlDesignerAtPoint(Point point)
        {
            IInterrogationTargetDesigner targetDesigner = null;

            IControl debugControl = MatchRuleDebuggerService.SelectedControl;

            if (debugControl != null)
            {
                VirtualHtmlElementTarget element;
                // The mode is fixed to Replace Control, so frame descent in Debug Matching mode
                // still follows the control-matching rules.
                targetDesigner = GetDesignerFromChildFrame("Replace Control", point, out element);
                if (targetDesigner == null)
                {
                    // A WebPage debug control matches the document itself, so this designer is
                    // returned.
                    if (debugControl is WebPage)
                    {
                        targetDesigner = this;
                    }
                    else if (debugControl is WebControl)
                    {
                        // Walks from the hit element up through its ancestors to the first one
                        // whose tag name matches, ignoring case. For example, a selected TD
                        // control with a hit SPAN inside a cell moves up to the TD. When no
                        // ancestor matches, the result is null.
                        string tagName = ((WebControl)debugControl).TagName.ToUpper();
                        while (element != null)
                        {
                            if (element.TagName.ToUpper() == tagName)
                            {
                                targetDesigner = (IInterrogationTargetDesigner)TargetDesignerContainer.GetDesigner(element);
                                break;
                            }
                            else
                            {
                                element = element.ParentElement;
                            }
                        }
                    }
                    else if (element != null)
                    {
                        // For other control kinds, the hit element's designer resolves a nested
                        // designer using the original screen point. That designer is kept only if
                        // the debug control's type is assignable from its control type.
                        targetDesigner = (IInterrogationTargetDesigner)TargetDesignerContainer.GetDesigner(element);
                        if (targetDesigner != null)
                            targetDesigner = ((IInterrogationTargetProvider)targetDesigner).GetDesignerAtPoint(point, "Replace Control");
                        if (targetDesigner != null && !debugControl.GetType().IsAssignableFrom(targetDesigner.GetControlType()))
                        {
                            targetDesigner = null;
                        }
                    }
                }
            }

            return targetDesigner;
        }

        #endregion Private Methods
    }
}
