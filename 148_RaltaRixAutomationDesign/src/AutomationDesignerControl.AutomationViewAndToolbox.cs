/*
 * Lets the automation diagram view add, remove and arrange blocks and links, and answer the
 * hosting view's edit queries for cut, copy, paste, delete, undo, redo, zoom and fit. It also
 * creates blocks from toolbox items and object explorer drops. Toolbox creation resolves the item
 * to a type, then gets an instance in one of four ways: a running service, none for static
 * members, new components, or an existing component. That instance goes to AddComponentToDocument,
 * and the new block is then snapped to the grid and moved off overlapping blocks. Object explorer
 * drops branch on the dragged type, and use a member selection dialog unless Alt is held. Link
 * removal and toolbox creation each run inside a designer transaction that is cancelled and
 * rethrown on failure and committed otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Northwoods.Go;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection.SystemMembers;
using RaltaRix.Utils;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Models;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// Represents the visual artitifact to edit/render an automation.
    /// </summary>
    public partial class AutomationDesignerControl : GoView, IAutomationView, IAutomationDesigner, IConnectionService, IToolboxComponentCreator, IAutomationToolboxBridge
    {
        public event EventHandler<ZoomScaleChangeEventArgs> ZoomScaleChanged;

        public event EventHandler DocScaleChanged;

        /// <summary>
        /// Sets or gets if the designer area should fit the view area
        /// </summary>
        public bool FitToView { get; set; }

        /// <summary>
        /// Removes one or more data link blocks from the <see cref="AutomationDocument"/> after the user confirms.
        /// </summary>
        /// <param name="links">Links to remove.</param>
        /// <param name="transactionDescription">Text to describe the <see cref="DesignerTransaction"/>.</param>
        public void RemoveDataLinks(IEnumerable<AutomationLink> links, string transactionDescription)
        {
            if (links == null)
            {
                return;
            }
            // Execution links are filtered out, so only data links are ever deleted. Where is
            // lazy, so the filter runs again for Any and for the foreach.
            links = links.Where(l => !l.IsExecutionLink);
            // When nothing is left after filtering, the method returns before the confirmation
            // prompt, so the user is not asked about an empty deletion.
            if (!links.Any())
            {
                return;
            }
            // The description is reused in the prompt and as the transaction name. For example,
            // "remove link" gives the prompt "Are you sure you want to remove link?".
            string confirmMessage = $"Are you sure you want to {transactionDescription}?";
            var confirm = false;
            confirm = mMessageService.ShowMessageConfirmation(confirmMessage);

            if (!confirm)
            {
                return;
            }

            // The deletions all happen inside one designer transaction opened under the same
            // description.
            DesignerTransaction transaction = mDesignerHost.CreateTransaction(transactionDescription);
            try
            {
                foreach(AutomationLink link in links)
                {
                    DeleteLink(link.PartID);
                }
            }
            catch
            {
                // Cancelling and then nulling the transaction stops the finally block from
                // committing it after a failure. The original exception is then rethrown to the
                // caller.
                transaction.Cancel();
                transaction = null;
                throw;
            }
            finally
            {
                // On a failure the transaction is already null here, so only a run where every
                // DeleteLink succeeded is committed.
                transaction?.Commit();
            }
        }

        /// <summary>
        /// When suppressChangeEvent is true, the document's change events are suspended for the
        /// whole arrange, so the many block moves do not each raise one. The Begin and End calls
        /// must stay paired on the same flag.
        /// </summary>
        public void ArrangeBlocks(bool suppressChangeEvent = false)
        {
            if (suppressChangeEvent)
            {
                AutomationDocument.BeginSuppressChangeEvents();
            }

            mAutomationDesignerArrangeProvider.ArrangeBlocks();
            
            if (suppressChangeEvent)
            {
                AutomationDocument.EndSuppressChangeEvents();
            }
        }

        public IAutomationLink GetLink(int partId)
        {
            // Because of the as cast, the result is null both when the id is unknown and when the
            // part is not a link.
            return mDocument.FindPartID(partId) as IAutomationLink;
        }

        /// <summary>
        /// Adds the parameter to the first EntryPointBlock found among the document's objects. It
        /// throws InvalidOperationException when the document is empty or contains no such block.
        /// </summary>
        public void AddInputParam(string paramName, Type paramType)
        {
            var objects = mDocument.Objects;
            // The empty check is a shortcut; with no objects the loop below would also leave
            // entryPointBlock null and reach the same exception.
            if (objects.Length == 0)
            {
                throw new InvalidOperationException("There is no defined entry point");
            }

            EntryPointBlock entryPointBlock = null;
            foreach (object obj in objects)
            {
                if (obj is EntryPointBlock)
                {
                    entryPointBlock = obj as EntryPointBlock;
                    break;
                }
            }

            if (entryPointBlock == null)
            {
                throw new InvalidOperationException("There is no defined entry point");
            }

            entryPointBlock.AddParam(paramName, paramType);
        }

        /// <summary>
        /// Adds the parameter to the first ExitPointBlock found among the document's objects. It
        /// throws InvalidOperationException when the document is empty or contains no such block.
        /// </summary>
        public void AddOutputParam(string paramName, Type paramType)
        {
            var objects = mDocument.Objects;
            if (objects.Length == 0)
            {
                throw new InvalidOperationException("There is no defined entry point");
            }

            ExitPointBlock exitPointBlock = null;
            foreach (object obj in objects)
            {
                if (obj is ExitPointBlock)
                {
                    exitPointBlock = obj as ExitPointBlock;
                    break;
                }
            }

            if (exitPointBlock == null)
            {
                throw new InvalidOperationException("There is no defined entry point");
            }

            exitPointBlock.AddParam(paramName, paramType);
        }

        void IAutomationView.ScaleAutomationDocument(float scaleFactor)
        {
            DocScale = scaleFactor;
            // The scroll bars are laid out again after the scale change, so their ranges match the
            // new zoom.
            LayoutScrollBars(false);
        }

        void IAutomationView.Delete()
        {
            // Deletes whatever is in the current GoView selection.
            DeleteSelection(Selection);
        }

        void IAutomationView.Cut()
        {
            Cut();
        }

        void IAutomationView.Copy()
        {
            Copy();
        }

        void IAutomationView.Paste()
        {
            // Pastes at the point where the last context menu was opened, not at the current mouse
            // position.
            Paste(LastContextMenuLocation);
        }
        
        void IAutomationView.Undo()
        {
            Undo();
        }

        void IAutomationView.Redo()
        {
            Redo();
        }

        /// <summary>
        /// Delete is considered in two cases: components are selected and none of them vetoes it
        /// through IContextMenuValidator, or the primary selection is something other than the
        /// automator and the view selection is non-empty. In either case CanDeleteObjects decides.
        /// For example, with only the automator primarily selected and no components, both
        /// conditions are false and it returns false.
        /// </summary>
        bool IAutomationView.CanDelete()
        {
            var primarySelection = mSelectionService?.PrimarySelection;
            var selComponents = GetSelectedComponents();
            // A null component collection makes the lifted comparison false, so result is false
            // rather than throwing.
            var result = selComponents?.Count > 0 == true;
            if (result)
            {
                if (selComponents.OfType<IContextMenuValidator>().Any(c => !c.CanDelete))
                {
                    return false;
                }
            }

            // The automator itself as primary selection does not count as a deletable selection.
            var objectRelatedToSelection = primarySelection != null && primarySelection != mAutomator;
            var shouldCheck = (objectRelatedToSelection && Selection.Count > 0) || result;

            return shouldCheck && CanDeleteObjects();
        }

        /// <summary>
        /// A single selected component that vetoes cutting blocks the cut. Otherwise cutting needs
        /// the same conditions as copying.
        /// </summary>
        bool IAutomationView.CanCut()
        {
            var components = GetSelectedComponents();
            if (components?.Count > 0)
            {
                if (components.OfType<IContextMenuValidator>().Any(c => !c.CanCut))
                {
                    return false; 
                }
            }
            return ((IAutomationView)this).CanCopy();
        }

        bool IAutomationView.CanCopy()
        {
            // The primary selection gets its own veto check, because it may not appear among the
            // selected components.
            if (mSelectionService?.PrimarySelection is IContextMenuValidator c && !c.CanCopy)
            {
                return false;
            }

            var selComponents = GetSelectedComponents();
            // An empty component selection cannot be copied, and any component that vetoes copying
            // blocks the copy. Only after both checks does CanModify decide.
            if (selComponents?.Count == 0 || selComponents.OfType<IContextMenuValidator>().Any(c => !c.CanCopy))
            {
                return false;
            }

            return CanModify();
        }

        bool IAutomationView.CanPaste()
        {
            return CanEditPaste();
        }

        bool IAutomationView.CanUndo()
        {
            // Undo and redo availability come straight from the undo engine service, not from the
            // GoView's own state.
            return mUndoEngineService.CanUndo;
        }

        bool IAutomationView.CanRedo()
        {
            return mUndoEngineService.CanRedo;
        }

        /// <summary>
        /// Fits the whole document into the visible area. The document is positioned at the
        /// top-left of its bounds, and the scale is the smaller of the width and height ratios,
        /// capped at 1. The view therefore shrinks to fit but never zooms in. For example, a
        /// 600x400 view and a 1200x400 document give min(0.5, 1.0) = 0.5.
        /// </summary>
        void IAutomationView.FitToView()
        {
            System.Drawing.Size viewSize = Size.Empty;
            var display = DisplayRectangle;
            viewSize = display.Size;

            // Adjust for size of the Scroll bars
            var verticalScrollWidth = mNewVScrollBar.ActualWidth;
            var horizontalScrollWidth = mNewHScrollBar.ActualHeight;
            // The scroll bar thickness is subtracted so the fitted content is not hidden under the
            // bars.
            viewSize.Height -= (int)horizontalScrollWidth;
            viewSize.Width -= (int)verticalScrollWidth;
            var docBnds = ComputeDocumentBounds();
            // Shadows are drawn offset from the blocks, so the bounds grow by the offset's
            // absolute size. A negative offset also shifts the origin left or up. For example, an
            // offset of (-5, 5) widens and heightens the bounds by 5 and moves X by -5.
            var shadowOffset = ShadowOffset;
            docBnds.Width += Math.Abs(shadowOffset.Width);
            docBnds.Height += Math.Abs(shadowOffset.Height);
            if (shadowOffset.Width < 0)
            {
                docBnds.X += shadowOffset.Width;
            }

            if (shadowOffset.Height < 0)
            {
                docBnds.Y += shadowOffset.Height;
            }

            DocPosition = new PointF(docBnds.X, docBnds.Y);
            float newScale = 1.0f;
            // An empty or zero-sized document keeps a scale of 1, which avoids dividing by zero.
            if (docBnds.Width > 0 && docBnds.Height > 0)
            {
                // The int view size divided by the float bounds gives a float ratio, so there is
                // no integer truncation.
                newScale = Math.Min(viewSize.Width / docBnds.Width,
                    viewSize.Height / docBnds.Height);
            }
            // The cap keeps small documents at their natural size instead of enlarging them.
            if (newScale > 1)
            {
                newScale = 1.0f;
            }
            DocScale = newScale;
        }

        float IAutomationView.GetDocScale()
        {
            return DocScale;
        }

        PointF IAutomationView.GetDocPosition()
        {
            return DocPosition;
        }

        void IAutomationView.UpdateDocScale(double scale)
        {
            DocScale = (float)scale;
        }

        void IAutomationView.UpdateDocPosition(PointF position)
        {
            DocPosition = position;
        }

        /// <summary>
        /// Applies the scale and position stored in the model through the interface setters above.
        /// A null model throws ArgumentNullException.
        /// </summary>
        void IAutomationView.UpdateModel(Models.AutomationPropertiesModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            ((IAutomationView)this).UpdateDocScale(model.DocScale);
            ((IAutomationView)this).UpdateDocPosition(model.DocPosition);
        }

        void IAutomationView.ExecuteShortcut(AutomationShortcut shortcut)
        {
            // Blocks created by shortcuts start at the arrange margins. AdjustPositionIfOverlap
            // then moves them if they cover an existing block.
            Point loc = new Point((int)ArrangeHorizontalMargin, (int)ArrangeVerticalMargin);
            GoObject outBlock;
            switch (shortcut)
            {
                case AutomationShortcut.CreateComment:
                    outBlock = AddComment(loc);
                    break;
                case AutomationShortcut.CreateEntryPoint:
                    // Only one entry point is allowed, so the shortcut does nothing when one
                    // already exists.
                    var entryPoint = GetEntryPoint();
                    if (entryPoint != null)
                    {
                        return;
                    }

                    outBlock = AddEntryPoint(loc);
                    break;
                case AutomationShortcut.CreateExitPoint:
                    // An exit point is only added once an entry point exists; otherwise the
                    // shortcut is ignored.
                    entryPoint = GetEntryPoint();
                    if (entryPoint == null)
                    {
                        return;
                    }

                    outBlock = AddExitPoint(loc, null);
                    break;
                case AutomationShortcut.CreateLabel:
                    // The label host is created with an empty name.
                    outBlock = AddLabelHost(loc, "");
                    break;
                case AutomationShortcut.ArrangeBlocks:
                    // Arranging creates no block, so it returns before the overlap adjustment that
                    // needs outBlock.
                    mAutomationDesignerArrangeProvider.ArrangeBlocks();
                    return;
                default:
                    // Any shortcut not listed above is rejected with InvalidEnumArgumentException.
                    throw new InvalidEnumArgumentException($"Shortcut '{shortcut}' not supported on view");
            }
            AdjustPositionIfOverlap(outBlock);
        }

        public IEnumerable<IConnectionBlock> GetBlocks()
        {
            // The sequence is lazy and reflects the document's contents at the moment it is
            // enumerated.
            return Document.OfType<IConnectionBlock>();
        }

        public IEnumerable<IConnectionBlock> GetBlocks(ComponentIdentity hostId)
        {
            return mDocument.GetBlocksForConnectableHostId(hostId);
        }

        public IEnumerable<IEvaluationFitting> GetEvaluationFittings()
        {
            // Unlike GetBlocks, the fittings of every evaluation block are gathered into a list
            // right away.
            var fittings = new List<IEvaluationFitting>();
            var evalBlocks = Document.OfType<IEvaluationBlock>();

            foreach (var block in evalBlocks)
            {
                fittings.AddRange(block.GetEvaluationFittings());
            }
            return fittings;
        }

        public void ClearAutomation()
        {
            // Returns silently when the automator's document is not an AutomationDocument.
            var doc = Automator.AutomationDocument as AutomationDocument;
            if (doc == null)
            {
                return;
            }

            // Every connection block is removed; objects that are not IConnectionBlock stay in the
            // document. The tray components are cleared afterwards.
            foreach (GoObject obj in doc.Objects)
            {
                if (obj is IConnectionBlock)
                {
                    doc.Remove(obj);
                }
            }

            ClearTrayComponents();
        }

        public void ClearAutomation(out IConnectionBlock entryPointBlock)
        {
            // The out value is set first so that it is null on every early return and when no
            // entry point is found.
            entryPointBlock = null;

            var doc = Automator.AutomationDocument as AutomationDocument;
            if (doc == null)
            {
                return;
            }

            // Removes the same blocks as ClearAutomation except entry point blocks, which are kept
            // and returned. If several exist, the last one seen is the one returned.
            foreach (GoObject obj in doc.Objects)
            {
                if (obj is EntryPointBlock)
                {
                    entryPointBlock = (EntryPointBlock)obj;
                }
                else if (obj is IConnectionBlock)
                {
                    doc.Remove(obj);
                }
            }

            ClearTrayComponents();
        }

        /// <summary>
        /// Turns an object explorer drop into a block at docPoint and returns it. The branch
        /// depends on what was dropped: labels become jumps, entry points are added directly with
        /// Alt or through member selection, hidden type proxies of a parameter host are bound to
        /// that parameter, and anything else uses the member dialog or, with Alt, the most recently
        /// used member. Returns null when the type cannot be resolved or the user cancels.
        /// </summary>
        public object CreateComponentFromObjectExplorer(ComponentIdentity instanceUniqueId, PointF docPoint)
        {
            var instanceType = mCompIndexService.GetType(instanceUniqueId);
            var instance = mCompIndexService.GetInstance(instanceUniqueId);
            GoObject newBlock;

            // Shows the member picker at the screen position of the drop point. The title is the
            // component's display name when the instance is an IComponent, and the index service's
            // name otherwise.
            MemberSelection ShowMemberSelectionDialog()
            {
                var instName = instance is IComponent c ? HierarchyHelper.GetDisplayName(c) : mCompIndexService.GetName(instanceUniqueId);
                var viewPoint = PointToScreen(ConvertDocToView(docPoint));
                return mAutomationUIBridge.PromptUserForMemberSelect(AutomationId, instName, instance, Array.Empty<MemberInfo>(), viewPoint.X, viewPoint.Y);
            }

            // Only in Jump snap mode is the new block moved to the snapped grid point. Coordinates
            // are clamped so neither goes below zero; for example, a snapped (-10, 30) becomes (0,
            // 30).
            void SnapToGrid()
            {
                if (newBlock != null && GridSnapDrag == GoViewSnapStyle.Jump)
                {
                    var node = SnapPoint(docPoint, newBlock);
                    if (node.X < 0.0) node.X = 0.0f;
                    if (node.Y < 0.0) node.Y = 0.0f;

                    newBlock.Position = node;
                }
            }
            
            if (instanceType == null)
            {
                Diagnostic.TraceWarning(TraceCategory.AUTOMATION, "Could not get type from Object Explorer drag and drop operation.");
                return null;
            }

            if (instanceType == typeof(LabelHost))
            {
                // A dropped label becomes a jump block that targets that label's identity.
                newBlock = AddJump(instanceUniqueId, Point.Truncate(docPoint));
                SnapToGrid();
                return newBlock;
            }

            if (instanceType == typeof(EntryPoint))
            {
                // This compares for Alt alone, so Alt held together with Shift or Ctrl falls
                // through to the dialog.
                if (ModifierKeys == Keys.Alt)
                {
                    //try adding entry point to default view
                    newBlock = AddComponentToDocument(Automator, AutomationId, Automator.GetType(), new MemberInfo[]{Automator.GetEntryPointMethodInfo()}, null, 
                        Point.Truncate(docPoint), true, true);
                    SnapToGrid();
                    return newBlock;
                }

                var memberSelection = ShowMemberSelectionDialog();
                // A cancelled dialog, or a selection with no members, returns null without adding
                // anything.
                if (memberSelection?.SelectedMembers == null)
                {
                    return null;
                }

                if (string.IsNullOrWhiteSpace(memberSelection.SubPropertyName))
                {
                    // Picking the ThisPropertyInfo member with no sub-property adds the
                    // automator's entry point method, the same block the Alt path creates.
                    if (memberSelection.SelectedMembers.Any(member => member is ThisPropertyInfo))
                    {
                        newBlock = AddComponentToDocument(Automator, AutomationId, Automator.GetType(), new MemberInfo[] { Automator.GetEntryPointMethodInfo() }, null,
                            Point.Truncate(docPoint), true, true);
                        SnapToGrid();
                        return newBlock;
                    }
                }

                // Otherwise a block is built for the chosen members of the dropped entry point
                // instance, including any sub-property path.
                newBlock =  AddComponentToDocument(instance, instanceUniqueId, instanceType, memberSelection.SelectedMembers.ToArray(), 
                    memberSelection.SubPropertyName, Point.Truncate(docPoint), true, true);
                
                SnapToGrid();
                return newBlock;
            }
            // A hidden type proxy is handled here only when its parent is both a ConnectableHost
            // and an IParamHost. Any other proxy falls through to the general path at the end.
            var typeProxy = instance as HiddenTypeProxy;
            if (typeProxy != null)
            {
                var host = typeProxy.Parent as ConnectableHost;
                if (host != null)
                {
                    var parametHost = typeProxy.Parent as IParamHost;
                    if (parametHost != null)
                    {
                        // The host property is looked up by the proxy's alias; if it is missing,
                        // an error is traced and nothing is created.
                        var prop = host.DynamicMembers.GetPropertyByAlias(typeProxy.AliasName);
                        if (prop == null)
                        {
                            Diagnostic.TraceError(TraceCategory.AUTOMATION, "PropertyInfo not found for typeProxy " + typeProxy.AliasName + ".");
                            return null;
                        }

                        if (ModifierKeys == Keys.Alt)
                        {
                            // With Alt, the block is bound directly to the host property found
                            // above, with no member selection.
                            newBlock = AddComponentToDocument(host, host.InstanceUniqueId, host.InstanceType, new MemberInfo[] { prop }, null,
                                    Point.Truncate(docPoint), true, true);
                        }
                        else
                        {
                            var memberSelection = ShowMemberSelectionDialog();
                            if (memberSelection?.SelectedMembers == null)
                            {
                                return null;
                            }

                            if (string.IsNullOrWhiteSpace(memberSelection.SubPropertyName))
                            {
                                // Choosing ThisPropertyInfo with no sub-property gives the same
                                // direct host-property block as the Alt path.
                                var thisProp = memberSelection.SelectedMembers.FirstOrDefault(member => member is ThisPropertyInfo);
                                if (thisProp != null)
                                {
                                    newBlock = AddComponentToDocument(host, host.InstanceUniqueId, host.InstanceType, new MemberInfo[] { prop }, null,
                                        Point.Truncate(docPoint), true, true);
                                    SnapToGrid();
                                    return newBlock;
                                }
                            }

                            // The block is created with no instance and typeof(object), then
                            // re-parented onto the host parameter so its members are read through
                            // that parameter. The property path joins the alias and the
                            // sub-property; for example, alias Order with sub-property Total gives
                            // Order.Total.
                            newBlock = AddComponentToDocument(null, host.InstanceUniqueId, typeof(object), memberSelection.SelectedMembers.ToArray(), null,
                                Point.Truncate(docPoint), true, true);
                            var param = parametHost.GetParameter(typeProxy.AliasName);
                            // The parameter's own alias is preferred when it is an IMutableMember;
                            // otherwise the proxy's alias is used.
                            var actionInstArg = param as IMutableMember;
                            var paramName = actionInstArg != null ? actionInstArg.AliasName : typeProxy.AliasName;

                            var propertyName = string.IsNullOrEmpty(memberSelection.SubPropertyName)
                                ? paramName
                                : paramName + "." + memberSelection.SubPropertyName;
                            
                            // Re-parenting needs an IConnectionBlock, so any other result throws,
                            // naming the host, the path and the first member.
                            if (!(newBlock is IConnectionBlock connectionBlock))
                            {
                                throw new ApplicationException($"Failed to create block for {host.InstanceUniqueId}.{propertyName}.{memberSelection.SelectedMembers.FirstOrDefault()?.Name}");
                            }

                            connectionBlock.ConnectableHost.SetParent
                                (host, param.Name, propertyName, MemberTypes.Property, param.ParameterType);
                            // Resync runs after SetParent so the block reflects its new parent
                            // member.
                            connectionBlock.Resync();
                        }

                        SnapToGrid();
                        return newBlock;
                    }
                }
            }

            MemberSelection memberDialogSelection;
            // With Alt, the member dialog is skipped and the most recently available member for
            // this instance is reused; a null result adds nothing.
            if (ModifierKeys == Keys.Alt)
            {
                memberDialogSelection = mAutomationUIBridge.GetRecentAvailableMember(instance);
            }
            else
            {
                memberDialogSelection = ShowMemberSelectionDialog();
            }

            IEnumerable<MemberInfo> selectedMembers = memberDialogSelection?.SelectedMembers;
            if(selectedMembers == null)
            {
                return null;
            }

            newBlock = AddComponentToDocument(instance, instanceUniqueId, instanceType, selectedMembers.ToArray(), memberDialogSelection.SubPropertyName, 
                Point.Truncate(docPoint), true, true);

            SnapToGrid();
                     
            return newBlock;
        }
        
        /// <summary>
        /// Wraps the type in a plain ToolboxItem and creates it at the document origin. The result
        /// is null when the created object is not an IConnectionBlock.
        /// </summary>
        public IConnectionBlock AddConnectableHost(Type connectableType, bool addSupportingBlocks = true)
        {
            ToolboxItem tbi = new ToolboxItem(connectableType);
            return CreateComponentFromToolbox(tbi, new PointF(0, 0), addSupportingBlocks) as IConnectionBlock;
        }

        public object CreateComponentFromToolbox(ToolboxItem toolboxItem, PointF docPoint)
        {
            return CreateComponentFromToolbox(toolboxItem, docPoint, true);
        }

        /// <summary>
        /// Creates a block from a toolbox item inside one designer transaction. Any exception
        /// cancels the transaction and is rethrown. Every other exit, including early null returns
        /// and the global container route, commits it.
        /// </summary>
        public object CreateComponentFromToolbox(ToolboxItem toolboxItem, PointF docPoint, bool addSupportingBlocks)
        {
            if (toolboxItem == null)
            {
                throw new ArgumentNullException(nameof(toolboxItem));
            }

            DesignerTransaction transaction = mDesignerHost.CreateTransaction(
                "Create Toolbox Item " + toolboxItem.DisplayName);
            try
            {
                GoObject newBlock = null;
                var actionTbi = toolboxItem as ActionToolboxItem;
                if (actionTbi != null)
                {
                    // The TryParse result is not checked; a TypeName that does not parse leaves
                    // tba at the enum's default value, which is still passed to the action
                    // service.
                    Enum.TryParse<Torrovio.RaltaRix.Design.ToolboxActionType>(actionTbi.TypeName, out var tba);
                    newBlock = mToolboxActionService.ExecuteToolboxAction(mAutomator.Id, tba, docPoint) as GoObject;
                    if (newBlock == null)
                    {
                        return null;
                    }
                }
                else
                {
                    object instance;
                    MemberInfo[] memberInfo = null;
                    ComponentIdentity identity;
                    Type instanceType;
                    string label = null;

                    AssemblyName assemblyName = toolboxItem.AssemblyName;
                    string typeName = toolboxItem.TypeName;
                    // An item with an assembly name is resolved inside that assembly; otherwise
                    // the type resolution service searches by name alone.
                    if (assemblyName != null)
                    {
                        Assembly assembly = mTypeResolutionService.GetAssembly(assemblyName);
                        instanceType = assembly.GetType(typeName);
                    }
                    else
                    {
                        instanceType = mTypeResolutionService.GetType(typeName);
                    }

                    if (instanceType == null)
                    {
                        throw new Exception("Failed to get ToolboxItem '" + typeName + "' Type from loaded assemblies.");
                    }

                    // A non-blank BlockTitle on a ConnectableToolboxItem becomes the block label;
                    // otherwise the label stays null.
                    if (toolboxItem is ConnectableToolboxItem connToolBoxItem && 
                        !string.IsNullOrWhiteSpace(connToolBoxItem.BlockTitle))
                    {
                        label = connToolBoxItem.BlockTitle;
                    }

                    // Service types take the running service from the automator's container and
                    // have no component identity.
                    if (ServiceTypeHelper.IsServiceType(instanceType, out var svcType))
                    {
                        instance = Automator.ServiceContainer.GetService(svcType);
                        identity = ComponentIdentity.Empty;
                    }
                    else
                    {
                        // Static members need no instance, so the block is built with a null
                        // instance and an empty identity.
                        if(toolboxItem is ConnectableToolboxItem connItem && connItem.IsStaticMember)
                        {
                            instance = null;
                            identity = ComponentIdentity.Empty;
                        }
                        else if (HierarchyHelper.CanCreateObject(toolboxItem, mDesignerHost,
                        out var existingInstance, out string customName))
                        {
                            //need global variables to be created in same container
                            if (ShouldCreateInGlobalContainer(instanceType))
                            {
                                // Types that belong in the global container are created by a
                                // separate routine, which returns here without the snapping below.
                                return CreateComponentInGlobalContainer(toolboxItem, docPoint);
                            }
                            // Each created component gets its OnInitialCreate hook when it
                            // implements INotifyToolCreate, and has ApplyScope applied. Only the
                            // first component then becomes the block's instance.
                            IComponent[] builtComps = toolboxItem.CreateComponents(mDesignerHost);
                            foreach (IComponent component in builtComps)
                            {
                                if (component is INotifyToolCreate toolCreate)
                                {
                                    toolCreate.OnInitialCreate();
                                }

                                ApplyScope(component);
                            }

                            // When CreateComponents produced nothing, a warning is traced and null
                            // is returned.
                            if (builtComps.Length == 0)
                            {
                                Diagnostic.TraceWarning(TraceCategory.AUTOMATION, $"ToolboxItem.CreateComponents did not return any components: {toolboxItem}");
                                return null;
                            }
                            instance = builtComps[0];
                            // The identity comes from the component's UniqueId extended property,
                            // or ComponentIdentity.Empty when that property is not set.
                            identity = (ComponentIdentity)ExtendedProperty.GetValue(((IComponent)instance), ExtendedProperty.UniqueId, ComponentIdentity.Empty);
                            instanceType = instance.GetType();
                        }
                        else
                        {
                            // When CanCreateObject reports an existing instance, that component is
                            // reused instead of creating a new one; a null instance throws.
                            instance = existingInstance as IComponent 
                                ?? throw new Exception("ToolboxItem '" + typeName + "' existing instance is null.");

                            identity = (ComponentIdentity)ExtendedProperty.GetValue(((IComponent)instance), ExtendedProperty.UniqueId, ComponentIdentity.Empty);
                            instanceType = instance.GetType();
                        }
                    }

                    memberInfo = GetMemberInfo(toolboxItem, instance);

                    newBlock = AddComponentToDocument(instance, identity, instanceType, memberInfo, null, Point.Truncate(docPoint), false, false, label, addSupportingBlocks);

                    // Assembly names listed under REQUIRED_REFERENCES_PROPERTY are added to the
                    // automator's references unless already present. A value that is not an
                    // IEnumerable of strings is ignored.
                    if(toolboxItem.Properties.Contains(REQUIRED_REFERENCES_PROPERTY))
                    {
                        var reqAssemblies = toolboxItem.Properties[REQUIRED_REFERENCES_PROPERTY] as IEnumerable<string>;
                        if(reqAssemblies != null)
                        {
                            foreach(var assembly in reqAssemblies)
                            {
                                var assName = new AssemblyName(assembly);
                                if (!Automator.AssemblyReferences.Contains(assName))
                                {
                                    Automator.AssemblyReferences.Add(assName);
                                }
                            }
                        }
                    }

                    // When no block was made, a component instance is still returned after a
                    // notification naming its site. Callers such as CreateQuickAddItem therefore
                    // count it as created.
                    if (newBlock == null)
                    {
                        var comp = instance as IComponent;
                        if (comp != null)
                        {
                            mNotificationMessageBridge.ShowNotification("'" + comp.Site.Name + "' Added.");
                            return comp;
                        }

                        return null;
                    }
                }

                // Same Jump-mode snapping as in the object explorer path, with negative
                // coordinates clamped to zero.
                if (GridSnapDrag == GoViewSnapStyle.Jump)
                {
                    var node = SnapPoint(docPoint, newBlock);
                    if (node.X < 0.0)
                    {
                        node.X = 0.0f;
                    }

                    if (node.Y < 0.0)
                    {
                        node.Y = 0.0f;
                    }

                    newBlock.Position = node;
                }

                AdjustPositionIfOverlap(newBlock);

                return newBlock;
            }
            catch
            {
                transaction.Cancel();
                transaction = null;
                throw;
            }
            finally
            {
                transaction?.Commit();
            }
        }


        /// <summary>
        /// Creates a toolbox item at a particular structured doc point and returns whether it was created.
        /// </summary>
        /// <param name="toolboxItem">The tools box item.</param>
        /// <param name="docPoint">Where should the item be created.</param>
        /// <returns>True if created.</returns>
        public bool CreateQuickAddItem(ToolboxItem toolboxItem, PointF docPoint)
        {
            // Any non-null result counts as created, including a component that got no block.
            return CreateComponentFromToolbox(toolboxItem, docPoint) != null;
        }

        /// <summary>
        /// Creates an object explorer item at a particular structured doc point and returns whether it was created.
        /// </summary>
        /// <param name="componentIdentity">The item's component identity</param>
        /// <param name="docPoint">Where should the item be created.</param>
        /// <returns>True if created.</returns>
        public bool CreateQuickAddItem(ComponentIdentity componentIdentity, PointF docPoint)
        {
            // Identities that do not support drag and drop are refused before anything is created.
            if (!SupportsDragDrop(componentIdentity))
            {
                return false;
            }

            return CreateComponentFromObjectExplorer(componentIdentity, docPoint) != null;
        }

        #region Components
        /// <summary>
        /// Creates a new component as defined by dropping the ToolboxItem on the designer.
        /// </summary>
        /// <param name="toolboxItem"><see cref="ToolboxItem"/></param>
        public void CreateComponentFromToolbox(ToolboxItem toolboxItem)
        {
            if (toolboxItem == null)
            {
                throw new ArgumentNullException(nameof(toolboxItem));
            }

            // Without a drop point, the component is placed at the fixed document point (50, 50).
            CreateComponentFromToolbox(toolboxItem, new PointF(50, 50));
        }

        public object AddConstructor(PointF docPoint)
        {
            // The user picks a type; cancelling returns null and creates nothing.
            Type selectedType = mAutomationUIBridge.ShowPickTypeWindow();
            if (selectedType == null)
            {
                return null;
            }
            return CreateInstance(selectedType, Point.Truncate(docPoint));
        }

        public object AddEntryPoint(PointF docPoint)
        {
            // The casts truncate toward zero, so (10.9, 4.2) becomes (10, 4).
            return CreateEntryPointBlock((int)docPoint.X, (int)docPoint.Y);
        }

        public object AddExitPoint(PointF docPoint)
        {
            return CreateExitPointBlock((int)docPoint.X, (int)docPoint.Y, string.Empty);
        }

        public object AddNewSubAutomation(PointF docPoint)
        {
            return mAutomationUIBridge.CreateNewSubAutomation(AutomationId, docPoint);
        }

        public object AddComment(PointF docPoint)
        {
            var text = mAutomationUIBridge.ShowTextInputWindow();
            
            // Blank or whitespace input creates no comment and returns null.
            if(!string.IsNullOrWhiteSpace(text))
            {
                return AddComment(text, docPoint);
            }

            return null;
        }

        /// <summary>
        /// Asks for a label name, suggesting one from the naming service. The validator rejects
        /// blank names and names already used by a LabelHost in the automator's container. If
        /// either service is null, labelName is null and nothing is created.
        /// </summary>
        public object AddLabel(PointF location)
        {
            var suggestedName = mNamingService?.CreateName(((IComponent)mAutomator).Site.Container, "Label");
            var labelName = mTextInputWindowService?.ShowInputWindow("Add label","Label name", false, input =>
            {
                if (string.IsNullOrWhiteSpace(input))
                {
                    return new InputValidationResultModel{Result = false, Message = FIELD_EMPTY};
                }

                //check if it already exists
                var labelNames = ((IComponent) mAutomator).Site.Container.Components.OfType<LabelHost>()
                    .Select(comp => comp.LabelName).ToList();

                if (labelNames.Contains(input))
                {
                    return new InputValidationResultModel { Result = false, Message = "Label named '" + input + "' already exists." };
                }

                return new InputValidationResultModel { Result = true };
            }, suggestedName);

                
            // The location is rounded to whole pixels, for example (10.6, 4.2) becomes (11, 4),
            // then converted from view to document coordinates before the label host is added.
            return !string.IsNullOrWhiteSpace(labelName) 
                ? AddLabelHost(Point.Truncate(ConvertViewToDoc(new Point((int)Math.Round(location.X), (int)Math.Round(location.Y)))), labelName) 
                : null;
        }

        public object AddJumpToNewLabel(PointF docPoint)
        {
            //get the last block position
            var blocks = GetBlocks();
            // The lowest block bottom is taken before the new blocks exist, so the label can be
            // placed beneath everything that was already there.
            var maxHeight = blocks.Any()
                ? blocks.Max(b => b.Bottom) + ArrangeVerticalMargin
                : 0;

            //add the label
            IConnectionBlock labelBlock = AddLabel(new PointF(0f, 0f)) as LabelBlock;
            if(labelBlock == null)
            {
                return null;
            }

            //add the jump
            var jumpBlock = AddJump(labelBlock.ConnectableUniqueId, new Point((int)docPoint.X, (int)docPoint.Y)) as IConnectionBlock;
            if(jumpBlock == null)
            {
                return null;
            }

            //fix the positions
            maxHeight = maxHeight == 0 ? jumpBlock.Bottom + ArrangeVerticalMargin : maxHeight;
            labelBlock.Left = ArrangeHorizontalMargin;
            labelBlock.Top = maxHeight;

            return jumpBlock;
        }

        public object AddToDo(PointF docPoint)
        {
            var initialText = "Describe the TODO work here." + Environment.NewLine + "Click here and update what needs to be done.";
            var todoMethodInfo = new DynamicMethodInfo("TODO_CustomActions", Array.Empty<DynamicParameterInfo>(),typeof(void))
            {
                BlockTypeName = typeof(ToDoMethodBlock).FullName
            };

            // The direct cast throws if a block of another non-null type is returned; a null block
            // returns null below.
            var theBlock = (ToDoMethodBlock)AddComponentToDocument(
                null, ComponentIdentity.Empty, typeof(ConnectableToDoMethod), new MemberInfo[] {todoMethodInfo}, null,
                new Point((int) docPoint.X, (int) docPoint.Y), false, true, "To Do", true);

            if (theBlock == null)
            {
                return null;
            }

            // The placeholder text is set as the description after creation so the user sees what
            // to fill in.
            theBlock.UpdateDescription(initialText);

            return theBlock;
        }
        #endregion
    }
}
