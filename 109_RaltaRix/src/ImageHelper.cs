/*
 * Loads images, icons and bitmaps from assembly manifest resources, reads toolbox bitmaps from
 * component attributes, and edits bitmaps: recolouring or clearing the colour of the bottom-left
 * pixel, overlaying one image on another, and writing a 256-colour PNG. The resource loaders share
 * one error message and throw NullReferenceException when the named resource is absent; the
 * assembly-name and calling-assembly overloads of GetImageFromEmbeddedFile all end in the Assembly
 * overload. OverlayImage calls MakeTransparent on the overlay, and SaveCompressedPNGToStream falls
 * back to a plain PNG when quantizing throws IndexOutOfRangeException.
 */
using System;
using System.Linq;

using RaltaRix.Design;

using System.IO;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;

namespace RaltaRix
{
    /// <summary>
    /// Utility class for working with images.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Placeholder {0} takes the resource name and {1} the simple assembly name.
        /// </summary>
        const string RESOURCE_STREAM_ERROR =
            "Could not get resource stream for resource named: {0} in assembly: {1}";

        /// <summary>
        /// Gets the image from an embedded file - the calling assembly is used
        /// as the assembly containing the embedded image.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public static Image GetImageFromEmbeddedFile(String resourceName)
        {
            //Obtain a reference to the calling assembly.
            return GetImageFromEmbeddedFile(Assembly.GetCallingAssembly(), resourceName);
        }

        /// <summary>
        /// Gets the image from an embedded file.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly which contains the image</param>
        /// <param name="resourceName">Name of the resource</param>
        /// <returns></returns>
        public static Image GetImageFromEmbeddedFile(String assemblyName, String resourceName)
        {
            // Only the assembly name is checked here; a null resourceName is rejected by the
            // Assembly overload that this one calls.
            if (assemblyName == null)
            {
                throw new ArgumentNullException("assemblyName");
            }

            // Get tjhe assembly using the name
            var resourceAssembly = Assembly.Load(assemblyName);

            return GetImageFromEmbeddedFile(resourceAssembly, resourceName);
        }

        /// <summary>
        /// Gets the image from an embedded file.
        /// </summary>
        /// <param name="resourceAssembly">The assembly containing the embedded image.</param>
        /// <param name="resourceName">The name of the resource (image)</param>
        /// <returns></returns>
        public static Image GetImageFromEmbeddedFile(Assembly resourceAssembly, String resourceName)
        {
            if (resourceAssembly == null)
            {
                throw new ArgumentNullException("resourceAssembly");
            }
            if (resourceName == null)
            {
                throw new ArgumentNullException("resourceName");
            }
            // A resource that does not exist under this exact manifest name gives null rather than
            // an exception, hence the check below.
            var resourceStream = resourceAssembly.GetManifestResourceStream(resourceName);
            if (resourceStream == null)
            {
                throw new NullReferenceException(
                    string.Format(RESOURCE_STREAM_ERROR,
                                  resourceName, resourceAssembly.GetName().Name));
            }
            // Image.FromStream needs its stream for the life of the image, so the stream is left
            // open here.
            return Image.FromStream(resourceStream);
        }

        public static Icon GetIconFromEmbeddedFile(Assembly resourceAssembly, String resourceName)
        {
            if (resourceName == null)
            {
                throw new ArgumentNullException("resourceName");
            }
            Stream resourceStream = resourceAssembly.GetManifestResourceStream(resourceName);
            if (resourceStream == null)
            {
                throw new NullReferenceException(
                    string.Format(RESOURCE_STREAM_ERROR,
                                  resourceName,
                                  resourceAssembly.GetName().Name));
            }
            return new Icon(resourceStream);
        }

        public static Icon GetIconFromEmbeddedFile(String resourceName)
        {
            if (resourceName == null)
            {
                throw new ArgumentNullException("resourceName");
            }
            // GetCallingAssembly is the assembly of the method that called this one, so the
            // resource is looked up in the caller, not in this library.
            var callingAssembly = Assembly.GetCallingAssembly();
            Stream resourceStream = callingAssembly.GetManifestResourceStream(resourceName);
            if (resourceStream == null)
            {
                throw new NullReferenceException(
                    string.Format(RESOURCE_STREAM_ERROR,
                                  resourceName,
                                  callingAssembly.GetName().Name));
            }
            return new Icon(resourceStream);
        }

