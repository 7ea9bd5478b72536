using System.Collections.Generic;
using System.Drawing;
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
        private readonly GoText mLabel;

        protected BaseBlock()
        {
            mLabel = new GoText();
            mLabel.Selectable = false;
            mLabel.DragsNode = true;
            mLabel.AutoRescales = false;
            Add(mLabel);
        }

        /// <summary>The text of the block as named (the label may show another text, an evaluated value).</summary>
        protected string mText;

        /// <summary>The label the block shows its text in.</summary>
        public GoText Label => mLabel;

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
        public Font Font => mLabel.Font;

        /// <summary>The colour of the border drawn around the block.</summary>
        public Color BorderColor
        {
            get { return mRect.PenColor; }
            set { mRect.Pen = BorderWidth > 0 ? new Pen(value, BorderWidth) : null; mBorderColor = value; }
        }

        private Color mBorderColor;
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
