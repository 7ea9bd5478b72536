/*
 * Defines the member kinds a toolbox entry can name, and the entry model itself, which says what
 * to create (assembly, type, optional member, optional custom ToolboxItem type) and how to label
 * it. ToolboxService reads these fields, and ToMemberType, to build the designer item.
 */
using Newtonsoft.Json;

using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;

namespace Torrovio.Toolbox.Models;

public enum ToolboxMemberType
{
  Component,
  Property,
  Method,
  Event,
  Variable
}

[DebuggerDisplay("{DisplayName,nq}, Visible = {IsVisible} - {GetType().Name,nq}")]
[Serializable]
public class ToolboxItemModel : ToolboxBaseItemModel, ISerializable
{
  public ToolboxItemModel()
    : base()
  {
  }

  /// <summary>
  /// Restores the fields by name; MemberType is stored as its enum name, so Enum.Parse throws on an
  /// unknown name, and RequiredReferences may come back null.
  /// </summary>
  [ExcludeFromCodeCoverage]
  private ToolboxItemModel(SerializationInfo info, StreamingContext context)
    : this()
  {
    DisplayName = info.GetString(nameof(DisplayName))!;
    Assembly = info.GetString(nameof(Assembly))!;
    Type = info.GetString(nameof(Type))!;
    MemberName = info.GetString(nameof(MemberName))!;
    MemberType = (ToolboxMemberType)Enum.Parse(typeof(ToolboxMemberType), info.GetString(nameof(MemberType))!);
    CustomItemType = info.GetString(nameof(CustomItemType))!;
    ToolTip = info.GetString(nameof(ToolTip))!;
    BlockTitle = info.GetString(nameof(BlockTitle))!;
    RequiredReferences = info.GetValue(nameof(RequiredReferences), typeof(string[])) as string[];
  }

  public string? BlockTitle { get; set; }
  public string? DisplayName { get; set; }
  public string? Assembly { get; set; }
  public string[]? RequiredReferences { get; set; }
  public string? Type { get; set; }
  public string? MemberName { get; set; }
  public ToolboxMemberType MemberType { get; set; }
  public string? CustomItemType { get; set; }
  public string? ToolTip { get; set; }

  /// <summary>
  /// Returns the first non-blank value of DisplayName, MemberName and Type, or empty if all are
  /// blank: DisplayName " " with MemberName "Click" gives "Click". Assigning a value throws.
  /// </summary>
  public override string Name
  {
    get
    {
      if (!string.IsNullOrWhiteSpace(DisplayName))
        return DisplayName;

      if (!string.IsNullOrWhiteSpace(MemberName))
        return MemberName;

      if (!string.IsNullOrWhiteSpace(Type))
        return Type;

      return string.Empty;
    }
    set => throw new NotSupportedException();
  }

  /// <summary>
  /// A non-blank CustomItemType sends the entry down the custom or simple creation path in
  /// ToolboxService.
  /// </summary>
  public bool IsCustomItem => !string.IsNullOrWhiteSpace(CustomItemType);
  public bool ShouldLoad { get; set; }
  public bool IsStatic { get; set; }

  [ExcludeFromCodeCoverage]
  public void GetObjectData(SerializationInfo info, StreamingContext context)
  {
    throw new NotImplementedException();
  }

  /// <summary>
  /// Component and Variable have no reflection counterpart and become MemberTypes.Custom, which the
  /// custom-item member lookup rejects whenever a member name is set.
  /// </summary>
  public MemberTypes ToMemberType()
  {
    switch (MemberType)
    {
      case ToolboxMemberType.Property:
        return MemberTypes.Property;

      case ToolboxMemberType.Method:
        return MemberTypes.Method;

      case ToolboxMemberType.Event:
        return MemberTypes.Event;

      default:
        return MemberTypes.Custom;
    }
  }
}
