/*
 * Implements the diagram-view behaviour of the automation designer: building the Exit and Error
 * label flows for the automation level, keeping the host's selection service and block highlights
 * in step with diagram selection, routing mouse, keyboard and drag events, and pasting serialized
 * components. Selection handling shares mIsSelectingMultiple and mHighlightedBlocks.
 * OnSelectionStarting sets the flag so the per-object handlers skip their work, and
 * OnSelectionFinished clears it and publishes the selection once. OnSelectionMoved reports
 * location changes and commits mUndoTransaction. Pasting runs inside a designer transaction that
 * is cancelled on failure and committed otherwise.
 */
using Northwoods.Go;
using RaltaRix.Automation.Design.Properties;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace RaltaRix.Automation.Design;

public partial class AutomationDesignerControl : GoView, IAutomationView, Services.IAutomationDesigner, IConnectionService, IToolboxComponentCreator, IAutomationToolboxBridge
{
    #region Override Methods

    /// <remarks>
    ///    Creates "Exit" and "Error" group nodes in Automation Level
    /// </remarks>
    private void CreateExitAndErrorFlow(ref IConnectionBlock errorLabelBlock, ref IConnectionBlock exitLabelBlock)
    {
        // Check if Exit Block exists
        var existExitGroup = GetBlocks().OfType<ConnectionBlocks.LabelBlock>().Any(block => block.FullName == "Exit");

        // if it exists - create the new Exit Group with a unique name
        var exitGroupName = existExitGroup ? mNamingService?.CreateName(mAutomator.Site.Container, "Exit") : "Exit";
        // AddLabelHost receives the name chosen above, which is null when an Exit label already
        // exists and no naming service is present. If the result is not a LabelBlock the method
        // stops here, leaving both ref arguments unchanged.
        var exitGroup = AddLabelHost(new System.Drawing.Point(0, 0), exitGroupName) as ConnectionBlocks.LabelBlock;

        if (exitGroup == null)
        {
            return;
        }

        // add testResult param
        exitGroup.AddParam("testResult", typeof(bool));

        // add ExitPoint and params and links
        var exitPointBlock = AddExitPoint(new System.Drawing.Point(0, 0), null);
        // The output parameter is added only when the exit point has no errMessage string yet, so
        // an automation that already has one does not get a duplicate.
        if (!exitPointBlock.ContainsParam("errMessage", typeof(string)))
        {
            AddOutputParam("errMessage", typeof(string));
        }

        // When there is no bool Result parameter, the exit point's result type is switched to bool
        // so that the testResult data link created below has a matching target.
        if (!exitPointBlock.ContainsParam("Result", typeof(bool)))
        {
            exitPointBlock.UpdateResultParamType(typeof(bool));
        }

        // Links are created only after the parameters exist, because CreateExitLinks looks up the
        // label's testResult parameter and targets the Result input.
        CreateExitLinks(exitGroup, exitPointBlock);

        // Check if Error Block exists
        if (GetBlocks().Any(b => b.ConnectableHost.InstanceType?.FullName == "RaltaRix.UnitTesting.TestFailed"))
        {
            // The error flow is built only when some block hosts an instance of the TestFailed
            // type; otherwise errorLabelBlock keeps the value the caller passed in. It needs the
            // exit point and the group, so it must run after both are created and linked.
            errorLabelBlock = CreateErrorFlow(exitPointBlock, exitGroup);
        }

        // Placement happens last so the new group is measured against every block, including any
        // the error flow just added. The group goes one vertical margin below the lowest bottom
        // edge, at the horizontal margin. For example, a lowest bottom of 400 with a vertical
        // margin of 20 and a horizontal margin of 30 gives the view point (30, 420) before
        // conversion to document coordinates.
        var maxBottom = GetBlocks().Max(b => b.Bottom) + ArrangeVerticalMargin;
        var location = System.Drawing.Point.Truncate(ConvertViewToDoc(new System.Drawing.Point((int)ArrangeHorizontalMargin, (int)maxBottom)));
        exitGroup.Location = location;
        exitLabelBlock = exitGroup;

        // exitLabelBlock now refers to the group, so the group's width sets the exit point's X
        // offset, plus one horizontal margin; the width and the margin are truncated to int before
        // they are added.
        exitPointBlock.Location = new System.Drawing.PointF(location.X + (int)exitLabelBlock.Width + (int)ArrangeHorizontalMargin, location.Y);
    }

