namespace RaltaRix.Dialogs
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// The splash screen form shown while an application starts.
    /// </summary>
    internal class SplashScreenForm : Form
    {
        #region CONST Fields

        private const string DEFAULT_VERSION_INFO = "Version {0}.{1}.{2}";
        private const int HEIGHT_SEP = 4;
        private const int SPACING_VERTICAL = 60;
        private const int CS_DROPSHADOW = 0x00020000;
        private const int SC_MOVE = 0xF010;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int HTCAPTION = 0x0002;
        #endregion

        #region Private Instance Fields

        private string mDefaultFontName = "Verdana";
        private string mStandardFontName = "Open Sans";
        private int mDefaultFontSize = 8;
        private int mStandardMessageFontSize = 10;
        private Color mDefaultColor = Color.Black;
        private Color mDefaultStatusColor = Color.FromArgb(0xF5, 0xF9, 0xFA);
        private Color mStandardVersionColor = Color.FromArgb(0x02, 0x02, 0x02);
        private Color mStandardMessageColor = Color.FromArgb(0x00, 0x6D, 0xFF);
        private int mDefaultX = 20;
        private int mDefaultY = 216;
        private int mStandardX = 385;
        private int mStandardMessageY = 195;
        #endregion

        #region Component Fields

        private bool mInitialized;
        private bool mCustom;
        private string mProductName;
        private string mProductVersion;
        private Image mProductImage;
        private Point mProductCoordinate;
        private string mMessage;
        private FontStyle mDefaultFontStyle;
        private System.ComponentModel.IContainer components;
        private Label lblStatus;
        private PictureBox pbxInfo;
        private Label lblSplitter;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SplashScreenForm"/> class.
        /// </summary>
        public SplashScreenForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SplashScreenForm"/> class.
        /// </summary>
        /// <param name="custom">true if custom</param>
        /// <param name="productName">Name of the product.</param>
        /// <param name="productVersion">The product version.</param>
        /// <param name="image">The image.</param>
        /// <param name="message">The message.</param>
        /// <param name="productCoordinate">The product coordinate.</param>
        /// <param name="status">true to show status; false to hide.</param>
        public SplashScreenForm(bool custom, string productName, string productVersion, Image image, string message,
            Point productCoordinate, bool status)
            : this()
        {
            this.mCustom = custom;
            this.mProductName = productName != null ? productName : string.Empty;
            this.mProductVersion = productVersion;
            this.mProductImage = image;
            this.mProductCoordinate = productCoordinate;

            // Double buffering with all painting in WM_PAINT keeps the splash image from
            // flickering while the form repaints during startup.
            this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint,
                true);
            if (this.mCustom)
            {
                this.lblStatus.BackColor = this.mDefaultStatusColor;
                if (!status)
                {
                    // Hiding the splitter and status strip shrinks the form by their combined
                    // height, e.g. 2 + 20 = 22 pixels with the designer sizes.
                    int diffrence = this.lblSplitter.Height + this.lblStatus.Height;
                    this.lblSplitter.Visible = false;
                    this.lblStatus.Visible = false;
                    this.Height -= diffrence;
                    // Moving Top down by half the removed height (11 for 22) keeps the image
                    // centred where the taller form would have been.
                    this.Top += (diffrence / 2);
                }
            }
            else
            {
                this.lblSplitter.Visible = false;
                this.lblStatus.Visible = false;

                // hide all objects
                // change form style
                this.FormBorderStyle = FormBorderStyle.None;

                // Remove padding
                this.Size = this.mProductImage.Size;
            }

            // mInitialized is still false here, so in standard mode SetMessage only stores the
            // message and the first drawing waits for the Load event.
            this.SetMessage(message);
            this.mInitialized = true;
        }

        #region Overrides of Form

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                OperatingSystem OS = Environment.OSVersion;

                if (OS.Platform == PlatformID.Win32NT && OS.Version.CompareTo(new Version(5, 1, 0, 0)) >= 0)
                {
                    cp.ClassStyle |= CS_DROPSHADOW; // XP shadow
                }

                return cp;
            }
        }
        #endregion

        /// <summary>
        /// Sets the message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void SetMessage(string message)
        {
            // message must not be null. The trimmed copy is what the standard layout draws.
            this.mMessage = message.Trim();
            if (this.mCustom)
            {
                this.lblStatus.Text = message;
            }
            else
            {
                // Each call redraws from an unchanged copy of mProductImage, so earlier messages
                // never pile up on the image.
                this.SetupStandardSplashScreen();
            }
        }

        /// <summary>
        /// Handles the Load event of the SplashScreenForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/>instance containing the event data.</param>
        private void SplashScreenForm_Load(object sender, EventArgs e)
        {
            if (this.mCustom)
            {
                // SetupCustomSplashScreen stores its drawn result back into mProductImage, so it
                // must run only once or the name and version would be drawn twice.
                this.SetupCustomSplashScreen();
            }
            else
            {
                this.SetupStandardSplashScreen();
            }
        }

        /// <summary>
        /// Handles the MouseDown event of the Control control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            // SC_MOVE + HTCAPTION is 0xF010 + 0x0002 = 0xF012, which starts the system move loop
            // as if the title bar had been dragged.
            int lngReturnValue;

            // check it is the left button being pressed
            if (e.Button == MouseButtons.Left)
            {
                // If you don't do this then when you "release" the left click, Windows will know that you clicked
                // wrongly and will allow the windows dragging to work for the form
                if (sender is Control)
                {
                    ((Control)sender).Capture = false;
                }

                // For us to drag the form around, all we really need to do is release the left mouse button
                // and fake a different click using the SendMessage API function.
                lngReturnValue = SendMessage(this.Handle, WM_SYSCOMMAND, (IntPtr)(SC_MOVE + HTCAPTION), IntPtr.Zero);
            }
        }

        /// <summary>
        /// Setups the custom splash screen.
        /// </summary>
        private void SetupCustomSplashScreen()
        {
            // A form built with the parameterless constructor has no image and stays
            // uninitialized, so Load draws nothing.
            if (!this.mInitialized)
            {
                return;
            }

            string version;
            Font font;
            SolidBrush brush;
            Bitmap image;
            Graphics graphics;
            string[] messageToDraw;
            int x;
            int y;
            SizeF size;
            int labelHeight;

            // First set the version information label
            // If mProductVersion is null or empty, default to the application's product version.
            if (string.IsNullOrEmpty(this.mProductVersion))
            {
                string[] programVerParts = Application.ProductVersion.Split(new[] { '.' });
                version = string.Format(DEFAULT_VERSION_INFO, programVerParts[0], programVerParts[1], programVerParts[2]);
            }
            else
            {
                version = this.mProductVersion;
            }

            // Then set the other components related to the inital screen.
            font = new Font(this.mDefaultFontName, this.mDefaultFontSize, this.mDefaultFontStyle);
            brush = new SolidBrush(this.mDefaultColor);

            // Draw the ProductName and ProductVersion directly into the Image
            image = new Bitmap(this.mProductImage);

            // If we have a resized image , first create a new image that we will draw in.
            if (image.Size != this.pbxInfo.Size)
            {
                var tempImage = new Bitmap(this.pbxInfo.Width, this.pbxInfo.Height, image.PixelFormat);
                graphics = Graphics.FromImage(tempImage);
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(
                    image,
                    new Rectangle(0, 0, tempImage.Width, tempImage.Height),
                    new Rectangle(0, 0, image.Width, image.Height),
                    GraphicsUnit.Pixel);
                image = tempImage;
            }
            else
            {
                graphics = Graphics.FromImage(image);
            }

            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;

            // Draw ProductName and version in similar size on the image
            messageToDraw = new string[2];
            messageToDraw[0] = this.mProductName;
            messageToDraw[1] = version;

            // Point.Empty means "use the defaults", so text cannot be placed at exactly (0, 0).
            x = this.mProductCoordinate.IsEmpty ? this.mDefaultX : this.mProductCoordinate.X;
            y = this.mProductCoordinate.IsEmpty ? this.mDefaultY : this.mProductCoordinate.Y;

            // The height of one "O" plus the 4-pixel HEIGHT_SEP gives the line step, e.g. a
            // 13-pixel glyph puts the version 17 pixels below the name.
            size = graphics.MeasureString("O", font);
            labelHeight = (int)size.Height + HEIGHT_SEP;

            for (int i = 0; i < messageToDraw.Length; i++)
            {
                graphics.DrawString(messageToDraw[i], font, brush, x, y);
                y = y + labelHeight;
            }

            graphics.Dispose();
            this.mProductImage = image;

            // Set the dimensions of the image
            this.pbxInfo.Image = this.mProductImage;
        }

        /// <summary>
        /// Setups the standard splash screen.
        /// </summary>
        private void SetupStandardSplashScreen()
        {
            if (!this.mInitialized)
            {
                return;
            }

            // The message is drawn on a copy, so mProductImage stays free of text for the next
            // message.
            Bitmap image = new Bitmap(this.mProductImage);
            Graphics graphics = Graphics.FromImage(image);
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;

            if (!string.IsNullOrEmpty(this.mMessage))
            {
                var font = new Font(this.mStandardFontName, this.mStandardMessageFontSize, this.mDefaultFontStyle);
                var brush = new SolidBrush(this.mStandardMessageColor);
                var size = graphics.MeasureString("O", font);
                // The text area runs from mStandardX to SPACING_VERTICAL short of the right edge,
                // e.g. 700 - 385 - 60 = 255 pixels for a 700-pixel image.
                var width = this.pbxInfo.Width - this.mStandardX - SPACING_VERTICAL;
                // The rectangle is one line tall, so any wrapped text after the first line is
                // clipped away.
                var rectangle = new RectangleF(
                    this.mStandardX,
                    this.mStandardMessageY,
                    width,
                    size.Height);
                graphics.DrawString(this.mMessage, font, brush, rectangle);
            }

            graphics.Dispose();

            // Set the dimensions of the image
            if (this.pbxInfo.Image == null)
            {
                this.pbxInfo.Image = image;
            }
            else
            {
                var previous = this.pbxInfo.Image;
                this.pbxInfo.Image = image;
                previous.Dispose();
                this.pbxInfo.Refresh();
            }
        }
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblStatus = new Label();
            this.lblSplitter = new Label();
            this.pbxInfo = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)this.pbxInfo).BeginInit();
            this.SuspendLayout();
            //
            // lblStatus
            //
            this.lblStatus.BackColor = System.Drawing.Color.White;
            this.lblStatus.Dock = DockStyle.Bottom;
            this.lblStatus.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular,
            System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new System.Drawing.Point(0, 320);
            this.lblStatus.Margin = new Padding(0, 0, 0, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(420, 20);
            this.lblStatus.TabIndex = 1;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblStatus.MouseDown += new MouseEventHandler(this.Control_MouseDown);
            //
            // lblSplitter
            //
            this.lblSplitter.BorderStyle = BorderStyle.Fixed3D;
            this.lblSplitter.Dock = DockStyle.Bottom;
            this.lblSplitter.Location = new System.Drawing.Point(0, 318);
            this.lblSplitter.Name = "lblSplitter";
            this.lblSplitter.Size = new System.Drawing.Size(420, 2);
            this.lblSplitter.TabIndex = 2;
            //
            // pbxInfo
            //
            this.pbxInfo.Dock = DockStyle.Fill;
            this.pbxInfo.Location = new System.Drawing.Point(0, 0);
            this.pbxInfo.Margin = new Padding(0, 0, 0, 6);
            this.pbxInfo.Name = "pbxInfo";
            this.pbxInfo.Size = new System.Drawing.Size(420, 320);
            this.pbxInfo.TabIndex = 0;
            this.pbxInfo.TabStop = false;
            this.pbxInfo.MouseDown += new MouseEventHandler(this.Control_MouseDown);
            //
            // SplashScreenForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 340);
            this.ControlBox = false;
            this.Controls.Add(this.lblSplitter);
            this.Controls.Add(this.pbxInfo);
            this.Controls.Add(this.lblStatus);
            this.Cursor = Cursors.AppStarting;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SplashScreenForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Load += new EventHandler(this.SplashScreenForm_Load);
            ((System.ComponentModel.ISupportInitialize)this.pbxInfo).EndInit();
            this.ResumeLayout(false);
        }
    }
}
