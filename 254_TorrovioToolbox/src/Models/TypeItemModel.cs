/*
 * Type entry in the custom toolbox selection that groups its static members and sorts against
 * other types by TypeName, case-insensitively, with null names comparing as equal.
 */
using Torrovio.Studio.Shared.Collections;

using System.Collections.ObjectModel;

namespace Torrovio.Toolbox.Models;

public class TypeItemModel : ToolboxCustomBaseItemModel, IComparable<TypeItemModel>
{
  public string? TypeName { get; set; }

  /// <summary>
  /// Starts as a SortedObservableCollection, but the public setter can replace it with any
  /// ObservableCollection.
  /// </summary>
  public ObservableCollection<StaticMemberItemModel> Items { get; set; } = new SortedObservableCollection<StaticMemberItemModel>();

  public int CompareTo(TypeItemModel? other)
  {
    if (other is null || TypeName is null || other.TypeName is null)
      return 0;

    return string.Compare(TypeName, other.TypeName, StringComparison.OrdinalIgnoreCase);
  }
}
