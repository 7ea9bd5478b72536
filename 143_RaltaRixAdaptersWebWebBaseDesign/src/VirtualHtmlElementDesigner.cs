/*
 * Gives HTML element targets their design-time behaviour. The designer binds to an
 * IHtmlElementTarget component, works out its parent target, names and builds controls for it, and
 * creates match rules in fallback chains that go from Torrovio id to element id to a path rule.
 * During interrogation, OnMouseUp acts on the mode string. Select Element opens a dialog. Debug
 * Matching fills the nested HtmlElementContextMenu with ancestors that share a tag. Extract Table
 * Data relies on GetDesignerAtPoint having swapped in column extraction designers and recorded
 * them in a static list, so that older substitutes can be removed later. Initialize must run
 * first, because it sets ElementTarget, which nearly every other member dereferences, and
 * subscribes to component removal so substitutes are dropped when their WebControl is deleted;
 * Dispose undoes that subscription.
 */
namespace RaltaRix.Adapters.Web.WebBase.Design
{
    #region Namespace References

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using Torrovio.Exceptions;
    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Design;
    using Torrovio.Remoting;
    using RaltaRix.Adapters.Design;
    using RaltaRix.Adapters.Design.Properties;
    using RaltaRix.Adapters.Virtual;
    using RaltaRix.Adapters.Virtual.Design;
    using RaltaRix.Adapters.Web.Universal;
    using RaltaRix.Adapters.Web.WebBase.Controls;
    using RaltaRix.Adapters.Web.WebBase.Targets;
    using RaltaRix.Design;
    using RaltaRix.Diagnostics;
    using RaltaRix.Utils.Extensions;
    using Torrovio.Interop;
    using RaltaRix.Adapters.Virtual.VirtualMatchRules;
    using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
    using RaltaRix.Adapters.Web.WebBase.MatchRules;
    using RaltaRix.Adapters.Windows;
    using IObjectExplorerService = Torrovio.Design.Services.IObjectExplorerUIService;

    #endregion

    /// <summary>
    /// Virtual HTML Element Designer. Supports both pure HTML Elements and Torrovio Controls whose Target(s) are HTML Elements (i.e. TargetType="Html.HtmlElement").
    /// </summary>
    public class VirtualHtmlElementDesigner : VirtualControlDesigner, IExtendedTargetDesigner, IWebTargetDesigner
    {
        /// <summary>
        /// Lock object taken around every read or write of mColumnExtractionTargets, both in
        /// GetDesignerAtPoint and in OnMouseUp.
        /// </summary>
        private object mColumnExtractionLock = new object();

        /// <summary>
        /// Targets whose designer was replaced by a column extraction designer in Extract Table
        /// Data mode. The field is static, so one list is shared by every designer of this type.
        /// OnMouseUp removes the substitutes of all entries except the clicked element, then
        /// replaces the list with a one-item list holding that element.
        /// </summary>
        private static IList<ITarget> mColumnExtractionTargets = new List<ITarget>();

        /// <summary>
        /// Right Click and Add gets the name
        /// </summary>
        private const string FIX_PARENT_VERB = "Fix &Parent";

        /// <summary>
        /// Makes the current type a target container
        /// </summary>
        private const string MAKE_CONTAINER_VERB = "&Make Container";

        /// <summary>
        /// Makes the current type not a target container
        /// </summary>
        private const string MAKE_NON_CONTAINER_VERB = "Make &Non-container";

        /// <summary>
        /// Make highlight context menu
        /// </summary>
        private const string HIGHLIGHT_VERB = "&Highlight";

        /// <summary>
        /// Interrogation mode for select element
        /// </summary>
        public const string SELECT_ELEMENT_MODE = "Select Element";

        /// <summary>
        /// Interrogation mode for extracting table data
        /// </summary>
        public const string EXTRACT_TABLE_DATA_MODE = "Extract Table Data";

        /// <summary>
        /// Limit number of items displayed in the interrogation context menu
        /// </summary>
        protected const int CONTEXT_MENU_MAX = 10;

        /// <summary>
        /// RedrawWindow flags: invalidate, update now and redraw the frame.
        /// </summary>
        private const uint REDRAW_FLAGS = 0x0001 | 0x0100 | 0x0400;

        /// <summary>
        /// Context menu strip to display element options on interrogation
        /// </summary>
        private HtmlElementContextMenu mContextMenu = null;

        /// <summary>
        /// Set once in Initialize from the component being designed. Initialize throws if the
        /// component is not an IHtmlElementTarget, so once it has succeeded this field holds the
        /// element for the designer's lifetime.
        /// </summary>
        private IHtmlElementTarget mElementTarget = null;

        /// <summary>
        /// Caches the component change service subscribed to.
        /// </summary>
        private IComponentChangeService mSubscribedComponentChangeService;

        /// <summary>
        /// Gets the current element target.
        /// </summary>
        public IHtmlElementTarget ElementTarget
        {
            get
            {
                return mElementTarget;
            }
        }

