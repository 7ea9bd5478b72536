/*
 * Stored form of one toolbox item, with the same descriptive fields ToolboxItemModel uses plus an
 * Enabled flag. Json.NET skips Image; Enabled and ShouldLoad start as true, and MemberType
 * defaults to Component, the enum's zero value.
 */
using Newtonsoft.Json;

using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Media;

namespace Torrovio.Toolbox.Models;

[DebuggerDisplay("{DisplayName,nq} - {MemberType} - Enabled = {Enabled}")]
public class ToolboxSettingsItem
{
  public string? BlockTitle { get; set; }
  public string? DisplayName { get; set; }
  public string? Assembly { get; set; }
  public string[]? RequiredReferences { get; set; }
  public string? Type { get; set; }
  public string? MemberName { get; set; }
  [DefaultValue(ToolboxMemberType.Component)]
  public ToolboxMemberType MemberType { get; set; }
  public string? CustomItemType { get; set; }
  public string? ToolTip { get; set; }
  [JsonIgnore]
  public ImageSource? Image { get; set; }
  public bool IsStatic { get; set; }
  [DefaultValue(true)]
  public bool Enabled { get; set; } = true;
  [DefaultValue(true)]
  public bool ShouldLoad { get; set; } = true;
}
