/*
 * Turns a System.Drawing image into a WPF ImageSource by encoding it as PNG into memory and
 * decoding that into a BitmapImage.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services
{
#pragma warning disable SA1206 // Declaration keywords should follow order
    [Service(typeof(IApplicationImageConverter), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer | SupportedContainers.Studio)]
    #pragma warning restore SA1206 // Declaration keywords should follow order
    public class ApplicationImageConverter : IApplicationImageConverter
    {
        #region Public Methods .............................

        public ImageSource Convert(Image image)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            ImageSource result;
            using (var memory = new MemoryStream())
            {
                image.Save(memory, ImageFormat.Png);
                // Save leaves the stream at its end; rewinding lets the BitmapImage read the PNG
                // from the first byte.
                memory.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad makes EndInit read the whole stream, so the bitmap stays usable after the
                // using block disposes the memory stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = memory;
                bitmapImage.EndInit();

                result = bitmapImage;
            }

            return result;
        }

        #endregion
    }
}