    private void CreateExitLinks(IConnectionBlock exitLabelBlock, ConnectionBlocks.ExitPointBlock exitPointBlock)
    {
        // Wires the label's execution flow into the exit point, then carries the label's
        // testResult parameter into the exit point's Result input.
        CreateExecutionLink(exitLabelBlock, exitPointBlock);

        // The source parameter name is looked up on the label host. It is null when the block is
        // not backed by a LabelHost or has no testResult parameter.
        CreateDataLink(exitLabelBlock as ConnectionBlocks.IDataBlock, exitPointBlock, GetParamInfoName(exitLabelBlock, "testResult"), "Result");
    }

    private void CreateErrorLinks(IConnectionBlock errorLabelBlock, IConnectionBlock runParamBlock, IConnectionBlock jumpBlock)
    {
        // Chains the error label to runParamBlock by execution, then forwards runParamBlock's
        // default execution output to jumpBlock, and finally passes the label's errMessage into
        // runParamBlock's errMessage input.
        CreateExecutionLink(errorLabelBlock, runParamBlock);

        // link jump port to end of the execution link
        var jumpPort = (jumpBlock as GoNode)?.Ports.OfType<IConnectionPort>().FirstOrDefault(p => p.PortStyle == ConnectionPortStyle.Execution);

        // jumpPort is the first execution-style port of jumpBlock. It is null when jumpBlock is
        // not a GoNode or has no execution port, and that null is passed on to CreateLink as is.
        CreateLink(runParamBlock.DefaultExecutionOutPort, jumpPort);

        // add errMessage link;
        CreateDataLink(errorLabelBlock as ConnectionBlocks.IDataBlock, runParamBlock as ConnectionBlocks.IDataBlock, GetParamInfoName(errorLabelBlock, "errMessage"), "errMessage");

    }

    private string GetParamInfoName(IConnectionBlock labelBlock, string portName)
    {
        // Maps a parameter name to the Name of the parameter info the label host returns; any
        // missing step in the chain yields null.
        var labelHost = labelBlock.ConnectableHost as LabelHost;
        var paramInfo = labelHost?.GetParameter(portName);
        return paramInfo?.Name;
    }

    /// <summary>
    /// This method requires a dialog(MemberInformationControl) may have been supplied in the pop up..
    /// We need to know if parent member type is property or method.
    /// We also need to provide Full Sub Member Path.
    /// </summary>
    /// <param name="propertyInfo">The selected property or parameterInfo.</param>
    /// <param name="connectableHost"> a connectable host either a method or property.</param>
    /// <param name="selectedSubPropertyName">the selected sub property name, if any.</param>
    /// <param name="fullSubMemberPath">full sub Member path such as Method()/SubMemberProperty or "PropertyName.SubMemberName" </param>
    /// <param name="parentMemberType">parentMember should be a type of member info</param>
    private void GetParentMemberTypeAndFullSubMemberPath(PropertyInfo propertyInfo, IConnectableHost connectableHost, string selectedSubPropertyName, out MemberTypes parentMemberType, out string fullSubMemberPath)
    {
        //if connectableHost is not Paramhost, it might be a method - get the member type
        if (connectableHost is not IParamHost && connectableHost.MemberInfo?.MemberType == MemberTypes.Method)
        {
            // For a method host the path starts with the method name followed by empty
            // parentheses. For example, method GetData and property Count give GetData().Count,
            // and a selected sub-property Value extends this to GetData().Count.Value.
            parentMemberType = MemberTypes.Method;
            fullSubMemberPath = connectableHost.MemberInfo.Name + "()" + "." + propertyInfo.Name;

            if (!string.IsNullOrEmpty(selectedSubPropertyName))
            {
                fullSubMemberPath = fullSubMemberPath + "." + selectedSubPropertyName;
            }
        }
        else
        {
            // Param hosts, and hosts whose member is not a method, are treated as properties. The
            // path then uses the alias name when the property info implements IMutableMember, and
            // the plain name otherwise. For example, alias Speed with sub-property Max gives
            // Speed.Max, and with no sub-property just Speed.
            parentMemberType = MemberTypes.Property;

            var aliasablePropInfo = propertyInfo as IMutableMember;
            var selectedPropName = (aliasablePropInfo != null) ? aliasablePropInfo.AliasName : propertyInfo.Name;

            fullSubMemberPath = string.IsNullOrEmpty(selectedSubPropertyName) ? selectedPropName : selectedPropName + "." + selectedSubPropertyName;
        }
    }

