using System.Windows.Media;
using Torrovio.Core.Shared.ViewModels;
using System.Collections.ObjectModel;

namespace Torrovio.Applications.Design.Models;

/// <summary>
/// An object representing a tree node in the Windows dialog
/// </summary>
public class WindowTreeNode : ModelBindableBase
{
    #region Public Properties

    /// <summary>
    /// This list is get-only and backed by an ObservableCollection. Add or remove children in place
    /// so that bound views see the changes.
    /// </summary>
    public IList<WindowTreeNode> Children { get; } = new ObservableCollection<WindowTreeNode>();

    public string DisplayText { get; set; }

    public ImageSource Icon { get; set; }

    public object Target { get; set; }
    #endregion
}
