/*
 * Gives an HTML element design-time behaviour while it is being interrogated. It offers verbs that
 * highlight the element or fix its parent and container status, derives a unique control name and
 * a parent target, and runs a chain of match-rule builders that stops at the first one that
 * succeeds. A mouse-up in select, table-designer or debug-matching mode acts on the element. In
 * the last two modes it walks up to ten levels from the element through its parents and fills a
 * shared context menu; an item highlights its element while selected and, when clicked, routes by
 * its mode string to create a control, open the table designer or start match debugging.
 * Initialize must run first, because every member reads the element it stores.
 */
#pragma warning disable 1591
namespace RaltaRix.Adapters.Web.Design
{
    using System;
    using System.Threading;

    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Design;
    using Torrovio.Exceptions;
    using Torrovio.RaltaRix.Design;

    using RaltaRix;
    using RaltaRix.Interop.External.Windows;
    using RaltaRix.Services;
    using RaltaRix.Utils;
    using RaltaRix.Utils.Extensions;

    using RaltaRix.Adapters.Design;
    using RaltaRix.Adapters.Windows;
    using RaltaRix.Adapters.Web.Controls;
    using RaltaRix.Adapters.Web.MatchRules;
    using RaltaRix.Diagnostics;
    using RaltaRix.Design;

    using HtmlElement = RaltaRix.Adapters.Web.HtmlElement;

    /// <summary>
    /// Designer attached to one HtmlElement component; subclasses specialise naming, control type
    /// and match rules.
    /// </summary>
    public class HtmlElementDesigner : InterrogationTargetDesigner
    {
        
        /// <summary>
        /// Menu of candidate elements that tracks one selected item whose element is highlighted,
        /// so moving the selection moves the single highlight.
        /// </summary>
        public class HtmlElementContextMenu: ContextMenuStrip, ISelectableContextMenuStrip
        {
            public HtmlElementContextMenu(HtmlElementDesigner designer): base()
            {
                mDesigner = designer;
            }

            /// <summary>
            /// Removes the highlight left by the last selected item and empties the menu, so the
            /// next mouse-up starts from a fresh item list.
            /// </summary>
            public void OnClose()
            {
                if (mSelectedItem != null)
                {
                    mSelectedItem.Element.UnHighlight();
                    mSelectedItem=null;
                }
                
                Items.Clear();
            }

            /// <summary>
            /// Each item keeps its mode so a click can be routed without asking the designer.
            /// Passing selected as true only records the item as current; nothing is highlighted
            /// until an item raises ItemSelected.
            /// </summary>
            public void AddElement( HtmlElement element, bool selected, string mode)
            {
                HtmlElementMenuItem child = new HtmlElementMenuItem(element, mode);
                
                child.ItemSelected += new EventHandler(OnItemSelect);
                child.Click += new EventHandler(OnItemClick);
                Items.Add(child);                

                if( selected)
                {
                    mSelectedItem = child;
                }
            }

            /// <summary>
            /// Unhighlights the previous item's element before highlighting the sender's, so only
            /// one element stays highlighted.
            /// </summary>
            private void OnItemSelect(object sender, EventArgs e)
            {
                if( mSelectedItem != null)
                    mSelectedItem.Element.UnHighlight();

                mSelectedItem = (HtmlElementMenuItem)sender;
                mSelectedItem.Element.Highlight();
            }

            /// <summary>
            /// Routes by the mode string stored on the clicked item; a mode that matches none of
            /// the three branches makes the click do nothing.
            /// </summary>
            private void OnItemClick(object sender, EventArgs e)
            {
                HtmlElementMenuItem item = (HtmlElementMenuItem)sender;

                if( item.Mode == HtmlElementDesigner.SELECT_ELEMENT_MODE)
                {
                    CreateControl(item);
                }
                else if( item.Mode == HtmlElementDesigner.TABLE_DESIGNER_MODE)
                {
                    DesignTable(item);
                }
                else if( item.Mode == "Debug Matching")
                {
                    DebugMatching(item);
                }
            }

