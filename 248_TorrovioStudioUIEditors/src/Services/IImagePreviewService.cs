using System.Drawing.Design;
using System.Windows.Media;

namespace Torrovio.Studio.UI.Editors.Services
{
    /// <summary>
    /// Defines the contract for a service that generates image previews from <see cref="UITypeEditor"/>s.
    /// </summary>
    public interface IImagePreviewService
    {
        /// <summary>
        /// Generates an image preview from the given <see cref="UITypeEditor"/>, <paramref name="selectedValue"/> and
        /// the <paramref name="currentValue"/> from the parent property.
        /// </summary>
        /// <param name="editor">
        /// The <see cref="UITypeEditor"/> used to provide a preview image (see <see cref="UITypeEditor.PaintValue(object,System.Drawing.Graphics,System.Drawing.Rectangle)"/>
        /// and <see cref="UITypeEditor.GetPaintValueSupported()"/>).
        /// </param>
        /// <param name="selectedValue">
        /// The specific <see cref="object"/> value that will be bound to the <see cref="UITypeEditor"/> for preview image generation.
        /// </param>
        /// <param name="currentValue">
        /// The <see cref="object"/> value from the associated property.  This is used to provide a default text value for display on the image.
        /// </param>
        /// <returns>An instance of <see cref="ImageBrush"/> if even required to make conversions from the results of the editor; otherwise, 
        /// returns the value of the editor as is (e.g. <see cref="Brush"/>).</returns>
        ImageBrush GetPreviewImage(UITypeEditor editor, object selectedValue, string currentValue);
    }
}