        /// <summary>
        /// Gets the current context menu strip.
        /// </summary>
        protected HtmlElementContextMenu ContextMenuStrip
        {
            get
            {
                // Created lazily on first use without an object explorer service and then reused
                // for every later interrogation; Debug Matching clears its items before each fill,
                // and OnClose clears them as well.
                if (mContextMenu == null)
                {
                    mContextMenu = new HtmlElementContextMenu(this, null);
                }
                return mContextMenu;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Performs initialization operations on the component
        /// associated with this designer.
        /// </summary>
        /// <param name="component">The component this designer is for.</param>
        public override void Initialize(IComponent component)
        {
            // The component is captured and checked before base.Initialize runs, so a component of
            // the wrong type fails with an exception before any base setup happens.
            mElementTarget = component as IHtmlElementTarget;
            if (ElementTarget == null)
            {
                throw new BaseApplicationException("Component is not a IHtmlElementTarget");
            }
            base.Initialize(component);
            // Keeping this instance lets Dispose unsubscribe from exactly the object that was
            // subscribed to, rather than from whatever the property returns at that later time.
            mSubscribedComponentChangeService = ComponentChangeService;
            mSubscribedComponentChangeService.ComponentRemoving += RemoveSubDesignersOnRemoval;
        }

        /// <summary>
        /// Disposes of the resources (other than memory) used by
        /// this designer component.
        /// </summary>
        /// <param name="disposing">Whether to dispose.</param>
        protected override void Dispose(bool disposing)
        {
            // make sure that we're subscribed to the change service and have the sequence...
            if (disposing && mSubscribedComponentChangeService != null)
            {
                // unsub and set to null...
                mSubscribedComponentChangeService.ComponentRemoving -= RemoveSubDesignersOnRemoval;
                // Clearing the field also makes RemoveSubDesignersOnRemoval return early if the
                // event still reaches it after disposal.
                mSubscribedComponentChangeService = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Removes the target designer for the <c>ControlBase.Target</c>
        /// component when the control component is removed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void RemoveSubDesignersOnRemoval(object sender, ComponentEventArgs e)
        {
            // Null only after Dispose, in which case the handler does nothing.
            if (mSubscribedComponentChangeService == null)
            {
                return;
            }

            // if the component being removed is a ControlBase,
            // we check to see if we've substituted the target with
            // another designer and if so, we replace the designer
            // with the original in the TargetDesignerContainer.
            WebControl ctrl = e.Component as WebControl;
            // Components other than WebControl are ignored, and so are controls without a target.
            if (ctrl != null)
            {
                // Only a substituted designer is removed, which puts the original designer for
                // that target back in the container; targets without a substitute are left
                // untouched.
                if (ctrl.Target != null &&
                    TargetDesignerContainer.IsSubstituted(ctrl.Target))
                {
                    TargetDesignerContainer.RemoveDesignerSubstitute(ctrl.Target);
                }
            }
        }

        #endregion // IDisposable Members

        #region Base Class Implementation Depedencies
        /// <summary>
        /// Three-step lookup: first the DOM parent resolved by the document, then the nearest
        /// container target known to the designer container, and finally the target's own
        /// ParentTarget. The control argument is never read, which is why OnMouseUp can pass null.
        /// </summary>
        protected override ITarget GetParentTarget(IControl control)
        {
            // Use the HTML DOM to find the parent of this element.
            ITarget myParentTarget = ElementTarget.Document.ResolveParent(ElementTarget);
            if (myParentTarget == null)
            {
                // NOTE: Sometimes the parent of the target in the DOM is not the same as what we expect due to the DOM being modified,
                // so use the parent control's target instead of the document ResolveParent
                myParentTarget = WebControlDesignerHelper.GetParentTargetContainer(ElementTarget, TargetDesignerContainer);
                // A container found here is returned at once. Only when this lookup is also null
                // does the code fall back to ParentTarget, which may itself be null and is then
                // returned as is.
                if (myParentTarget != null)
                {
                    return myParentTarget;
                }
                else
                {
                    // fall back to the target's own parent
                    myParentTarget = ElementTarget?.ParentTarget;
                }
            }
            return myParentTarget;
        }

        /// <summary>
        /// Used in control building to determine if this designer is appropriate for the control
        /// created.
        /// </summary>
        /// <returns>The control type it creates.</returns>
        public override Type GetControlType()
        {
            // Also used by AllowSelection, which compares it against the type of the control
            // selected in the match rule debugger.
            return typeof(WebControl);
        }
        #endregion Base Class Implementation Depedencies

        #region IInterrogationVerbDesigner Implementation
        /// <summary>
        /// Called when the TargetDesignerContainer needs to verify that this designer is the one that should be highlighted,
        /// basically where we decide whether when and how to substitute
        /// </summary>
        /// <param name="pt">screen point</param>
        /// <param name="mode">the mode in which interrogation is being performed e.g. regular interrogation or data extraction</param>
        /// <returns></returns>
        public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode)
        {
            // Only table extraction mode substitutes a designer. Every other mode, or a missing
            // element target, keeps this designer as the one to highlight.
            if (mode == EXTRACT_TABLE_DATA_MODE && ElementTarget != null)
            {
                // get interrogation designer
                ITargetDesigner designer = TargetDesignerContainer.GetDesigner(ElementTarget);
                // if designer is already substituted then don't substitute again
                // designer will only not be substituted if mouse has not passed over an element/row/column in the table
                if (designer.GetType() != typeof(VirtualHtmlTableColumnExtractionDesigner) && designer.GetType() != typeof(VirtualHtmlTableExtractionDesigner))
                {
                    // substitute w/column extraction designer
                    designer = (VirtualHtmlTableColumnExtractionDesigner)Activator.CreateInstance(typeof(VirtualHtmlTableColumnExtractionDesigner));
                    ((IDesigner)designer).Initialize((IComponent)ElementTarget);
                    TargetDesignerContainer.AddDesignerSubstitute(ElementTarget, designer);
                    lock (mColumnExtractionLock)
                    {
                        mColumnExtractionTargets.Add(ElementTarget);
                    }
                }
                return designer as VirtualHtmlTableColumnExtractionDesigner;
            }
            else
            {
                // use default behavior
                return this;
            }
        }
        #endregion IInterrogationVerbDesigner Implementation

        #region UI - Verbs and Context Menu Items

        /// <summary>
        /// Takes the first non-empty candidate in the order listed below and hands it to
        /// CreateUniqueName(string); inner text is used as the last resort even when it is empty.
        /// For example, an input with no generated name but Value "Submit" gets the base name
        /// "Submit", even if it also has a Name and an Id.
        /// </summary>
        protected override string CreateUniqueName()
        {
            // 1. generated control name
            // 2. value
            // 3. name of target
            // 4. id of target
            // 5. inner text
            if (!string.IsNullOrEmpty(ElementTarget.GenerateControlName()))
            {
                return CreateUniqueName(ElementTarget.GenerateControlName());
            }
            if (!string.IsNullOrEmpty(ElementTarget.Value))
            {
                return CreateUniqueName(ElementTarget.Value);
            }
            else if (!string.IsNullOrEmpty(ElementTarget.Name))
            {
                return CreateUniqueName(ElementTarget.Name);
            }
            else if (!string.IsNullOrEmpty(ElementTarget.Id))
            {
                return CreateUniqueName(ElementTarget.Id);
            }
            else
            {
                return CreateUniqueName(ElementTarget.InnerText);
            }
        }

        #endregion UI - Verbs and Context Menu Items

        #region Configuration - Verbs

        /// <summary>
        /// Adds the verbs.
        /// </summary>
        /// <param name="verbs">The verbs.</param>
        protected override void AddVerbs(IList<DesignerVerb> verbs)
        {
            // The base verbs are collected first and then adjusted. Any Highlight verb already
            // present is replaced with one that calls FlashHighlight and is shown ungrouped.
            base.AddVerbs(verbs);
            // The loop stops after the first match, so the list is never enumerated again after
            // Remove has changed it; continuing would fail on the modified collection.
            foreach (DesignerVerb verb in verbs.Where(verb => verb.Text == HIGHLIGHT_VERB))
            {
                verbs.Remove(verb);
                break;
            }
            verbs.Add(new ExtendedDesignerVerb(HIGHLIGHT_VERB, (sender, args) => FlashHighlight()) { ShouldBeGrouped = false });
            // The verb with this exact text, if the base added it, stays in the menu but is
            // disabled; break ends the loop after the first match.
            foreach (DesignerVerb verb in verbs.Where(verb => verb.Text == "Add Context Menu Items"))
            {
                verb.Enabled = false;
                break;
            }
            // Container verbs apply only when the component is a VirtualHtmlElementTarget whose
            // control is an IHierarchyControl. Otherwise the method ends with only the verbs
            // above, and both lookups safely yield null when there is no target or no control.
            VirtualHtmlElementTarget target = base.Component as VirtualHtmlElementTarget;
            IHierarchyControl control = target?.Control as IHierarchyControl;
            IHierarchyControl parent = target?.Control?.Parent as IHierarchyControl;
            if (control != null)
            {
                // SPBRW-121283 - Not allow to modify IsContainer property for the controls which are child control of the container
                // like Li under Ul. This results in issue in building Smart control
                if (parent != null && parent.StaticChildren)
                {
                    return;
                }   
                // Controls that forbid changing IsContainer get none of the verbs below, including
                // Fix Parent. A container gets Fix Children and Make Non-container, a
                // non-container gets Make Container, and both get Fix Parent last.
                if (control.CanModifyIsContainer)
                {
                    if (control.IsContainer)
                    {
                        //right clicking for fixing container controls problem
                        verbs.Add(new ExtendedDesignerVerb(WebControlDesignerHelper.FIX_CHILDREN_VERB, FixChildren));
                        //adding right click option for making the current container as a non-target container
                        verbs.Add(new ExtendedDesignerVerb(WebControlDesignerHelper.MAKE_NON_CONTAINER_VERB, MakeNonContainer));
                           
                    }
                    else
                    {
                        //right clicking as a non-container target 
                        verbs.Add(new ExtendedDesignerVerb(WebControlDesignerHelper.MAKE_CONTAINER_VERB, MakeContainer));
                    }
                    //adding right click option for fixing the parent
                    verbs.Add(new ExtendedDesignerVerb(WebControlDesignerHelper.FIX_PARENT_VERB, FixParent));
                }
            }
        }

        /// <summary>
        /// Builds a container control for an element. If a control already exists, it reports an
        /// error and stops. Otherwise it asks the element's current designer to create the control,
        /// marks it as a container, reparents the children under it and captures a screenshot.
        /// </summary>
        private void CreateElementContainer(VirtualHtmlElementTarget element)
        {
            if (element.Control != null)
            {
                ControlCreationErrorService.AddError(
                element.Control,
                string.Format("The control {0} is already created.",
                element.Control.Site.Name));
                return;
            }

            // At this point the only way we can create an element container is if the target designer
            // is a Virtual Element designer...
            // More likely however, it is a one of the derived virtual element designers - in the unique situation where we have
            // substituted a designer.
            ITargetDesigner designer = TargetDesignerContainer.GetDesigner(element);
            if (designer == null)
            {
                throw new ApplicationException("Could not get designer for element");
            }
            // Only a designer of this class or a derived one is accepted; any other designer
            // throws before a control is created.
            VirtualHtmlElementDesigner elementDesigner = designer as VirtualHtmlElementDesigner;
            if (elementDesigner == null)
            {
                throw new ApplicationException("Designer is not a VirtualHtmlElementDesigner");
            }

            // A null parent is passed to CreateControl. If it returns null or a control that is
            // not an IHierarchyControl, the container marking and the child fix are skipped, but
            // the screenshot call below still runs.
            IControl control = designer.CreateControl(null);

            // mark this a container control - 
            if (control != null)
            {
                IHierarchyControl hierarchyControl = control as IHierarchyControl;
                if (hierarchyControl != null)
                {
                    // The new control is marked as a container first; after that, the helper
                    // reparents the children found under the element beneath it.
                    hierarchyControl.IsContainer = true;
                    // fix the children to be parented under it...
                    WebControlDesignerHelper.FixChildren(element, TargetDesignerContainer);
                }
            }
            // screenshot if needed...

            elementDesigner.CaptureScreenShot(control);
        }

        /// <summary>
        /// This method allow to reattach all the children to the parent properly when there is issue
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void FixParent(object sender, EventArgs args)
        {
            // When the helper finds the parent already correct, a message is shown if a UI service
            // is available, and nothing is changed.
            if (WebControlDesignerHelper.IsParentCorrect(ElementTarget, TargetDesignerContainer))
            {
                IUIService uiService = TargetDesignerContainer.GetService<IUIService>(true);
                if (uiService != null)
                {
                    uiService.ShowMessage("This control is already correctly parented");
                }
                return;
            }

            WebControlDesignerHelper.FixParent(ElementTarget, TargetDesignerContainer);
        }

        /// <summary>
        /// Walks up the control's Parent chain recursively. It returns true at the first ancestor
        /// that is matched by query and whose target type is not the HTML document target, and
        /// returns false on reaching a control with no parent. Example: an element under a
        /// query-matched form that sits under the document returns true at the form.
        /// </summary>
        virtual protected bool IsDescendantOfQueryableControl(IControl control)
        {
            if (control.Parent != null)
            {
                MatchControl mc = control.Parent as MatchControl;
                if (mc.UseKeysOrQuery == UseKeysOrQuery.UseQuery && typeof(VirtualHtmlDocumentTarget) != mc.TargetType)
                {
                    return true;
                }
                else
                {
                    return IsDescendantOfQueryableControl(control.Parent);
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// This will fix the set of children that this designer's element currently has below it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void FixChildren(object sender, EventArgs args)
        {
            
            // The helper reports how many controls it reparented. The count selects the "none",
            // singular or plural message, and a negative count throws instead of showing anything.
            int numChildrenFixed;
            WebControlDesignerHelper.FixChildren(ElementTarget, TargetDesignerContainer, out numChildrenFixed);
            string message;
            if (numChildrenFixed == 0)
            {
                message = "No children required reparenting";
            }
            else if (numChildrenFixed == 1)
            {
                message = "1 control was reparented";
            }
            else if (numChildrenFixed > 1)
            {
                message = $"{numChildrenFixed} controls were reparented";
            }
            else
            {
                throw new ApplicationException($"The number of children fixed must be >= 0 but was actually: {numChildrenFixed}");
            }

            // The message is shown only when the container returns a UI service; the reparenting
            // has already happened either way.
            IUIService uiService = TargetDesignerContainer.GetService<IUIService>(true);
            if (uiService != null)
            {
                uiService.ShowMessage(message);
            }
        }

        /// <summary>
        /// Adds this control to be a container target
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void MakeContainer(object sender, EventArgs args)
        {
            // Delegates entirely to the shared helper with this element and the designer
            // container; the verb list is rebuilt from IsContainer the next time verbs are added.
            WebControlDesignerHelper.MakeContainer(ElementTarget, TargetDesignerContainer);
        }

        /// <summary>
        /// Adds this control to be a non target container.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void MakeNonContainer(object sender, EventArgs args)
        {
            // Counterpart of MakeContainer; the helper does all of the work.
            WebControlDesignerHelper.MakeNonContainer(ElementTarget, TargetDesignerContainer);
        }
        #endregion Configuration - Verbs

        #region Implementation - Match Rule Behaviors

        /// <summary>
        /// Returns true when some rule was created. IndexPath always gets an indexed path rule. Any
        /// other option tries rules with a short-circuit OR: Torrovio id, then element id, then a
        /// path rule, stopping at the first success. Under a query-matched ancestor the last
        /// fallback is the indexed path; elsewhere it is the absolute element path.
        /// </summary>
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            bool matchRuleCreationStatus = true;
            // Always create an IndexedPathMatchRule if requested
            if (matchRuleOption == MatchRuleOption.IndexPath)
            {
                // The result is discarded, so matchRuleCreationStatus stays true on this branch
                // whatever the rule creation reports.
                CreateIndexedElementPathMatchRule(control, provider);
            }
            else if (IsDescendantOfQueryableControl(control))
            {
                // Try/Fall back to fewer original match rules
                matchRuleCreationStatus = base.TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption) ||
                          CreateBasicElementMatchRules(control, provider) ||
                          CreateIndexedElementPathMatchRule(control, provider);
            }
            else
            {
                // Try/Fall back to absolute path with higher priority in base class, this method is only called when control is explicitly added in builder.
                matchRuleCreationStatus = base.TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption) ||
                          CreateBasicElementMatchRules(control, provider) ||
                          CreateElementPathMatchRule(control, provider);
            }

            return matchRuleCreationStatus;
        }

        /// <summary>
        /// Unlike CreateControlMatchRules, the IndexPath branch here returns the real result of
        /// creating the indexed path rule. Any other option delegates to CreateControlMatchRules
        /// and returns its fallback chain result.
        /// </summary>
        public override bool CreateLegacyMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            bool matchRuleCreationStatus = false;
            // Always create an IndexedPathMatchRule if requested
            if (matchRuleOption == MatchRuleOption.IndexPath)
            {
                matchRuleCreationStatus = CreateIndexedElementPathMatchRule(control, provider);
            }
            else
            {   
                // Fall back to fewer original match rules
                matchRuleCreationStatus = CreateControlMatchRules(control, provider, matchRuleOption);
            }
            return matchRuleCreationStatus;
        }

        //Create Torrovio ID match rule.
        protected override bool CreateTorrovioIdMatchRule(IMatchControl control, ITargetProvider provider)
        {
            // The rule is created without checking that the target has a Torrovio id, so this
            // always reports success.
            CreateMatchRule(typeof(TorrovioIdMatchRule),
                                    control);
            return true;
        }

        public bool CreateBasicElementMatchRules(IMatchControl control, ITargetProvider provider)
        {
            // Only the element id rule at present, so this returns false when the element has no
            // usable id.
            return CreateElementIdMatchRule(control, provider);
        }

        protected virtual bool CreateElementIdMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool status = false;
            // A null, empty or whitespace-only id produces no rule and returns false.
            if (ElementTarget.Id != null && ElementTarget.Id.Trim() != "")
            {
                // ElementId and UseElementId are set on the WebControl only when looking the id up
                // in the document returns this very element. A duplicated id that resolves to a
                // different element therefore leaves the control unmarked, but the attribute rule
                // is attempted either way.
                if (ElementTarget.Document.GetElementById(ElementTarget.Id) == ElementTarget)
                {
                    ((WebControl)control).ElementId = ElementTarget.Id;
                    ((WebControl)control).UseElementId = true;
                }
                // AutomationAdapterBuilder is processing MatchRule even in fallback-chain...so do not throw the exception here
                // do not silently trap the exception even with cross-domain because we will not match properly then.
                status = CreateAttributeMatchRule("id", control, provider, skipPropertyValidation: true);
            }
            return status;
        }

        protected virtual bool CreateElementPathMatchRule(IMatchControl control, ITargetProvider provider)
        {
            // Property validation is turned on, so no rule is made and false is returned when the
            // path property is null or empty on the target.
            return CreatePropertyMatchRule("torrovio_path", control, provider, skipPropertyValidation: false);
        }

        protected virtual bool CreateIndexedElementPathMatchRule(IMatchControl control, ITargetProvider provider)
        {
            // The indexed path rule is first created on the control and then initialized and
            // validated against the provider; the validation result is returned.
            MatchRule indexedPathMatchRule = CreateMatchRule(typeof(IndexedPathMatchRule), control);
            return InitializeAndValidateMatchRule(indexedPathMatchRule, control, provider);
        }

        protected virtual bool CreateElementNameMatchRule(IMatchControl control, ITargetProvider provider)
        {
            // The name, type, index and inner text rules all go through CreatePropertyMatchRule
            // with validation on, so an empty property yields false and no rule.
            return CreatePropertyMatchRule("name", control, provider);
        }

        protected virtual bool CreateElementTypeMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("type", control, provider);
        }