            /// <summary>
            /// An element that already has a control only gets an error reported, which prevents a
            /// duplicate. Otherwise the element's own designer, fetched from the container, creates
            /// the control, and the owning designer captures a screenshot of it.
            /// </summary>
            private void CreateControl(HtmlElementMenuItem item)
            {
                if (item.Element.Control != null)
                {
                    mDesigner.ControlCreationErrorService.AddError(item.Element.Control, string.Format("The control {0} is already created.", item.Element.Control.Site.Name));
                    return;
                }
                ITargetDesigner designer = mDesigner.TargetDesignerContainer.GetDesigner(item.Element);
                IControl control = designer.InvokeCreateControl();

                ((TargetDesigner)mDesigner).CaptureScreenShot(control);
            }

            /// <summary>
            /// The cast throws unless the container's designer for this element is an
            /// HtmlTableElementDesigner; table-designer mode only adds HtmlTableElement items.
            /// </summary>
            private void DesignTable(HtmlElementMenuItem item)
            {
                HtmlTableElementDesigner designer = (HtmlTableElementDesigner)mDesigner.TargetDesignerContainer.GetDesigner(item.Element);
                designer.DesignTable();
            }

            private void DebugMatching(HtmlElementMenuItem item)
            {
                // Runs matching diagnostics on the designer of the clicked element, which may be
                // an ancestor of the element this menu's owner designs.
                HtmlElementDesigner designer = (HtmlElementDesigner)mDesigner.TargetDesignerContainer.GetDesigner(item.Element);
                designer.PerformDebugMatching();
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose (disposing);

                // Drops the back-reference to the owning designer once base disposal has run.
                mDesigner = null;
            }

            private HtmlElementMenuItem mSelectedItem;
            private HtmlElementDesigner mDesigner;
        }

        /// <summary>
        /// Adds a context menu control to allow the user to choose which
        /// HTML element to work with.
        /// </summary>
        public class HtmlElementMenuItem : ToolStripMenuItem , ISelectableToolStripMenuItem
        {
            /// <summary>
            /// The item text shows the tag as an open and close pair; for example, tag name TD
            /// gives "&lt;TD&gt;...&lt;/TD&gt;".
            /// </summary>
            public HtmlElementMenuItem( HtmlElement element, string mode): base()
            {
                const string NAME = "<{0}>...</{0}>";
                
                Text = string.Format(NAME, element.TagName);
                mElement = element;
                mMode = mode;
            }

            public HtmlElement Element
            {
                [DebuggerStepThrough()]
                get
                {
                    return mElement;
                }
                [DebuggerStepThrough()]
                set
                {
                    mElement=value;
                }
            }

            public string Mode
            {
                [DebuggerStepThrough()]
                get
                {
                    return mMode;
                }
                [DebuggerStepThrough()]
                set
                {
                    mMode=value;
                }
            }

            /// <summary>
            /// Raises ItemSelected with null arguments, and the owning menu's handler moves the
            /// highlight here; with no handler attached it does nothing.
            /// </summary>
            public void PerformSelect()
            {
                if (ItemSelected != null)
                    ItemSelected(this, null);
            }

            public event EventHandler ItemSelected;

            private HtmlElement mElement;
            private string mMode;
        }

        /// <summary>
        /// Modes are compared by string value, both in OnMouseUp and in the menu's click routing;
        /// the debug-matching mode is compared as the literal "Debug Matching".
        /// </summary>
        public const string SELECT_ELEMENT_MODE = "Select Element";
        public const string TABLE_DESIGNER_MODE = "HTML Table Designer";
        /// <summary>
        /// Limits the upward walk in OnMouseUp: depth starts at 0 for the element itself, so at
        /// most the element and nine ancestors are examined.
        /// </summary>
        protected const int CONTEXT_MENU_MAX = 10;
        #region Verbs
        /// <summary>
        /// The ampersand marks the mnemonic letter shown underlined in the verb's menu text.
        /// </summary>
        private const string HIGHLIGHT_VERB = "&Highlight";
        private const string FIX_PARENT_VERB = "Fix &Parent";
        private const string MAKE_CONTAINER_VERB = "&Make Container";
        private const string MAKE_NON_CONTAINER_VERB = "Make &Non-container";
        #endregion



