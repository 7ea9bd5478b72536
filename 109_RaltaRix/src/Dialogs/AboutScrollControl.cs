/*
 * A user control that scrolls a stack of AboutItem entries upward through an off-screen bitmap,
 * one step per timer tick. Each tick BuildScrollingBitmap clears the bitmap, draws the optional
 * background image, moves every entry up by ScrollingStep, draws those inside the frame and wraps
 * entries that have left the top back below the others. DrawScrollingBitmap then copies the frame
 * onto the control inside the X and Y margins. DimensionCaculate sizes the frame to the control
 * minus the margins, and runs on load, resize, margin changes and stop. Becoming visible starts
 * scrolling with the initial delay, hiding stops it, and a click toggles it without the delay.
 */
namespace RaltaRix.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Threading;
    using System.Windows.Forms;

    [ToolboxItem(false)]
    public class AboutScrollControl : UserControl
    {
        private IContainer components;
        private bool mDelay;
        /// <summary>
        /// Off-screen frame; it starts at 16x16 and is replaced by DimensionCaculate with one the
        /// size of the control minus both margins.
        /// </summary>
        private Bitmap mTempBitmap = new Bitmap(0x10, 0x10);
        private Bitmap mBackgroundImage;
        private int mScrollingTime = 100;
        private int mLineSpacing = 10;
        private int mScrollingStep = 1;
        private int mXMargin = 10;
        private int mYMargin = 10;
        private int mYoffset = 10;
        private Color mBackgroundColor = Color.White;
        /// <summary>
        /// Pause in seconds after the first frame drawn following StartScrolling(true).
        /// </summary>
        private int mInitialDelay = 1;
        private bool mIsScrolling;
        /// <summary>
        /// Set between BeginUpdate and EndUpdate. While it is set, BuildScrollingBitmap does
        /// nothing and reports false, so ticks draw nothing and entries hold still.
        /// </summary>
        private bool mUpdating;
        private AboutItemsCollection mAboutItems = new AboutItemsCollection();
        /// <summary>
        /// Cleared by StartScrolling so that only the first frame afterwards can trigger the
        /// initial delay.
        /// </summary>
        private bool mUpdated;
        private System.Windows.Forms.Timer tmrUpdates;

        /// <summary>
        /// User painting with all painting in WM_PAINT and double buffering leaves the Paint
        /// handler as the only drawer, with no separate background erase between frames.
        /// </summary>
        public AboutScrollControl()
        {
            this.InitializeComponent();
            base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            base.SetStyle(ControlStyles.UserPaint, true);
            base.SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            base.UpdateStyles();
            base.TabStop = false;
        }

        public void BeginUpdate()
        {
            this.mUpdating = true;
        }

        /// <summary>
        /// Renders one frame and advances the animation by ScrollingStep pixels. It returns false
        /// without touching anything while an update is in progress. Because it moves the entries,
        /// every call shifts the stack by one step, including calls made after an add or a reset.
        /// </summary>
        private bool BuildScrollingBitmap()
        {
            if (this.mUpdating)
            {
                return false;
            }
            Graphics g = Graphics.FromImage(this.mTempBitmap);
            g.Clear(this.mBackgroundColor);
            float x = 0f;
            RectangleF empty = new RectangleF();
            if (this.mBackgroundImage != null)
            {
                // The background image is centered on the control's width and height using integer
                // halves, then drawn into the frame at that point.
                float y = (base.Height / 2) - (this.mBackgroundImage.Height / 2);
                x = (base.Width / 2) - (this.mBackgroundImage.Width / 2);
                g.DrawImage(this.mBackgroundImage, x, y, (float)this.mBackgroundImage.Width, (float)this.mBackgroundImage.Height);
            }
            for (int i = 0; i < this.mAboutItems.Count; i++)
            {
                int posY = this.mAboutItems[i].DisplayYOffset - this.mScrollingStep;
                // Offsets are relative to the frame. An entry is drawn only while part of it is
                // inside, that is while posY is greater than minus its height and less than the
                // frame height.
                if (posY > -this.mAboutItems[i].DisplayHeight)
                {
                    if (posY < this.mTempBitmap.Height)
                    {
                        if (this.mAboutItems[i].IsBitmap)
                        {
                            // x carries over between entries, so each case sets it. Center uses
                            // integer halves: a control width of 224 and an image width of 100
                            // give 62.
                            switch (this.mAboutItems[i].HorizontalAlignment)
                            {
                                case System.Windows.Forms.HorizontalAlignment.Left:
                                    x = 0f;
                                    break;

                                case System.Windows.Forms.HorizontalAlignment.Right:
                                    x = base.Width - this.mAboutItems[i].Bitmap.Width;
                                    break;

                                case System.Windows.Forms.HorizontalAlignment.Center:
                                    x = (base.Width / 2) - (this.mAboutItems[i].Bitmap.Width / 2);
                                    break;
                            }
                            g.DrawImage(this.mAboutItems[i].Bitmap, x, (float)posY, (float)this.mAboutItems[i].Bitmap.Width, (float)this.mAboutItems[i].Bitmap.Height);
                        }
                        else
                        {
                            StringFormat stringFormat = new StringFormat();
                            switch (this.mAboutItems[i].HorizontalAlignment)
                            {
                                case System.Windows.Forms.HorizontalAlignment.Left:
                                    stringFormat.Alignment = StringAlignment.Near;
                                    break;

                                case System.Windows.Forms.HorizontalAlignment.Right:
                                    stringFormat.Alignment = StringAlignment.Far;
                                    break;

                                case System.Windows.Forms.HorizontalAlignment.Center:
                                    stringFormat.Alignment = StringAlignment.Center;
                                    break;
                            }
                            // Text is laid out in a rectangle one entry tall and as wide as the
                            // control, so the StringFormat alignment decides placement within that
                            // width.
                            empty.Location = new Point(0, posY);
                            empty.Size = new Size(base.Width, this.mAboutItems[i].DisplayHeight);
                            g.DrawString(this.mAboutItems[i].Text, this.mAboutItems[i].DisplayFont, this.mAboutItems[i].TextColor, empty, stringFormat);
                        }
                    }
                    // The new offset is stored even for entries still below the frame, so the
                    // whole stack moves together.
                    this.mAboutItems[i].DisplayYOffset = posY;
                }
                else if (i == 0)
                {
                    // The first entry counts as gone once fully above the top: height 20, offset
                    // -19 and step 1 give posY -20, which is not above -20. It is then put one
                    // frame height plus line spacing below the last entry. The last entry has not
                    // moved yet in this pass, so that is its previous frame's offset.
                    this.mAboutItems[i].DisplayYOffset = this.mAboutItems[this.mAboutItems.Count - 1].DisplayYOffset + this.mTempBitmap.Height + this.mLineSpacing;
                }
                else
                {
                    // Later entries that leave the top go one LineSpacing below the entry before
                    // them, which has already moved in this pass.
                    this.mAboutItems[i].DisplayYOffset = this.mAboutItems[i - 1].DisplayYOffset + this.mAboutItems[i - 1].DisplayHeight + this.mLineSpacing;
                }
            }
            g.Dispose();
            return true;
        }

        /// <summary>
        /// Rebuilds the frame for the current size. It pauses the timer, recreates the frame at the
        /// control size minus twice each margin with a floor of 1x1, then restores the timer's
        /// previous state. The default 224x208 control with margins of 10 gives a 204x188 frame. It
        /// resets mYoffset to 0 but leaves entry offsets alone and draws no content.
        /// </summary>
        private void DimensionCaculate()
        {
            bool tempEnabled = this.tmrUpdates.Enabled;
            this.tmrUpdates.Enabled = false;
            this.mYoffset = 0;
            if (this.mTempBitmap != null)
            {
                this.mTempBitmap.Dispose();
            }
            this.mTempBitmap = new Bitmap(Math.Max(1, base.Width - (2 * this.mXMargin)), Math.Max(1, base.Height - (2 * this.mYMargin)), PixelFormat.Format32bppArgb);
            if (!tempEnabled)
            {
                this.mTempBitmap.MakeTransparent(Color.Black);
            }
            this.tmrUpdates.Enabled = tempEnabled;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // The frame is disposed whether or not disposing is true.
            if (this.mTempBitmap != null)
            {
                this.mTempBitmap.Dispose();
                this.mTempBitmap = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Copies the frame onto the control through a new Graphics, outside the Paint cycle. On
        /// the first frame after StartScrolling it may sleep InitialDelay seconds. The Windows
        /// Forms timer ticks on the UI thread, so the form stands still for that time.
        /// </summary>
        private void DrawScrollingBitmap()
        {
            base.CreateGraphics().DrawImage(this.mTempBitmap, this.mXMargin, this.mYMargin, this.mTempBitmap.Width, this.mTempBitmap.Height);
            if (!this.mUpdated)
            {
                this.mUpdated = true;
                //. be sure to specify the start delay in seconds times 1000
                if (this.mDelay && (this.mInitialDelay > 0))
                {
                    Thread.Sleep(this.mInitialDelay * 0x3e8);
                }
            }
        }

        /// <summary>
        /// Does not render by itself; the next tick or add does.
        /// </summary>
        public void EndUpdate()
        {
            this.mUpdating = false;
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.tmrUpdates = new System.Windows.Forms.Timer(this.components);
            base.SuspendLayout();
            this.tmrUpdates.Tick += new EventHandler(this.tmrUpdates_Tick);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Name = "AboutScrollControl";
            base.Size = new Size(0xe0, 0xd0);
            base.VisibleChanged += new EventHandler(this.AboutScrollControl_VisibleChanged);
            base.Load += new EventHandler(this.AboutScrollControl_Load);
            base.Click += new EventHandler(this.AboutScrollControl_Click);
            base.Paint += new PaintEventHandler(this.AboutScrollControl_Paint);
            base.SizeChanged += new EventHandler(this.AboutScrollControl_SizeChanged);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Empties the list and renders once, leaving a frame with only the background color and
        /// image.
        /// </summary>
        public void ResetDisplayList()
        {
            this.mAboutItems.Clear();
            this.BuildScrollingBitmap();
        }

        public void StartScrolling()
        {
            this.StartScrolling(true);
        }

        /// <summary>
        /// When delay is true, arms the initial delay for the next frame drawn. The timer then runs
        /// BuildScrollingBitmap and DrawScrollingBitmap on each tick.
        /// </summary>
        public void StartScrolling(bool delay)
        {
            this.mIsScrolling = true;
            this.mUpdated = false;
            this.mDelay = delay;
            this.tmrUpdates.Enabled = true;
        }

        /// <summary>
        /// Also rebuilds the frame through DimensionCaculate with the timer already off, replacing
        /// the shown bitmap with a new one. Entries keep their offsets, so a restart continues from
        /// where they were.
        /// </summary>
        public void StopScrolling()
        {
            this.tmrUpdates.Enabled = false;
            this.mIsScrolling = false;
            this.DimensionCaculate();
        }

        [Description("Specifies the spacing between each line."), Bindable(true), DefaultValue(10), Category("Misc")]
        public int LineSpacing
        {
            get
            {
                return this.mLineSpacing;
            }
            set
            {
                // Clamped between 0 and half the control height; a 208-pixel-high control allows
                // at most 104. It is read only when items are added or wrap, so existing gaps stay
                // as they are.
                this.mLineSpacing = value;
                if (this.mLineSpacing < 0)
                {
                    this.mLineSpacing = 0;
                }
                if (this.mLineSpacing > (base.Height / 2))
                {
                    this.mLineSpacing = base.Height / 2;
                }
            }
        }

        [Description("Specifies the scrolling backround color."), Bindable(true), DefaultValue(typeof(Color), "White"), Category("Misc")]
        public Color BackgroundColor
        {
            get
            {
                return this.mBackgroundColor;
            }
            set
            {
                this.mBackgroundColor = value;
            }
        }

        [Bindable(true), Description("Specifies the image to be displayed behind the scrolling text and images."), Category("Misc"), DefaultValue((string)null)]
        public Bitmap BackgroundImage
        {
            get
            {
                return this.mBackgroundImage;
            }
            set
            {
                this.mBackgroundImage = value;
            }
        }

        [Description("Specifies the scrolling speed of the control."), Bindable(true), DefaultValue(100), Category("Scrolling")]
        public int ScrollingTime
        {
            get
            {
                return this.mScrollingTime;
            }
            set
            {
                this.mScrollingTime = value;
                // Values outside 10 to 2000 milliseconds are reset to 100 rather than clamped, so
                // 5 and 5000 both become 100.
                if ((this.mScrollingTime > 0x7d0) || (this.mScrollingTime < 10))
                {
                    this.mScrollingTime = 100;
                }
                // The timer is paused while the interval changes, then put back in its previous
                // state.
                bool tempEnabled = this.tmrUpdates.Enabled;
                this.tmrUpdates.Enabled = false;
                this.tmrUpdates.Interval = this.mScrollingTime;
                this.tmrUpdates.Enabled = tempEnabled;
            }
        }

        [Category("Scrolling"), Bindable(true), Description("Specifies how many pixels to scroll each step."), DefaultValue(1)]
        public int ScrollingStep
        {
            get
            {
                return this.mScrollingStep;
            }
            set
            {
                this.mScrollingStep = value;
                // Values outside 0 to 100 become 1. A value of 0 is accepted and leaves entries in
                // place on every tick.
                if ((this.mScrollingStep > 100) || (this.mScrollingStep < 0))
                {
                    this.mScrollingStep = 1;
                }
            }
        }

        [Browsable(false)]
        public bool IsScrolling
        {
            get
            {
                return this.mIsScrolling;
            }
        }

        [Browsable(false)]
        public AboutItemsCollection DisplayItems
        {
            get
            {
                return this.mAboutItems;
            }
            set
            {
                // Replacing the collection does not render; the next tick draws the new list at
                // its own offsets.
                this.mAboutItems = value;
            }
        }

        [Description("Initial scrolling delay in seconds."), Bindable(true), DefaultValue(1), Category("Misc")]
        public int InitialDelay
        {
            get
            {
                return this.mInitialDelay;
            }
            set
            {
                // Not range-checked; zero or negative values skip the initial delay.
                this.mInitialDelay = value;
            }
        }

        [Description("Specifies the X Margin of the displayed text and images."), Bindable(true), Category("Margin"), DefaultValue(10)]
        public int XMargin
        {
            get
            {
                return this.mXMargin;
            }
            set
            {
                this.mXMargin = value;
                // Capped at half the width and raised to at least 2. The frame is then rebuilt
                // because its width depends on the margin.
                if (this.mXMargin > (base.Width / 2))
                {
                    this.mXMargin = base.Width / 2;
                }
                else if (this.mXMargin < 2)
                {
                    this.mXMargin = 2;
                }
                this.DimensionCaculate();
            }
        }

        [Description("Specifies the Y Margin of the displayed text and images."), Category("Margin"), Bindable(true), DefaultValue(10)]
        public int YMargin
        {
            get
            {
                return this.mYMargin;
            }
            set
            {
                // Same clamping as XMargin, against half the height; the frame height changes with
                // it.
                this.mYMargin = value;
                if (this.mYMargin > (base.Height / 2))
                {
                    this.mYMargin = base.Height / 2;
                }
                else if (this.mYMargin < 2)
                {
                    this.mYMargin = 2;
                }
                this.DimensionCaculate();
            }
        }

        [Bindable(true), Description("Specifies how many pixels from the top the first item is initially displayed at."), DefaultValue(10), Category("Misc")]
        public int YOffset
        {
            get
            {
                return this.mYoffset;
            }
            set
            {
                // Clamped between 0 and the current frame height, then every entry is restacked
                // from there using the current LineSpacing. Offset 10, heights 15 and 32, and
                // spacing 10 give offsets 10, 35 and 77. Spacings passed to individual adds are
                // not kept.
                this.mYoffset = value;
                if (this.mYoffset < 0)
                {
                    this.mYoffset = 0;
                }
                else if (this.mYoffset > this.mTempBitmap.Height)
                {
                    this.mYoffset = this.mTempBitmap.Height;
                }
                int tempYOffset = this.mYoffset;
                for (int i = 0; i < this.mAboutItems.Count; i++)
                {
                    this.mAboutItems[i].DisplayYOffset = tempYOffset;
                    tempYOffset += this.mAboutItems[i].DisplayHeight + this.mLineSpacing;
                }
            }
        }

        /// <summary>
        /// Restarting by click skips the initial delay.
        /// </summary>
        private void AboutScrollControl_Click(object sender, EventArgs e)
        {
            if (this.mIsScrolling)
            {
                this.StopScrolling();
            }
            else
            {
                this.StartScrolling(false);
            }
        }

        private void AboutScrollControl_Load(object sender, EventArgs e)
        {
            this.DimensionCaculate();
        }

        private void AboutScrollControl_Paint(object sender, PaintEventArgs e)
        {
            // Repaints the last rendered frame, for example after the window is uncovered, without
            // advancing the animation.
            e.Graphics.DrawImage(this.mTempBitmap, this.mXMargin, this.mYMargin, this.mTempBitmap.Width, this.mTempBitmap.Height);
        }

        private void AboutScrollControl_SizeChanged(object sender, EventArgs e)
        {
            this.DimensionCaculate();
        }

        private void AboutScrollControl_VisibleChanged(object sender, EventArgs e)
        {
            if (base.Visible)
            {
                this.StartScrolling();
            }
            else
            {
                this.StopScrolling();
            }
        }

        /// <summary>
        /// Each add stacks the item under the last one and renders a frame, which also moves all
        /// entries up by ScrollingStep unless BeginUpdate is in effect.
        /// </summary>
        public void AddDisplayText(string text, Font font, Brush textColor)
        {
            this.mAboutItems.Add(new AboutItem(text, font, textColor), this.mLineSpacing);
            this.BuildScrollingBitmap();
        }

        public void AddDisplayText(string text, Font font, Brush textColor, System.Windows.Forms.HorizontalAlignment hAlign)
        {
            this.mAboutItems.Add(new AboutItem(text, font, textColor, hAlign), this.mLineSpacing);
            this.BuildScrollingBitmap();
        }

        /// <summary>
        /// Spaces the new item by lineSpacing instead of LineSpacing. That gap is replaced once the
        /// entry wraps or YOffset is set.
        /// </summary>
        public void AddDisplayText(string text, Font font, Brush textColor, System.Windows.Forms.HorizontalAlignment hAlign, int lineSpacing)
        {
            this.mAboutItems.Add(new AboutItem(text, font, textColor, hAlign), lineSpacing);
            this.BuildScrollingBitmap();
        }

        /// <summary>
        /// Returns the stored item so callers can change it later, or null when the list reports a
        /// negative index.
        /// </summary>
        public AboutItem AddDisplayBitmap(Bitmap bmp)
        {
            int index = this.mAboutItems.Add(new AboutItem(bmp), this.mLineSpacing);
            if (index >= 0)
            {
                this.BuildScrollingBitmap();
                return this.mAboutItems[index];
            }
            return null;
        }

        public AboutItem AddDisplayBitmap(Bitmap bmp, System.Windows.Forms.HorizontalAlignment hAlign)
        {
            int index = this.mAboutItems.Add(new AboutItem(bmp, hAlign), this.mLineSpacing);
            if (index >= 0)
            {
                this.BuildScrollingBitmap();
                return this.mAboutItems[index];
            }
            return null;
        }

        public AboutItem AddDisplayBitmap(Bitmap bmp, System.Windows.Forms.HorizontalAlignment hAlign, int lineSpacing)
        {
            int index = this.mAboutItems.Add(new AboutItem(bmp, hAlign), lineSpacing);
            if (index >= 0)
            {
                this.BuildScrollingBitmap();
                return this.mAboutItems[index];
            }
            return null;
        }

        private void tmrUpdates_Tick(object sender, EventArgs e)
        {
            // Draws only when a frame was actually built, so ticks during BeginUpdate and
            // EndUpdate leave the screen as it is.
            if (this.BuildScrollingBitmap())
            {
                this.DrawScrollingBitmap();
            }
        }
    }
}
