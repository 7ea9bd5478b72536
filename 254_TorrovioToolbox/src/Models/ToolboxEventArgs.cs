// Ignore Spelling: Toolbox

using System.Drawing.Design;
using System.Windows;

namespace Torrovio.Toolbox.Models;

/// <summary>
/// Routed event arguments that carry an optional designer ToolboxItem along with the routed event
/// passed to the constructor.
/// </summary>
public class ToolboxEventArgs : RoutedEventArgs
{
  public ToolboxEventArgs(RoutedEvent routedEvent)
    : base(routedEvent) { }

  public ToolboxItem? Item { get; set; }
}