        #region Public Properties

        public HtmlElement Element
        {
            [DebuggerStepThrough()]
            get {return mElement;}
        }
	    #endregion

        #region Protected Properties
        /// <summary>
        /// Created on first access and reused across mouse-ups; Dispose releases it.
        /// </summary>
        protected HtmlElementContextMenu ContextMenu
        {
            get
            {
                if( mContextMenu == null)
                {
                    mContextMenu = new HtmlElementContextMenu(this);
                }
                return mContextMenu;
            }
	    }
	    #endregion


        #region Public Methods
        /// <summary>
        /// Highlight is always offered. The parent and container verbs need a control implementing
        /// IHierarchyControl whose parent either does not implement it or has non-static children.
        /// Within that case, the container toggles also need CanModifyIsContainer: a container gets
        /// Fix Children and Make Non-container, and a non-container gets Make Container. Fix Parent
        /// is added whenever the parent check passes.
        /// </summary>
        protected override void AddVerbs(IList<DesignerVerb> verbs)
        {
            base.AddVerbs (verbs);
            verbs.Add(new ExtendedDesignerVerb(HIGHLIGHT_VERB, FlashHighlight){ShouldBeGrouped = false});

            // The null-conditional chain yields null rather than throwing when the component is
            // not an element, the element has no control, or the control has no parent.
            HtmlElement element = Component as HtmlElement;
            IHierarchyControl control = element?.Control as IHierarchyControl;
            IHierarchyControl controlParent = element?.Control?.Parent as IHierarchyControl;

            if(control is not null)
            {
                if(controlParent is null || controlParent.StaticChildren == false)
                {
                    if(control.CanModifyIsContainer)
                    {
                        if(control.IsContainer)
                        {
                            verbs.Add(new DesignerVerb(WebControlDesignerHelper.FIX_CHILDREN_VERB, FixChildren));					
                            verbs.Add(new DesignerVerb(WebControlDesignerHelper.MAKE_NON_CONTAINER_VERB, MakeNonContainer));
                        }
                        else
                        {
                            verbs.Add(new DesignerVerb(WebControlDesignerHelper.MAKE_CONTAINER_VERB, MakeContainer));
                        }
                    }
                    verbs.Add(new DesignerVerb(WebControlDesignerHelper.FIX_PARENT_VERB, FixParent));
                }
            }
        }

        /// <summary>
        /// The element is stored before base.Initialize runs; any other component type throws
        /// BaseApplicationException.
        /// </summary>
        public override void Initialize(IComponent component)
        {
            mElement = component as HtmlElement;
            if( mElement == null)
                throw new BaseApplicationException("Component is not an HtmlElement.");

            base.Initialize (component);
        }

        /// <summary>
        /// Uses the first non-empty value in the order Value, Name, Id, and falls back to InnerText
        /// even when it is empty. For example, an element with an empty Value and Name "q" is named
        /// from "q" even if it also has an Id.
        /// </summary>
        protected override string CreateUniqueName()
        {
            if( !String.IsNullOrEmpty(Element.Value))
            {
                return CreateUniqueName(Element.Value);
            }
            else if( !String.IsNullOrEmpty(Element.Name))
            {
                return CreateUniqueName(Element.Name);
            }
            else if( !String.IsNullOrEmpty(Element.Id))
            {
                return CreateUniqueName(Element.Id);
            }

            return CreateUniqueName(Element.InnerText);
        }