    protected override void OnSelectionMoved(EventArgs evt)
    {
        base.OnSelectionMoved(evt);

        // The move is treated as an undoable step only when an undo serialization service exists;
        // clearing mMoveStarted lets the next drag begin a new move.
        if (mUndoSerializationService != null)
        {
            mMoveStarted = false;

            if (mUndoTransaction != null)
            {
                try
                {
                    // Each moved object raises a component-changed notification for its Location
                    // property, passing its current location as both the old and the new value, so
                    // the open transaction has a change to record.
                    foreach (GoObject go in Selection)
                    {
                        PropertyDescriptor propDesc = TypeDescriptor.GetProperties(go.SelectionObject)["Location"];
                        mCompChangeService?.OnComponentChanged(go, propDesc, go.Location, go.Location);
                    }
                }
                finally
                {
                    // The commit runs in finally so the transaction is closed even if a
                    // notification throws. The field is reset only after a successful commit, and
                    // commit failures are published rather than rethrown.
                    try
                    {
                        mUndoTransaction.Commit();
                        mUndoTransaction = null;
                    }
                    catch (InvalidOperationException ioe)
                    {
                        Diagnostic.PublishException(ioe);
                    }
                    catch (Exception ex)
                    {
                        Diagnostic.PublishException(ex);
                    }
                }
            }
        }
    }

    protected override void OnObjectEnterLeave(GoObjectEnterLeaveEventArgs evt)
    {
        // The object being left is notified first and is given the object being entered; the
        // entered object is notified second, and the base handler runs after both.
        if (evt.From is IMouseEnterLeave leaveObject)
        {
            leaveObject.OnMouseLeave(evt.To);
        }

        if (evt.To is IMouseEnterLeave enterObject)
        {
            enterObject.OnMouseEnter();
        }

        base.OnObjectEnterLeave(evt);
    }

    protected override void OnBackgroundDoubleClicked(GoInputEventArgs e)
    {
        // Quick add is offered only for a left double click in a modifiable automation. The screen
        // position is the view's screen origin plus the mouse offset, so an origin of (100, 50)
        // and a click at (20, 30) give (120, 80). The document point is passed separately and is
        // used for placement.
        if (e.Buttons == MouseButtons.Left && CanModify())
        {
            Point viewOrigin = PointToScreen(new Point(0, 0));
            mAutomationUIBridge.ShowQuickAdd(mAutomator, new PointF(viewOrigin.X + e.MouseEventArgs.X, viewOrigin.Y + e.MouseEventArgs.Y), ConvertViewToDoc(e.MouseEventArgs.Location));
        }
    }

    protected override void OnObjectContextClicked(GoObjectEventArgs evt)
    {
        ShowContextMenuStrip(evt.GoObject, evt.ViewPoint);

        base.OnObjectContextClicked(evt);
    }

    protected override void OnObjectDoubleClicked(GoObjectEventArgs evt)
    {
        // Block replacement starts only from a double click on an image part of a connection
        // block; the block itself is reached through the image's DraggingObject.
        if (evt.GoObject is GoImage && evt.GoObject.DraggingObject is ConnectionBlocks.ConnectionBlock connectionBlock)
        {
            ReplaceBlock(connectionBlock);
        }

        base.OnObjectDoubleClicked(evt);
    }