        public static Bitmap GetBitmapFromEmbeddedFile(String resourceName)
        {
            if (resourceName == null)
            {
                throw new ArgumentNullException("resourceName");
            }
            // As in GetIconFromEmbeddedFile(String), the lookup uses the caller's assembly.
            var callingAssembly = Assembly.GetCallingAssembly();
            Stream resourceStream = callingAssembly.GetManifestResourceStream(resourceName);
            if (resourceStream == null)
            {
                throw new NullReferenceException(
                    string.Format(RESOURCE_STREAM_ERROR,
                                  resourceName,
                                  callingAssembly.GetName().Name));
            }
            return new Bitmap(resourceStream);
        }

        /// <summary>
        /// Class types are read through ToolboxBitmapAttribute and all other types through
        /// ToolboxItemBitmapAttribute; the result is null when no attribute of the chosen kind is
        /// found.
        /// </summary>
        public static Image GetSmallImageFromAttribute(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            Image img = null;

            if (type.IsClass)
            {
                // The 'as' cast together with the null check turns a missing attribute into a null
                // image rather than an exception.
                var attr = TypeDescriptor.GetAttributes(type)[typeof(ToolboxBitmapAttribute)] as ToolboxBitmapAttribute;
                if (attr != null)
                {
                    // The false argument asks for the small image; GetLargeImageFromAttribute
                    // passes true for the large one.
                    img = attr.GetImage(type, false);
                }
            }
            else
            {
                var attr =
                    TypeDescriptor.GetAttributes(type)[typeof(ToolboxItemBitmapAttribute)] as ToolboxItemBitmapAttribute;
                if (attr != null)
                {
                    img = attr.GetImage(type, false);
                }
            }
            return img;
        }

        public static Image GetLargeImageFromAttribute(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            Image img = null;

            if (type.IsClass)
            {
                var attr = TypeDescriptor.GetAttributes(type)[typeof(ToolboxBitmapAttribute)] as ToolboxBitmapAttribute;
                if (attr != null)
                {
                    img = attr.GetImage(type, true);
                }
            }
            else
            {
                var attr =
                    TypeDescriptor.GetAttributes(type)[typeof(ToolboxItemBitmapAttribute)] as ToolboxItemBitmapAttribute;
                if (attr != null)
                {
                    img = attr.GetImage(type, true);
                }
            }
            return img;
        }

        /// <summary>
        /// One attribute lookup fills both outputs, and both stay null when the attribute is
        /// missing.
        /// </summary>
        public static void GetImagesFromAttribute(Type type, out Image smallImage, out Image largeImage)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Out parameters must be assigned on every path, so both start as null, which stands
            // for no image.
            smallImage = null;
            largeImage = null;