        protected override void Dispose(bool disposing)
        {
            if( mContextMenu != null)
                mContextMenu.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Resolves the parent in priority order: an attached table section, then the table of a
        /// table item, then the document's ResolveParent, then the helper's container lookup, and
        /// finally the document itself.
        /// </summary>
        protected override ITarget GetParentTarget(IControl control)
        {
            ITarget parent=null;

            TableSectionTarget tSection=null;
            // A failure to get the table section is traced and published but not rethrown, so
            // resolution falls through to the remaining sources.
            try
            {
                tSection = Element.GetAttachedTableSectionTarget();
            }
            catch (Exception ex)
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null,
                                        "HtmlElementDesigner.GetParentTarget: Exception calling Element.GetAttachedTableSectionTarget.");
                Diagnostic.PublishException(ex, null);
            }
            if( tSection != null)
            {
                parent = tSection;
            }
            else if( Element is IHtmlTableItem)
            {
                parent = ((IHtmlTableItem)Element).TableElement;
            }

            if( parent == null)
            {
                // We need to make sure the RaltaRix.Adapters.Web.Document object is used to handle the base
                // parent logic and not the page above this RaltaRix.Adapters.Web.Document.
                parent = Element.Document.ResolveParent(Element);
                // A parent resolved by the document is only traced here; for an HTML element
                // parent the trace also records its tag, type and object id.
                if (parent != null)
                {
                    if( parent is HtmlElement)
                    {
                        HtmlElement htmlParent = parent as HtmlElement;

                        Diagnostic.TraceVerbose( TraceCategory.WEB, Adapter, null,
                                                 string.Format ("HtmlElementDesigner.GetParentTarget: The document ResolveParent API provided the parent for a(n) {0} element with objectId {1}.  Parent=[tagName:{2}, type:{3}, objectId:{4}]",
                                                            Element.TagName, Element.ObjectId,
                                                            htmlParent.TagName, htmlParent.GetType(), htmlParent.ObjectId));
                    }
                    else
                    {
                        Diagnostic.TraceVerbose( TraceCategory.WEB, Adapter, null,
                                                 string.Format ("HtmlElementDesigner.GetParentTarget: The document ResolveParent API provided the parent for a(n) {0} element with objectId {1}.  Parent type={2}",
                                                            Element.TagName, Element.ObjectId, parent.GetType()));
                    }
                }
                else if (parent == null)
                {
                    parent = WebControlDesignerHelper.GetParentTargetContainer(Element, TargetDesignerContainer);
                    if( parent == null)
                    {
                        // Last resort: the element's own document becomes the parent.
                        parent = Element.Document;
                    }
                }
            }

            return parent;
        }

        public override Type GetControlType()
        {
            return typeof(WebControl);
        }