    protected override void OnBackgroundContextClicked(GoInputEventArgs evt)
    {
        // Passing null tells ShowContextMenuStrip that the menu is for the empty background rather
        // than for an object.
        ShowContextMenuStrip(null, evt.ViewPoint);

        base.OnBackgroundContextClicked(evt);
    }

    /// <summary>
    /// Updates the styles for the specified object and any children.
    /// </summary>
    /// <param name="obj">The object.</param>
    protected void UpdateStyles(GoObject obj)
    {
        if (obj == null)
        {
            throw new ArgumentNullException(nameof(obj));
        }

        // The object itself is restyled first, and objects that are not nodes need nothing more.
        if (obj is IStyleable style)
        {
            style.UpdateStyle();
        }

        // if not a node - all done!
        if (obj is not GoNode node)
        {
            return;
        }

        // recursively update styles for children
        foreach (GoObject child in node)
        {
            // do any links
            foreach (var link in node.Links)
            {
                // This inner loop walks the links of the node itself, not of the current child,
                // and runs on every pass of the outer loop.
                style = link as IStyleable;

                if (style != null)
                {
                    style.UpdateStyle();
                }
            }

            // the child might be a node
            if (child is GoNode childNode)
            {
                // The recursive call restyles the child node, its links and its own children, so
                // the IStyleable check below is skipped for it.
                UpdateStyles(childNode);

                continue;
            }

            // the child might be styleable
            if (child is IStyleable childStyle)
            {
                childStyle.UpdateStyle();
            }
        }
    }

    protected override void OnControlAdded(ControlEventArgs e)
    {
        // Records the most recently added child control so that ProcessCmdKey can tell whether
        // handling a key created a new control.
        mLastControlAdded = e.Control;

        base.OnControlAdded(e);
    }

    protected override bool ProcessCmdKey(ref Message m, Keys keyData)
    {
        // The last added control and the current edit control are both captured before the base
        // handler runs, because that handler may start a new in-place editor.
        var originalControl = mLastControlAdded;
        var origEditControl = EditControl;

        bool ret = base.ProcessCmdKey(ref m, keyData);

        // if the edit control has changed we have to remove the added control and focus back to the view
        // otherwise the first one is embedded into the second one causing a fantom object
        if (origEditControl != null && !ReferenceEquals(originalControl, mLastControlAdded))
        {
            this.Controls.Remove(mLastControlAdded);
            this.Focus();
        }

        return ret;
    }

    /// <summary>
    /// Handles the occurrence when an object gets a selection.
    /// </summary>
    /// <param name="evt">The EventArgs that contains the event data.</param>
    protected override void OnObjectGotSelection(GoSelectionEventArgs evt)
    {
        base.OnObjectGotSelection(evt);

        // During a rubber-band or multi-object selection, the per-object work is deferred to
        // OnSelectionFinished.
        if (mIsSelectingMultiple)
        {
            return;
        }

        // Old highlights are cleared first so that only the family of the newest selection stays
        // highlighted.
        if (mHighlightedBlocks.Count > 0)
        {
            mHighlightedBlocks.ForEach(b => b.Unhighlight());
            mHighlightedBlocks.Clear();
        }

        // set the selected object the appropriate highlight type
        if (evt.GoObject is IConnectionBlock connectionBlock)
        {
            connectionBlock.SetHighlight(HighlightType.Selected);
            mHighlightedBlocks.Add(connectionBlock);

            // highlight the first block of the parent
            if (connectionBlock.ConnectableHost.ParentConnectableHost != null)
            {
                // Only the first block of the parent host is marked, while every block of each
                // child host is marked. All of them are tracked in mHighlightedBlocks so the next
                // selection change can clear them.
                var parentBlock = mDocument.GetBlocksForConnectableHostId(connectableHostId: connectionBlock.ConnectableHost.ParentUniqueId).FirstOrDefault();

                if (parentBlock != null)
                {
                    mHighlightedBlocks.Add(parentBlock);
                    parentBlock.SetHighlight(HighlightType.Parent);
                }
            }

            // highlight the blocks of the children
            foreach (var child in connectionBlock.ConnectableHost.GetChildHosts())
            {
                foreach (var childBlock in mDocument.GetBlocksForConnectableHostId(connectableHostId: child.UniqueId))
                {
                    childBlock.SetHighlight(HighlightType.Child);

                    mHighlightedBlocks.Add(childBlock);
                }
            }
        }

        SendSelectionEvent();
    }

