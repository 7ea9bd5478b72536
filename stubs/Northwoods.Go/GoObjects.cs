// Stands in for Northwoods.Go.dll (GoDiagram for Windows Forms): the diagram objects. A small working
// replacement with the members the product calls: objects with bounds in document coordinates, groups
// that hold and lay out children, shapes, text, images, ports, links and nodes that paint themselves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Northwoods.Go
{
    public interface IGoCollection : IEnumerable<GoObject>
    {
        int Count { get; }
        void Add(GoObject obj);
        bool Remove(GoObject obj);
        bool Contains(GoObject obj);
        GoObject[] CopyArray();
    }

    public interface IGoIdentifiablePart
    {
        int PartID { get; set; }
    }

    public interface IGoGraphPart
    {
        GoObject GoObject { get; }
    }

    public interface IGoNode : IGoGraphPart
    {
        GoObject ParentNode { get; }
        bool Movable { get; set; }
        IEnumerable<IGoLink> SourceLinks { get; }
        IEnumerable<IGoLink> DestinationLinks { get; }
        IEnumerable<IGoLink> Links { get; }
    }

    public interface IGoPort : IGoGraphPart
    {
        IEnumerable<IGoLink> Links { get; }
        IGoNode Node { get; }
        void AddLink(IGoLink link);
        void RemoveLink(IGoLink link);
    }

    public interface IGoLink : IGoGraphPart
    {
        IGoPort FromPort { get; set; }
        IGoPort ToPort { get; set; }
        IGoNode FromNode { get; }
        IGoNode ToNode { get; }
    }

    public interface IGoHandle
    {
        GoObject GoObject { get; }
        GoObject SelectedObject { get; set; }
        int HandleID { get; set; }
    }

    /// <summary>A Windows Forms control shown by a <see cref="GoControl"/>: it is told its GoControl and view.</summary>
    public interface IGoControlObject
    {
        GoControl GoControl { get; set; }
        GoView GoView { get; set; }
    }

    /// <summary>Base of every diagram object: a rectangle in document coordinates that paints itself.</summary>
    public abstract class GoObject
    {
        public const int NoSpot = 0;
        public const int Middle = 1;
        public const int MiddleCenter = 1;
        public const int TopLeft = 2;
        public const int TopRight = 4;
        public const int BottomRight = 8;
        public const int BottomLeft = 16;
        public const int MiddleTop = 32;
        public const int TopCenter = 32;
        public const int MiddleRight = 64;
        public const int RightCenter = 64;
        public const int MiddleBottom = 128;
        public const int BottomCenter = 128;
        public const int MiddleLeft = 256;
        public const int LeftCenter = 256;

        private RectangleF mBounds = new RectangleF(0, 0, 10, 10);
        private bool mVisible = true;
        internal GoGroup mParent;
        internal GoDocument mDocument;

        public virtual RectangleF Bounds
        {
            get => mBounds;
            set
            {
                var old = mBounds;
                if (old == value)
                {
                    return;
                }
                mBounds = value;
                OnBoundsChanged(old);
                mParent?.OnChildBoundsChanged(this, old);
                InvalidateViews();
            }
        }

        public PointF Position { get => Bounds.Location; set => Bounds = new RectangleF(value, Bounds.Size); }
        public virtual PointF Location { get => Position; set => Position = value; }
        public SizeF Size { get => Bounds.Size; set => Bounds = new RectangleF(Bounds.Location, value); }
        public float Width { get => Bounds.Width; set => Bounds = new RectangleF(Bounds.X, Bounds.Y, value, Bounds.Height); }
        public float Height { get => Bounds.Height; set => Bounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, value); }
        public float Left { get => Bounds.Left; set => Position = new PointF(value, Bounds.Y); }
        public float Top { get => Bounds.Top; set => Position = new PointF(Bounds.X, value); }
        public float Right { get => Bounds.Right; set => Position = new PointF(value - Bounds.Width, Bounds.Y); }
        public float Bottom { get => Bounds.Bottom; set => Position = new PointF(Bounds.X, value - Bounds.Height); }

        public PointF Center
        {
            get => new PointF(Bounds.X + Bounds.Width / 2, Bounds.Y + Bounds.Height / 2);
            set => Position = new PointF(value.X - Bounds.Width / 2, value.Y - Bounds.Height / 2);
        }

        /// <summary>Changes the size while the <see cref="Location"/> stays where it is.</summary>
        public void SetSizeKeepingLocation(SizeF size)
        {
            var location = Location;
            Size = size;
            Location = location;
        }

        public PointF GetSpotLocation(int spot)
        {
            var b = Bounds;
            switch (spot)
            {
                case TopLeft: return new PointF(b.Left, b.Top);
                case TopRight: return new PointF(b.Right, b.Top);
                case BottomRight: return new PointF(b.Right, b.Bottom);
                case BottomLeft: return new PointF(b.Left, b.Bottom);
                case MiddleTop: return new PointF(b.X + b.Width / 2, b.Top);
                case MiddleRight: return new PointF(b.Right, b.Y + b.Height / 2);
                case MiddleBottom: return new PointF(b.X + b.Width / 2, b.Bottom);
                case MiddleLeft: return new PointF(b.Left, b.Y + b.Height / 2);
                default: return Center;
            }
        }

        public bool Visible
        {
            get => mVisible;
            set { if (mVisible != value) { mVisible = value; InvalidateViews(); } }
        }

        public bool CanView() => Visible && (mParent == null || mParent.CanView());

        public virtual bool Selectable { get; set; } = true;
        public bool Movable { get; set; } = true;
        public bool Copyable { get; set; } = true;
        public virtual bool Deletable { get; set; } = true;
        public bool Resizable { get; set; } = true;
        public bool Reshapable { get; set; } = true;
        public bool Editable { get; set; }
        public bool DragsNode { get; set; }
        public bool AutoRescales { get; set; } = true;
        public virtual bool Shadowed { get; set; }
        public bool IsExpanded { get; internal set; } = true;

        public GoGroup Parent => mParent;

        public GoObject TopLevelObject
        {
            get
            {
                GoObject obj = this;
                while (obj.mParent != null)
                {
                    obj = obj.mParent;
                }
                return obj;
            }
        }

        public bool IsTopLevel => mParent == null;

        /// <summary>The nearest node among this object and its parents.</summary>
        public GoObject ParentNode
        {
            get
            {
                for (GoObject obj = this; obj != null; obj = obj.mParent)
                {
                    if (obj is IGoNode)
                    {
                        return obj;
                    }
                }
                return null;
            }
        }

        public GoDocument Document => TopLevelObject.mDocument;

        public virtual GoObject SelectionObject => this;

        /// <summary>What a drag of this object moves: its node when it <see cref="DragsNode"/>, else itself.</summary>
        public virtual GoObject DraggingObject => DragsNode && ParentNode is GoObject node ? node : this;

        public virtual bool CanCopy() => Copyable && (mParent == null || mParent.CanCopy());
        public bool CanDelete() => Deletable && (mParent == null || mParent.CanDelete());
        public bool CanMove() => Movable && (mParent == null || mParent.CanMove());
        public bool CanResize() => Resizable && (mParent == null || mParent.CanResize());
        public bool CanReshape() => Reshapable && (mParent == null || mParent.CanReshape());
        public bool CanSelect() => Selectable && (mParent == null || mParent.CanSelect());
        public bool CanEdit() => Editable && (mParent == null || mParent.CanEdit());

        /// <summary>Asks every view showing the document to repaint.</summary>
        public void InvalidateViews() => Document?.RaiseChanged();

        public virtual bool ContainsPoint(PointF p) => Bounds.Contains(p);

        public virtual void Paint(Graphics g, GoView view) { }

        public virtual string GetToolTip(GoView view) => null;

        public virtual bool OnSingleClick(GoInputEventArgs evt, GoView view) => false;

        public virtual bool OnDoubleClick(GoInputEventArgs evt, GoView view) => false;

        public virtual bool OnContextClick(GoInputEventArgs evt, GoView view) => false;

        public virtual void OnGotSelection(GoSelection sel) { }

        public virtual void OnLostSelection(GoSelection sel) { }

        protected virtual void OnBoundsChanged(RectangleF old) { }

        public virtual void DoBeginEdit(GoView view) { }

        public virtual void DoEndEdit(GoView view) { }

        public virtual IGoHandle CreateBoundingHandle()
        {
            return new GoHandle { SelectedObject = this, Bounds = Bounds };
        }

        public virtual void DoResize(GoView view, RectangleF origRect, PointF newPoint, int whichHandle, GoInputState evttype, SizeF min, SizeF max)
        {
            float left = origRect.Left, top = origRect.Top, right = origRect.Right, bottom = origRect.Bottom;
            switch (whichHandle)
            {
                case TopLeft: left = newPoint.X; top = newPoint.Y; break;
                case TopRight: right = newPoint.X; top = newPoint.Y; break;
                case BottomRight: right = newPoint.X; bottom = newPoint.Y; break;
                case BottomLeft: left = newPoint.X; bottom = newPoint.Y; break;
                case MiddleTop: top = newPoint.Y; break;
                case MiddleRight: right = newPoint.X; break;
                case MiddleBottom: bottom = newPoint.Y; break;
                case MiddleLeft: left = newPoint.X; break;
            }
            var width = Math.Max(min.Width, Math.Min(max.Width, right - left));
            var height = Math.Max(min.Height, Math.Min(max.Height, bottom - top));
            if (left != origRect.Left) left = origRect.Right - width;
            if (top != origRect.Top) top = origRect.Bottom - height;
            Bounds = new RectangleF(left, top, width, height);
        }

        public Pen GetShadowPen(GoView view, float width)
        {
            return new Pen(view?.ShadowColor ?? Color.FromArgb(63, Color.Gray), width);
        }

        public Brush GetShadowBrush(GoView view)
        {
            return new SolidBrush(view?.ShadowColor ?? Color.FromArgb(63, Color.Gray));
        }

        /// <summary>A shallow copy of this object, not yet in any group or document.</summary>
        public virtual GoObject Copy()
        {
            var copy = (GoObject)MemberwiseClone();
            copy.mParent = null;
            copy.mDocument = null;
            return copy;
        }

        /// <summary>Takes this object out of its group, or else out of its document.</summary>
        public void Remove()
        {
            if (mParent != null)
            {
                mParent.Remove(this);
            }
            else
            {
                mDocument?.Remove(this);
            }
        }
    }

    /// <summary>An enumerator over a group's children, in z-order.</summary>
    public struct GoGroupEnumerator : IEnumerator<GoObject>, IEnumerable<GoObject>
    {
        private readonly GoObject[] mItems;
        private int mIndex;

        internal GoGroupEnumerator(GoObject[] items)
        {
            mItems = items;
            mIndex = -1;
        }

        public GoObject Current => mItems[mIndex];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++mIndex < mItems.Length;
        public void Reset() => mIndex = -1;
        public void Dispose() { }
        public GoGroupEnumerator GetEnumerator() => new GoGroupEnumerator(mItems);
        IEnumerator<GoObject> IEnumerable<GoObject>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An object made of child objects; its bounds are the union of theirs.</summary>
    public class GoGroup : GoObject, IEnumerable<GoObject>
    {
        private readonly List<GoObject> mChildren = new List<GoObject>();
        private bool mLayingOut;

        public int Count => mChildren.Count;

        public GoObject this[int index] => mChildren[index];

        public override RectangleF Bounds
        {
            get => base.Bounds;
            set
            {
                var old = base.Bounds;
                if (old == value)
                {
                    return;
                }
                // moving a group moves its children; resizing it leaves them to LayoutChildren
                var dx = value.X - old.X;
                var dy = value.Y - old.Y;
                mLayingOut = true;
                try
                {
                    if (old.Size == value.Size && (dx != 0 || dy != 0))
                    {
                        foreach (var child in mChildren)
                        {
                            child.Position = new PointF(child.Left + dx, child.Top + dy);
                        }
                    }
                }
                finally
                {
                    mLayingOut = false;
                }
                base.Bounds = value;
                if (old.Size != value.Size)
                {
                    LayoutChildren(null);
                }
            }
        }

        public virtual void Add(GoObject obj)
        {
            if (obj == null || mChildren.Contains(obj))
            {
                return;
            }
            obj.mParent?.Remove(obj);
            obj.mDocument?.Remove(obj);
            obj.mParent = this;
            mChildren.Add(obj);
            OnChildBoundsChanged(obj, obj.Bounds);
        }

        public virtual void InsertBefore(GoObject child, GoObject obj)
        {
            Add(obj);
            if (child != null && mChildren.Remove(obj))
            {
                var index = mChildren.IndexOf(child);
                mChildren.Insert(index < 0 ? mChildren.Count : index, obj);
            }
        }

        public virtual bool Remove(GoObject obj)
        {
            if (obj == null || !mChildren.Remove(obj))
            {
                return false;
            }
            obj.mParent = null;
            RecomputeBounds();
            InvalidateViews();
            return true;
        }

        public bool Contains(GoObject obj) => obj != null && mChildren.Contains(obj);

        public GoObject[] CopyArray() => mChildren.ToArray();

        public GoGroupEnumerator GetEnumerator() => new GoGroupEnumerator(mChildren.ToArray());
        IEnumerator<GoObject> IEnumerable<GoObject>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Positions the children after one of them (or the group, when null) changed.</summary>
        public virtual void LayoutChildren(GoObject childchanged) { }

        internal void OnChildBoundsChanged(GoObject child, RectangleF old)
        {
            if (mLayingOut)
            {
                return;
            }
            mLayingOut = true;
            try
            {
                LayoutChildren(child);
            }
            finally
            {
                mLayingOut = false;
            }
            RecomputeBounds();
        }

        private void RecomputeBounds()
        {
            var visible = mChildren.Where(c => c.Visible).ToList();
            if (visible.Count == 0)
            {
                return;
            }
            var union = visible[0].Bounds;
            foreach (var c in visible.Skip(1))
            {
                union = RectangleF.Union(union, c.Bounds);
            }
            if (union != base.Bounds)
            {
                var old = base.Bounds;
                SetBoundsOnly(union);
                OnBoundsChanged(old);
                mParent?.OnChildBoundsChanged(this, old);
            }
        }

        private void SetBoundsOnly(RectangleF bounds)
        {
            mLayingOut = true;
            try
            {
                base.Bounds = bounds;
            }
            finally
            {
                mLayingOut = false;
            }
        }

        public override bool ContainsPoint(PointF p) => mChildren.Any(c => c.Visible && c.ContainsPoint(p));

        /// <summary>The deepest visible child at the point, or null.</summary>
        public virtual GoObject PickObject(PointF p, bool selectableOnly)
        {
            for (int i = mChildren.Count - 1; i >= 0; i--)
            {
                var child = mChildren[i];
                if (!child.Visible || !child.ContainsPoint(p))
                {
                    continue;
                }
                var picked = child is GoGroup group ? group.PickObject(p, selectableOnly) ?? child : child;
                if (!selectableOnly || picked.CanSelect())
                {
                    return picked;
                }
                for (var up = picked.Parent; up != null && up != this; up = up.Parent)
                {
                    if (up.CanSelect()) return up;
                }
                if (child.CanSelect()) return child;
            }
            return null;
        }

        public override void Paint(Graphics g, GoView view)
        {
            foreach (var child in mChildren)
            {
                if (child.Visible)
                {
                    child.Paint(g, view);
                }
            }
        }

        public virtual void Collapse() => SetExpanded(false);

        public virtual void Expand() => SetExpanded(true);

        private void SetExpanded(bool expanded)
        {
            IsExpanded = expanded;
            LayoutChildren(null);
            InvalidateViews();
        }

        public override GoObject Copy()
        {
            var copy = (GoGroup)base.Copy();
            var field = typeof(GoGroup).GetField(nameof(mChildren), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            field.SetValue(copy, new List<GoObject>());
            foreach (var child in mChildren)
            {
                var childCopy = child.Copy();
                childCopy.mParent = copy;
                copy.mChildren.Add(childCopy);
            }
            return copy;
        }
    }

    /// <summary>Base of the shapes drawn with a pen and filled with a brush.</summary>
    public abstract class GoShape : GoObject
    {
        public Pen Pen { get; set; } = Pens.Black;
        public Brush Brush { get; set; }

        public Color PenColor
        {
            get => Pen?.Color ?? Color.Empty;
            set => Pen = value.IsEmpty ? null : new Pen(value);
        }

        public Color BrushColor
        {
            get => (Brush as SolidBrush)?.Color ?? Color.Empty;
            set => Brush = value.IsEmpty ? null : new SolidBrush(value);
        }

        protected void PaintPath(Graphics g, GoView view, GraphicsPath path)
        {
            if (Shadowed && view != null)
            {
                using (var shadow = (GraphicsPath)path.Clone())
                using (var m = new Matrix())
                using (var brush = GetShadowBrush(view))
                {
                    m.Translate(view.ShadowOffset.Width, view.ShadowOffset.Height);
                    shadow.Transform(m);
                    g.FillPath(brush, shadow);
                }
            }
            if (Brush != null) g.FillPath(Brush, path);
            if (Pen != null) g.DrawPath(Pen, path);
        }
    }

    public class GoRectangle : GoShape
    {
        public override void Paint(Graphics g, GoView view)
        {
            using (var path = new GraphicsPath())
            {
                path.AddRectangle(Bounds);
                PaintPath(g, view, path);
            }
        }
    }

    public class GoRoundedRectangle : GoShape
    {
        public SizeF Corner { get; set; } = new SizeF(10, 10);

        public override void Paint(Graphics g, GoView view)
        {
            var b = Bounds;
            var cw = Math.Min(Corner.Width * 2, b.Width);
            var ch = Math.Min(Corner.Height * 2, b.Height);
            using (var path = new GraphicsPath())
            {
                if (cw <= 0 || ch <= 0)
                {
                    path.AddRectangle(b);
                }
                else
                {
                    path.AddArc(b.Left, b.Top, cw, ch, 180, 90);
                    path.AddArc(b.Right - cw, b.Top, cw, ch, 270, 90);
                    path.AddArc(b.Right - cw, b.Bottom - ch, cw, ch, 0, 90);
                    path.AddArc(b.Left, b.Bottom - ch, cw, ch, 90, 90);
                    path.CloseFigure();
                }
                PaintPath(g, view, path);
            }
        }
    }

    public class GoDiamond : GoShape
    {
        public override void Paint(Graphics g, GoView view)
        {
            var b = Bounds;
            using (var path = new GraphicsPath())
            {
                path.AddPolygon(new[]
                {
                    new PointF(b.X + b.Width / 2, b.Top), new PointF(b.Right, b.Y + b.Height / 2),
                    new PointF(b.X + b.Width / 2, b.Bottom), new PointF(b.Left, b.Y + b.Height / 2),
                });
                PaintPath(g, view, path);
            }
        }
    }

    public class GoPolygon : GoShape
    {
        private readonly List<PointF> mPoints = new List<PointF>();

        public int PointsCount => mPoints.Count;

        public void AddPoint(PointF p)
        {
            mPoints.Add(p);
            FitBounds();
        }

        public void AddPoint(float x, float y) => AddPoint(new PointF(x, y));

        public PointF GetPoint(int i) => mPoints[i];

        public void ClearPoints()
        {
            mPoints.Clear();
        }

        private void FitBounds()
        {
            var minX = mPoints.Min(p => p.X);
            var minY = mPoints.Min(p => p.Y);
            base.Bounds = RectangleF.FromLTRB(minX, minY, mPoints.Max(p => p.X), mPoints.Max(p => p.Y));
        }

        protected override void OnBoundsChanged(RectangleF old)
        {
            var b = Bounds;
            if (mPoints.Count == 0 || old.Width == 0 || old.Height == 0 || b == RectangleF.FromLTRB(mPoints.Min(p => p.X), mPoints.Min(p => p.Y), mPoints.Max(p => p.X), mPoints.Max(p => p.Y)))
            {
                return;
            }
            for (int i = 0; i < mPoints.Count; i++)
            {
                var p = mPoints[i];
                mPoints[i] = new PointF(b.X + (p.X - old.X) * b.Width / old.Width, b.Y + (p.Y - old.Y) * b.Height / old.Height);
            }
        }

        public override void Paint(Graphics g, GoView view)
        {
            if (mPoints.Count < 2)
            {
                return;
            }
            using (var path = new GraphicsPath())
            {
                path.AddPolygon(mPoints.ToArray());
                PaintPath(g, view, path);
            }
        }
    }

    /// <summary>A selection or resize handle.</summary>
    public class GoHandle : GoShape, IGoHandle
    {
        public GoObject GoObject => this;
        public GoObject SelectedObject { get; set; }
        public int HandleID { get; set; }

        public override void Paint(Graphics g, GoView view)
        {
            if (Pen != null) g.DrawRectangle(Pen, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
        }
    }

    /// <summary>A rectangle that shows a grid of cells.</summary>
    public class GoGrid : GoRectangle
    {
        public SizeF CellSize { get; set; } = new SizeF(50, 50);
        public GoViewGridStyle Style { get; set; } = GoViewGridStyle.Dot;

        public override void Paint(Graphics g, GoView view)
        {
            base.Paint(g, view);
            if (Style == GoViewGridStyle.None || CellSize.Width <= 0 || CellSize.Height <= 0 || Pen == null) return;
            for (float x = Left; x <= Right; x += CellSize.Width) g.DrawLine(Pen, x, Top, x, Bottom);
            for (float y = Top; y <= Bottom; y += CellSize.Height) g.DrawLine(Pen, Left, y, Right, y);
        }
    }

    public class GoSubGraphHandle : GoHandle
    {
    }

    /// <summary>A line of text.</summary>
    public class GoText : GoObject
    {
        private string mText = string.Empty;
        private Font mFont = new Font(FontFamily.GenericSansSerif, 10);
        private TextBox mEditor;

        public GoText()
        {
            Resizable = false;
        }

        public virtual string Text
        {
            get => mText;
            set
            {
                mText = value ?? string.Empty;
                if (AutoResizes) FitText();
                InvalidateViews();
            }
        }

        public Font Font
        {
            get => mFont;
            set
            {
                mFont = value;
                if (AutoResizes) FitText();
                InvalidateViews();
            }
        }

        public float FontSize
        {
            get => mFont.Size;
            set => Font = new Font(mFont.FontFamily, value, mFont.Style);
        }

        public Color TextColor { get; set; } = Color.Black;
        public Color BackgroundColor { get; set; } = Color.White;
        public bool TransparentBackground { get; set; } = true;
        public bool AutoResizes { get; set; } = true;
        public bool Multiline { get; set; }
        public bool Wrapping { get; set; }
        public float WrappingWidth { get; set; } = 150;
        public bool Bordered { get; set; }

        private void FitText()
        {
            using (var bmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bmp))
            {
                var size = Wrapping ? g.MeasureString(mText.Length == 0 ? " " : mText, mFont, (int)WrappingWidth) : g.MeasureString(mText.Length == 0 ? " " : mText, mFont);
                Size = new SizeF((float)Math.Ceiling(size.Width), (float)Math.Ceiling(size.Height));
            }
        }

        public override void Paint(Graphics g, GoView view)
        {
            if (!TransparentBackground)
            {
                using (var brush = new SolidBrush(BackgroundColor)) g.FillRectangle(brush, Bounds);
            }
            using (var brush = new SolidBrush(TextColor)) g.DrawString(mText, mFont, brush, Bounds);
            if (Bordered) using (var pen = new Pen(TextColor)) g.DrawRectangle(pen, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
        }

        /// <summary>Puts a text box over the text in the view; Enter or leaving it ends the edit.</summary>
        public override void DoBeginEdit(GoView view)
        {
            if (view == null || mEditor != null)
            {
                return;
            }
            var topLeft = view.ConvertDocToView(Position);
            mEditor = new TextBox
            {
                Text = mText,
                Font = mFont,
                Location = topLeft,
                Width = Math.Max(40, (int)(Width * view.DocScale) + 20),
                Multiline = Multiline,
            };
            mEditor.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter && !Multiline) DoEndEdit(view);
                else if (e.KeyCode == Keys.Escape) CancelEdit(view);
            };
            mEditor.LostFocus += (s, e) => DoEndEdit(view);
            view.Controls.Add(mEditor);
            mEditor.Focus();
        }

        public override void DoEndEdit(GoView view)
        {
            var editor = mEditor;
            if (editor == null)
            {
                return;
            }
            mEditor = null;
            var newText = editor.Text;
            view?.Controls.Remove(editor);
            editor.Dispose();
            if (newText != mText)
            {
                Text = newText;
                view?.RaiseObjectEdited(this);
            }
        }

        private void CancelEdit(GoView view)
        {
            var editor = mEditor;
            mEditor = null;
            if (editor != null)
            {
                view?.Controls.Remove(editor);
                editor.Dispose();
            }
        }

        public override bool OnSingleClick(GoInputEventArgs evt, GoView view)
        {
            if (!CanEdit() || view == null || !view.CanEditObjects())
            {
                return false;
            }
            DoBeginEdit(view);
            return true;
        }
    }

    /// <summary>A picture.</summary>
    public class GoImage : GoObject
    {
        private Image mImage;

        public Image Image
        {
            get => mImage;
            set
            {
                mImage = value;
                if (value != null && (Width <= 0 || Height <= 0 || !AutoRescales)) Size = value.Size;
                InvalidateViews();
            }
        }

        public override void Paint(Graphics g, GoView view)
        {
            if (mImage != null) g.DrawImage(mImage, Bounds);
        }
    }

    /// <summary>Shows a Windows Forms control of <see cref="ControlType"/> over its bounds in a view.</summary>
    public class GoControl : GoObject
    {
        private readonly Dictionary<GoView, Control> mControls = new Dictionary<GoView, Control>();

        public Type ControlType { get; set; }

        public GoObject EditedObject { get; set; }

        /// <summary>The control for the view, made and placed there on first use.</summary>
        public virtual Control GetControl(GoView view)
        {
            if (view == null || ControlType == null)
            {
                return null;
            }
            if (!mControls.TryGetValue(view, out var control) || control.IsDisposed)
            {
                control = (Control)Activator.CreateInstance(ControlType);
                if (control is IGoControlObject goControl)
                {
                    goControl.GoControl = this;
                    goControl.GoView = view;
                }
                mControls[view] = control;
                view.Controls.Add(control);
            }
            var r = view.ConvertDocToView(Bounds);
            control.Bounds = r;
            return control;
        }

        public virtual void DisposeControl(Control comp, GoView view)
        {
            if (comp == null)
            {
                return;
            }
            if (view != null)
            {
                view.Controls.Remove(comp);
                mControls.Remove(view);
            }
            comp.Dispose();
        }

        public override void Paint(Graphics g, GoView view)
        {
            var control = GetControl(view);
            if (control != null) control.Visible = Visible;
        }
    }

    /// <summary>Where links connect to a node.</summary>
    public class GoPort : GoShape, IGoPort
    {
        private readonly List<IGoLink> mLinks = new List<IGoLink>();

        public GoPort()
        {
            Size = new SizeF(6, 6);
            Pen = null;
            Brush = null;
            Selectable = false;
        }

        public GoObject GoObject => this;
        public IEnumerable<IGoLink> Links => mLinks.ToArray();
        public int LinksCount => mLinks.Count;

        /// <summary>Whether links may start at this port.</summary>
        public bool IsValidFrom { get; set; } = true;
        /// <summary>Whether links may end at this port.</summary>
        public bool IsValidTo { get; set; } = true;
        /// <summary>Whether a link may join two ports of the same node.</summary>
        public bool IsValidSelfNode { get; set; }
        /// <summary>Whether a second link may join the same two ports.</summary>
        public bool IsValidDuplicateLinks { get; set; }
        /// <summary>The spot of the port links leave from.</summary>
        public int FromSpot { get; set; } = MiddleRight;
        /// <summary>The spot of the port links arrive at.</summary>
        public int ToSpot { get; set; } = MiddleLeft;
        public IGoNode Node => Parent?.ParentNode as IGoNode;
        public void AddLink(IGoLink link) { if (!mLinks.Contains(link)) mLinks.Add(link); }
        public void RemoveLink(IGoLink link) => mLinks.Remove(link);

        public static bool IsInSameNode(IGoPort a, IGoPort b) => a != null && b != null && a.Node != null && a.Node == b.Node;

        public override void Paint(Graphics g, GoView view)
        {
            using (var path = new GraphicsPath())
            {
                path.AddEllipse(Bounds);
                PaintPath(g, view, path);
            }
        }
    }

    /// <summary>A line made of points.</summary>
    public class GoStroke : GoShape
    {
        protected readonly List<PointF> mPoints = new List<PointF>();

        public int PointsCount => mPoints.Count;

        public PointF GetPoint(int i) => mPoints[i];

        public void SetPoints(PointF[] points)
        {
            mPoints.Clear();
            mPoints.AddRange(points);
            if (mPoints.Count > 0)
            {
                base.Bounds = RectangleF.FromLTRB(mPoints.Min(p => p.X), mPoints.Min(p => p.Y), mPoints.Max(p => p.X) + 1, mPoints.Max(p => p.Y) + 1);
            }
            InvalidateViews();
        }

        public override bool ContainsPoint(PointF p)
        {
            for (int i = 1; i < mPoints.Count; i++)
            {
                if (DistanceToSegment(p, mPoints[i - 1], mPoints[i]) <= 3) return true;
            }
            return false;
        }

        private static double DistanceToSegment(PointF p, PointF a, PointF b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double len = dx * dx + dy * dy;
            double t = len == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len));
            double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return Math.Sqrt(x * x + y * y);
        }

        public override void Paint(Graphics g, GoView view)
        {
            if (mPoints.Count >= 2 && Pen != null) g.DrawLines(Pen, mPoints.ToArray());
        }
    }

    /// <summary>A line from one port to another.</summary>
    public class GoLink : GoStroke, IGoLink, IGoIdentifiablePart
    {
        /// <summary>The id of the link in its document (-1: none yet).</summary>
        public int PartID { get; set; } = -1;

        private IGoPort mFromPort;
        private IGoPort mToPort;

        public GoObject GoObject => this;

        public virtual IGoPort FromPort
        {
            get => mFromPort;
            set { mFromPort?.RemoveLink(this); mFromPort = value; mFromPort?.AddLink(this); UpdateRoute(); }
        }

        public virtual IGoPort ToPort
        {
            get => mToPort;
            set { mToPort?.RemoveLink(this); mToPort = value; mToPort?.AddLink(this); UpdateRoute(); }
        }

        public IGoNode FromNode => mFromPort?.Node;
        public IGoNode ToNode => mToPort?.Node;

        /// <summary>Redraws the line straight from the centre of one port to the other's.</summary>
        public virtual void UpdateRoute()
        {
            if (mFromPort?.GoObject != null && mToPort?.GoObject != null)
            {
                SetPoints(new[] { mFromPort.GoObject.Center, mToPort.GoObject.Center });
            }
        }

        /// <summary>Detaches the link from both ports.</summary>
        public void Unlink()
        {
            mFromPort?.RemoveLink(this);
            mToPort?.RemoveLink(this);
            mFromPort = null;
            mToPort = null;
        }
    }

    /// <summary>Enumerates the links of a node's ports.</summary>
    public struct GoNodeLinkEnumerator : IEnumerator<IGoLink>, IEnumerable<IGoLink>
    {
        private readonly IGoLink[] mLinks;
        private int mIndex;

        internal GoNodeLinkEnumerator(IEnumerable<IGoLink> links)
        {
            mLinks = links.Distinct().ToArray();
            mIndex = -1;
        }

        public IGoLink Current => mLinks[mIndex];
        object IEnumerator.Current => Current;
        public int Count => mLinks?.Length ?? 0;
        public bool MoveNext() => ++mIndex < (mLinks?.Length ?? 0);
        public void Reset() => mIndex = -1;
        public void Dispose() { }
        public GoNodeLinkEnumerator GetEnumerator() => new GoNodeLinkEnumerator(mLinks ?? new IGoLink[0]);
        IEnumerator<IGoLink> IEnumerable<IGoLink>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A group with ports, the unit that links connect.</summary>
    public class GoNode : GoGroup, IGoNode, IGoIdentifiablePart
    {
        public GoObject GoObject => this;
        public int PartID { get; set; } = -1;
        public string ToolTipText { get; set; }
        public bool AutoResizes { get; set; } = true;
        /// <summary>True while the node is being set up (layout and change notices wait).</summary>
        public bool Initializing { get; set; }

        public IEnumerable<IGoPort> Ports => AllDescendants(this).OfType<IGoPort>();

        private static IEnumerable<GoObject> AllDescendants(GoGroup group)
        {
            foreach (var child in group)
            {
                yield return child;
                if (child is GoGroup g && !(child is IGoNode))
                {
                    foreach (var d in AllDescendants(g)) yield return d;
                }
            }
        }

        public GoNodeLinkEnumerator Links => new GoNodeLinkEnumerator(Ports.SelectMany(p => p.Links));
        public GoNodeLinkEnumerator SourceLinks => new GoNodeLinkEnumerator(Ports.SelectMany(p => p.Links).Where(l => l.ToNode == this));
        public GoNodeLinkEnumerator DestinationLinks => new GoNodeLinkEnumerator(Ports.SelectMany(p => p.Links).Where(l => l.FromNode == this));

        IEnumerable<IGoLink> IGoNode.Links => Links;
        IEnumerable<IGoLink> IGoNode.SourceLinks => SourceLinks;
        IEnumerable<IGoLink> IGoNode.DestinationLinks => DestinationLinks;

        public override string GetToolTip(GoView view) => ToolTipText;

        protected override void OnBoundsChanged(RectangleF old)
        {
            base.OnBoundsChanged(old);
            foreach (var link in Links.ToArray())
            {
                (link as GoLink)?.UpdateRoute();
            }
        }
    }

    /// <summary>A node that holds other objects (a group); collapsing hides its members.</summary>
    public class GoSubGraph : GoNode
    {
        public string Text { get; set; } = string.Empty;

        public bool IsExpanded { get; private set; } = true;

        public virtual void Expand()
        {
            IsExpanded = true;
            foreach (var child in this) child.Visible = true;
        }

        public virtual void Collapse()
        {
            IsExpanded = false;
            foreach (var child in this) child.Visible = false;
        }
    }

    /// <summary>A note with a background shape and a label.</summary>
    public class GoComment : GoGroup, IGoIdentifiablePart
    {
        /// <summary>The id of the comment in its document (-1: none yet).</summary>
        public int PartID { get; set; } = -1;

        private GoText mLabel;
        private GoObject mBackground;

        public GoComment()
        {
            mBackground = CreateBackground();
            if (mBackground != null) Add(mBackground);
            Label = new GoText { Multiline = true };
        }

        public GoText Label
        {
            get => mLabel;
            set
            {
                if (mLabel != null) Remove(mLabel);
                mLabel = value;
                if (value != null) Add(value);
            }
        }

        public GoObject Background => mBackground;

        /// <summary>The text of the comment.</summary>
        public virtual string Text
        {
            get => Label?.Text;
            set { if (Label != null) Label.Text = value; }
        }

        public Pen Pen
        {
            get => (mBackground as GoShape)?.Pen;
            set { if (mBackground is GoShape s) s.Pen = value; }
        }

        public Brush Brush
        {
            get => (mBackground as GoShape)?.Brush;
            set { if (mBackground is GoShape s) s.Brush = value; }
        }

        public override bool Shadowed
        {
            get => mBackground?.Shadowed ?? false;
            set { if (mBackground != null) mBackground.Shadowed = value; }
        }

        public SizeF TopLeftMargin { get; set; } = new SizeF(4, 4);
        public SizeF BottomRightMargin { get; set; } = new SizeF(4, 4);

        protected virtual GoObject CreateBackground() => new GoRectangle { Brush = new SolidBrush(Color.LightYellow), Selectable = false };

        public override void LayoutChildren(GoObject childchanged)
        {
            if (mLabel == null || mBackground == null)
            {
                return;
            }
            mBackground.Bounds = new RectangleF(mLabel.Left - TopLeftMargin.Width, mLabel.Top - TopLeftMargin.Height,
                mLabel.Width + TopLeftMargin.Width + BottomRightMargin.Width, mLabel.Height + TopLeftMargin.Height + BottomRightMargin.Height);
        }
    }

    /// <summary>A comment that points at an anchor object.</summary>
    public class GoBalloon : GoComment
    {
        private GoObject mAnchor;

        public virtual GoObject Anchor
        {
            get => mAnchor;
            set { mAnchor = value; InvalidateViews(); }
        }

        public bool Reanchorable { get; set; } = true;

        /// <summary>Makes the object under the point the anchor, when reanchoring is allowed.</summary>
        protected virtual void PickNewAnchor(PointF p, GoView view, GoInputState evttype)
        {
            if (!Reanchorable || view == null)
            {
                return;
            }
            var picked = view.PickObject(true, false, p, true);
            if (picked != null && picked != this && picked.TopLevelObject != this)
            {
                Anchor = picked.TopLevelObject;
            }
        }

        public override void DoResize(GoView view, RectangleF origRect, PointF newPoint, int whichHandle, GoInputState evttype, SizeF min, SizeF max)
        {
            base.DoResize(view, origRect, newPoint, whichHandle, evttype, min, max);
            if (evttype == GoInputState.Finish)
            {
                PickNewAnchor(newPoint, view, evttype);
            }
        }

        public override void Paint(Graphics g, GoView view)
        {
            if (mAnchor != null && Pen != null)
            {
                g.DrawLine(Pen, Center, mAnchor.Center);
            }
            base.Paint(g, view);
        }
    }

    /// <summary>A clickable label or icon that raises <see cref="Action"/>.</summary>
    public class GoButton : GoGroup
    {
        public event GoInputEventHandler Action;

        public SizeF TopLeftMargin { get; set; } = new SizeF(2, 2);
        public SizeF BottomRightMargin { get; set; } = new SizeF(2, 2);

        /// <summary>True while the button's action runs.</summary>
        public bool ActionActivated { get; set; }

        /// <summary>Whether a click runs the button's action.</summary>
        public bool ActionEnabled { get; set; } = true;

        public override bool OnSingleClick(GoInputEventArgs evt, GoView view)
        {
            if (!ActionEnabled) return false;
            ActionActivated = true;
            try
            {
                Action?.Invoke(this, evt);
            }
            finally
            {
                ActionActivated = false;
            }
            return Action != null;
        }
    }
}