        /// <summary>
        /// Short-circuit || tries the builders in order and stops at the first success, so the path
        /// rule is attempted only when neither the id rule nor the table-row rule was created.
        /// </summary>
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            return CreateElementIdMatchRule(control, provider) ||
                   CreateTableSchemaRowMatchRule(control, provider) ||
                   CreateElementPathMatchRule(control, provider);
        }

        /// <summary>
        /// Only a non-blank Id counts. The control is told to match by id only when GetElementById
        /// returns this same element, but the id rule is created and validated either way, and its
        /// validation result is returned.
        /// </summary>
        protected virtual bool CreateElementIdMatchRule( IMatchControl control, ITargetProvider provider)
        {
            bool createdRule=false;

            if( Element.Id != null && Element.Id.Trim() != "" )
            {
                // Only use the Element Id if there is only one object in the document with it.
                if( Element.Document.GetElementById( Element.Id) == Element)
                {
                    ((WebControl)control).ElementId = Element.Id;
                    ((WebControl)control).UseElementId = true;
                }
                createdRule = CreateAndValidateMatchRule(typeof(ElementIdMatchRule), control, provider);
            }

            return createdRule;
        }
        
        /// <summary>
        /// Only a TableSectionTarget provider gets the table schema row rule; any other provider
        /// returns false so the chain moves on.
        /// </summary>
        protected virtual bool CreateTableSchemaRowMatchRule(IMatchControl control, ITargetProvider provider)
        {
            if( provider is TableSectionTarget)
                return CreateAndValidateMatchRule(typeof(TableSchemaRowMatchRule), control, provider);

            return false;
        }

        /// <summary>
        /// Returns false without building the rule when the inner text is null or only whitespace.
        /// </summary>
        protected virtual bool CreateInnerTextMatchRule( IMatchControl control, ITargetProvider provider)
        {
            bool createdRule=false;

            if( Element.InnerText != null && Element.InnerText.Trim() != "")
            {
                createdRule = CreateAndValidateMatchRule(typeof(InnerTextMatchRule), control, provider);
            }

            return createdRule;
        }

        /// <summary>
        /// Attempted unconditionally; the result is whatever validation reports.
        /// </summary>
        protected virtual bool CreateElementIndexMatchRule( IMatchControl control, ITargetProvider provider)
        {
            return CreateAndValidateMatchRule(typeof(ElementIndexMatchRule), control, provider);
        }

        protected virtual bool CreateElementPathMatchRule( IMatchControl control, ITargetProvider provider)
        {
            return CreateAndValidateMatchRule(typeof(ElementPathMatchRule), control, provider);
        }

        /// <summary>
        /// Answers with this designer whatever the point or mode.
        /// </summary>
        public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode)
        {
            return this;
        }

        public override void FlashHighlight()
        {
            FlashHighlight(null, null);
        }

        /// <summary>
        /// Brings the element's tab and browser window to the front before flashing so the
        /// highlight can be seen. The loop blinks three times, 500 ms on and 200 ms off, which
        /// blocks the calling thread for about 2.1 seconds.
        /// </summary>
        protected virtual void FlashHighlight(object sender, EventArgs args)
        {
            Element.ActivateTab(this.Adapter, false);
            Element.InternetExplorerServer.SetForegroundWindow();

            const int MAX_FLASHES = 3;
            for( int flashes=0; flashes < MAX_FLASHES; flashes++)
            {
                Highlight();
                Thread.Sleep(500);
                UnHighlight();
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// In "Replace Control" mode, selection is allowed only if the match rule debugger has a
        /// selected control whose runtime type is GetControlType() or one of its base types. For
        /// this class a selected WebControl passes, but a control of a class derived from
        /// WebControl does not. Every other mode allows selection.
        /// </summary>
        protected override bool AllowSelection(string mode)
        {
            if( mode == "Replace Control")
            {
                IControl selected = MatchRuleDebuggerService.SelectedControl;
                if( selected != null && selected.GetType().IsAssignableFrom(GetControlType()))
                    return true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a control through the element's designer; if that control supports a hierarchy,
        /// it is marked as a container and the existing children are reparented under it. A null
        /// element throws, and an element that already has a control only gets an error reported.
        /// </summary>
        protected void CreateElementContainer(HtmlElement element)
        {
            if( element == null)
                throw new ArgumentNullException("element");

            if (element.Control != null)
            {
                ControlCreationErrorService.AddError(element.Control, string.Format("The control {0} is already created.", element.Control.Site.Name));
                return;
            }

            ITargetDesigner designer = TargetDesignerContainer.GetDesigner(element);

            IControl control = designer.InvokeCreateControl();
            IHierarchyControl container = control as IHierarchyControl;
            if( container != null)
            {
                container.IsContainer=true;
                WebControlDesignerHelper.FixChildren(element, TargetDesignerContainer);
            }
        }

        /// <summary>
        /// When the helper reports the parent is already correct, a message is shown if a UI
        /// service is available and nothing changes; otherwise the helper reparents the control.
        /// </summary>
        protected virtual void FixParent(object sender, EventArgs args)
        {
            if (WebControlDesignerHelper.IsParentCorrect(Element, TargetDesignerContainer))
            {
                IUIService service = TargetDesignerContainer.GetService<IUIService>(true);
                if( service != null)
                {
                    service.ShowMessage("This control is already correctly parented");
                }
                return;
            }

            WebControlDesignerHelper.FixParent(Element, TargetDesignerContainer);
        }

        /// <summary>
        /// The message wording follows the count: 0 gives "No children required reparenting", 1 is
        /// singular, and 3 gives "3 controls were reparented".
        /// </summary>
        protected virtual void FixChildren(object sender, EventArgs args)
        {
            int numFixed;
            WebControlDesignerHelper.FixChildren(Element, TargetDesignerContainer, out numFixed);
            
            string message; 

            if( numFixed == 0)
                message = "No children required reparenting";
            else if( numFixed == 1)
                message = "1 control was reparented";
            else if( numFixed > 1)
                message = $"{numFixed} controls were reparented";
            else
                throw new ApplicationException($"The number of children fixed must be >= 0 but was actually: {numFixed}");

            // The message is shown only when the container returns a non-null IUIService.
            IUIService service = TargetDesignerContainer.GetService<IUIService>(true);
            if( service != null)
            {
                service.ShowMessage(message);
            }
        }

        /// <summary>
        /// Changes the containment status of this element to "Is Container".
        /// If the element is not acting as a container, the TargetDesignerContainer 
        /// will have problems determining that the given element has children.
        /// </summary>
        protected void MakeContainer(object sender, EventArgs args)
        {
            WebControlDesignerHelper.MakeContainer(Element, TargetDesignerContainer);
        }

        /// <summary>
        /// Changes the containment status of this element to "Is not Container".
        /// If the element is not acting as a container, the TargetDesignerContainer 
        /// will not do any searching for child elements on this element.
        /// </summary>
        protected void MakeNonContainer(object sender, EventArgs args)
        {
            WebControlDesignerHelper.MakeNonContainer(Element, TargetDesignerContainer);
        }

        /// <summary>
        /// Ignored until the document is at least Interactive. Navigation is switched off while the
        /// dialog or menu is handled, so the page stays put. The finally block switches it back and
        /// forces a repaint, unless the element was disposed in the meantime.
        /// </summary>
        public override void OnMouseUp(string mode)
        {
            // If the element is still loading, the document could be 
            // blowing up all over the place.
            if (Element.Document.ReadyState >= RaltaRix.Adapters.Web.WebBase.Targets.ReadyState.Interactive)
            {
                if( Element.Browser != null)
                    Element.Browser.AllowNavigation=false;
                
                try
                {
                    if( mode == SELECT_ELEMENT_MODE)
                    {
                        // The dialog fills this list. After it closes, each listed element's
                        // control is screenshotted through that element's designer; an element
                        // without a TargetDesigner is only traced as an error.
                        List<ITarget> selectedElements = new List<ITarget>();
                        using (SelectElementForm frm = new SelectElementForm(Element, TargetDesignerContainer, selectedElements))
                        {
                            InterrogationUIService.ShowDialog(frm);
                        }

                        foreach( HtmlElement element in selectedElements)
                        {
                            TargetDesigner designer = TargetDesignerContainer.GetDesigner(element) as TargetDesigner;

                            if( designer != null)
                                designer.CaptureScreenShot(element.Control);
                            else
                                Diagnostic.TraceError("Could not get designer for element target " + element);
                        }
                    }
                    else if( mode == TABLE_DESIGNER_MODE)
                    {
                        // Clears items left from an earlier use of the shared menu. Only
                        // HtmlTableElement nodes are added, and only the starting element can be
                        // pre-selected, because selected turns false after the first step. If a
                        // single table element lies within ten levels, its item is clicked
                        // directly instead of showing a menu.
                        ContextMenu.Items.Clear();
                        int depth=0;
                        bool selected=true;

                        for(HtmlElement current=Element; current != null && depth < CONTEXT_MENU_MAX; depth++)
                        {
                            if( current is HtmlTableElement)
                            {
                                ContextMenu.AddElement(current, selected, mode);
                            }
                        
                            selected=false;
                            current = current.Parent;
                        }

                        if( ContextMenu.Items.Count == 1)
                        {
                            ContextMenu.Items[0].PerformClick();
                        }
                        else
                        {
                            // Show the context menu which has more elements.
                            InterrogationUIService.ShowContextMenu(ContextMenu);
                        }
                    }
                    else if( mode == "Debug Matching")
                    {
                        // Same walk as table mode, except that the entries are elements whose tag
                        // name equals that of the control selected in the match rule debugger.
                        // After a multi-item menu is shown, OnClose clears the highlight and the
                        // items.
                        WebControl selectedControl = MatchRuleDebuggerService.SelectedControl as WebControl;
                        ContextMenu.Items.Clear();
                        int depth=0;
                        bool selected=true;

                        for(HtmlElement current=Element; current != null && depth < CONTEXT_MENU_MAX; depth++)
                        {
                            if( current.TagName == selectedControl.TagName)
                            {
                                ContextMenu.AddElement(current, selected, mode);
                            }
                        
                            selected=false;
                            current = current.Parent;
                        }

                        if( ContextMenu.Items.Count == 1)
                        {
                            ContextMenu.Items[0].PerformClick();
                        }
                        else
                        {
                            // Show the context menu which has more elements.
                            InterrogationUIService.ShowContextMenu(ContextMenu);
                            ContextMenu.OnClose();
                        }
                    }
                    else
                    {
                        // Any other mode falls back to the base interrogation behaviour.
                        base.OnMouseUp (mode);
                    }
                }
                finally
                {
                    if( Element.Browser != null && !Element.IsDisposed)
                    {
                        Element.Browser.AllowNavigation=true;
                        // Invalidates the browser's server window, including its non-client frame,
                        // and repaints it immediately.
                        User.RedrawWindow(Element.Browser.InternetExplorerServer.Handle, IntPtr.Zero, IntPtr.Zero, User.RDW_FRAME|User.RDW_INVALIDATE|User.RDW_UPDATENOW);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same readiness gate as mouse-up: enter events are dropped while the document is
        /// still loading.
        /// </summary>
        public override void OnMouseEnter(string mode)
        {
            // If the element is still loading, the document could be 
            // blowing up all over the place.
            if (Element.Document.ReadyState >= RaltaRix.Adapters.Web.WebBase.Targets.ReadyState.Interactive)
            {
                base.OnMouseEnter (mode);
            }
        }

        /// <summary>
        /// Leave events are likewise dropped until the document is at least Interactive.
        /// </summary>
        public override void OnMouseLeave(string mode)
        {
            // If the element is still loading, the document could be 
            // blowing up all over the place.
            if (Element.Document.ReadyState >= RaltaRix.Adapters.Web.WebBase.Targets.ReadyState.Interactive)
            {
                base.OnMouseLeave(mode);
            }
        }

        /// <summary>
        /// Highlighting is delegated to the element. HighlightElement and UnHighlightElement route
        /// through these overrides, so a subclass overriding them changes both paths.
        /// </summary>
        public override void Highlight()
        {
            Element.Highlight();
        }

        public override void UnHighlight()
        {
            Element.UnHighlight();
        }

        public void HighlightElement()
        {
            Highlight();
        }

        public void UnHighlightElement()
        {
            UnHighlight();
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// mContextMenu stays null until ContextMenu is first read; mElement is set by Initialize.
        /// </summary>
        private HtmlElementContextMenu mContextMenu;
        private HtmlElement mElement;
        #endregion
    }

    #pragma warning restore 1591
}