        protected virtual bool CreateElementIndexMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("torrovio_index", control, provider);
        }

        protected virtual bool CreateInnerTextMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("innerText", control, provider);
        }

        //Added to support property match rule.
        protected bool CreatePropertyMatchRule(string propertyName, IMatchControl control, ITargetProvider provider, bool skipPropertyValidation = false)
        {
            // Unless validation is skipped, a rule is built only when the named property of Target
            // is non-empty. The result is whatever InitializeAndValidateMatchRule reports, and
            // false when no rule was built.
            bool status = false;
            // do not silently trap the exception even with cross-domain because we will NOT match properly then.
            if (skipPropertyValidation || !HtmlUtilities.IsPropertyNullOrEmpty(propertyName, Target))
            {
                VirtualPropertyMatchRule matchRule = new VirtualPropertyMatchRule(propertyName);
                status = InitializeAndValidateMatchRule(matchRule, control, provider);
            }
            return status;
        }

        protected bool CreateAttributeMatchRule(string attributeName, IMatchControl control, ITargetProvider provider, bool skipPropertyValidation = false)
        {
            bool status = false;
            // do not silently trap the exception even with cross-domain because we will not match properly then.
            if (skipPropertyValidation || !HtmlUtilities.IsPropertyNullOrEmpty(attributeName, Target))
            {
                // Works like the property version but builds an attribute rule; the emptiness
                // check uses the same property helper with the attribute name.
                VirtualAttributeMatchRule matchRule = new VirtualAttributeMatchRule(attributeName);
                status = InitializeAndValidateMatchRule(matchRule, control, provider);
            }
            return status;
        }
        #endregion Implementation - Controling Visual Studio Behavior

        #region Implementation - Interrogation Methods
        /// <summary>
        /// Allows the instantiator to select a particular target for use.
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        protected override bool AllowSelection(string mode)
        {
            // If in "Replace Control" mode, or "Debug Matching" only perform
            // mouse events on valid targets (this really means - validate
            // the control to which the new target will match).
            if (mode == "Replace Control" || mode == "Debug Matching")
            {
                // Replace control mode goes here
                // we want to select the target that is the same type as the
                // currently selected control to make the replacement.
                IControl control = MatchRuleDebuggerService.SelectedControl;
                // Selection is allowed only when the debugger's selected control has WebControl
                // itself or one of its base types as its runtime type. When no control is
                // selected, selection is refused.
                if (control != null)
                {
                    if (control.GetType().IsAssignableFrom(GetControlType()))
                    {
                        return true;
                    }
                }
                return false;
            }

            // Every other mode allows selection.
            return true;//allow smart control
        }

        /// <summary>
        /// Called on a mouse up event giving the designer the opportunity to discover a target
        /// based on a mouse up event.
        /// </summary>
        public override void OnMouseUp(string mode)
        {
            // Interrogation runs only once the document is at least interactive. At earlier ready
            // states the mouse-up does nothing at all, including no repaint.
            if (ElementTarget.Document.ReadyState >= ReadyState.Interactive)
            {
                // The ancestry caches interrogation properties so that looking at multiple elements on the same page stays fast.
                VirtualHtmlCollection ancestry = null;
                try
                {
                    
                    // Modes are matched by exact string. Any mode not named here falls through to
                    // the general case at the end.
                    if (mode == VirtualHtmlElementDesigner.SELECT_ELEMENT_MODE)
                    {
                        // The dialog fills this list with the elements it created controls for.
                        // Screenshots are taken after the dialog has been closed and disposed.
                        List<ITarget> selectedElements = new List<ITarget>();
                        // Generate the Torrovio id based on the selected element

                        using (SelectElementForm selectElementForm = new SelectElementForm(ElementTarget, TargetDesignerContainer, selectedElements))
                        {
                            this.InterrogationUIService.ShowDialog(selectElementForm);
                        }

                        // capturescreenshots for the elements that got created from "Select Element" interrogation mode..
                        foreach (VirtualHtmlElementTarget element in selectedElements)
                        {
                            // A lookup that does not yield a TargetDesigner is traced as an error,
                            // and the loop moves on to the next element.
                            TargetDesigner designer = TargetDesignerContainer.GetDesigner(element) as TargetDesigner;
                            if (designer != null)
                            {
                                designer.CaptureScreenShot(element.Control);
                            }
                            else
                            {
                                Diagnostic.TraceError($"Could not get designer for element target {element}");
                            }
                        }
                    }
                    else if (mode == "Debug Matching")
                    {
                        // The debugger's selected control supplies the tag name that each ancestor
                        // is compared against.
                        WebControl m_selectedControl = MatchRuleDebuggerService.SelectedControl as WebControl;

                        ContextMenuStrip.Items.Clear();

                        // Walk up the ancestry of the element
                        bool menuItemSelected = true;
                        // At most CONTEXT_MENU_MAX elements are examined, starting at this element
                        // and walking up ParentElement, and only those with the same tag name are
                        // added. The flag is true only for the first element examined, so if that
                        // element's tag does not match, no added item is marked selected.
                        int iterations = 0;

                        IHtmlElementTarget target = ElementTarget;
                        while (target != null && iterations < CONTEXT_MENU_MAX)
                        {
                            if (((ICommonWebTarget)target).TagName == m_selectedControl.TagName)
                            {
                                VirtualHtmlElementDesigner designer = TargetDesignerContainer.GetDesigner(target) as VirtualHtmlElementDesigner;
                                ContextMenuStrip.AddElement(target, designer, menuItemSelected, mode);
                            }
                            target = ((ICommonWebTarget)target).ParentElement as IHtmlElementTarget;
                            menuItemSelected = false;
                            iterations++;
                        }

                        // A single candidate is clicked directly without showing the menu;
                        // otherwise the menu is shown, even when no ancestor matched.
                        if (ContextMenuStrip.Items.Count == 1)
                        {
                            ContextMenuStrip.Items[0].PerformClick();
                        }
                        else
                        {
                            InterrogationUIService.ShowContextMenu(ContextMenuStrip);
                        }
                    }
                    else if (mode == EXTRACT_TABLE_DATA_MODE)
                    {
                        // Every earlier substitute except the clicked element is removed, along
                        // with a table extraction substitute on its parent, which restores the
                        // normal designers; disposed targets are skipped. The list then restarts
                        // with only the clicked element.
                        lock (mColumnExtractionLock)
                        {
                            foreach (ITarget target in mColumnExtractionTargets)
                            {
                                if (target != ElementTarget && !target.IsDisposed)
                                {
                                    TargetDesignerContainer.RemoveDesignerSubstitute(target);
                                    VirtualHtmlElementDesigner targetDesigner = TargetDesignerContainer.GetDesigner(target) as VirtualHtmlElementDesigner;
                                    // The substitute has already been removed, so the designer
                                    // fetched here is the restored one, and its GetParentTarget
                                    // locates the parent to check.
                                    ITarget parentTarget = targetDesigner?.GetParentTarget(null);
                                    if (parentTarget != null && TargetDesignerContainer.GetDesigner(parentTarget) is VirtualHtmlTableExtractionDesigner)
                                    {
                                        TargetDesignerContainer.RemoveDesignerSubstitute(parentTarget);
                                    }
                                }
                            }
                            mColumnExtractionTargets = new List<ITarget>() { ElementTarget };
                        }
                        // highlight the selected element if this is data extraction mode
                        base.OnMouseUp(mode);
                    }
                    else
                    {
                        // The ancestry's property caches are filled before the base handler runs,
                        // and the finally block clears them even if the base throws.
                        ancestry = this.ElementTarget.GetAncestry();
                        ancestry.SetupInterrogationPropertyCaches();
                        base.OnMouseUp(mode);
                    }
                }
                finally
                {
                    // Only the general branch sets ancestry, so the other modes skip clearing.
                    ancestry?.ClearInterrogationPropertyCaches();

                    // Force repaint of the browser window so that highlighting leaves no mark behind on the element,
                    // unless the element has been disposed in the meantime.
                    if (ElementTarget.Browser != null && !ElementTarget.IsDisposed)
                    {
                        // The browser is cast to Window for its native handle. Zero rectangle and
                        // region arguments tell RedrawWindow to redraw the whole window.
                        RaltaRix.Interop.External.Windows.User.RedrawWindow(((Window)ElementTarget.Browser).Handle, IntPtr.Zero, IntPtr.Zero,
                            REDRAW_FLAGS);
                    }
                }
            }
        }
        #endregion Implementation - Controling Visual Studio Behavior

        #region Implementation - Designers/Substitutions
        /// <summary>
        /// If there is a designer for this target to use for matching rule
        /// specification as specified by the Match rule name.
        /// </summary>
        /// <param name="matchRuleType"></param>
        /// <returns></returns>
        public bool HasMatchRuleDesigner(Type matchRuleType)
        {
            // generic key/value pairs are supported in the MatchRulePicker...
            return matchRuleType.IsSubclassOf(typeof(KeyValueMatchRule));
        }

        /// <summary>
        /// Displays the designer for the match rule specified by name and 
        /// returns a collection of strings indicating the specfic matchrule 
        /// assigned.
        /// </summary>
        /// <param name="matchRuleType"></param>
        /// <returns></returns>
        public ICollection<object> ShowMatchRuleDesigner(Type matchRuleType)
        {
            // The property names come from MatchRuleDesigner for this Target and rule type, and
            // are returned to the caller as they are.
            return MatchRuleDesigner.GetPropertyNames(Target, matchRuleType);
        }

        /// <summary>
        /// Builds a match rule from the picker's choice. The string "torrovio_indexed_path",
        /// compared without case, takes priority over matchRuleType and yields an indexed path
        /// rule. Property and attribute types use the text of matchRuleInfo as the name. Any other
        /// type is traced, and null is returned. Example: VirtualPropertyMatchRule with info "name"
        /// gives a property rule on name.
        /// </summary>
        public IMatchRule CreateExtendedMatchRule(Type matchRuleType, object matchRuleInfo)
        {
            IMatchRule matchRule = null;
            string defaultMatchRuleType = matchRuleInfo as string;

            if (defaultMatchRuleType != null &&
                "torrovio_indexed_path".EqualsIgnoreCase(defaultMatchRuleType))
            {
                matchRule = new IndexedPathMatchRule();
            }
            else if (matchRuleType == typeof(VirtualPropertyMatchRule))
            {

                // matchRuleInfo must not be null on these branches, since ToString is called on
                // it.
                matchRule = new VirtualPropertyMatchRule(matchRuleInfo.ToString());
            }
            else if (matchRuleType == typeof(VirtualAttributeMatchRule))
            {
                matchRule = new VirtualAttributeMatchRule(matchRuleInfo.ToString());
            }
            else
            {
                //Log an error when an unexpected match rule type is requested.
                Diagnostic.TraceError(string.Format("VirtualHtmlElementDesigner.CreateMatchRule: Match rule type {0} not expected. Can't create match rule",
                                                          matchRuleType));
            }
            return matchRule;
        }
        #endregion Implementation - Designers/Substitutions

        #region HtmlElementContextMenu Class

        /// <summary>
        /// HTML Element Context Menu Strip. Displays all the Element targets at a point via a target tree comparison in interrogation/matching debug/etc modes.
        /// </summary>
        public class HtmlElementContextMenu : ContextMenuStrip, ISelectableContextMenuStrip
        {
            /// <summary>
            /// Service to display the XML dialog on an item Click
            /// </summary>
            private IObjectExplorerService mService;

            /// <summary>
            /// Currently selected element (highlighted) in the context menu 
            /// </summary>
            private HtmlElementMenuItem mSelectedItem = null;

            /// <summary>
            /// The designer that owns the menu. It supplies tracing context and reaches the
            /// designer container when items are clicked, and is cleared on Dispose.
            /// </summary>
            private VirtualHtmlElementDesigner mDesigner;

            /// <summary>
            /// Constructor
            /// </summary>
            public HtmlElementContextMenu(VirtualHtmlElementDesigner designer, IObjectExplorerService service)
                : base()
            {
                mDesigner = designer;
                mService = service;
            }

            #region ISelectableContextMenuStrip Members

            /// <summary>
            /// Unhighlights the currently highlighted item, forgets it and empties the menu, so the
            /// next fill starts from a clean state.
            /// </summary>
            public void OnClose()
            {
                if (mSelectedItem != null)
                {
                    mSelectedItem.Designer.UnHighlight();
                    mSelectedItem = null;
                }
                this.Items.Clear();
            }

            #endregion

            #region Menu Items Helper Functions

            /// <summary>
            /// Adds an element to the context menu strip.
            /// </summary>
            /// <param name="element">Element to add.</param>
            /// <param name="designer">Designer that the Target element uses.</param>
            /// <param name="selected">Is the target element selected?</param>
            /// <param name="mode"></param>
            public void AddElement(IHtmlElementTarget element, VirtualHtmlElementDesigner designer, bool selected, string mode)
            {
                // Add element
                HtmlElementMenuItem item = new HtmlElementMenuItem(element, designer, mode);
                // Each item routes hover to OnItemSelect and click to OnItemClick of this menu.
                item.ItemSelected += OnItemSelect;
                item.Click += OnItemClick;
                Items.Add(item);
            }

            /// <summary>
            /// Called when a menu element is selected/hovered over in the Context Menu Strip.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void OnItemSelect(object sender, EventArgs e)
            {
                // Invalid senders and items without an element are only traced. Otherwise at most
                // one item is highlighted at a time: the first hover highlights it, hovering a
                // different element moves the highlight, and hovering the same element again
                // changes nothing.
                HtmlElementMenuItem item = sender as HtmlElementMenuItem;
                if (sender == null)
                    Diagnostic.TraceError(TraceCategory.WEB, mDesigner.Adapter, mDesigner.Target,
                        "VirtualHtmlElementDesigner.OnItemSelect: sender is null");
                else if (item == null)
                    Diagnostic.TraceError(TraceCategory.WEB, mDesigner.Adapter, mDesigner.Target,
                        "VirtualHtmlElementDesigner.OnItemSelect: sender is not HtmlElementMenuItem");
                else if (item.Element == null)
                    Diagnostic.TraceError(TraceCategory.WEB, mDesigner.Adapter, mDesigner.Target,
                        "VirtualHtmlElementDesigner.OnItemSelect: sender.Element is null");
                else if (mSelectedItem == null)
                {
                    mSelectedItem = item;
                    mSelectedItem.Designer.Highlight();
                }
                else if (mSelectedItem.Element != item.Element)
                {
                    mSelectedItem.Designer.UnHighlight();
                    mSelectedItem = item;
                    mSelectedItem.Designer.Highlight();
                }
            }

            /// <summary>
            /// Called when a menu element is selected/clicked
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void OnItemClick(object sender, EventArgs e)
            {
                try
                {
                    // The item's mode decides the action: Select Element builds a control and
                    // Debug Matching runs the matcher. Other modes do nothing.
                    HtmlElementMenuItem item = (HtmlElementMenuItem)sender;
                    if (item.Mode == SELECT_ELEMENT_MODE)
                    {
                        CreateControl(item);
                    }
                    else if (item.Mode == "Debug Matching")
                    {
                        DebugMatching(item);
                    }
                }
                // IMPORTANT: we don't want to propagate this exception to OnMouseUp
                catch (Exception ex)
                {
                    // Any failure, including a sender that is not a menu item, is traced and
                    // published rather than rethrown to whoever raised the click.
                    Diagnostic.TraceWarning("VirtualHtmlElementDesigner.OnItemClick: Ignoring the following exception that occurred while processing context menu item click");
                    Diagnostic.PublishException(ex);
                }
            }

            private void CreateControl(HtmlElementMenuItem item)
            {
                // An element that already has a control gets an error entry and no new control.
                if (item.Element.Control != null)
                {
                    mDesigner.ControlCreationErrorService.AddError(
                    item.Element.Control,
                    string.Format("The control {0} is already created.",
                    item.Element.Control.Site.Name));
                    return;
                }
                ITargetDesigner designer = mDesigner.TargetDesignerContainer.GetDesigner(item.Element);
                // The element's current designer creates the control with no parent. It must be a
                // VirtualHtmlElementDesigner for the screenshot cast; otherwise the cast throws
                // and OnItemClick traces the exception.
                IControl newControl = designer.CreateControl(null);
                
                ((VirtualHtmlElementDesigner)designer).CaptureScreenShot(newControl);
            }

            private void DebugMatching(HtmlElementMenuItem item)
            {
                // The cast requires the element's designer to be a VirtualHtmlElementDesigner; a
                // failure is caught and published by OnItemClick.
                VirtualHtmlElementDesigner designer = (VirtualHtmlElementDesigner)mDesigner.TargetDesignerContainer.GetDesigner(item.Element);
                designer.PerformDebugMatching();
            }

            #endregion // Menu Items Helper Functions

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                // Dropping the reference after base disposal releases the menu's hold on the
                // designer.
                mDesigner = null;
            }

        }
        #endregion // HtmlElementContextMenu Class

        #region HtmlElementMenuItem Class

        /// <summary>
        /// HTML Element Menu Time representation. Virtual HTML Element Designer uses this class to show all "matching" Element targets, and any additional targets with that same initial tag name in order of relevancy as a context menu in interrogation modes..
        /// </summary>
        public class HtmlElementMenuItem : ToolStripMenuItem, ISelectableToolStripMenuItem
        {
            /// <summary>
            /// Name of the Element to display e.g. <BODY>...</BODY>
            /// </summary>
            private const string NAME = "<{0}>...</{0}>";

            /// <summary>
            /// The element this entry stands for; OnItemSelect compares it to tell whether the
            /// highlight must move.
            /// </summary>
            private IHtmlElementTarget mElement;

            /// <summary>
            /// Raised by PerformSelect with this item as sender and null event arguments. The
            /// owning menu listens to it to highlight the item's designer.
            /// </summary>
            public event EventHandler ItemSelected;

            private VirtualHtmlElementDesigner mDesigner;

            public VirtualHtmlElementDesigner Designer
            {
                get { return mDesigner; }
                set { mDesigner = value; }
            }

            public IHtmlElementTarget Element
            {
                get { return mElement; }
                set { mElement = value; }
            }

            /// <summary>
            /// The interrogation mode the item was created under; OnItemClick chooses its action
            /// from it.
            /// </summary>
            private string sMode;

            public string Mode
            {
                get { return sMode; }
                set { sMode = value; }
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public HtmlElementMenuItem(IHtmlElementTarget element, VirtualHtmlElementDesigner designer, string mode)
                : base(string.Format(NAME, element.TagName))
            {
                // The caption fills both slots of NAME with the element's tag name, so tag DIV
                // gives "<DIV>...</DIV>".
                mElement = element;
                mDesigner = designer;
                sMode = mode;
            }

            #region ISelectableToolStripMenuItem Members

            public void PerformSelect()
            {
                // Nothing happens when no handler is attached.
                ItemSelected?.Invoke(this, null);
            }

            #endregion

        }
        #endregion // HtmlElementMenuItem Class

        #region IWebTargetDesigner implementation
        /// <summary>
        /// Highlight the Html Element.
        /// </summary>
        public void HighlightElement()
        {
            // Forwards to the base Highlight, so IWebTargetDesigner callers get the same
            // highlighting that interrogation uses.
            Highlight();
        }

        /// <summary>
        /// Un Highlight Html Element
        /// </summary>
        public void UnHighlightElement()
        {
            UnHighlight();
        }
        #endregion // IWebTargetDesigner implementation
    }
}
