/*
 * Renders a 14 by 14 pixel preview of a value through a UITypeEditor's PaintValue and wraps the
 * PNG-encoded result in a WPF ImageBrush. This lets System.Drawing painting be shown in WPF. It
 * returns null when there is no editor or no value.
 */
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Torrovio.Core.Shared;

namespace Torrovio.Studio.UI.Editors.Services
{
    /// <summary>
    /// This class is used to preview images painted by type editors.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Registration(RegistrationType.Singleton)]
    public class ImagePreviewService: IImagePreviewService
    {
        /// <summary>
        /// Generates an image preview for the given editor and selected value.
        /// </summary>
        /// <param name="editor">The UITypeEditor used to paint the value.</param>
        /// <param name="selectedValue">The value to be painted in the preview image.</param>
        /// <param name="currentValue">The current value as a string.</param>
        /// <returns>An ImageBrush containing the preview image, or null if no image is generated.</returns>

        public ImageBrush GetPreviewImage(UITypeEditor editor, object selectedValue, string currentValue)
        {
            if (editor == null)
            {
                return null;
            }

            if (selectedValue == null)
            {
                return null;
            }

            Bitmap outputImage = new Bitmap(14, 14);
            var graphics = Graphics.FromImage(outputImage);
            var noneBounds = new Rectangle(0, 0, 14, 14);
            // For an empty current value or the literal "(none)" nothing is painted, so a blank 14
            // by 14 image is still returned.
            if (currentValue != "(none)" && !string.IsNullOrEmpty(currentValue))
            {
                editor.PaintValue(selectedValue, graphics, noneBounds);
            }
            var bitmapImage = new BitmapImage();
            using (var inputImageStream = new MemoryStream())
            {
                outputImage.Save(inputImageStream, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the stream at its end, so it is rewound to let the decoder read the
                // PNG from its first byte.
                inputImageStream.Position = 0;
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = inputImageStream;
                // OnLoad makes EndInit read the whole image at once. This is required because the
                // stream is disposed when the using block ends.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
            }
            return new ImageBrush {Stretch = Stretch.Fill, ImageSource = bitmapImage };
        }
    }
}
