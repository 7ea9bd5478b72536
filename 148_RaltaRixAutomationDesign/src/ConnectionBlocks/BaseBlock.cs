using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using Northwoods.Go;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    /// <summary>
    /// The base of the blocks and fittings of the automation diagram: a round cornered node with a label and a
    /// border that lays out its parts to a width. A selected block highlights the blocks it belongs with
    /// (<see cref="RelatedParentBlocks"/>, <see cref="RelatedChildBlocks"/>).
    /// </summary>
    public abstract class BaseBlock : RoundableBlock
    {
        /// <summary>The label the block shows its text in.</summary>
        protected ExtendedGoText mLabel;

        /// <summary>How the block is highlighted (as the parent or child of the selected block).</summary>
        protected HighlightType mHighlightType = HighlightType.None;

        private DebugIndicatorStyle mIndicatorStyle = DebugIndicatorStyle.None;

        protected BaseBlock()
        {
            mLabel = new ExtendedGoText(this);
            mLabel.Selectable = false;
            mLabel.DragsNode = true;
            mLabel.AutoRescales = false;
            Add(mLabel);
        }

        /// <summary>The text of the block as named (the label may show another text, an evaluated value).</summary>
        protected string mText;

        public ExtendedGoText Label => mLabel;

        /// <summary>The text of the block.</summary>
        public virtual string Text
        {
            get { return mLabel.Text; }
            set { mText = value; mLabel.Text = value; }
        }

        /// <summary>The text the block is named by (not an evaluated value shown in its place).</summary>
        public string ActualText
        {
            get { return mText ?? string.Empty; }
            protected set { mText = value; }
        }

        /// <summary>The font of the block's text.</summary>
        public Font Font
        {
            get { return mLabel.Font; }
            set { mLabel.Font = value; }
        }

        /// <summary>The width of the column the ports stand in at each side of the block.</summary>
        public float ColumnWidth { get; set; } = 14;

        /// <summary>The space left of an in port.</summary>
        public float LeftPortMargin { get; set; } = 2;

        /// <summary>The space right of an out port.</summary>
        public float RightPortMargin { get; set; } = 2;

        /// <summary>Whether the border is drawn.</summary>
        public bool ShowBorder { get; set; } = true;

        /// <summary>The dash style of the border.</summary>
        public DashStyle BorderDashStyle { get; set; } = DashStyle.Solid;

        /// <summary>Marks the block the debugger stands on (current) or goes to next.</summary>
        public DebugIndicatorStyle IndicatorStyle
        {
            get { return mIndicatorStyle; }
            set { mIndicatorStyle = value; InvalidateViews(); }
        }

        /// <summary>The colour of the border drawn around the block.</summary>
        public Color BorderColor
        {
            get { return mRect.PenColor; }
            set { mRect.Pen = BorderWidth > 0 ? new Pen(value, BorderWidth) : null; mBorderColor = value; }
        }

        protected Color mBorderColor;
        private float mBorderWidth;

        /// <summary>The width of the border (0: none).</summary>
        public float BorderWidth
        {
            get { return mBorderWidth; }
            set { mBorderWidth = value; mRect.Pen = value > 0 ? new Pen(mBorderColor, value) : null; }
        }

        /// <summary>The automation diagram the block stands in.</summary>
        public AutomationDocument AutomationDocument => Document as AutomationDocument;

        /// <summary>Lays the block out at its best width.</summary>
        public virtual void Layout()
        {
            Layout(GetBestWidth());
        }

        /// <summary>Lays the parts of the block out to the given width.</summary>
        public virtual void Layout(float width)
        {
            mRect.SetSizeKeepingLocation(new SizeF(width, mLabel.Height));
            mLabel.Position = mRect.Position;
        }

        /// <summary>The width the block needs to show all of its parts.</summary>
        public virtual float GetBestWidth()
        {
            return mLabel.Width;
        }

        /// <summary>Hides the parts of the block (a collapsed block shows its frame only).</summary>
        protected virtual void Hide()
        {
            foreach (GoObject child in this)
            {
                if (child != mRect && child != mLabel) child.Visible = false;
            }
        }

        /// <summary>Shows the parts of the block again.</summary>
        protected virtual void Show()
        {
            foreach (GoObject child in this) child.Visible = true;
        }

        /// <summary>Draws the block, then its border, its highlight and the debugger's mark.</summary>
        public override void Paint(Graphics g, GoView view)
        {
            base.Paint(g, view);
            RectangleF bounds = mRect.Bounds;
            if (ShowBorder && BorderWidth > 0)
            {
                using (var pen = new Pen(mBorderColor, BorderWidth) { DashStyle = BorderDashStyle })
                    g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
            }
            if (mHighlightType != HighlightType.None)
            {
                Color color = mHighlightType == HighlightType.Parent ? Color.SteelBlue
                    : mHighlightType == HighlightType.Child ? Color.SeaGreen : Color.Orange;
                using (var pen = new Pen(color, 3))
                    g.DrawRectangle(pen, bounds.X - 2, bounds.Y - 2, bounds.Width + 4, bounds.Height + 4);
            }
            if (mIndicatorStyle != DebugIndicatorStyle.None)
            {
                using (var brush = new SolidBrush(mIndicatorStyle == DebugIndicatorStyle.Current ? Color.Gold : Color.LightGreen))
                    g.FillEllipse(brush, bounds.X - 10, bounds.Y + 2, 8, 8);
            }
        }

        /// <summary>The blocks this one depends on (shown highlighted as parents while it is selected).</summary>
        protected virtual IEnumerable<IConnectionBlock> RelatedParentBlocks => Enumerable.Empty<IConnectionBlock>();

        /// <summary>The blocks that depend on this one (shown highlighted as children while it is selected).</summary>
        protected virtual IEnumerable<IConnectionBlock> RelatedChildBlocks => Enumerable.Empty<IConnectionBlock>();

        public override void OnGotSelection(GoSelection sel)
        {
            foreach (IConnectionBlock block in RelatedParentBlocks.Where(b => b != this))
                block.SetHighlight(HighlightType.Parent);
            foreach (IConnectionBlock block in RelatedChildBlocks.Where(b => b != this))
                block.SetHighlight(HighlightType.Child);
            base.OnGotSelection(sel);
        }

        public override void OnLostSelection(GoSelection sel)
        {
            foreach (IConnectionBlock block in RelatedParentBlocks.Concat(RelatedChildBlocks).Where(b => b != this))
                block.Unhighlight();
            base.OnLostSelection(sel);
        }
    }
}
