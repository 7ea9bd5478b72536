/*
 * Static member entry with its name and reflection member kind, ordered ordinally and
 * case-insensitively by MemberName; a null name on either side compares as equal.
 */
using System.Reflection;

namespace Torrovio.Toolbox.Models;

public class StaticMemberItemModel : ToolboxCustomBaseItemModel, IComparable<StaticMemberItemModel>
{
  public string? MemberName { get; set; }
  public MemberTypes MemberType { get; set; }

  public int CompareTo(StaticMemberItemModel? other)
  {
    if (other is null || MemberName is null || other.MemberName is null)
      return 0;

    return string.Compare(MemberName, other.MemberName, StringComparison.OrdinalIgnoreCase);
  }
}
