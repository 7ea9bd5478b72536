/*
 * Defines the toolbox category kinds, an attribute that can turn auto-expansion off for a single
 * enum field, and the category model that holds child items and decides auto-expansion from its
 * Type.
 */
using Torrovio.RaltaRix;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;

namespace Torrovio.Toolbox.Models;

public enum ToolboxCategoryType
{
  Default,
  [ToolboxCategoryAutoExpandable(false)]
  Recent,
  Favorites,
  Actions
}

/// <summary>
/// Only specific categories should be auto exapndable. e.g. All Design Categories should not expand but custom categories should if they are marked such.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class ToolboxCategoryAutoExpandableAttribute(bool isAutoExpandable) : Attribute
{
  public bool IsAutoExpandable { get; } = isAutoExpandable;
}

[DebuggerDisplay("{Name,nq}, Visible = {IsVisible} - {GetType().Name,nq}")]
public class ToolboxCategoryModel : ToolboxBaseItemModel
{
  private bool mIsAutoExpandable;
  private bool mIsAutoExpandableSet;

  public ToolboxCategoryType Type { get; set; }
  public ToolboxCategoryFilter Filter { get; set; }
  public bool IsTopLevel { get; set; }

  public override string Name { get; set; } = string.Empty;

  /// <summary>
  /// Computed on first read and then cached: the getter finds the enum field named by Type and
  /// reads its ToolboxCategoryAutoExpandable attribute, treating a missing attribute as true, so
  /// Recent gives false and Default gives true. Changing Type after the first read does not change
  /// the cached value.
  /// </summary>
  public override bool IsAutoExpandable
  {
    get
    {
      if (!mIsAutoExpandableSet)
      {
        var autoExpandableString = typeof(ToolboxCategoryType).GetMember(Type.ToString());
        var autoExpandableAttribute = autoExpandableString.Length >= 1 ? autoExpandableString[0].GetCustomAttribute<ToolboxCategoryAutoExpandableAttribute>(false) : null;
        mIsAutoExpandable = autoExpandableAttribute is null || autoExpandableAttribute.IsAutoExpandable is true;

        mIsAutoExpandableSet = true;
      }
      return mIsAutoExpandable;
    }
  }

  public ObservableCollection<ToolboxBaseItemModel> Items { get; } = [];

}