    /// <summary>
    /// Handles the occurrence when an object loses its selection.
    /// </summary>
    /// <param name="evt">The EventArgs that contains the event data.</param>
    protected override void OnObjectLostSelection(GoSelectionEventArgs evt)
    {
        base.OnObjectLostSelection(evt);

        if (mIsSelectingMultiple)
        {
            return;
        }

        if (mHighlightedBlocks.Count > 0)
        {
            mHighlightedBlocks.ForEach(b => b.Unhighlight());
            mHighlightedBlocks.Clear();
        }

        SendSelectionEvent();
    }


    protected override void OnSelectionStarting(EventArgs evt)
    {
        // The flag is set before the base call so that the got-selection and lost-selection
        // handlers fired during the operation return early.
        mIsSelectingMultiple = true;

        base.OnSelectionStarting(evt);
    }

    protected override void OnSelectionFinished(EventArgs evt)
    {
        base.OnSelectionFinished(evt);

        // The flag is cleared only after the base call, and then a single event publishes the
        // final selection.
        mIsSelectingMultiple = false;
        SendSelectionEvent();
    }

    protected void SendSelectionEvent()
    {
        if (Selection == null)
        {
            return;
        }

        // Builds the component list for the selection service. Each block maps to its component
        // instance by InstanceUniqueId, links are passed as themselves, and any other object is
        // ignored.
        bool serviceSelected = false;
        var selectedObjects = new ArrayList();
        foreach (var obj in Selection)
        {
            object objectToSelect = null;

            //can be either a node (can cast to ConnectionBlock base) or a line (link)
            if (obj is IConnectionBlock connectionBlock)
            {
                //get the blocks connectable host
                var connectableHost = connectionBlock.ConnectableHost;

                // A block that hosts a service is not added to the list; the flag only records
                // that one was selected.
                if (connectableHost.IsHostingService())
                {
                    serviceSelected = true;
                    continue;
                }

                objectToSelect = mCompIndexService.GetInstance(connectableHost.InstanceUniqueId);

                // When the instance is a param host with a proxy registered for this member, the
                // proxy component is selected instead; an empty proxy id keeps the original
                // instance.
                if (objectToSelect is IParamHost paramHost && connectableHost.MemberInfo != null)
                {
                    var proxyId = paramHost.GetParamProxyId(connectableHost.MemberInfo.Name);

                    if (!ComponentIdentity.IsNullOrEmpty(proxyId))
                    {
                        objectToSelect = mCompIndexService.GetInstance(proxyId);
                    }
                }
            }
            else if (obj is AutomationLink)
            {
                objectToSelect = obj;
            }

            if (objectToSelect != null)
            {
                selectedObjects.Add(objectToSelect);
            }
        }

        // The automator is placed first only when a service was selected together with other
        // objects.
        if (serviceSelected && selectedObjects.Count > 0)
        {
            //Note: a service might actually be started/stopped by being selected.
            //Forcing the automator to be selected also prevents the user from doing this.
            selectedObjects.Insert(0, mAutomator);
        }

        // An empty list, which includes a selection made up only of services, selects the
        // automator.
        if (selectedObjects.Count == 0)
        {
            mSelectionService?.SetSelectedComponents(new object[] { mAutomator });
        }
        else
        {
            mSelectionService?.SetSelectedComponents(selectedObjects);
        }
    }

