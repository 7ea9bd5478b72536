using System.Drawing.Design;
using System.Windows;

namespace Torrovio.Studio.UI.Editors.Services
{
    /// <summary>
    /// Defines the contract used by <see cref="UITypeEditor"/>s to manage the dropdown down or
    /// window modal during drop down editor events.
    /// </summary>
    public interface IUIEditorViewService
    {
        /// <summary>
        /// Gets the location of the window, used for drop-down editors.
        /// </summary>
        System.Windows.Point Location { get; }

        /// <summary>
        /// Gets the window height
        /// </summary>
        double Height { get; }

        /// <summary>
        /// Gets the window width
        /// </summary>
        double Width { get; }

        /// <summary>
        /// Gets the instance being edited on the window.
        /// </summary>
        object Instance { get; }
    }
}