            if (type.IsClass)
            {
                var attr = TypeDescriptor.GetAttributes(type)[typeof(ToolboxBitmapAttribute)] as ToolboxBitmapAttribute;
                if (attr != null)
                {
                    smallImage = attr.GetImage(type, false);
                    largeImage = attr.GetImage(type, true);
                }
            }
            else
            {
                var attr =
                    TypeDescriptor.GetAttributes(type)[typeof(ToolboxItemBitmapAttribute)] as ToolboxItemBitmapAttribute;
                if (attr != null)
                {
                    smallImage = attr.GetImage(type, false);
                    largeImage = attr.GetImage(type, true);
                }
            }
        }

        /// <summary>
        /// Takes the colour of the bottom-left pixel as the background and paints every pixel of
        /// exactly that ARGB value with newColor. The bitmap is changed in place and the same
        /// instance is returned; images that are not bitmaps, and bitmaps decoded from icons, come
        /// back untouched.
        /// </summary>
        public static Image SetBackgroundColor(Image image, Color newColor)
        {
            var bitmap = image as Bitmap;
            if (bitmap == null)
            {
                //not a bitmap, just return it unchanged
                return image;
            }
            // Comparing the RawFormat GUID with the icon format finds a bitmap that was decoded
            // from an icon file.
            if (bitmap.RawFormat.Guid == ImageFormat.Icon.Guid)
            {
                //icons don't support transparency, leave alone
                return image;
            }

            // Example: a bottom-left pixel of 0xFFFF00FF makes every 0xFFFF00FF pixel newColor,
            // while 0xFEFF00FF differs in alpha and is left alone.
            var py1Color = bitmap.GetPixel(0, bitmap.Height - 1).ToArgb();
            // GetPixel and SetPixel run once per pixel, so the cost grows with width times height.
            for (int i = 0; i < bitmap.Width; i++)
            {
                for (int j = 0; j < bitmap.Height; j++)
                {
                    var color = bitmap.GetPixel(i, j).ToArgb();
                    if (color == py1Color)
                    {
                        bitmap.SetPixel(i, j, newColor);
                    }
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Makes the bitmap transparent.
        /// </summary>
        /// <param name="bmp">The BMP.  This is modified for transparency and returned.</param>
        /// <returns></returns>
        public static Bitmap MakeTransparent(Bitmap bmp)
        {
            if (bmp == null)
            {
                throw new ArgumentNullException("bmp");
            }
            // Icon-format bitmaps are left as they are, as in SetBackgroundColor.
            if (bmp.RawFormat.Guid != ImageFormat.Icon.Guid)
            {
                // The corner colour is saved before MakeTransparent runs so that the same pixel
                // can be rewritten afterwards.
                Color origColor = bmp.GetPixel(0, bmp.Height - 1);
                bmp.MakeTransparent();
                // Same RGB with alpha 0, e.g. 0xFFFF00FF becomes 0x00FF00FF, so the corner itself
                // ends up fully transparent.
                Color newColor = Color.FromArgb(0, origColor);
                bmp.SetPixel(0, bmp.Height - 1, newColor);
            }
            // The argument itself is modified and returned, not a copy.
            return bmp;
        }

        /// <summary>
        /// Overlays the image.
        /// </summary>
        /// <param name="image">The image to overlay.</param>
        /// <param name="overlayImage">The overlay image.</param>
        /// <returns>A Bitmap which is a copy of the source image with the overlay drawn on it</returns>
        public static Bitmap OverlayImage(Image image, Image overlayImage)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (overlayImage == null)
            {
                throw new ArgumentNullException("overlayImage");
            }

            // A differently sized overlay is rescaled into a new Bitmap of the base size, e.g.
            // 32x32 onto 16x16 becomes 16x16; the caller's overlay object is not changed by this
            // step.
            if (image.Size != overlayImage.Size)
            {
                //scale the overaly image - scanned images are a pain!!
                overlayImage = new Bitmap(overlayImage, image.Size);
            }

            // Drawing on a copy leaves the caller's base image unchanged; the copy is what gets
            // returned.
            var sourceImage = new Bitmap(image);
            // When the sizes already match, a Bitmap overlay is the caller's own object and
            // MakeTransparent changes it in place; a non-Bitmap overlay of equal size is drawn
            // without that step.
            if (overlayImage is Bitmap)
            {
                overlayImage = MakeTransparent((Bitmap)overlayImage);
            }
            using (Graphics gr = Graphics.FromImage(sourceImage))
            {
                // Giving the base image's width and height makes the overlay cover the whole copy.
                gr.DrawImage(overlayImage, 0, 0, image.Width, image.Height);
                gr.Flush();
            }

            return sourceImage;
        }

        /// <summary>
        /// Quantize a bitmap to 256 colors and write the output to the specified MemoryStream
        /// </summary>
        /// <param name="image">Image to quantize</param>
        /// <param name="ms">MemoryStream to write quantized .png to</param>
        public static void SaveCompressedPNGToStream(Image image, MemoryStream ms)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (ms == null)
            {
                throw new ArgumentNullException("ms");
            }
            // maxColors is fixed at 256, so the chain below gives Format8bppIndexed: 256 > 256 is
            // false and 256 > 16 is true.
            bool dither = true;
            int maxColors = 256;
            var quantizer = new PnnQuant.PnnQuantizer();
            var pixelFormat = maxColors > 256 ? PixelFormat.Format32bppArgb :
                maxColors > 16 ? PixelFormat.Format8bppIndexed :
                maxColors > 2 ? PixelFormat.Format4bppIndexed : PixelFormat.Format1bppIndexed;

            // An image that is not a Bitmap is first drawn into a new Bitmap, because the
            // quantizer takes a Bitmap.
            var original = image as Bitmap;
            if (original == null)
            {
                original = new Bitmap(image);
            }

            try
            {
                // The quantized bitmap is disposed once it has been saved; the original is not
                // disposed here.
                using (Bitmap quantized = quantizer.QuantizeImage(original as Bitmap, pixelFormat, maxColors, dither))
                {
                    quantized.Save(ms, ImageFormat.Png);
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                // If the quantizer fails, fall back to a straight
                // (unquantized) write so the image is still saved.
                Diagnostics.Diagnostic.TraceWarning(
                    $"SaveCompressedPNGToStream - PnnQuantizer failed for {original.Width}x{original.Height} {original.PixelFormat} image; falling back to unquantized PNG. Exception: {ex.Message}");
                // SetLength(0) throws away any partly written output, and also anything the stream
                // held before the call, so the fallback PNG starts at offset 0. Only
                // IndexOutOfRangeException is caught; any other exception reaches the caller.
                ms.SetLength(0);
                original.Save(ms, ImageFormat.Png);
            }
        }
    }
}
