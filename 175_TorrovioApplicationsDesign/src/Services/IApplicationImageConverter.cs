/*
 * Contract for turning a System.Drawing image into a WPF ImageSource.
 */
using System.Drawing;
using System.Windows.Media;

namespace Torrovio.Applications.Design.Services;

public interface IApplicationImageConverter
{
    ImageSource Convert(Image image);
}