    /// <summary>
    /// Handles an external drag drop.
    /// </summary>
    /// <param name="e">The <see cref="DragEventArgs"/>.</param>
    /// <returns>A collection of the objects that were dropped.</returns>
    protected override IGoCollection DoExternalDrop(DragEventArgs e)
    {
        // Nothing is dropped into an automation that cannot be modified. The drop itself runs on a
        // pool thread and this method always returns null, so the view never receives dropped
        // objects from here.
        if (!CanModify())
        {
            return null;
        }

        Task.Run(() => InternalDoDragDrop(e));

        return null;
    }

    /// <summary>
    /// Handles an external drag operation and gives the user feedback on where the drop will land.
    /// </summary>
    /// <param name="e">The <see cref="DragEventArgs"/>.</param>
    protected override void DoExternalDrag(DragEventArgs e)
    {
        base.DoExternalDrag(e);

        // The effect starts as None, and each branch below raises it only when the drop would be
        // accepted.
        e.Effect = DragDropEffects.None;

        if (e.Data == null)
        {
            return;
        }

        // Link highlights left over from the previous drag-over event are reset before the new
        // position is evaluated.
        ResetLinksHighlightedOnDragOver();

        //Get the block under the cursor.
        var pos = ConvertScreenToDoc(e.X, e.Y);
        var pickObject = PickObject(true, true, pos, false);
        var connectionBlock = pickObject?.ParentNode as ConnectionBlocks.ConnectionBlock;

        //if not over the replacing block being shown, cancel the shadow
        if (mShadowReplacingBlock != null && mShadowReplacingBlock != connectionBlock)
        {
            // A replacement preview shown on a different block, or with no block under the cursor,
            // is cancelled so that at most one block previews a replacement.
            mShadowReplacingBlock.CancelShadowReplaceInstance();
            mShadowReplacingBlock = null;
        }

        if (e.Data.GetDataPresent("TORROVIO_TB_ITEM"))
        {
            //Dragging from the toolbox.
            var dataString = e.Data.GetData("TORROVIO_TB_ITEM") as string;

            //get serializable toolbox item that represents the component we are trying to add then the actual toolbox...
            var serTbItem = mSerializerService.Deserialize<SerializableToolboxItem>(dataString);
            // A toolbox item is accepted only over empty space, and only when it names a type.
            var tbItem = serTbItem.GetToolboxItem();

            //if we are not over a connection block and we have a toolbox item specified...
            if (connectionBlock == null && tbItem != null)
            {
                //...make sure the type of object specified in the toolbox is something we can drop on the automation level
                e.Effect = string.IsNullOrEmpty(tbItem.TypeName) ? DragDropEffects.None : DragDropEffects.All;
            }
        }
        else if (e.Data.GetDataPresent("TORROVIO_OE_ITEM"))
        {
            //Dragging from object explorer
            var comptIdStr = e.Data.GetData("TORROVIO_OE_ITEM") as string;

            // Object explorer data carries a component identity string, and an empty value refuses
            // the drop.
            if (string.IsNullOrEmpty(comptIdStr))
            {
                Diagnostic.TraceWarning(TraceCategory.AUTOMATION, "Could not get component identity from Object Explorer drag and drop operation.");
                e.Effect = DragDropEffects.None;
                return;
            }

            var comptId = new ComponentIdentity(comptIdStr);
            bool allowed = false;
            try
            {
                // An exception from AllowInstance counts as not allowed: it is published and shown
                // to the user as a component error before the refusal below.
                allowed = AllowInstance(comptId);
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
                var componentError = new ComponentError
                {
                    UniqueId = comptId,
                    ErrorMessage = ex.Message,
                    ErrorType = "Exception"
                };
                mAutomationUIBridge.ShowComponentErrors(Automator.Name, [componentError]);
            }

            if (!allowed)
            {
                Diagnostic.TraceWarning(TraceCategory.AUTOMATION, $"Component {comptId} can only be created in its Parent Automation.");
                e.Effect = DragDropEffects.None;
                return;
            }

            if (!SupportsDragDrop(comptId))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            if (connectionBlock != null)
            {
                // Over a block, DragOverBlock decides the effect, and the link feedback at the end
                // is skipped.
                DragOverBlock(connectionBlock, comptId, e);
                return;
            }

            e.Effect = DragDropEffects.All;
        }
        //recording data
        else if (e.Data.GetDataPresent("TORROVIO_RECORDING_ASSISTANT"))
        {
            if (connectionBlock != null)
            {
                // Recording data is matched to a block only when exactly one step is selected. If
                // DragOverBlock accepts it as a Move the method ends here; otherwise the effect
                // falls back to All.
                var controlIds = mAutomationRecorderBridge.GetSelectedStepsControlIds();

                if (controlIds != null && controlIds.Count() == 1)
                {
                    var comptId = controlIds.FirstOrDefault();
                    if (comptId != null)
                    {
                        DragOverBlock(connectionBlock, comptId, e);

                        if (e.Effect == DragDropEffects.Move)
                        {
                            return;
                        }
                    }
                }
            }

            e.Effect = DragDropEffects.All;
        }

        // Reached by toolbox drags, unrecognised data, object explorer drops over empty space and
        // recording drops not taken as a move, so DragOverLink can give feedback for the link
        // under the cursor.
        DragOverLink(pickObject, e);
    }

