/*
 * Holds the ordered list of entries for a vertically scrolling panel and stacks them. Each entry
 * is either a bitmap or a line of text with a font and brush, and carries its own height and
 * vertical position. AboutItemsCollection.Add places a new entry directly under the previous one,
 * so offsets grow down the list in insertion order. The scrolling control rewrites DisplayYOffset
 * on every frame, so these offsets are live positions rather than fixed layout.
 */
namespace RaltaRix.Dialogs
{
    using System.Drawing;

    public class AboutItemsCollection : Collection
    {
        public AboutItem this[int index]
        {
            get
            {
                return (AboutItem)base.List[index];
            }
            set
            {
                base.List[index] = value;
            }
        }

        /// <summary>
        /// Stacks the new item below the current last item: its offset becomes the last item's
        /// offset plus that item's height plus lineSpacing. For example, last at 10 with height 15
        /// and spacing 10 gives 35. The first item added keeps the offset it already had, which is
        /// 0 for a new AboutItem. Returns the index the underlying list reports.
        /// </summary>
        public int Add(AboutItem value, int lineSpacing)
        {
            if (base.List.Count > 0)
            {
                AboutItem lastItem = (AboutItem)base.List[base.List.Count - 1];
                value.DisplayYOffset = lastItem.DisplayYOffset + lastItem.DisplayHeight + lineSpacing;
            }
            return base.List.Add(value);
        }
    }

    public class AboutItem
    {
        private string mDisplayText = string.Empty;
        private Brush mTextColor = Brushes.White;
        private Font mFont;
        private System.Windows.Forms.HorizontalAlignment mHorizAlign;
        private bool mIsBitMap;
        private int mDisplayHeight;
        private int mDisplayYOffset;
        private Bitmap mBitmap;

        /// <summary>
        /// Bitmap entries take their height straight from the image, so a 32-pixel-high image
        /// reserves 32 pixels in the stack. Alignment stays at Left, the zero value of
        /// HorizontalAlignment.
        /// </summary>
        public AboutItem(Bitmap bmp)
        {
            this.mBitmap = bmp;
            this.mDisplayHeight = bmp.Height;
            this.mIsBitMap = true;
        }

        public AboutItem(Bitmap bmp, System.Windows.Forms.HorizontalAlignment hAlign)
            : this(bmp)
        {
            this.mHorizAlign = hAlign;
        }

        public AboutItem(string text, Font font, Brush textColor)
        {
            this.mDisplayText = text;
            this.mTextColor = textColor;
            if (this.mFont != null)
            {
                this.mFont.Dispose();
            }
            this.mFont = font;
            // Height is the font's line spacing in pixels truncated to int, so 15.7 becomes 15.
            // The gap between entries is added by the collection, not here.
            this.mDisplayHeight = (int)this.mFont.GetHeight();
        }

        public AboutItem(string text, Font objFont, Brush textColor, System.Windows.Forms.HorizontalAlignment hAlign)
            : this(text, objFont, textColor)
        {
            this.mHorizAlign = hAlign;
        }

        public Font DisplayFont
        {
            get
            {
                return this.mFont;
            }
            set
            {
                // Changing the font recomputes the height as the text constructor does, but
                // entries already stacked below keep their offsets.
                this.mFont = value;
                this.mDisplayHeight = (int)this.mFont.GetHeight();
            }
        }

        public Bitmap Bitmap
        {
            get
            {
                return this.mBitmap;
            }
        }

        public string Text
        {
            get
            {
                return this.mDisplayText;
            }
            set
            {
                this.mDisplayText = value;
            }
        }

        public int DisplayHeight
        {
            get
            {
                return this.mDisplayHeight;
            }
        }

        public int DisplayYOffset
        {
            get
            {
                return this.mDisplayYOffset;
            }
            set
            {
                this.mDisplayYOffset = value;
            }
        }

        public Brush TextColor
        {
            get
            {
                return this.mTextColor;
            }
            set
            {
                this.mTextColor = value;
            }
        }

        public bool IsBitmap
        {
            get
            {
                return this.mIsBitMap;
            }
        }

        public System.Windows.Forms.HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return this.mHorizAlign;
            }
            set
            {
                this.mHorizAlign = value;
            }
        }
    }
}
