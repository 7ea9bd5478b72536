/*
 * Design-surface housekeeping for the automation canvas. It expands or collapses blocks, detects
 * execution cycles and applies theme and designer options. It reacts to designer events, routes
 * drag-drop and context menus, and swaps blocks in place. It also rewrites legacy test blocks as
 * jump blocks and builds an error-handling flow. Changes to blocks go through the component change
 * service or a designer transaction, and links are rebound to new ports before the old block is
 * removed. Calls that may arrive off the UI thread, such as restyling and drag-drop, re-invoke
 * themselves on the control's thread first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Northwoods.Go;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Services;


using RaltaRix.Diagnostics;
using Torrovio.Shared;
using Torrovio.RaltaRix.Design;
using System.Windows.Forms.Design.Behavior;
using RaltaRix.DynamicMembers;

using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design.Models;
using System.Windows.Threading;
using RaltaRix.Automation.Design.Services;
using MouseButtons = System.Windows.Forms.MouseButtons;
using Point = System.Drawing.Point;
using Control = System.Windows.Forms.Control;
using DragEventArgs = System.Windows.Forms.DragEventArgs;

namespace RaltaRix.Automation.Design
{
    public partial class AutomationDesignerControl : GoView, IAutomationView, IAutomationDesigner, IConnectionService, IToolboxComponentCreator, IAutomationToolboxBridge
    {
        #region Protected Methods
        /// <summary>
        /// Walks a block or a subgraph, recursing into each child. It only toggles custom blocks
        /// whose state differs: expand == Collapsed means the block is currently in the opposite
        /// state. Blocks already in the requested state raise no change notifications.
        /// </summary>
        private void ExpandBlocks(object o, bool expand)
        {
            if (o is CustomConnectionBlock)
            {
                CustomConnectionBlock block = (CustomConnectionBlock)o;

                // Example: a collapsed block (Collapsed = true) with expand = true passes this
                // test; an already expanded one (Collapsed = false) does not.
                if (expand == block.Collapsed)
                {
                    if (mCompChangeService != null)
                    {
                        // The block and its host are both announced as changing before the toggle,
                        // and as changed after it, so the design-time change service sees one
                        // bracketed edit covering both objects.
                        mCompChangeService.OnComponentChanging(block, null);
                        mCompChangeService.OnComponentChanging(block.ConnectableHost, null);
                    }

                    // Link change events are sent before the shape changes, because collapsing or
                    // expanding alters which ports the links attach to.
                    ConnectionBlock.SendLinkChangedEvents(block, mCompChangeService);

                    if (expand)
                    {
                        ((CustomConnectionBlock)o).Expand();
                    }
                    else
                    {
                        ((CustomConnectionBlock)o).Collapse();
                    }
                    if (mCompChangeService != null)
                    {
                        mCompChangeService.OnComponentChanged(block, null, null, null);
                        mCompChangeService.OnComponentChanged(block.ConnectableHost, null, null, null);
                    }
                }
            }
            else if (o is GoSubGraph)
            {
                foreach (GoObject go in (GoSubGraph)o)
                {
                    ExpandBlocks(go, expand);
                }
            }
        }

        /// <summary>
        /// Depth-first search backwards along execution links only, keyed by each object's
        /// ParentNode. It returns true when a node already on the current path is reached again.
        /// For example, A fed by B and B fed by A returns true on the second visit of A.
        /// </summary>
        private bool IsCircularLink(GoObject goObject, ArrayList blockList)
        {
            IGoNode node = goObject.ParentNode as IGoNode;

            if (blockList.Contains(goObject.ParentNode))
            {
                return true;
            }
            else
            {

                // The node is recorded even when it is not an IGoNode, so a repeated non-node
                // parent still counts as a revisit.
                blockList.Add(goObject.ParentNode);

                if (node != null)
                {
                    foreach (IGoLink link in node.SourceLinks)
                    {
                        AutomationLink sourceLink = (AutomationLink)link;
                        if (sourceLink.ExecutionLink)
                        {
                            // Each branch gets its own copy of the visited list, so two sibling
                            // paths that merge into the same upstream node are not mistaken for a
                            // cycle; only a repeat on a single path counts.
                            ArrayList tempBlockList = new ArrayList(blockList);
                            if (IsCircularLink((GoObject)sourceLink.FromNode, tempBlockList))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        private void DesignerShell_StateChange(object sender, StateChangeEventArg e)
        {
        }

        private void ShellStateUpdate()
        {

        }

        #region Style Updating
        /// <summary>
        /// Reapplies the theme to the whole view. The background depends on read-only mode, then
        /// the scroll bars are restyled, then each GoNode the document enumerates is restyled.
        /// </summary>
        private void UpdateStyle(bool invalidate)
        {
            if (InvokeRequired)
            {
                // Re-enters on the control's UI thread with the same argument, because the back
                // color and node styles must be changed there.
                Invoke((System.Windows.Forms.MethodInvoker)delegate { UpdateStyle(invalidate); });
                return;
            }

            if (mIsReadOnly)
            {
                BackColor = mAutomationThemeService.AutomationReadOnlyBackgroundColor;
            }
            else
            {
                BackColor = mAutomationThemeService.AutomationBackgroundColor;
            }
            UpdateScrollBarStyle();

            foreach (GoObject go in Document)
            {
                GoNode node = (go as GoNode);
                if (node != null)
                {
                    UpdateStyles(node);
                }
            }

            if (invalidate)
            {
                Invalidate();  // make sure this happens after all adjustments
            }
        }

        /// <summary>
        /// The scroll bars are WPF elements, so their styles are updated through the vertical bar's
        /// dispatcher. The horizontal bar is updated in the same call on that dispatcher. If the
        /// vertical bar or its dispatcher is null, neither bar is touched.
        /// </summary>
        private void UpdateScrollBarStyle()
        {
            mNewVScrollBar?.Dispatcher?.Invoke(() => {
                mNewVScrollBar.UpdateDefaultStyle();
                mNewHScrollBar.UpdateDefaultStyle();
            });
        }
        #endregion

        #region Event Handlers
        private void DesignerHost_Activated(object sender, EventArgs e)
        {
            // When the bridge returns true for this automator's id, pending errors are cleared
            // without being displayed; otherwise ShowComponentErrors reports them and then clears
            // them.
            if (mAutomationUIBridge.EnableShowComponentErrors(mAutomator.Id))
            {
                ((IDesignComponentErrorProvider)mAutomator).ClearComponentErrors();
            }
            else
            {
                ShowComponentErrors();
            }
        }

        private void DesignerShell_DesignerClosing(object sender, DesignerEventArgs e)
        {
        }

        /// <summary>
        /// Destroys the container's components except hidden type proxies, connectable hosts,
        /// controls and the automator itself.
        /// </summary>
        private void ClearTrayComponents()
        {
            // The components are copied into an array first, because destroying a component
            // changes the container's collection and enumerating it directly would then fail.
            IComponent[] components = new IComponent[mAutomator.Container.Components.Count];
            mAutomator.Container.Components.CopyTo(components, 0);

            foreach (IComponent comp in components)
            {
                if (!(comp is HiddenTypeProxy || comp is IConnectableHost || comp == mAutomator || comp is Control))
                {
                    DesignerHostHelper.DestroyComponent(mDesignerHost, comp);
                }
            }
        }

        /// <summary>
        /// Resyncs every document block that depends on the given component. Arguments that are not
        /// an IComponent are ignored. Each block is resynced at most once, because every match ends
        /// with continue.
        /// </summary>
        private void ResyncComponent(object resyncComponent)
        {
            IComponent comp = resyncComponent as IComponent;
            if (comp != null)
            {
                ComponentIdentity compId = ExtendedProperty.GetUniqueId(comp);
                foreach (GoObject go in mDocument)
                {
                    if (go is IConnectionBlock)
                    {
                        IConnectionBlock block = (IConnectionBlock)go;
                        // The first and most direct case: the block's host instance carries the
                        // same unique id as the component.
                        if (block.ConnectableHost.InstanceUniqueId == compId)
                        {
                            block.Resync();
                            continue;
                        }
                        HiddenTypeProxy hiddenTypeProxy = comp as HiddenTypeProxy;
                        // For a hidden type proxy, blocks whose host id shares the proxy's parent
                        // id are candidates. These are the automator's _EntryPointExecute block,
                        // and parameter-host blocks whose indexed instance is the proxy's parent.
                        if (hiddenTypeProxy != null)
                        {
                            // Resync the method of interminate component if its component id found in document,
                            if (compId?.ParentId != null && block.ConnectableHost.MemberInfo != null && block.ConnectableHost.InstanceUniqueId != null && block.ConnectableHost.InstanceUniqueId.ParentId == compId.ParentId)
                            {
                                // root level property
                                if (block.ConnectableHost.InstanceType == typeof(Automator) && block.ConnectableHost.MemberInfo.Name == "_EntryPointExecute")
                                {
                                    block.Resync();
                                    continue;
                                }
                                else if (typeof(IParamHost).IsAssignableFrom(block.ConnectableHost.InstanceType))
                                {
                                    IComponent paramHost = mCompIndexService.GetInstance(block.ConnectableHost.InstanceUniqueId);
                                    if (hiddenTypeProxy.Parent == paramHost)
                                    {
                                        block.Resync();
                                        continue;
                                    }
                                }
                            }
                        }

                        // Otherwise, for a design component, the block is resynced when the design
                        // component owning the block's base instance has the same unique id, so
                        // blocks on nested instances follow their owner.
                        if (comp is IDesignComponent)
                        {
                            if (ConnectableHost.GetBaseInstance(block.ConnectableHost, null) != null)
                            {
                                IDesignComponent owner = HierarchyHelper.GetDesignComponentForInstance(ConnectableHost.GetBaseInstance(block.ConnectableHost, null));
                                if (owner != null && owner.UniqueId == compId)
                                {
                                    block.Resync();
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion Event Handlers

        /// <summary>
        /// Tracks the link in mHighlightedLinks so ResetLinksHighlightedOnDragOver can undo the
        /// temporary color and highlight later.
        /// </summary>
        private void HighlightLinkOnDragOver(AutomationLink automationLink)
        {
            mHighlightedLinks.Add(automationLink);
            automationLink.SetTempLinkColor(ColorTranslator.FromHtml("#27813E"));
            automationLink.Highlight = true;
        }

        private void ResetLinksHighlightedOnDragOver()
        {
            // Reapplying the line style replaces the temporary drag-over color. The list is then
            // emptied so that later resets do not touch these links again.
            mHighlightedLinks.ForEach(link => {
                link.SetLineStyle();
                link.Highlight = false;
            });
            mHighlightedLinks.Clear();
        }

        /// <summary>
        /// Chooses and shows a context menu at the given view point. The point is stored in
        /// mMenuPopupPoint before any menu is built, and the menu is then shown at that point.
        /// </summary>
        private void ShowContextMenuStrip(GoObject goObject, Point viewPoint)
        {
            // A read-only split-screen preview gets no menu at all.
            if (this.mIsSplitScreenPreview && this.mIsReadOnly) {
                this.ContextMenuStrip = null;
                return;
            }

            mMenuPopupPoint = viewPoint;

            ContextMenuStrip = null;

            // Check if we have right-clicked on the canvas
            if (goObject == null || goObject is GoGrid)
            {
                // A click on empty canvas or on the grid uses the view-level provider's menu.
                // Common items are added only on the object path.
                ContextMenuStrip = mContextMenuProvider.GetMenu();
            }
            else
            {
                GoObject rightClickObj = goObject;

                // This loop will stop when rightClickObj becomes null or when rightClickObj is not null but its ContextMenuStrip isn't null and it has atleast 1 item in it.
                while (rightClickObj != null)
                {
                    // The first object on the walk whose provider returns a non-empty menu wins.
                    // Providers returning null or an empty menu are skipped.
                    IContextMenuProvider menuProvider = rightClickObj as IContextMenuProvider;

                    if (menuProvider != null)
                    {
                        GoContextMenuStrip menu = menuProvider.GetMenu(this);
                        if (menu != null && menu.Items.Count > 0)
                        {
                            ContextMenuStrip = menu;
                            break;
                        }
                    }

                    // A top-level object without a parent continues the walk with another
                    // connection block that lies wholly inside its bounds. When no such block
                    // exists, the walk ends with null.
                    if (rightClickObj.IsTopLevel && rightClickObj.Parent == null)
                    {
                        rightClickObj = rightClickObj.Document.PickObjectsInRectangle(rightClickObj.Bounds, GoPickInRectangleStyle.Enclosed, null, 1).FirstOrDefault(g => g is IConnectionBlock && g != rightClickObj); //We pass the nbOfPickedObject value as 1. At max, we'll take a context menu from 1 connecton block only.
                    }
                    else
                    {
                        rightClickObj = rightClickObj.Parent;
                    }
                }

                if (ContextMenuStrip == null)
                {
                    // Falls back to an empty strip so that the common items below still produce a
                    // menu.
                    ContextMenuStrip = new GoContextMenuStrip(this);
                }

                mContextMenuProvider.AddCommonMenuItems(ContextMenuStrip as GoContextMenuStrip);

                //Hide toolStripSeprator if no menu items are visible before it.
                if (ContextMenuStrip.Items.Count > 1 && !ContextMenuStrip.Items[0].Available && ContextMenuStrip.Items[1] is ToolStripSeparator)
                {
                    ContextMenuStrip.Items[1].Available = false;
                }
            }

            ContextMenuStrip?.Show(this, mMenuPopupPoint);
        }

        /// <summary>
        /// Depth-first, pre-order collection: each child is added before its own descendants. Exit
        /// points take their children from GetExitPointChildBlocks; other blocks take the document
        /// blocks of each child host.
        /// </summary>
        private void RecursiveAddChildBlocks(List<IConnectionBlock> container, IConnectionBlock parent)
        {
            var childBlocks = parent is ExitPointBlock exitPointBlock
                ? GetExitPointChildBlocks(exitPointBlock)
                : parent.ConnectableHost.GetChildHosts().SelectMany(childHost=> mDocument.GetBlocksForConnectableHostId(childHost.UniqueId)).ToArray();

            // GetExitPointChildBlocks returns null when the entry point has no output parameters,
            // and that case simply adds nothing.
            if (childBlocks != null)
            {
                foreach (var childBlock in childBlocks)
                {
                    container.Add(childBlock);
                    this.RecursiveAddChildBlocks(container, childBlock);
                }
            }
        }

        /// <summary>
        /// Selects the blocks of the exit point's entry point that stand for one of its output
        /// parameters. A block matches when its parent member name or its member name equals a
        /// parameter's Name or AliasName.
        /// </summary>
        private IConnectionBlock[] GetExitPointChildBlocks(ExitPointBlock exitPointBlock)
        {
            DynamicParameterInfo[] outputParams = exitPointBlock.EntryPoint.GetOutputParameters();
            IConnectionBlock[] exitPointchildBlocks = null;

            if (outputParams != null && outputParams.Length > 0)
            {
                IConnectionBlock[] blocks = AutomationDocument.GetBlocksForConnectableId(((ConnectableHost)exitPointBlock.EntryPoint).UniqueId);
                exitPointchildBlocks = blocks.Where(block =>
                {
                    // Blocks without a host or member info cannot be matched by name and are
                    // dropped.
                    if (block?.ConnectableHost?.MemberInfo == null)
                    {
                        return false;
                    }

                    string parentMemberName = block.ConnectableHost.ParentMemberName;
                    string memberName = block.ConnectableHost.MemberInfo.Name;
                    bool hasParentMemberName = !String.IsNullOrWhiteSpace(parentMemberName);
                    bool hasMemberName = !String.IsNullOrWhiteSpace(memberName);

                    // Because && binds tighter than ||, each name is only compared when it is
                    // non-blank. Example: a parameter with Name "result" and AliasName "res"
                    // matches a block whose member name is "res" even if its parent member name is
                    // empty.
                    return outputParams.Any(p => hasParentMemberName && (p.Name == parentMemberName || p.AliasName == parentMemberName) || hasMemberName && (p.Name == memberName || p.AliasName == memberName));
                }).ToArray();
            }

            return exitPointchildBlocks;
        }

        /// <summary>
        /// Handles a drop on the canvas. The screen point is converted to document coordinates and
        /// the object under it is picked. The drop then goes to a block first, to a link second and
        /// to the view otherwise.
        /// </summary>
        private void InternalDoDragDrop(DragEventArgs e)
        {
            if (InvokeRequired)
            {
                // Marshals to the UI thread with the same event args before any picking happens.
                Invoke(new DragDropDelegate(InternalDoDragDrop), e);
                return;
            }

            try
            {
                PointF dropPt = ConvertScreenToDoc(e.X, e.Y);

                GoObject obj = PickObject(true, true, dropPt, false);

                if (obj?.ParentNode is ConnectionBlock connectionBlock)
                {
                    this.DropOnBlock(e, dropPt, connectionBlock);
                }
                else if (obj?.ParentNode is AutomationLink automationLink)
                {
                    this.DropOnLink(e, dropPt, automationLink);
                }
                else
                {
                    this.DropOnView(e, dropPt);
                }
            }
            catch (Exception ex)
            {
                // The canceled checkout exception is a shared instance, compared by reference. A
                // checkout the user declined is therefore silent, while every other failure is
                // logged and shown to the user.
                if (ex != CheckoutException.Canceled)
                {
                    Diagnostic.PublishException(ex);
                    String errorMsg = "Encountered problem adding object to automation:\r\n\r\n" + ex.Message + "\r\n\r\nSee diagnostic log for full exception information.";
                    mMessageService.ShowError(errorMsg);
                }
            }
        }

        /// <summary>
        /// Swaps a block for one built from new member infos at the same location, keeping its
        /// custom title. Links are rebound, then the old block is deleted and the new one selected.
        /// All of this runs inside one designer transaction.
        /// </summary>
        private void ReplaceConnectionBlock(ConnectionBlock existingBlock, MemberInfo[] memberInfos, string subProperty, bool isControlBlock)
        {
            Type designType = existingBlock?.ConnectableHost?.InstanceType;

            if (designType == null)
            {
                Diagnostic.TraceWarning(TraceCategory.AUTOMATION, "Failed to get instance type of the selected block.");
                return;
            }

            
            // The transaction groups the add, relink and delete so the designer treats the
            // replacement as a single change.
            DesignerTransaction transaction = mDesignerHost.CreateTransaction("Replace selected Method");

            try
            {
                object instance = null;
                ComponentIdentity instanceUniqueId = ComponentIdentity.Empty;

                // Control blocks keep the existing instance id and resolve the live instance from
                // the component index. Other blocks only get an instance when their type is a
                // service type, taken from the automator's service container; otherwise the
                // instance stays null and the id stays empty.
                if (isControlBlock)
                {
                    instanceUniqueId = existingBlock.ConnectableHost.InstanceUniqueId;
                    instance = mCompIndexService.GetInstance(instanceUniqueId);
                }
                else
                {
                    if (ServiceTypeHelper.IsServiceType(designType, out Type serviceType))
                    {
                        instance = mAutomator.ServiceContainer.GetService(serviceType);
                    }
                }

                GoObject newGo = AddComponentToDocument(instance, instanceUniqueId, designType, memberInfos, subProperty, Point.Truncate(existingBlock.Location), isControlBlock, isControlBlock, existingBlock.ConnectableHost.CustomTitle, true);
                ConnectionBlock newBlock = newGo?.DraggingObject as ConnectionBlock;

                if (newBlock == null)
                {
                    Diagnostic.TraceWarning(TraceCategory.AUTOMATION, "Failed to replace the selected block with new connection block.");
                    return;
                }

                // Links are moved before the old block is deleted, so they already point at the
                // new block when the old one goes.
                this.ReplaceLinks(newBlock, existingBlock);

                if (isControlBlock)
                {
                    // Only control blocks carry over type casts that were applied to their
                    // editable fittings.
                    this.RetainModifiedType(newBlock, existingBlock);
                }

                // Deletion goes through the selection so the standard delete path runs; the
                // selection is then set to the new block.
                Selection.Clear();
                Selection.Add(existingBlock);
                DeleteSelection(Selection);

                Selection.Clear();
                Selection.Add(newBlock);
            }
            catch
            {
                transaction.Cancel();
                throw;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Commit();
                    transaction = null;
                }
            }
        }

        /// <summary>
        /// Rebinds each link attached to the old block onto the matching port of the new block, and
        /// removes the link when no match exists. Note that fromPort holds the link's target-side
        /// port and toPort its source-side port.
        /// </summary>
        private void ReplaceLinks(ConnectionBlock newBlock, ConnectionBlock existingBlock)
        {
            foreach (IGoLink link in existingBlock.Links)
            {
                AutomationLink automationLink = (AutomationLink)link;

                var fromPort = automationLink.ToConnectionPort;
                var toPort = automationLink.FromConnectionPort;

                //Match execution in/ data in port and change to link to new port
                if (fromPort != null && fromPort.ConnectionBlock == existingBlock)
                {
                    // Target side: execution links go to the new default execution-in port, and
                    // data links go to the input data port with the same member name.
                    var port = fromPort.PortStyle == ConnectionPortStyle.Execution
                        ? newBlock.DefaultExecutionInPort
                        : newBlock.GetDataPort(fromPort.MemberName, true);

                    if (port != null)
                    {
                        automationLink.ToPort = (IGoPort)port;
                    }
                    else
                    {
                        automationLink.Remove();
                    }
                }

                //Match execution out / decision / data out port and change link to new port
                if (toPort != null && toPort.ConnectionBlock == existingBlock)
                {
                    IConnectionPort port;
                    DecisionEventPort decisionBlock = toPort as DecisionEventPort;

                    // Source side: decision ports match on both member name and decision value, so
                    // each branch of a decision keeps its outgoing link.
                    if (decisionBlock != null)
                    {
                        port = newBlock.GetDecisionPort(decisionBlock.MemberName, decisionBlock.DecisionValue);
                    }
                    else
                    {
                        port = fromPort.PortStyle == ConnectionPortStyle.Execution
                            ? newBlock.DefaultExecutionOutPort
                            : newBlock.GetDataPort(toPort.MemberName, false);

                    }

                    if (port != null)
                    {
                        automationLink.FromPort = (IGoPort)port;
                    }
                    else
                    {
                        automationLink.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Matches editable fittings by display name. Where the old fitting's evaluation type
        /// differs from the new one's, the same cast is applied on the new host under the old
        /// fitting's default member name. The fitting's editor and display are then refreshed.
        /// </summary>
        private void RetainModifiedType(ConnectionBlock newBlock, ConnectionBlock existingBlock)
        {
            foreach (EditableFittingBlock existingFittingBlock in existingBlock.BodyFittings.OfType<EditableFittingBlock>())
            {
                foreach (EditableFittingBlock newFittingBlock in newBlock.BodyFittings.OfType<EditableFittingBlock>())
                {
                    if (newFittingBlock.DisplayName.Equals(existingFittingBlock.DisplayName))
                    {
                        if (existingFittingBlock.EvaluationDataType != newFittingBlock.EvaluationDataType)
                        {
                            newFittingBlock.ConnectableHost.ApplyTypeCast(existingFittingBlock.DefaultMemberInfo.Name, existingFittingBlock.EvaluationDataType);
                            newFittingBlock.RefreshTypeEditor();
                            newFittingBlock.RefreshFitting();
                            // Stops searching new fittings once a cast is applied. A name match
                            // whose types already agree keeps scanning the remaining fittings.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the designer options model into the view's arrange, grid and snap settings, and
        /// resyncs the blocks when asked.
        /// </summary>
        private void ApplyDesignerOptions(bool updateBlocks)
        {
            var designerOptionsService = this.mAutomator.Site.GetService<IAutomationDesignerOptionsService>(true);
            mAutomationDesignerOptionsModel = designerOptionsService.GetModel();

            ArrangeHorizontalMargin = mAutomationDesignerOptionsModel.ArrangeHorizontalMargin;
            ArrangeVerticalMargin = mAutomationDesignerOptionsModel.ArrangeVerticalMargin;
            // Snap to grid maps to jump snapping; when the option is off, snapping is disabled.
            GridSnapDrag = mAutomationDesignerOptionsModel.SnapToGrid ? GoViewSnapStyle.Jump : GoViewSnapStyle.None;
            GridStyle = (GoViewGridStyle)mAutomationDesignerOptionsModel.GridStyle;
            ArrangeOption = mAutomationDesignerOptionsModel.ArrangeDefaultOption;
            ArrangeEntryExitBlocks = mAutomationDesignerOptionsModel.ArrangeEntryExitBlocks;
            EntryPointPosition = mAutomationDesignerOptionsModel.ArrangeEntryBlockPosition;
            ExitLabelPosition = mAutomationDesignerOptionsModel.ArrangeExitLabelPosition;
            FitToView = mAutomationDesignerOptionsModel.ArrangeWithFitToView;

            // A zero or negative dimension falls back to 20 by 20. For example, a size of (0, 15)
            // gives cells of 20 by 20, not 0 by 15.
            if (mAutomationDesignerOptionsModel.GridSize.Width <= 0 || mAutomationDesignerOptionsModel.GridSize.Height <= 0)
            {
                Diagnostic.TraceWarning(TraceCategory.AUTOMATION, "The minimum grid size allowed is (1, 1).");
                GridCellSize = new System.Drawing.SizeF(20, 20);
            }
            else
            {
                GridCellSize = new System.Drawing.SizeF(mAutomationDesignerOptionsModel.GridSize.Width, mAutomationDesignerOptionsModel.GridSize.Height);
            }

            if (updateBlocks)
            {
                Resync();
            }
        }

        /// <summary>
        /// Shows the automator's component errors under its full name and then clears them from the
        /// provider. Errors of type "Placeholder" are never shown.
        /// </summary>
        private void ShowComponentErrors()
        {
            IDesignComponentErrorProvider errorProvider = (IDesignComponentErrorProvider)mAutomator;

            IEnumerable<ComponentError> componentErrors = errorProvider.GetComponentErrors();
            componentErrors = componentErrors.Where(e => e.ErrorType != "Placeholder");
           
            // If only placeholder errors exist, or none at all, nothing is shown and nothing is
            // cleared. The lazy filter is evaluated once here and again by ToArray.
            if (!componentErrors.Any())
            {
                return;
            }

            mAutomationUIBridge.ShowComponentErrors(this.Automator.FullName, componentErrors.ToArray());
            errorProvider.ClearComponentErrors();
        }

        /// <summary>
        /// Turns a legacy test block into a jump to the given label, placed at the test block's
        /// rounded location. For example, (10.6, 20.4) becomes (11, 20). The incoming links are
        /// then moved over and the test block is deleted.
        /// </summary>
        private void ReplaceLegacyTestBlocks(IConnectionBlock testBlock, IConnectionBlock labelBlock)
        {
            if (labelBlock == null)
            {
                return;
            }

            JumpBlock jumpBlock = AddJump(labelBlock.ConnectableUniqueId, new Point((int)Math.Round(((ConnectionBlock)testBlock).Location.X), (int)Math.Round(((ConnectionBlock)testBlock).Location.Y))) as JumpBlock;

            if (jumpBlock == null)
            {
                return;
            }

            // The jump block's first body fitting is its parameter. A jump to a label named
            // "Error" receives the test block's non-empty message; any other label receives true.
            EditableFittingBlock parameterFittingBlock = (EditableFittingBlock)jumpBlock.BodyFittings[0];

            if (labelBlock.FullName == "Error")
            {
                IConnectableHostMessageProvider messageProvider = testBlock.ConnectableHost as IConnectableHostMessageProvider;
                if (messageProvider != null)
                {
                    string msg = messageProvider.Message;
                    if (!string.IsNullOrEmpty(msg))
                    {
                        parameterFittingBlock?.PropInfo.SetValue(jumpBlock.ConnectableHost, msg, null);
                    }
                }
            }
            else
            {
                parameterFittingBlock?.PropInfo.SetValue(jumpBlock.ConnectableHost, true, null);
            }

            ReplaceLegacyTestLinks(testBlock, jumpBlock);
            DeleteBlock(testBlock.PartID);
        }

        /// <summary>
        /// For each incoming link, the last port of the jump block with the same style (execution
        /// or data) becomes the target. A new link is created there and the old one is removed. If
        /// no port of that style exists, the port chosen for the previous link is reused.
        /// </summary>
        private void ReplaceLegacyTestLinks(IConnectionBlock testBlock, IConnectionBlock jumpBlock)
        {
            IGoPort toLinkPort = null;
            foreach (AutomationLink incomingLink in testBlock.IncomingLinks)
            {
                foreach (IGoPort port in ((GoNode)(jumpBlock)).Ports)
                {
                    if (incomingLink.IsExecutionLink)
                    {
                        if (port is ConnectionPort && ((ConnectionPort)port).PortStyle == ConnectionPortStyle.Execution)
                        {
                            toLinkPort = port;
                        }
                    }
                    else
                    {
                        if (port is ConnectionPort && ((ConnectionPort)port).PortStyle == ConnectionPortStyle.Data)
                        {
                            toLinkPort = port;
                        }
                    }
                }
                CreateLink(incomingLink.FromPort, toLinkPort);
                incomingLink.Remove();
            }
        }

        /// <summary>
        /// Creates a label-exitpoint-jump block sequence that makes an Error flow, which is placed next to (down and to the
        /// right) an Error Label block and an exit point.
        /// </summary>
        private IConnectionBlock CreateErrorFlow(IConnectionBlock exitPointBlock, IConnectionBlock exitLabel)
        {
            // Look for the lowest existing block, then find its position + ArrangeVerticalMargin
            float newVerticalPos = (from b in GetBlocks() select b.Bottom).Max() + ArrangeVerticalMargin;

            // Generate a unique name
            LabelBlock errorLabelBlock;
            // The first error label is named "Error". Later ones get a container-unique name
            // derived from "Error" through the naming service.
            bool blockExists = GetBlocks().OfType<LabelBlock>().Any(block => block.FullName == "Error");
            string name = blockExists ? mNamingService?.CreateName(mAutomator.Site.Container, "Error") : "Error";
            // The label sits at the left margin, one vertical margin below the lowest existing
            // block. For example, a lowest bottom of 400 with a margin of 30 puts it at y = 430.
            Point labelBlockLocation = Point.Truncate(ConvertViewToDoc(new Point((int)ArrangeHorizontalMargin, (int)newVerticalPos)));
            errorLabelBlock = AddLabelHost(labelBlockLocation, name) as LabelBlock;

            if (errorLabelBlock == null)
            {
                return null;
            }

            // Add a errMessage property to the label
            errorLabelBlock.AddParam("errMessage", typeof(string));

            // Create the exit point
            MemberInfo eventHandle = ((ConnectableHost)((ExitPointBlock)exitPointBlock).EntryPoint).DynamicMembers.GetPropertyByAlias("errMessage");
            // The exit point is placed to the right of the label, separated by the horizontal
            // margin, and the jump block is placed to the right of the exit point in the same way.
            // All three share one row.
            Point exitPointBlockLocation = Point.Truncate(new PointF(labelBlockLocation.X + (int)errorLabelBlock.Width + (int)ArrangeHorizontalMargin, labelBlockLocation.Y));
            IConnectionBlock newExitPointBlock = AddComponentToDocument(exitPointBlock, exitPointBlock.ConnectableHost.InstanceUniqueId, exitPointBlock.ConnectableHost.InstanceType, new[] { eventHandle }, null, exitPointBlockLocation, true, true) as IConnectionBlock;

            // Add the jump block
            JumpBlock jumpBlock = AddJump(exitLabel?.ConnectableUniqueId, new System.Drawing.Point(exitPointBlockLocation.X + (int)newExitPointBlock.Width + (int)ArrangeHorizontalMargin, exitPointBlockLocation.Y)) as JumpBlock;

            // The jump's parameter is set to false. This differs from the value true written for
            // jumps that replace non-error legacy test blocks.
            EditableFittingBlock parameterFittingBlock = (EditableFittingBlock)jumpBlock?.BodyFittings[0];
            if (parameterFittingBlock != null)
            {
                parameterFittingBlock.PropInfo.SetValue(jumpBlock.ConnectableHost, false, null);
            }

            // Hook it all up
            CreateErrorLinks(errorLabelBlock, newExitPointBlock, jumpBlock);

            // The label block is returned, not the exit point or jump block; null is returned only
            // when the label could not be created.
            return errorLabelBlock;
        }
        #endregion
    }
}
