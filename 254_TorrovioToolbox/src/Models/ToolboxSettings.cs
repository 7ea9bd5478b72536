/*
 * Application-level persisted toolbox configuration named ToolboxConfig: a tree of categories,
 * each of which can nest subcategories and hold item settings, plus a list of WinForms assembly
 * names.
 */
using System.ComponentModel;
using System.Diagnostics;

using Torrovio.Shared;

namespace Torrovio.Toolbox.Models;

[DebuggerDisplay("Categories Count = {Categories.Count}")]
[Configuration("ToolboxConfig", ConfigurationLocation.Application, ConfigurationBehavior.Persistent, MustExist = false)]
public class ToolboxSettings
{
  public Version Version { get; set; } = new Version(1, 0);
  public List<ToolboxSettingsCategory> Categories { get; } = [];
  public List<string> WinFormsAssemblies { get; } = [];
}

[DebuggerDisplay("{Name,nq} - Enabled = {Enabled}")]
public class ToolboxSettingsCategory
{
  public string? Name { get; set; }
  /// <summary>
  /// The DefaultValue attributes record the same values the initializers set, so a new category
  /// starts enabled and filtered as Customer.
  /// </summary>
  [DefaultValue(true)]
  public bool Enabled { get; set; } = true;
  [DefaultValue(RaltaRix.ToolboxCategoryFilter.Customer)]
  public RaltaRix.ToolboxCategoryFilter Filter { get; set; } = RaltaRix.ToolboxCategoryFilter.Customer;

  public List<ToolboxSettingsCategory> Categories { get; } = [];
  public List<ToolboxSettingsItem> Items { get; } = [];
}