    /// <summary>
    /// Pastes a set of components based on copy offsets.
    /// </summary>
    /// <param name="componentNodes">The set of components to paste.</param>
    /// <param name="copiedBounds">The bounds of the set that was copied/cut.</param>
    protected void Paste(List<XmlNode> componentNodes, RectangleF copiedBounds)
    {
        float offsetX, offsetY;

        // Each axis is offset independently. When the copied set is wider than the view's document
        // extent, its left edge is aligned with the extent's left edge; otherwise its centre moves
        // to the extent's centre. For example, an extent with left 0 and width 800, and bounds
        // with left 300 and width 200, give 0 + 400 - (300 + 100) = 0, so the set keeps its
        // position.
        if (copiedBounds.Width > DocExtent.Width)
        {
            offsetX = DocExtent.Left - copiedBounds.Left;
        }
        else
        {
            offsetX = DocExtent.Left + (DocExtent.Width / 2f) - (copiedBounds.Left + (copiedBounds.Width / 2f));
        }

        // The vertical offset follows the same rule, using Top and Height.
        if (copiedBounds.Height > DocExtent.Height)
        {
            offsetY = DocExtent.Top - copiedBounds.Top;
        }
        else
        {
            offsetY = DocExtent.Top + (DocExtent.Height / 2f) - (copiedBounds.Top + (copiedBounds.Height / 2f));
        }

        Paste(componentNodes, offsetX, offsetY);
    }

    /// <summary>
    /// Pastes a set of components based on given offsets.
    /// </summary>
    /// <param name="componentNodes">The set of components to paste.</param>
    /// <param name="offsetX">The X-offset to be applied.</param>
    /// <param name="offsetY">The Y-offset to be applied.</param>
    protected void Paste(List<XmlNode> componentNodes, float offsetX, float offsetY)
    {
        // All pasted components share one designer transaction named Paste, so they are undone as
        // a unit.
        var trans = mDesignerHost.CreateTransaction("Paste");

        //load and insert the doc
        try
        {
            InternalPaste(componentNodes, offsetX, offsetY);
        }
        catch (Exception e)
        {
            // On any failure the transaction is cancelled and set to null so that finally does not
            // commit it. An InvalidPasteException is then swallowed and the paste ends silently,
            // while any other exception is rethrown.
            trans.Cancel();
            trans = null;

            if (e is not InvalidPasteException)
            {
                throw;
            }
        }
        finally
        {
            // Reaching this point with a transaction still set means the paste succeeded, so the
            // work is committed.
            if (trans != null)
            {
                trans.Commit();
            }
        }
    }


    #endregion
}
