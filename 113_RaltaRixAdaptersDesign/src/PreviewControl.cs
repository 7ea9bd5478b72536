/*
 * Draws a preview of the attached editor's value as the button's background. Every render calls
 * UpdateImage, which paints with GDI+ onto a bitmap the size of the control. It then encodes the
 * bitmap as PNG in memory and decodes that into a WPF BitmapImage, applied through an ImageBrush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.IO;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Design
{
    public partial class PreviewControl : Button
    {
        public TypeValueEditor Editor { get; set; }
        public PreviewControl()
        {
            InitializeComponent();
        }      

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext); 
            UpdateImage();
        }

        public void UpdateImage()
        {
            if (this.Visibility != Visibility.Visible) return;
            // A bitmap of zero size can't be created. Sizes are truncated, so a width of 120.7
            // gives a 120-pixel bitmap.
            if (this.ActualWidth == 0 || this.ActualHeight == 0) return;

            //create a Bitmap
            System.Drawing.Bitmap bitmap =
                new System.Drawing.Bitmap((int)ActualWidth, (int)ActualHeight);

            //create a Graphics object from the Image
            System.Drawing.Graphics g;
            g = System.Drawing.Graphics.FromImage(bitmap);

            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, (int)ActualWidth, (int)ActualHeight);
            if (this.Editor != null)
            {
                if (this.Editor.Value != null)
                    this.Editor.Editor?.PaintValue(this.Editor.Value, g, rect);
            }
            // The border is inset by one pixel because a GDI+ rectangle outline of width w covers
            // w + 1 pixels.
            g.DrawRectangle(System.Drawing.SystemPens.WindowText, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            g.Dispose();

            //now cleanup and return a usable BitmapImage and paint
            var image = new BitmapImage();
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                image.BeginInit();
                image.StreamSource = stream;
                // OnLoad makes EndInit decode the whole stream at once, so the image stays valid
                // after the stream is disposed. The position reset lets decoding start at the
                // beginning of the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
            }
            bitmap.Dispose();

            var imgBrush = new ImageBrush();
            imgBrush.ImageSource = image;

            this.Visibility = Visibility.Visible;
            this.Background = imgBrush;
        }
    }
}
