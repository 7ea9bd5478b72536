/*
 * Adds the editing, mouse, scrolling and property behaviour of the automation designer view on top
 * of GoView. The Can* overrides ask CanModify before the base class, so most edit commands are
 * unavailable in a read-only view. On a left click, OnMouseDown stores any ConnectionPort under
 * the cursor in mLinkingPort. OnMouseUp reads it back to show quick-add or a member prompt,
 * creates a block with AddComponentToDocument, then calls SetParent and Resync on it. GoView's own
 * scroll bars are hidden and replaced by hosted WPF ScrollBars: GoView value changes are copied
 * onto the WPF bars, and WPF scrolls are converted and passed to HandleScroll on the hidden GoView
 * bars.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Integration;
using Northwoods.Go;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Services;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.Shared;

namespace RaltaRix.Automation.Design
{
    public partial class AutomationDesignerControl : GoView, IAutomationView, IAutomationDesigner, IConnectionService, IToolboxComponentCreator, IAutomationToolboxBridge
    {
        #region Overrides

        /// <summary>
        /// Like most Can* overrides below, this returns false when CanModify fails and only then
        /// defers to the GoView base rule.
        /// </summary>
        public override bool CanEditCut()
        {
            if (!CanModify())
                return false;

            return base.CanEditCut();
        }

        public override bool CanEditEdit()
        {
            if (!CanModify())
                return false;

            return base.CanEditEdit();
        }

        public override bool CanEditDelete()
        {
            if (!CanModify())
                return false;

            return base.CanEditDelete();
        }

        public override bool CanEditPaste()
        {
            if (!CanModify())
                return false;

            // Paste ignores the base rule and depends only on the clipboard holding data in
            // COPY_PASTE_FORMAT; when there is no data object at all, the ?? turns the null into
            // false.
            return Clipboard.GetDataObject()?.GetDataPresent(COPY_PASTE_FORMAT) ?? false;
        }

        public override bool CanEditObjects()
        {
            if (!CanModify())
                return false;

            return base.CanEditObjects();
        }

        public override bool CanCopyObjects()
        {
            // Reports false even in an editable view, so GoView's built-in object copy is turned
            // off; menu copy goes through EditCopy to this class's Copy instead.
            return false;
        }

        public override bool CanDeleteObjects()
        {
            if (!CanModify())
                return false;

            return base.CanDeleteObjects();
        }

        public override bool CanInsertObjects()
        {
            if (!CanModify())
                return false;

            return base.CanInsertObjects();
        }

        public override bool CanMoveObjects()
        {
            if (!CanModify())
                return false;

            return base.CanMoveObjects();
        }

        public override bool CanResizeObjects()
        {
            if (!CanModify())
                return false;

            return base.CanResizeObjects();
        }

        public override bool CanReshapeObjects()
        {
            if (!CanModify())
                return false;

            return base.CanReshapeObjects();
        }

        public override bool CanEditCopy()
        {
            if (!CanModify())
                return false;

            // Copying is also gated on CanModify, so copy is unavailable whenever the view cannot
            // be modified.
            return base.CanEditCopy();
        }

        public override bool CanLinkObjects()
        {
            if (!CanModify())
                return false;

            return base.CanLinkObjects();
        }

        public override void EditCopy()
        {
            // Menu copy and cut call this class's Copy and Cut rather than the GoView base
            // implementations.
            Copy();
        }

        public override void EditCut()
        {
            Cut();
        }

        public override void EditPaste()
        {
            try
            {
                // Pastes at the document origin; any exception is sent to diagnostics and shown to
                // the user as an error message, so it does not reach the command caller.
                Paste(new Point(0, 0));
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
                mMessageService.ShowError(ex.Message);
            }
        }

        #endregion Overrides

        #region Properties

        public IAutomator Automator
        {
            get { return mAutomator; }
        }

        public AutomationDocument AutomationDocument
        {
            get { return mDocument; }
        }

        /// <summary>
        /// Only code inside this class can set this value.
        /// </summary>
        public AssetAutomationType AssetAutomationType { get; private set; }

        /// <summary>
        /// The GoPort that is selected in this View.  There is only one port selected at a time.
        /// </summary>
        public GoPort SelectedPort
        {
            get { return mSelectedPort; }
            set { mSelectedPort = value; }
        }

        public IDesignerHost DesignerHost
        {
            get
            {
                // Resolved again on every read through the automator's site, so Automator and its
                // Site must already be set when this is read.
                return Automator.Site.GetService<IDesignerHost>(true);
            }
        }

        public int ViewWidth { get { return this.Width; } }

        public int ViewHeight { get { return this.Height; } }

        public override IGoTool Tool
        {
            get
            {
                return base.Tool;
            }
            set
            {
                // Assigning the tool that is already active returns early, so ToolChanged fires
                // only for a real change.
                if (base.Tool == value)
                {
                    return;
                }

                base.Tool = value;

                if (ToolChanged != null)
                    ToolChanged(this, new EventArgs());
            }
        }

        public Point IntellisenseLocation { get { return mCreateInstanceIntellisense.Location; } }

        public CreateInstanceIntellisense CreateInstanceIntellisense { get { return mCreateInstanceIntellisense; } }

        public override float DocScale
        {
            get
            {
                return base.DocScale;
            }
            set
            {
                // An unchanged scale returns before any work is done, so the automator is not
                // updated and no event is raised.
                if (this.DocScale == value)
                    return;

                base.DocScale = value;

                // Reads the scale back through the getter after the base assignment, so the
                // automator stores the value the base view actually holds. DocScaleChanged is
                // raised only after that.
                this.mAutomator.DocumentScale = this.DocScale;

                if (this.DocScaleChanged != null)
                    this.DocScaleChanged(this, new EventArgs());
            }
        }
        #endregion Properties

        #region Event Handlers

        /// <summary>
        /// A Sensitive change on a component whose parent is the global container or this automator
        /// is resynced first, even when old and new values are equal. Otherwise unchanged values
        /// are ignored, key-provider changes stop at the key-provider branch, and the rest is
        /// handled only for the automator itself.
        /// </summary>
        private void CompChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            // Member can be null, and then propName is null and matches none of the cases below.
            string propName = e.Member?.Name;

            if (propName == ExtendedProperty.Sensitive)
            {
                var component = e.Component as IComponent;
                if (component != null)
                {
                    var compId = ExtendedProperty.GetUniqueId(component);
                    var globId = mSelectionControlBridge.GetGlobalContainer().Id;
                    // Only components directly under the global container or directly under this
                    // automator qualify. This check runs before the value comparison, so such a
                    // change is always resynced.
                    if (compId.ParentId == globId || compId.ParentId == Automator.Id)
                    {
                        ResyncComponent(e.Component);
                        return;
                    }
                }
            }

            if (e.NewValue == e.OldValue)
                return;

            // Every IKeyProvider change returns from this branch whatever member changed, so
            // providers never reach the rename logic below.
            if (e.Component is IKeyProvider)
            {
                if (e.Member?.Name == "UseKeysOrQuery")
                {
                    var providerId = ExtendedProperty.GetUniqueId((IComponent)e.Component);
                    // Each ConnectionBlock whose host instance id equals the provider's id
                    // refreshes its key contexts, lays out the key for that provider, and then
                    // lays out the whole block last.
                    foreach (GoObject obj in this.mDocument)
                    {
                        var block = obj as ConnectionBlock;
                        if (block != null)
                        {
                            if (block.ConnectableHost != null && block.ConnectableHost.InstanceUniqueId == providerId)
                            {
                                block.KeyFittingBlock.RefreshKeyContexts();
                                block.KeyFittingBlock.LayoutKey(providerId);
                                block.Layout();
                            }
                        }
                    }
                }
                return;
            }

            if (!ReferenceEquals(e.Component, this.Automator))
                return;

            // Renaming the automator: each ConnectableHost in its container whose InstanceUniqueId
            // matches takes the new name, then the workspace file is renamed and the automator
            // resynced.
            if (propName == "Name" || propName == "LabelName")
            {
                var compId = ExtendedProperty.GetUniqueId((IComponent)e.Component);
                var newContainerName = e.NewValue.ToString();

                foreach (ConnectableHost host in from IComponent comp in this.Automator.Container.Components
                                                 let host = comp as ConnectableHost
                                                 where host != null && compId == host.InstanceUniqueId
                                                 select host)
                {
                    host.ComponentName = newContainerName;
                    // This assignment sits inside the loop, so Automator.Name is set only when at
                    // least one matching host exists.
                    this.Automator.Name = newContainerName;
                }

                var existingPath = mWorkspaceIndexBridge.GetPath(compId.ToString());
                // The directory and extension are kept and only the file name changes: for
                // example, dir/Old.ext with the new value New becomes dir/New.ext.
                var newFile = Path.Combine(Path.GetDirectoryName(existingPath), e.NewValue + Path.GetExtension(existingPath));
                mWorkspaceIndexBridge.RenameFile(existingPath, newFile);

                ResyncComponent(e.Component);
                return;
            }

            if (propName == ExtendedProperty.Sensitive)
            {
                // Reached only for a Sensitive change on the automator that did not pass the
                // parent check above and whose value actually changed.
                ResyncComponent(e.Component);
                return;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // On a left click the previous linking port is always cleared. A hit ConnectionPort
            // (not the grid) is remembered so OnMouseUp can start a link from it. A click on empty
            // space or the grid stores the popup point read by LastContextMenuLocation and selects
            // the automator.
            if (e.Button == MouseButtons.Left)
            {
                var docPoint = ConvertViewToDoc(new Point(e.X, e.Y));
                mLinkingPort = null;
                var obj = PickObject(true, true, docPoint, false);
                if (obj != null && obj is not GoGrid)
                {
                    var port = obj as ConnectionPort;
                    if (port != null)
                    {
                        mLinkingPort = port;
                    }
                }
                else
                {
                    mMenuPopupPoint = new Point(e.X, e.Y);
                    mSelectionService?.SetSelectedComponents(new[] { mAutomator });
                }
            }
            // The base handler runs for every button, after the bookkeeping above.
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Ctrl+left drag pans around the view centre. For example, an 800x600 display with
            // 17-pixel scroll bars gives a centre of (400,300) and an AutoPanRegion of 383x283;
            // DoAutoPan then pans by the cursor's offset from that centre.
            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.Control)
            {
                var zeroZeroPoint = new Point(this.DisplayRectangle.Width / 2, this.DisplayRectangle.Height / 2);
                AutoPanRegion = new Size(zeroZeroPoint.X - VerticalScrollBar.Width, zeroZeroPoint.Y - HorizontalScrollBar.Height);
                mPanningActivated = true;
                DoAutoPan(zeroZeroPoint, e.Location);
            }
            base.OnMouseMove(e);
        }

        public IConnectionBlock AddBlockFromBlueDot(IConnectionPort blueDotPort, MemberInfo memberInfo)
        {
            // Both arguments are required. The new block uses the root host's instance type and
            // the single member, is placed at Point.Empty, and is owned by the port's host id.
            if (blueDotPort == null)
                throw new ArgumentNullException("blueDotPort");
            if (memberInfo == null)
                throw new ArgumentNullException("memberInfo");

            var type = blueDotPort.ConnectableHost.RootConnectableHost.InstanceType;

            // The direct cast throws InvalidCastException if AddComponentToDocument returns
            // something that is not an IConnectionBlock.
            var blockEventArgs = (IConnectionBlock)AddComponentToDocument(null, blueDotPort.ConnectableHost.InstanceUniqueId, type, new[] { memberInfo }, string.Empty, Point.Empty, true, true);

            MemberTypes parentMemberType;
            string parentMemberName;
            // The port's member is passed as a PropertyInfo, or as null when it is not a property,
            // with an empty sub-path. This yields the parent member name and type that SetParent
            // needs.
            GetParentMemberTypeAndFullSubMemberPath(blueDotPort.MemberInfo as PropertyInfo,
                blueDotPort.ConnectableHost,
                "",
                out parentMemberType, out parentMemberName);

            blockEventArgs.ConnectableHost.SetParent((ConnectableHost)blueDotPort.ConnectableHost, blueDotPort.MemberName, parentMemberName, parentMemberType, blueDotPort.DataType);
            // SetParent must come before Resync so that the resync sees the new parent link.
            blockEventArgs.Resync();

            return blockEventArgs;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var docPoint = ConvertViewToDoc(new Point(e.X, e.Y));
                // Link handling starts only when the drag began on a property port that is a valid
                // link source.
                if (mLinkingPort != null && mLinkingPort.MemberInfo is PropertyInfo && mLinkingPort.IsValidFrom)
                {
                    // The release must also fall on a point that IsValidPointForTargetPort
                    // accepts, judged with mLinkingPort still set.
                    if (this.Bounds.Contains(new Point(e.X, e.Y)) && IsValidPointForTargetPort(docPoint))
                    {
                        switch (mLinkingPort.PortStyle)
                        {
                            case ConnectionPortStyle.Execution:
                                var screenPoint = this.PointToScreen(new Point(e.Location.X, e.Location.Y));

                                mAutomationUIBridge.ShowQuickAdd(Automator, screenPoint,
                                     new PointF((int)docPoint.X, (int)(docPoint.Y - DESIGNBLOCK_INPORT_MARGIN)));

                                break;
                            case ConnectionPortStyle.Data:
                                var dataPropInfo = mLinkingPort.MemberInfo as PropertyInfo;
                                if (dataPropInfo != null)
                                {
                                    var referencedType = TypeHelper.GetReferencedType(mLinkingPort.DataType);

                                    var memberSelection = mAutomationUIBridge.PromptUserForMemberSelect(AutomationId,
                                            mLinkingPort.MemberInfo.GetMemberDisplayName(),
                                            referencedType);

                                    // A null selection means the prompt produced nothing, and then
                                    // no block is created.
                                    if (memberSelection != null)
                                    {
                                        MemberTypes parentMemberType;
                                        string parentMemberName;
                                        GetParentMemberTypeAndFullSubMemberPath(dataPropInfo,
                                            mLinkingPort.ConnectableHost,
                                            memberSelection.SubPropertyName,
                                            out parentMemberType, out parentMemberName);

                                        // The block is placed at the drop point truncated to whole
                                        // pixels, built from the selected members, and owned by
                                        // the linking port's host.
                                        var block = AddComponentToDocument(null, mLinkingPort.ConnectableHost.InstanceUniqueId, typeof(object), memberSelection.SelectedMembers.ToArray(), string.Empty, Point.Truncate(docPoint), true, true) as IConnectionBlock;

                                        // A failed creation throws an exception whose message
                                        // names the host, the parent member path and the first
                                        // selected member.
                                        if (block == null)
                                            throw new ApplicationException($"Failed to create block for {mLinkingPort.ConnectableHost.InstanceName}.{parentMemberName}.{memberSelection.SelectedMembers.FirstOrDefault()?.Name}");

                                        block.ConnectableHost.SetParent((ConnectableHost)mLinkingPort.ConnectableHost, dataPropInfo.Name, parentMemberName, parentMemberType, mLinkingPort.DataType);
                                        block.Resync();

                                        // Looks up blocks by UniqueId rather than
                                        // InstanceUniqueId; First throws if no block exists for
                                        // that host. The parent block is highlighted and tracked
                                        // in mHighlightedBlocks.
                                        var highlightBlock = mDocument.GetBlocksForConnectableHostId(mLinkingPort.ConnectableHost.UniqueId).First();
                                        mHighlightedBlocks.Add(highlightBlock);
                                        highlightBlock.SetHighlight(HighlightType.Parent);

                                        // The base call below then receives a zero-click event at
                                        // (0,0) instead of the original release.
                                        e = new MouseEventArgs(e.Button, 0, 0, 0, 0);
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            // While an AutomationTool is the active tool, the base mouse-up handling is skipped
            // entirely.
            if (!(this.Tool is AutomationTool))
                base.OnMouseUp(e);
        }

        public override void DoWheel(GoInputEventArgs args)
        {
            // With Ctrl held, a positive delta such as 120 raises a zoom-in request and a negative
            // delta such as -120 a zoom-out; the base wheel handling still runs in both cases.
            var control = (Control.ModifierKeys & Keys.Control) == Keys.Control;
            if (control)
            {
                ZoomScaleChanged?.Invoke(this, new ZoomScaleChangeEventArgs() { IsZoomIn = args.Delta > 0 });
            }

            base.DoWheel(args);
        }

        private void ShellThemeService_ThemeChanged(object sender, EventArgs e)
        {
            // The background colour is taken from the shell theme before ShellStateUpdate runs.
            BackColor = mShellThemeService.GetAutomationColor(AutomationColors.DesignerBack);
            ShellStateUpdate();
        }

        private void AutomationThemeService_ThemeChanged(object sender, EventArgs e)
        {
            // Restyling runs through mUIService.Invoke with document change events suppressed. The
            // finally block ends suppression even if UpdateStyle throws.
            mUIService.Invoke(new System.Action(() =>
            {
                AutomationDocument.BeginSuppressChangeEvents();

                try
                {
                    this.UpdateStyle(true);
                }
                finally
                {
                    AutomationDocument.EndSuppressChangeEvents();
                };

            }), null);
        }

        private void AutomationDesignerControl_GotFocus(object sender, EventArgs e)
        {
            // Focusing the designer republishes its selection.
            SendSelectionEvent();
        }

        private void AutomationDesignerControl_VisibleChanged(object sender, EventArgs e)
        {
            // Focus is taken on a visibility change only while an EditControl exists.
            if (this.EditControl != null)
                Focus();
        }

        private bool IsValidPointForTargetPort(PointF docPoint)
        {
            //is the drop point on another block?
            var blockUnderCursor = GetBlocks().Any(block => block.Bounds.Contains(docPoint));
            if (blockUnderCursor)
                return false;

            var obj = PickObject(true, true, docPoint, false);
            if (obj is GoPort)
                return !GoPort.IsInSameNode(mLinkingPort, (GoPort)obj);

            var link = obj as AutomationLink;
            if (link != null && !GetBlocks().Any(block => block.Bounds.Contains(link.ToArrowEndPoint)))
                return true;

            return false;
        }

        private bool SupportsDragDrop(ComponentIdentity compId)
        {
            // A component that the index cannot resolve, or a missing capabilities service, counts
            // as supporting drag and drop; otherwise the service decides.
            var component = mCompIndexService.GetInstance(compId);

            if (component == null)
                return true;

            if (mObjectExplorerCapabilitiesService == null)
                return true;

            return mObjectExplorerCapabilitiesService.SupportsFeature(
                component,
                ObjectExplorerFeature.DragDrop);
        }

        private RectangleF GetSurroundingRectangle(IEnumerable<GoObject> objects)
        {
            // Null or empty input throws. Otherwise the result is the union of all bounds:
            // (0,0,10,10) and (20,5,5,20) give x 0, y 0, right 25, bottom 25, so (0,0,25,25).
            if (objects == null)
                throw new ArgumentNullException("objects");

            if (!objects.Any())
                throw new ArgumentException("Must provide at least 1 object to get surrounding rectangle.", "objects");

            var x = objects.Min(o => o.Bounds.Left);
            var y = objects.Min(o => o.Bounds.Top);
            var right = objects.Max(o => o.Bounds.Right);
            var bottom = objects.Max(o => o.Bounds.Bottom);

            return new RectangleF(x, y, right - x, bottom - y);
        }

        #endregion Event Handlers

        #region Methods

        #region ScrollBars

        private void LayoutVScrollBars()
        {
            // Does nothing until the automator is sited. The first call creates the WPF bar, hides
            // GoView's vertical bar and docks the host on the right with the old bar's bounds.
            if (mAutomator?.Site == null)
                return;

            if (mNewVScrollBar == null)
            {
                mNewVScrollBar = new System.Windows.Controls.Primitives.ScrollBar() { Orientation = System.Windows.Controls.Orientation.Vertical, Width = 1d, Height = 1d, AllowDrop = true };

                ShowVerticalScrollBar = GoViewScrollBarVisibility.Hide;

                var scrollBarHost = new ElementHost
                {
                    Dock = DockStyle.Right,
                    Child = mNewVScrollBar
                };

                Controls.Add(scrollBarHost);
                scrollBarHost.Top = this.VerticalScrollBar.Top;
                scrollBarHost.Left = this.VerticalScrollBar.Left;
                scrollBarHost.Width = this.VerticalScrollBar.Width;
                scrollBarHost.Height = this.VerticalScrollBar.Height;

                // These subscriptions are added only when the bar is created, so each handler is
                // attached once. Later GoView value changes re-run this method to copy state
                // across.
                this.VerticalScrollBar.ValueChanged += (sender, args) => { LayoutVScrollBars(); };
                mNewVScrollBar.Scroll += OnVerticalScrollBarScroll;
                mNewVScrollBar.DragOver += OnScrollBarDragOver;
            }

            mNewVScrollBar.SmallChange = this.VerticalScrollBar.SmallChange;
            mNewVScrollBar.LargeChange = this.VerticalScrollBar.LargeChange;
            mNewVScrollBar.Minimum = this.VerticalScrollBar.Minimum;
            // The WPF maximum is 95% of GoView's maximum, so a maximum of 1000 becomes 950. The
            // viewport size below uses the control height.
            mNewVScrollBar.Maximum = this.VerticalScrollBar.Maximum * 0.95;

            mNewVScrollBar.Value = this.VerticalScrollBar.Value;
            mNewVScrollBar.ViewportSize = this.Height;
        }

        private void LayoutHScrollBars()
        {
            // Mirrors the vertical setup: the bar is docked at the bottom, and the viewport size
            // is taken from the control width.
            if (mAutomator?.Site == null)
                return;

            if (mNewHScrollBar == null)
            {
                mNewHScrollBar = new System.Windows.Controls.Primitives.ScrollBar() { Orientation = System.Windows.Controls.Orientation.Horizontal, Width = 1d, Height = 1d, AllowDrop = true };

                ShowHorizontalScrollBar = GoViewScrollBarVisibility.Hide;

                var scrollBarHost = new ElementHost
                {
                    Dock = DockStyle.Bottom,
                    Child = mNewHScrollBar
                };

                Controls.Add(scrollBarHost);
                scrollBarHost.Top = this.HorizontalScrollBar.Top;
                scrollBarHost.Left = this.HorizontalScrollBar.Left;
                scrollBarHost.Width = this.HorizontalScrollBar.Width;
                scrollBarHost.Height = this.HorizontalScrollBar.Height;

                this.HorizontalScrollBar.ValueChanged += (sender, args) => { LayoutHScrollBars(); };
                mNewHScrollBar.Scroll += OnHorizontalScrollBarScroll;
                mNewHScrollBar.DragOver += OnScrollBarDragOver;
            }

            mNewHScrollBar.SmallChange = this.HorizontalScrollBar.SmallChange;
            mNewHScrollBar.LargeChange = this.HorizontalScrollBar.LargeChange;
            mNewHScrollBar.Minimum = this.HorizontalScrollBar.Minimum;
            // Uses the same 95% scaling as the vertical bar, so a maximum of 2000 becomes 1900.
            mNewHScrollBar.Maximum = this.HorizontalScrollBar.Maximum * 0.95;

            mNewHScrollBar.Value = this.HorizontalScrollBar.Value;
            mNewHScrollBar.ViewportSize = this.Width;
        }

        private void OnScrollBarDragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Deferred with BeginInvoke, then auto-scrolls using the current mouse position
            // converted to client coordinates.
            this.BeginInvoke(new System.Action(() =>
            {
                DoAutoScroll(this.PointToClient(Control.MousePosition));
            }));
        }

        private void OnVerticalScrollBarScroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs args)
        {
            // WPF and WinForms scroll event types share member names, so ThumbTrack maps to
            // ThumbTrack. The new value is truncated, so 42.9 becomes 42, before GoView's hidden
            // bar handles the scroll.
            Enum.TryParse(args.ScrollEventType.ToString(), true, out System.Windows.Forms.ScrollEventType eventType);
            var newArgs = new System.Windows.Forms.ScrollEventArgs(eventType, (int)args.NewValue, ScrollOrientation.VerticalScroll);
            HandleScroll(this.VerticalScrollBar, newArgs);
        }

        private void OnHorizontalScrollBarScroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs args)
        {
            // The same name-based conversion and truncation as the vertical handler, applied to
            // the horizontal bar.
            Enum.TryParse(args.ScrollEventType.ToString(), true, out System.Windows.Forms.ScrollEventType eventType);
            var newArgs = new System.Windows.Forms.ScrollEventArgs(eventType, (int)args.NewValue, ScrollOrientation.HorizontalScroll);
            HandleScroll(this.HorizontalScrollBar, newArgs);
        }
        #endregion ScrollBars

        #region IAutomationDesigner

        public void SetReviewReadOnly(bool isReadOnly)
        {
            // mBaseIsReadOnly cannot be cleared from here. Passing true also removes the context
            // menu, and passing false does not restore it.
            mIsReadOnly = isReadOnly || mBaseIsReadOnly;
            if (isReadOnly)
            {
                ContextMenuStrip = null;
            }
        }

        public Point EntryPointPosition { get; set; }

        public Point ExitLabelPosition { get; set; }

        public bool ArrangeEntryExitBlocks { get; set; }

        public AutoArrangeOptions ArrangeOption { get; set; }

        public bool IsReadOnly { get { return mIsReadOnly; } }

        /// <summary>
        /// Set in OnMouseDown when a left click lands on empty space or the grid.
        /// </summary>
        public Point LastContextMenuLocation { get { return mMenuPopupPoint; } }

        #endregion IAutomationDesigner

        #endregion Methods
    }
}
