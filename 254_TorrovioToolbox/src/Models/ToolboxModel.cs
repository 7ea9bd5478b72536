/*
 * Root of the toolbox tree: a collection of top-level categories that raises change notifications.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Torrovio.Toolbox.Models;

[DebuggerDisplay("Categories Count = {Categories.Count}")]
public class ToolboxModel
{
  public ObservableCollection<ToolboxBaseItemModel> Categories { get; } = [];
}
