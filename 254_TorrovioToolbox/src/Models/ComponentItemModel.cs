/*
 * Component entry for the custom toolbox selection, ordered case-insensitively by ComponentName; a
 * null name on either side compares as equal.
 */
namespace Torrovio.Toolbox.Models;

public class ComponentItemModel : ToolboxCustomBaseItemModel, IComparable<ComponentItemModel>
{
  public string? ComponentName { get; set; }

  public int CompareTo(ComponentItemModel? other)
  {
    if (other is null || ComponentName is null || other.ComponentName is null)
      return 0;

    return string.Compare(ComponentName, other.ComponentName, StringComparison.OrdinalIgnoreCase);
  }
}
