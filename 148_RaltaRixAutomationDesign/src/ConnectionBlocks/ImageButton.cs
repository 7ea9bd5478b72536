/*
 * A non-selectable button that draws one image normally and another while its action is active,
 * and applies transparency to images that are bitmaps. Its margins come from the up image:
 * whatever exceeds 10 pixels in each dimension is split between the two sides.
 */
using System.Drawing;
using Northwoods.Go;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class ImageButton : GoButton
    {
        #region members
        /// <summary>
        /// Images at or under this size in a dimension get no margin in that dimension.
        /// </summary>
        private const int ZERO_MARGIN_SIZE = 10;
        private Image mUpImage;
        private Image mDownImage;
        #endregion

        #region properties
        [System.ComponentModel.Localizable(false)]
        public string Tooltip { get; set; }
        #endregion
        
        #region constructors
        public ImageButton(Image upImage, Image downImage)
        {
            Selectable = false;

            if (upImage is Bitmap)
            {
                upImage = ImageHelper.MakeTransparent(upImage as Bitmap);
            }

            if (downImage is Bitmap)
            {
                downImage = ImageHelper.MakeTransparent(downImage as Bitmap);
            }

            mUpImage = upImage;
            mDownImage = downImage;

            // For example, a 16 by 16 image gives margins of 6, split as 3 top-left and 3
            // bottom-right; the % 2 term adds any remainder to the bottom-right side.
            SizeF margin = GetMargins(upImage.Size.Width, upImage.Size.Height);

            TopLeftMargin = new SizeF(margin.Width / 2, margin.Height / 2);
            BottomRightMargin = new SizeF(margin.Width / 2 + margin.Width % 2, margin.Height / 2 + margin.Height % 2);
            Size = upImage.Size;
        }
        #endregion

        #region methods
        /// <summary>
        /// Draws the down image stretched to Bounds while the action is active, and the up image
        /// otherwise.
        /// </summary>
        public override void Paint(Graphics g, GoView view)
        {
            if (ActionActivated)
            {
                g.DrawImage(mDownImage, Bounds);
            }
            else
            {
                g.DrawImage(mUpImage, Bounds);
            }
        }

        public override string GetToolTip(GoView view)
        {
            return Tooltip;
        }

        private SizeF GetMargins(int width, int height)
        {
            int widthMarginSize = 0;
            if (width > ZERO_MARGIN_SIZE)
                widthMarginSize = width - ZERO_MARGIN_SIZE;

            int heightMarginSize = 0;
            if (height > ZERO_MARGIN_SIZE)
                heightMarginSize = height - ZERO_MARGIN_SIZE;

            return new SizeF(widthMarginSize, heightMarginSize);
        }
        #endregion
    }
}
