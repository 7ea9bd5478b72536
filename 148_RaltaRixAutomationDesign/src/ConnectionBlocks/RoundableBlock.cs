/*
 * A GoNode whose own Paint draws its body with optional rounded corners, a horizontal gradient and
 * a top accent strip, instead of relying on the GoRoundedRectangle child it holds. The child
 * rectangle stays in the node for dragging, but Paint blanks its pen and brush before filling the
 * body through DrawingHelper. UpdateBaseStyle copies gradient use, corner radius and corner
 * rounding from the theme service, and picks the fitting radius for FittingBlock and ParamFitting.
 * CreateBoundingHandle supplies the nested RoundHandle, which draws a fading shadow around the
 * node with the same radius.
 */
using RaltaRix.Automation.Design.Services;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    using System.Drawing;
    using System.Windows.Forms.Design;
    using Northwoods.Go;

    #region RoundableBlock

    /// <summary>
    /// Creates a round cornered block.
    /// </summary>
    public class RoundableBlock : GoNode
    {
        #region Constructor

        /// <summary>
        /// Default canstructor for the round cornered block.
        /// </summary>
        public RoundableBlock()
        {
            // The child rectangle starts with a zero corner radius and cannot be selected, resized
            // or reshaped on its own; DragsNode makes a drag on it move the whole block.
            mRect = new GoRoundedRectangle();
            mRect.Brush = Brushes.Beige;
            mRect.Pen = Pens.DarkGray;
            mRect.DragsNode = true;
            mRect.Reshapable = false;
            mRect.Resizable = false;
            mRect.Selectable = false;
            mRect.AutoRescales = false;
            mRect.Corner = new SizeF(0, 0);
            mRect.Location = new PointF(0, 0);
            Add(mRect); // add it to the Panel
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets and sets the top accent color.
        /// </summary>
        public Color TopAccentColor { get; set; } = Color.Transparent;

        /// <summary>
        /// Gets and sets the top accent height.
        /// </summary>
        public float TopAccentHeight { get; set; } = 0;

        /// <summary>
        /// Gets and sets gradient coloring.
        /// </summary>
        public virtual bool Gradient { get; set; }

        /// <summary>
        /// Gets and sets the gradient color.
        /// </summary>
        public Color GradientColor { get; set; } = Color.WhiteSmoke;

        /// <summary>
        /// Gets and sets the top left corner.
        /// </summary>
        public bool TopLeftCorner { get; set; }

        /// <summary>
        /// Gets and sets the top right corner.
        /// </summary>
        public bool TopRightCorner { get; set; }

        /// <summary>
        /// Gets and sets the bottom left corner.
        /// </summary>
        public bool BottomLeftCorner { get; set; }

        /// <summary>
        /// Gets and sets the bottom right corner.
        /// </summary>
        public bool BottomRightCorner { get; set; }

        /// <summary>
        /// Gets and sets the corners.
        /// </summary>
        public float Corner { get; set; }

        /// <summary>
        /// Gets and sets the back color.
        /// </summary>
        public Color BackColor
        {
            get { return mBackColor; }
            set
            {
                mBackColor = value;
                // Paint later replaces this brush with a transparent one and fills the body from
                // mBackColor directly.
                mRect.Brush = new SolidBrush(value);
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// The color of the rectangle.
        /// </summary>
        protected Color mBackColor;

        /// <summary>
        /// Rectangle for drawing.
        /// </summary>
        protected GoRoundedRectangle mRect;
        #endregion

        #region Protected Methods

        /// <summary>
        /// Updates the base style for the block.
        /// </summary>
        /// <param name="automationThemeService">The automation theme service.</param>
        protected virtual void UpdateBaseStyle(IAutomationThemeService automationThemeService)
        {
            this.Gradient = automationThemeService.UseGradients;
            // Fitting rows use the theme's separate fitting radius, and every other block uses the
            // general corner radius.
            if (this is FittingBlock || this is ParamFitting)
            {
                this.Corner = automationThemeService.FittingCorner;
            }
            else
            {
                this.Corner = automationThemeService.Corner;
            }

            // All four corners take the single RoundCorners flag, so this call overwrites any
            // per-corner choice made earlier through SetCorners.
            this.SetCorners(automationThemeService.RoundCorners, automationThemeService.RoundCorners, 
                            automationThemeService.RoundCorners, automationThemeService.RoundCorners);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the corners to round.
        /// </summary>
        /// <param name="topLeft">True sets the top left to be round.</param>
        /// <param name="topRight">True sets the top right to be round.</param>
        /// <param name="bottomLeft">True sets the bottom left to be round.</param>
        /// <param name="bottomRight">True sets the bottom right to be round.</param>
        public void SetCorners(bool topLeft, bool topRight, bool bottomLeft, bool bottomRight)
        {
            // These flags only take effect on the next Paint, which passes them to
            // DrawingHelper.FillRoundRectangle.
            this.TopLeftCorner = topLeft;
            this.TopRightCorner = topRight;
            this.BottomLeftCorner = bottomLeft;
            this.BottomRightCorner = bottomRight;
        }

        /// <summary>
        /// Paints the rectangle portion.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="view"></param>
        public override void Paint(Graphics g, GoView view)
        {
            // Blanking the child rectangle stops base.Paint, which runs last, from drawing a
            // square body over the rounded one filled below.
            mRect.Pen = Pens.Transparent;
            mRect.Brush = Brushes.Transparent;

            Brush backBrush;
            if (Gradient)
            {
                // The gradient runs left to right from mBackColor to GradientColor across the
                // child rectangle's bounds, with each value rounded up by Rectangle.Ceiling; for
                // example, 10.2, 5.5, 99.6 × 40.1 becomes 11, 6, 100 × 41.
                backBrush = new LinearGradientBrush(
                                                    Rectangle.Ceiling(mRect.Bounds), mBackColor, GradientColor,
                                                    LinearGradientMode.Horizontal);
            }
            else
            {
                backBrush = new SolidBrush(mBackColor);
            }

            // The body fill uses the node's Bounds rather than the child rectangle's, and each
            // corner is rounded only if its flag is set.
            DrawingHelper.FillRoundRectangle(g, backBrush, Bounds, Corner, TopLeftCorner, TopRightCorner,
                                                          BottomLeftCorner, BottomRightCorner);

            // The accent strip is drawn only when both a non-transparent color and a positive
            // height are set, so with the defaults (Transparent and 0) it is skipped.
            if (TopAccentColor != Color.Transparent && TopAccentHeight > 0)
            {
                backBrush = new SolidBrush(TopAccentColor);
                // The strip spans the full width from the top edge and is TopAccentHeight tall;
                // for example, 200×60 bounds with a height of 8 give a 200×8 strip at the block's
                // top-left.
                RectangleF topAccentBounds = new RectangleF(Bounds.Location, new SizeF(Bounds.Width, TopAccentHeight));
                // Only the top two corners are rounded, so the strip's lower edge meets the body
                // squarely.
                DrawingHelper.FillRoundRectangle(g, backBrush, topAccentBounds, Corner, true, true, 
                    false, false);
            }

            // Base painting runs after the custom fill, so child objects draw on top of it.
            base.Paint(g, view);
        }

        /// <summary>
        /// Creates the select handle.
        /// This handle us a rounded shadowed handle.
        /// </summary>
        /// <returns></returns>
        public override IGoHandle CreateBoundingHandle()
        {
            // The handle reuses this block's Corner, so its outline matches the painted radius.
            RoundHandle handle = new RoundHandle 
            { 
                CornerRadius = Corner 
            };

            RectangleF rect = new RectangleF(this.Bounds.Location, this.Bounds.Size);
            // Inflating by 1 on each side puts the handle one unit outside the block; for example,
            // a 100×40 block at 10,10 gets a 102×42 handle at 9,9.
            rect.Inflate(1, 1);
            handle.Bounds = rect;

            return handle;
        }
        #endregion

        #region Nested RoundHandle

        /// <summary>
        /// Round handle with round corners and shadowing.
        /// </summary>
        class RoundHandle : GoHandle
        {
            #region Public Properties
            /// <summary>
            /// Gets the round corner.
            /// </summary>
            public float CornerRadius { get; set; }

            #endregion

            #region Paint
            const float SHADOW_OVERLAP = 0.5F;  // How much the innermost shadow line's outer edge overlaps the rectangle's outline
            const float SHADOW_STROKE_WIDTH = 0.5F;

            const int STARTING_SHADOW_ALPHA = 40;  // How dark the innermost shadow line is
            /// <summary>
            /// There are twenty lines in total: a first line at alpha 40, then nineteen thin lines
            /// whose alpha falls by 2 each step, from 38 to 2 at the outermost.
            /// </summary>
            const int NUM_SHADOW_LINES = 20;

            /// <summary>
            /// Paints the shadow to the handle object.
            /// </summary>
            /// <param name="graphics">Gets the graphic object.</param>
            /// <param name="view">Gets the GoView reference.</param>
            public override void Paint(Graphics graphics, GoView view)
            {
                // Shadow lines are drawn only when the handle is shadowed, but the inner outline
                // at the end is drawn in either case.
                if (Shadowed)
                {
                    RectangleF outer_shadow = new RectangleF(Bounds.Location, Bounds.Size);
                    Pen shadowPen = GetShadowPen(view, 1);
                    // The first line keeps the shadow pen's width, and its color is replaced with
                    // black at the starting alpha.
                    shadowPen.Color = Color.FromArgb(STARTING_SHADOW_ALPHA, Color.Black);
                    // the first shadow has to make the selection outline around the round corner
                    outer_shadow.Inflate(shadowPen.Width - SHADOW_OVERLAP, shadowPen.Width - SHADOW_OVERLAP);
                    DrawingHelper.DrawRoundRectangle(graphics, shadowPen, outer_shadow, CornerRadius, true, true, true, true);
                    // these next two are needed to make those shadow corners antialias, since we're drawing a round corner now
                    DrawingHelper.DrawRectangle(graphics, shadowPen, outer_shadow);

                    // now draw the shadow along the remaining three sides, ended with a round corner
                    shadowPen.Width = SHADOW_STROKE_WIDTH;
                    // Each later line is half a unit wide and sits half a unit further out on
                    // every side than the one before, so after 19 steps the outermost line is 9.5
                    // units beyond the first.
                    for (int i = 1; i <= NUM_SHADOW_LINES - 1; i++)
                    {
                        shadowPen.Color = Color.FromArgb(STARTING_SHADOW_ALPHA - 2 * i, Color.Black);
                        outer_shadow.Inflate(shadowPen.Width, shadowPen.Width);
                        // The inner lines are square, and only the outermost one is drawn with the
                        // rounded corner.
                        if (i < NUM_SHADOW_LINES - 1)
                            DrawingHelper.DrawRectangle(graphics, shadowPen, outer_shadow);
                        else
                            DrawingHelper.DrawRoundRectangle(graphics, shadowPen, outer_shadow, CornerRadius, true, true, true, true);
                    }
                }
                // this makes the inside of the handle look the same as the selection outline around the round corners
                DrawingHelper.DrawRoundRectangle(graphics, Pen, Bounds, CornerRadius, true, true, true, true);
            }
            #endregion



        }

        #endregion
    }
    #endregion
}
