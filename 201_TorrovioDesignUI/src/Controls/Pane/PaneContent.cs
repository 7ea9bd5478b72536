using System.Collections.ObjectModel;
using System.Windows;

namespace Torrovio.Design.UI.Controls.Pane
{
    /// <summary>
    /// What a designer puts into one pane of its <see cref="Views.DesignView"/> (its toolbar, explorer, property grid or
    /// status): the elements the pane shows, in order. An element may name the part of the pane it belongs to with
    /// <see cref="DesignPane.AnchorProperty"/>.
    /// </summary>
    public class PaneContent : ObservableCollection<UIElement>
    {
    }
}
