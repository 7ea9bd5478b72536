// Stands in for Northwoods.Go.dll (GoDiagram for Windows Forms): the document, the view that shows and edits
// it, the selection, tools, input events and context menus. A small working replacement with the members the
// product calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Northwoods.Go
{
    public enum GoInputState { Cancel, Start, Continue, Finish }
    public enum GoViewGridStyle { None, Dot, Cross, Line, HorizontalLine, VerticalLine }
    public enum GoViewSnapStyle { None, Jump, After }
    public enum GoViewScrollBarVisibility { Hide, Show, IfNeeded }
    public enum GoPickInRectangleStyle { Enclosed, Intersects, SelectableOnlyEnclosed, SelectableOnlyIntersects }

    public delegate void GoInputEventHandler(object sender, GoInputEventArgs e);
    public delegate void GoObjectEventHandler(object sender, GoObjectEventArgs e);
    public delegate void GoSelectionEventHandler(object sender, GoSelectionEventArgs e);
    public delegate void GoObjectEnterLeaveEventHandler(object sender, GoObjectEnterLeaveEventArgs e);

    /// <summary>A mouse or keyboard input, in view and document coordinates.</summary>
    public class GoInputEventArgs : EventArgs
    {
        public GoInputEventArgs() { }

        public GoInputEventArgs(GoInputEventArgs evt)
        {
            if (evt == null) return;
            ViewPoint = evt.ViewPoint; DocPoint = evt.DocPoint; Buttons = evt.Buttons; Modifiers = evt.Modifiers;
            Delta = evt.Delta; Key = evt.Key; DoubleClick = evt.DoubleClick; MouseEventArgs = evt.MouseEventArgs;
        }

        public Point ViewPoint { get; set; }
        public PointF DocPoint { get; set; }
        public MouseButtons Buttons { get; set; }
        public Keys Modifiers { get; set; }
        public Keys Key { get; set; }
        public int Delta { get; set; }
        public bool DoubleClick { get; set; }
        public MouseEventArgs MouseEventArgs { get; set; }
        public bool Control => (Modifiers & Keys.Control) != 0;
        public bool Shift => (Modifiers & Keys.Shift) != 0;
        public bool Alt => (Modifiers & Keys.Alt) != 0;
    }

    public class GoObjectEventArgs : GoInputEventArgs
    {
        public GoObjectEventArgs(GoObject obj, GoInputEventArgs evt) : base(evt)
        {
            GoObject = obj;
        }

        public GoObject GoObject { get; }
    }

    public class GoSelectionEventArgs : EventArgs
    {
        public GoSelectionEventArgs(GoObject obj)
        {
            GoObject = obj;
        }

        public GoObject GoObject { get; }
    }

    public class GoObjectEnterLeaveEventArgs : GoInputEventArgs
    {
        public GoObjectEnterLeaveEventArgs(GoObject from, GoObject to, GoInputEventArgs evt) : base(evt)
        {
            From = from;
            To = to;
        }

        public GoObject From { get; }
        public GoObject To { get; }
    }

    /// <summary>An ordered set of objects.</summary>
    public class GoCollection : IGoCollection
    {
        private readonly List<GoObject> mItems = new List<GoObject>();

        public int Count => mItems.Count;
        public bool IsEmpty => mItems.Count == 0;
        public GoObject First => mItems.FirstOrDefault();

        public virtual void Add(GoObject obj)
        {
            if (obj != null && !mItems.Contains(obj)) mItems.Add(obj);
        }

        public void AddRange(IEnumerable<GoObject> objs)
        {
            foreach (var obj in objs) Add(obj);
        }

        public virtual bool Remove(GoObject obj) => mItems.Remove(obj);
        public bool Contains(GoObject obj) => mItems.Contains(obj);
        public virtual void Clear() => mItems.Clear();
        public GoObject[] CopyArray() => mItems.ToArray();
        public IEnumerator<GoObject> GetEnumerator() => mItems.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The objects selected in one view; selecting tells the objects and the view.</summary>
    public class GoSelection : GoCollection
    {
        public GoSelection(GoView view)
        {
            View = view;
        }

        public GoView View { get; }

        public GoObject Primary => First;

        /// <summary>Whether the view that holds this selection has the keyboard focus; it is drawn in the primary colour then.</summary>
        public bool Focused { get; set; } = true;

        public override void Add(GoObject obj)
        {
            if (obj == null || Contains(obj)) return;
            base.Add(obj);
            obj.OnGotSelection(this);
            View?.RaiseObjectGotSelection(obj);
            View?.Invalidate();
        }

        public override bool Remove(GoObject obj)
        {
            if (!base.Remove(obj)) return false;
            obj.OnLostSelection(this);
            View?.RaiseObjectLostSelection(obj);
            View?.Invalidate();
            return true;
        }

        public override void Clear()
        {
            foreach (var obj in CopyArray()) Remove(obj);
        }

        /// <summary>Makes the object the only one selected.</summary>
        public void Select(GoObject obj)
        {
            foreach (var other in CopyArray().Where(o => o != obj)) Remove(other);
            Add(obj);
        }

        public void Toggle(GoObject obj)
        {
            if (Contains(obj)) Remove(obj); else Add(obj);
        }
    }

    /// <summary>The top-level objects of a diagram, shown by any number of views.</summary>
    public class GoDocument : IGoCollection
    {
        private readonly List<GoObject> mObjects = new List<GoObject>();
        private GoLayer mDefaultLayer;

        /// <summary>The layer of the document's objects: its order is the order they are drawn in.</summary>
        public GoLayer DefaultLayer => mDefaultLayer ?? (mDefaultLayer = new GoLayer(mObjects, RaiseChanged));

        public event EventHandler Changed;

        public int Count => mObjects.Count;

        public virtual void Add(GoObject obj)
        {
            if (obj == null || mObjects.Contains(obj)) return;
            obj.Parent?.Remove(obj);
            obj.mDocument?.Remove(obj);
            obj.mDocument = this;
            mObjects.Add(obj);
            RaiseChanged();
        }

        public virtual bool Remove(GoObject obj)
        {
            if (obj == null || !mObjects.Remove(obj)) return false;
            obj.mDocument = null;
            if (obj is GoLink link) link.Unlink();
            RaiseChanged();
            return true;
        }

        public bool Contains(GoObject obj) => obj != null && obj.Document == this;

        public void Clear()
        {
            foreach (var obj in mObjects.ToArray()) Remove(obj);
        }

        public GoObject[] CopyArray() => mObjects.ToArray();

        public IEnumerator<GoObject> GetEnumerator() => mObjects.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void RaiseChanged() => Changed?.Invoke(this, EventArgs.Empty);

        /// <summary>The union of the bounds of the visible objects of the collection.</summary>
        public static RectangleF ComputeBounds(IGoCollection coll, GoView view)
        {
            RectangleF? union = null;
            foreach (var obj in coll)
            {
                if (!obj.CanView()) continue;
                union = union.HasValue ? RectangleF.Union(union.Value, obj.Bounds) : obj.Bounds;
            }
            return union ?? RectangleF.Empty;
        }

        public static RectangleF ComputeBounds(IEnumerable<GoObject> objs)
        {
            var coll = new GoCollection();
            coll.AddRange(objs);
            return ComputeBounds(coll, null);
        }

        /// <summary>The top-level objects enclosed by or crossing the rectangle.</summary>
        public IGoCollection PickObjectsInRectangle(RectangleF rect, GoPickInRectangleStyle style, IGoCollection coll, int max)
        {
            coll = coll ?? new GoCollection();
            foreach (var obj in mObjects)
            {
                if (coll.Count >= max) break;
                if (!obj.CanView()) continue;
                bool selectableOnly = style == GoPickInRectangleStyle.SelectableOnlyEnclosed || style == GoPickInRectangleStyle.SelectableOnlyIntersects;
                if (selectableOnly && !obj.CanSelect()) continue;
                bool enclosed = style == GoPickInRectangleStyle.Enclosed || style == GoPickInRectangleStyle.SelectableOnlyEnclosed;
                if (enclosed ? rect.Contains(obj.Bounds) : rect.IntersectsWith(obj.Bounds)) coll.Add(obj);
            }
            return coll;
        }

        public GoObject PickObject(PointF p, bool selectableOnly)
        {
            for (int i = mObjects.Count - 1; i >= 0; i--)
            {
                var obj = mObjects[i];
                if (!obj.Visible || !obj.ContainsPoint(p)) continue;
                if (obj is GoGroup g)
                {
                    var picked = g.PickObject(p, selectableOnly);
                    if (picked != null) return picked;
                }
                if (!selectableOnly || obj.CanSelect()) return obj;
            }
            return null;
        }
    }

    public interface IGoTool
    {
        GoView View { get; set; }
        void Start();
        void Stop();
        void DoMouseDown();
        void DoMouseMove();
        void DoMouseUp();
    }

    /// <summary>A mode of the view that handles its mouse input.</summary>
    public abstract class GoTool : IGoTool
    {
        protected GoTool(GoView view)
        {
            View = view;
        }

        public GoView View { get; set; }

        public GoInputEventArgs LastInput => View?.LastInput;

        public GoSelection Selection => View?.Selection;

        public virtual void Start() { }
        public virtual void Stop() { }
        public virtual void DoMouseDown() { }
        public virtual void DoMouseMove() { }
        public virtual void DoMouseUp() => StopTool();

        public void StopTool()
        {
            if (View != null && View.Tool == this) View.Tool = null;
        }
    }

    /// <summary>Draws a new link or reconnects an existing one.</summary>
    public class GoToolLinking : GoTool
    {
        public GoToolLinking(GoView view) : base(view) { }

        protected IGoLink OriginalLink { get; private set; }
        protected IGoPort OriginalFromPort { get; private set; }
        protected IGoPort OriginalToPort { get; private set; }
        protected bool Forwards { get; private set; }

        public virtual void StartRelink(IGoLink oldlink, bool forwards, PointF dc)
        {
            OriginalLink = oldlink;
            OriginalFromPort = oldlink?.FromPort;
            OriginalToPort = oldlink?.ToPort;
            Forwards = forwards;
        }

        public virtual void DoRelink(IGoLink oldlink, IGoPort fromPort, IGoPort toPort)
        {
            oldlink.FromPort = fromPort;
            oldlink.ToPort = toPort;
            View?.RaiseLinkRelinked(oldlink.GoObject);
        }

        public virtual void DoNoRelink(IGoLink oldlink, IGoPort fromPort, IGoPort toPort) => DoCancelRelink(oldlink, fromPort, toPort);

        public virtual void DoCancelRelink(IGoLink oldlink, IGoPort fromPort, IGoPort toPort)
        {
            if (oldlink == null) return;
            oldlink.FromPort = OriginalFromPort;
            oldlink.ToPort = OriginalToPort;
        }

        public override void DoMouseUp()
        {
            var link = OriginalLink;
            if (link != null)
            {
                var port = View.PickObject(true, false, LastInput.DocPoint, false) as IGoPort;
                var from = Forwards ? link.FromPort : port;
                var to = Forwards ? port : link.ToPort;
                if (port == null) DoNoRelink(link, from, to); else DoRelink(link, from, to);
            }
            base.DoMouseUp();
        }
    }

    public class GoToolRelinking : GoToolLinking
    {
        public GoToolRelinking(GoView view) : base(view) { }
    }

    public class GoToolStripMenuItem : ToolStripMenuItem
    {
        public GoToolStripMenuItem() { }
        public GoToolStripMenuItem(string text) : base(text) { }
        public GoToolStripMenuItem(string text, EventHandler onClick) : base(text, null, onClick) { }
        public GoToolStripMenuItem(string text, EventHandler onClick, Keys shortcutKeys) : base(text, null, onClick, shortcutKeys) { }
    }

    public class GoToolStripSeparator : ToolStripSeparator
    {
    }

    /// <summary>The drawing order of a document's objects.</summary>
    public class GoLayer
    {
        private readonly List<GoObject> mObjects;
        private readonly Action mChanged;

        internal GoLayer(List<GoObject> objects, Action changed)
        {
            mObjects = objects;
            mChanged = changed;
        }

        /// <summary>Moves <paramref name="obj"/> to be drawn just after <paramref name="dest"/>; with no
        /// <paramref name="dest"/>, after all others (in front).</summary>
        public void MoveAfter(GoObject dest, GoObject obj)
        {
            if (obj == null || !mObjects.Remove(obj)) return;
            int index = dest == null ? -1 : mObjects.IndexOf(dest);
            if (index < 0) mObjects.Add(obj); else mObjects.Insert(index + 1, obj);
            mChanged();
        }
    }

    /// <summary>A context menu for a view.</summary>
    public class GoContextMenuStrip : ContextMenuStrip
    {
        public GoContextMenuStrip(GoView view)
        {
            View = view;
        }

        public GoView View { get; }

        public void Add(ToolStripItem item) => Items.Add(item);

        public void Add(int index, ToolStripItem item) => Items.Insert(index, item);

        public ToolStripMenuItem Add(string text, EventHandler onClick)
        {
            var item = new GoToolStripMenuItem(text, onClick);
            Items.Add(item);
            return item;
        }

        public void AddSeparator() => Items.Add(new GoToolStripSeparator());

        /// <summary>Adds an item after a separator, unless the menu is empty or already ends with one.</summary>
        public void AddGroupItem(ToolStripItem item)
        {
            if (Items.Count > 0 && !(Items[Items.Count - 1] is ToolStripSeparator)) AddSeparator();
            Items.Add(item);
        }
    }

    /// <summary>A control that shows a document, scaled and scrolled, and lets the user select, move and edit its objects.</summary>
    public class GoView : Control
    {
        private GoDocument mDocument;
        private float mDocScale = 1f;
        private PointF mDocPosition;
        private IGoTool mTool;
        private GoObject mHoverObject;
        private Point mDragStart;
        private bool mDragging;
        private readonly List<GoObject> mCopyBuffer = new List<GoObject>();

        /// <summary>The licence key given by the application. This stand-in validates no key: every view
        /// shows that it runs unlicensed.</summary>
        public static string LicenseKey { get; set; }

        public GoView() : this(null) { }

        public GoView(GoDocument doc)
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Selection = new GoSelection(this);
            HorizontalScrollBar = new HScrollBar { Dock = DockStyle.Bottom };
            VerticalScrollBar = new VScrollBar { Dock = DockStyle.Right };
            HorizontalScrollBar.Scroll += HandleScroll;
            VerticalScrollBar.Scroll += HandleScroll;
            Controls.Add(HorizontalScrollBar);
            Controls.Add(VerticalScrollBar);
            Document = doc ?? new GoDocument();
        }

        public GoDocument Document
        {
            get => mDocument;
            set
            {
                if (mDocument != null) mDocument.Changed -= OnDocumentChanged;
                mDocument = value;
                if (mDocument != null) mDocument.Changed += OnDocumentChanged;
                Selection?.Clear();
                Invalidate();
            }
        }

        private void OnDocumentChanged(object sender, EventArgs e) => Invalidate();

        public GoSelection Selection { get; }

        /// <summary>The tooltip the view shows for the object under the mouse.</summary>
        public ToolTip ToolTip { get; set; }

        public BorderStyle BorderStyle { get; set; }

        private int mUpdateCount;

        /// <summary>Stops painting until the matching <see cref="EndUpdate"/>.</summary>
        public void BeginUpdate() => mUpdateCount++;

        public void EndUpdate()
        {
            if (mUpdateCount > 0 && --mUpdateCount == 0) Invalidate();
        }

        /// <summary>Ends scrolling that follows the mouse at the view's edge (this view scrolls only while dragging).</summary>
        public virtual void StopAutoScroll() { }

        /// <summary>The cursor the view shows when no tool sets another.</summary>
        public new Cursor DefaultCursor { get; set; } = Cursors.Default;

        /// <summary>Selects every selectable top-level object of the document.</summary>
        public virtual void SelectAll()
        {
            Selection.Clear();
            foreach (var obj in Document)
                if (obj.CanSelect()) Selection.Add(obj);
        }
        public GoInputEventArgs LastInput { get; private set; } = new GoInputEventArgs();
        public HScrollBar HorizontalScrollBar { get; }
        public VScrollBar VerticalScrollBar { get; }
        public GoControl EditControl { get; set; }
        public Type NewLinkClass { get; set; } = typeof(GoLink);

        public bool AllowSelect { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool AllowCopy { get; set; } = true;
        public bool AllowDelete { get; set; } = true;
        public bool AllowInsert { get; set; } = true;
        public bool AllowLink { get; set; } = true;
        public bool AllowEdit { get; set; } = true;
        public bool AllowResize { get; set; } = true;
        public bool AllowReshape { get; set; } = true;

        public Size AutoPanRegion { get; set; } = new Size(16, 16);
        public Size AutoScrollRegion { get; set; } = new Size(16, 16);
        public float BoundingHandlePenWidth { get; set; } = 1;
        public bool ContextClickSingleSelection { get; set; } = true;
        public bool DragsRealtime { get; set; } = true;
        public SizeF GridCellSize { get; set; } = new SizeF(50, 50);
        public GoViewSnapStyle GridSnapDrag { get; set; }
        public GoViewGridStyle GridStyle { get; set; }
        public Color GridColor { get; set; } = Color.LightGray;
        public InterpolationMode InterpolationMode { get; set; } = InterpolationMode.Default;
        public Color PrimarySelectionColor { get; set; } = Color.Chartreuse;
        public Color SecondarySelectionColor { get; set; } = Color.Cyan;
        public Color ShadowColor { get; set; } = Color.FromArgb(63, Color.Gray);
        public SizeF ShadowOffset { get; set; } = new SizeF(5, 5);
        public bool ShowsNegativeCoordinates { get; set; } = true;

        public GoViewScrollBarVisibility ShowHorizontalScrollBar
        {
            get => HorizontalScrollBar.Visible ? GoViewScrollBarVisibility.Show : GoViewScrollBarVisibility.Hide;
            set => HorizontalScrollBar.Visible = value != GoViewScrollBarVisibility.Hide;
        }

        public GoViewScrollBarVisibility ShowVerticalScrollBar
        {
            get => VerticalScrollBar.Visible ? GoViewScrollBarVisibility.Show : GoViewScrollBarVisibility.Hide;
            set => VerticalScrollBar.Visible = value != GoViewScrollBarVisibility.Hide;
        }

        public virtual float DocScale
        {
            get => mDocScale;
            set
            {
                if (value > 0 && value != mDocScale)
                {
                    mDocScale = value;
                    LayoutScrollBars(true);
                    Invalidate();
                }
            }
        }

        public virtual PointF DocPosition
        {
            get => mDocPosition;
            set
            {
                if (!ShowsNegativeCoordinates) value = new PointF(Math.Max(0, value.X), Math.Max(0, value.Y));
                if (value != mDocPosition)
                {
                    mDocPosition = value;
                    LayoutScrollBars(true);
                    Invalidate();
                }
            }
        }

        /// <summary>The part of the document the view shows.</summary>
        public RectangleF DocExtent => new RectangleF(mDocPosition, new SizeF(ClientSize.Width / mDocScale, ClientSize.Height / mDocScale));

        public virtual IGoTool Tool
        {
            get => mTool;
            set
            {
                if (mTool == value) return;
                mTool?.Stop();
                mTool = value;
                if (mTool != null)
                {
                    mTool.View = this;
                    mTool.Start();
                }
            }
        }

        public Point ConvertDocToView(PointF p) => new Point((int)Math.Round((p.X - mDocPosition.X) * mDocScale), (int)Math.Round((p.Y - mDocPosition.Y) * mDocScale));

        public Rectangle ConvertDocToView(RectangleF r)
        {
            var topLeft = ConvertDocToView(r.Location);
            return new Rectangle(topLeft, new Size((int)Math.Round(r.Width * mDocScale), (int)Math.Round(r.Height * mDocScale)));
        }

        public PointF ConvertViewToDoc(Point p) => new PointF(p.X / mDocScale + mDocPosition.X, p.Y / mDocScale + mDocPosition.Y);

        public PointF ConvertViewToDoc(PointF p) => new PointF(p.X / mDocScale + mDocPosition.X, p.Y / mDocScale + mDocPosition.Y);

        public RectangleF ComputeDocumentBounds() => mDocument == null ? RectangleF.Empty : GoDocument.ComputeBounds(mDocument);

        /// <summary>The object at the point (document coordinates when <paramref name="doc"/>, else view coordinates).</summary>
        public GoObject PickObject(bool doc, bool view, PointF p, bool selectableOnly)
        {
            var docPoint = doc ? p : ConvertViewToDoc(p);
            return mDocument?.PickObject(docPoint, selectableOnly);
        }

        /// <summary>The point moved onto the nearest grid point when the grid snaps.</summary>
        public virtual PointF SnapPoint(PointF p, GoObject obj)
        {
            if (GridSnapDrag == GoViewSnapStyle.None || GridCellSize.Width <= 0 || GridCellSize.Height <= 0) return p;
            return new PointF((float)Math.Round(p.X / GridCellSize.Width) * GridCellSize.Width, (float)Math.Round(p.Y / GridCellSize.Height) * GridCellSize.Height);
        }

        public void ScrollRectangleToVisible(RectangleF r)
        {
            var extent = DocExtent;
            if (extent.Contains(r)) return;
            float x = mDocPosition.X, y = mDocPosition.Y;
            if (r.Left < extent.Left) x = r.Left; else if (r.Right > extent.Right) x = r.Right - extent.Width;
            if (r.Top < extent.Top) y = r.Top; else if (r.Bottom > extent.Bottom) y = r.Bottom - extent.Height;
            DocPosition = new PointF(x, y);
        }

        public virtual bool CanSelectObjects() => AllowSelect;
        public virtual bool CanMoveObjects() => AllowMove;
        public virtual bool CanCopyObjects() => AllowCopy;
        public virtual bool CanDeleteObjects() => AllowDelete;
        public virtual bool CanInsertObjects() => AllowInsert;
        public virtual bool CanLinkObjects() => AllowLink;
        public virtual bool CanEditObjects() => AllowEdit;
        public virtual bool CanResizeObjects() => AllowResize;
        public virtual bool CanReshapeObjects() => AllowReshape;
        public virtual bool CanEditCut() => CanEditCopy() && CanDeleteObjects();
        public virtual bool CanEditCopy() => CanCopyObjects() && !Selection.IsEmpty;
        public virtual bool CanEditPaste() => CanInsertObjects() && mCopyBuffer.Count > 0;
        public virtual bool CanEditDelete() => CanDeleteObjects() && !Selection.IsEmpty;
        public virtual bool CanEditEdit() => CanEditObjects() && Selection.Primary != null && Selection.Primary.CanEdit();

        /// <summary>Keeps copies of the selected objects for <see cref="EditPaste"/>.</summary>
        public virtual void EditCopy()
        {
            mCopyBuffer.Clear();
            mCopyBuffer.AddRange(Selection.Where(o => o.CanCopy()).Select(o => o.Copy()));
        }

        public virtual void EditCut()
        {
            EditCopy();
            DeleteSelection(Selection);
        }

        /// <summary>Adds copies of the copied objects to the document and selects them.</summary>
        public virtual void EditPaste()
        {
            Selection.Clear();
            foreach (var obj in mCopyBuffer)
            {
                var copy = obj.Copy();
                mDocument.Add(copy);
                Selection.Add(copy);
            }
        }

        public virtual void Undo() { }
        public virtual void Redo() { }

        /// <summary>Removes the deletable objects of the selection from the document.</summary>
        public virtual void DeleteSelection(GoSelection sel)
        {
            foreach (var obj in sel.CopyArray())
            {
                if (!obj.CanDelete()) continue;
                sel.Remove(obj);
                obj.Remove();
            }
        }

        /// <summary>Moves the movable selected objects by the offset, snapping to the grid when asked.</summary>
        public virtual void MoveSelection(GoSelection sel, SizeF offset, bool grid)
        {
            foreach (var obj in sel.CopyArray())
            {
                var target = obj.DragsNode ? (GoObject)(obj.ParentNode as GoObject ?? obj) : obj;
                if (!target.CanMove()) continue;
                var p = new PointF(target.Left + offset.Width, target.Top + offset.Height);
                target.Position = grid ? SnapPoint(p, target) : p;
            }
            OnSelectionMoved(EventArgs.Empty);
        }

        /// <summary>Makes a link of <see cref="NewLinkClass"/> between the ports and adds it to the document.</summary>
        public virtual IGoLink CreateLink(IGoPort fromPort, IGoPort toPort)
        {
            var link = (IGoLink)Activator.CreateInstance(NewLinkClass);
            link.FromPort = fromPort;
            link.ToPort = toPort;
            mDocument.Add(link.GoObject);
            return link;
        }

        /// <summary>Scrolls with the wheel; with Control held, zooms.</summary>
        public virtual void DoWheel(GoInputEventArgs args)
        {
            if (args.Control)
            {
                DocScale = Math.Max(0.1f, Math.Min(10f, DocScale * (args.Delta > 0 ? 1.1f : 1 / 1.1f)));
            }
            else
            {
                var step = 3 * 16 / mDocScale * Math.Sign(args.Delta);
                DocPosition = args.Shift ? new PointF(mDocPosition.X - step, mDocPosition.Y) : new PointF(mDocPosition.X, mDocPosition.Y - step);
            }
        }

        protected virtual void DoAutoScroll(Point viewPnt)
        {
            float dx = 0, dy = 0;
            if (viewPnt.X < AutoScrollRegion.Width) dx = -16; else if (viewPnt.X > ClientSize.Width - AutoScrollRegion.Width) dx = 16;
            if (viewPnt.Y < AutoScrollRegion.Height) dy = -16; else if (viewPnt.Y > ClientSize.Height - AutoScrollRegion.Height) dy = 16;
            if (dx != 0 || dy != 0) DocPosition = new PointF(mDocPosition.X + dx / mDocScale, mDocPosition.Y + dy / mDocScale);
        }

        protected virtual void DoAutoPan(Point originPnt, Point viewPnt)
        {
            DocPosition = new PointF(mDocPosition.X + (viewPnt.X - originPnt.X) / 10f / mDocScale, mDocPosition.Y + (viewPnt.Y - originPnt.Y) / 10f / mDocScale);
        }

        protected virtual void DoExternalDrag(DragEventArgs e) { }

        protected virtual IGoCollection DoExternalDrop(DragEventArgs e) => new GoCollection();

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            DoExternalDrag(drgevent);
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            DoExternalDrop(drgevent);
        }

        /// <summary>Sets the scroll bars from the document bounds and the part shown.</summary>
        public virtual void LayoutScrollBars(bool update)
        {
            var bounds = RectangleF.Union(ComputeDocumentBounds(), DocExtent);
            SetBar(HorizontalScrollBar, bounds.Left, bounds.Right, DocExtent.Width, mDocPosition.X);
            SetBar(VerticalScrollBar, bounds.Top, bounds.Bottom, DocExtent.Height, mDocPosition.Y);
        }

        private static void SetBar(ScrollBar bar, float min, float max, float page, float value)
        {
            bar.Minimum = (int)Math.Floor(min);
            bar.Maximum = Math.Max(bar.Minimum, (int)Math.Ceiling(max));
            bar.LargeChange = Math.Max(1, (int)page);
            bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, (int)value));
        }

        protected virtual void HandleScroll(object sender, ScrollEventArgs e)
        {
            DocPosition = sender == HorizontalScrollBar ? new PointF(e.NewValue, mDocPosition.Y) : new PointF(mDocPosition.X, e.NewValue);
        }

        public event GoObjectEventHandler ObjectContextClicked;
        public event GoObjectEventHandler ObjectDoubleClicked;
        public event GoObjectEventHandler ObjectSingleClicked;
        public event GoInputEventHandler BackgroundContextClicked;
        public event GoInputEventHandler BackgroundDoubleClicked;
        public event GoSelectionEventHandler ObjectGotSelection;
        public event GoSelectionEventHandler ObjectLostSelection;
        public event GoSelectionEventHandler ObjectEdited;
        public event GoSelectionEventHandler LinkRelinked;
        public event GoObjectEnterLeaveEventHandler ObjectEnterLeave;
        public event EventHandler SelectionStarting;
        public event EventHandler SelectionFinished;
        public event EventHandler SelectionMoved;

        protected virtual void OnObjectContextClicked(GoObjectEventArgs evt) => ObjectContextClicked?.Invoke(this, evt);
        protected virtual void OnObjectDoubleClicked(GoObjectEventArgs evt) => ObjectDoubleClicked?.Invoke(this, evt);
        protected virtual void OnObjectSingleClicked(GoObjectEventArgs evt) => ObjectSingleClicked?.Invoke(this, evt);
        protected virtual void OnBackgroundContextClicked(GoInputEventArgs evt) => BackgroundContextClicked?.Invoke(this, evt);
        protected virtual void OnBackgroundDoubleClicked(GoInputEventArgs evt) => BackgroundDoubleClicked?.Invoke(this, evt);
        protected virtual void OnObjectGotSelection(GoSelectionEventArgs evt) => ObjectGotSelection?.Invoke(this, evt);
        protected virtual void OnObjectLostSelection(GoSelectionEventArgs evt) => ObjectLostSelection?.Invoke(this, evt);
        protected virtual void OnObjectEdited(GoSelectionEventArgs evt) => ObjectEdited?.Invoke(this, evt);
        protected virtual void OnLinkRelinked(GoSelectionEventArgs evt) => LinkRelinked?.Invoke(this, evt);
        protected virtual void OnObjectEnterLeave(GoObjectEnterLeaveEventArgs evt) => ObjectEnterLeave?.Invoke(this, evt);
        protected virtual void OnSelectionStarting(EventArgs evt) => SelectionStarting?.Invoke(this, evt);
        protected virtual void OnSelectionFinished(EventArgs evt) => SelectionFinished?.Invoke(this, evt);
        protected virtual void OnSelectionMoved(EventArgs evt) => SelectionMoved?.Invoke(this, evt);

        internal void RaiseObjectGotSelection(GoObject obj) => OnObjectGotSelection(new GoSelectionEventArgs(obj));
        internal void RaiseObjectLostSelection(GoObject obj) => OnObjectLostSelection(new GoSelectionEventArgs(obj));
        public void RaiseObjectEdited(GoObject obj) => OnObjectEdited(new GoSelectionEventArgs(obj));
        internal void RaiseLinkRelinked(GoObject obj) => OnLinkRelinked(new GoSelectionEventArgs(obj));

        private GoInputEventArgs MakeInput(MouseEventArgs e, bool doubleClick = false)
        {
            LastInput = new GoInputEventArgs
            {
                ViewPoint = e.Location,
                DocPoint = ConvertViewToDoc(e.Location),
                Buttons = e.Button,
                Modifiers = ModifierKeys,
                Delta = e.Delta,
                DoubleClick = doubleClick,
                MouseEventArgs = e,
            };
            return LastInput;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            var input = MakeInput(e);
            if (mTool != null)
            {
                mTool.DoMouseDown();
                return;
            }
            var picked = PickObject(true, false, input.DocPoint, true);
            if (e.Button == MouseButtons.Right)
            {
                if (picked == null)
                {
                    OnBackgroundContextClicked(input);
                    return;
                }
                if (ContextClickSingleSelection && !Selection.Contains(picked)) Selection.Select(picked);
                if (!picked.OnContextClick(input, this)) OnObjectContextClicked(new GoObjectEventArgs(picked, input));
                return;
            }
            OnSelectionStarting(EventArgs.Empty);
            if (picked == null)
            {
                Selection.Clear();
            }
            else if (input.Control)
            {
                Selection.Toggle(picked);
            }
            else if (!Selection.Contains(picked))
            {
                Selection.Select(picked);
            }
            OnSelectionFinished(EventArgs.Empty);
            mDragStart = e.Location;
            mDragging = picked != null && CanMoveObjects();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var input = MakeInput(e);
            if (mTool != null)
            {
                mTool.DoMouseMove();
                return;
            }
            var over = PickObject(true, false, input.DocPoint, false);
            if (over != mHoverObject)
            {
                OnObjectEnterLeave(new GoObjectEnterLeaveEventArgs(mHoverObject, over, input));
                mHoverObject = over;
            }
            if (mDragging && e.Button == MouseButtons.Left && e.Location != mDragStart)
            {
                var offset = new SizeF((e.X - mDragStart.X) / mDocScale, (e.Y - mDragStart.Y) / mDocScale);
                mDragStart = e.Location;
                MoveSelection(Selection, offset, false);
                DoAutoScroll(e.Location);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var input = MakeInput(e);
            if (mTool != null)
            {
                mTool.DoMouseUp();
                return;
            }
            if (mDragging && GridSnapDrag != GoViewSnapStyle.None)
            {
                MoveSelection(Selection, SizeF.Empty, true);
            }
            mDragging = false;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left || mTool != null) return;
            var input = MakeInput(e);
            var picked = PickObject(true, false, input.DocPoint, false);
            for (var obj = picked; obj != null; obj = obj.Parent)
            {
                if (obj.OnSingleClick(input, this)) return;
            }
            if (picked != null) OnObjectSingleClicked(new GoObjectEventArgs(picked, input));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var input = MakeInput(e, true);
            var picked = PickObject(true, false, input.DocPoint, false);
            if (picked == null)
            {
                OnBackgroundDoubleClicked(input);
                return;
            }
            for (var obj = picked; obj != null; obj = obj.Parent)
            {
                if (obj.OnDoubleClick(input, this)) return;
            }
            OnObjectDoubleClicked(new GoObjectEventArgs(picked, input));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            DoWheel(MakeInput(e));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (mUpdateCount > 0) return;
            base.OnPaint(e);
            var g = e.Graphics;
            g.Clear(BackColor);
            g.InterpolationMode = InterpolationMode;
            var state = g.Save();
            g.ScaleTransform(mDocScale, mDocScale);
            g.TranslateTransform(-mDocPosition.X, -mDocPosition.Y);
            PaintGrid(g);
            if (mDocument != null)
            {
                foreach (var obj in mDocument)
                {
                    if (obj.Visible) obj.Paint(g, this);
                }
            }
            foreach (var obj in Selection)
            {
                using (var pen = new Pen(obj == Selection.Primary ? PrimarySelectionColor : SecondarySelectionColor, BoundingHandlePenWidth / mDocScale))
                {
                    var b = obj.SelectionObject.Bounds;
                    g.DrawRectangle(pen, b.X, b.Y, b.Width, b.Height);
                }
            }
            g.Restore(state);
            TextRenderer.DrawText(g, "GoDiagram stand-in: no valid licence", Font, new Point(2, 2), Color.Gray);
        }

        private void PaintGrid(Graphics g)
        {
            if (GridStyle == GoViewGridStyle.None || GridCellSize.Width <= 0 || GridCellSize.Height <= 0) return;
            var extent = DocExtent;
            using (var pen = new Pen(GridColor, 1 / mDocScale))
            {
                float x0 = (float)Math.Floor(extent.Left / GridCellSize.Width) * GridCellSize.Width;
                float y0 = (float)Math.Floor(extent.Top / GridCellSize.Height) * GridCellSize.Height;
                for (float x = x0; x <= extent.Right; x += GridCellSize.Width)
                {
                    for (float y = y0; y <= extent.Bottom; y += GridCellSize.Height)
                    {
                        switch (GridStyle)
                        {
                            case GoViewGridStyle.Dot: g.DrawRectangle(pen, x, y, 1 / mDocScale, 1 / mDocScale); break;
                            case GoViewGridStyle.Cross: g.DrawLine(pen, x - 2, y, x + 2, y); g.DrawLine(pen, x, y - 2, x, y + 2); break;
                        }
                    }
                    if (GridStyle == GoViewGridStyle.Line || GridStyle == GoViewGridStyle.VerticalLine) g.DrawLine(pen, x, extent.Top, x, extent.Bottom);
                }
                if (GridStyle == GoViewGridStyle.Line || GridStyle == GoViewGridStyle.HorizontalLine)
                {
                    for (float y = y0; y <= extent.Bottom; y += GridCellSize.Height) g.DrawLine(pen, extent.Left, y, extent.Right, y);
                }
            }
        }
    }
}

namespace Northwoods.Go.Layout
{
    /// <summary>Base of the automatic layouts: a document and the view it is shown in.</summary>
    public abstract class GoLayout
    {
        public GoDocument Document { get; set; }
        public GoView View { get; set; }
        public abstract void PerformLayout();
    }
}
