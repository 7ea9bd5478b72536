/*
 * Shared base for selectable custom entries: an AddToToolbox flag that raises a change
 * notification, plus the owning assembly name and the Type.
 */
using System.Reflection;

using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Toolbox.Models;

public class ToolboxCustomBaseItemModel : ModelBindableBase
{
  private bool mAddToToolbox;

  public bool AddToToolbox
  {
    get => mAddToToolbox;
    set
    {
      mAddToToolbox = value;
      RaisePropertyChanged(nameof(AddToToolbox));
    }
  }

  public string Assembly { get; set; }
  public Type Type { get; set; }
}
