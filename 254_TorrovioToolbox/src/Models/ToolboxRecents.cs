/*
 * Persisted user configuration named ToolboxRecents, laid out like the favorites: recently used
 * items grouped into one list per category filter, with Version starting at 1.0.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;

using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Torrovio.Toolbox.Models;

[DebuggerDisplay("Items Count = {Items.Count}")]
[Configuration("ToolboxRecents", ConfigurationLocation.User, ConfigurationBehavior.Persistent, MustExist = false)]
// Ignore Spelling: Recents Toolbox
public class ToolboxRecents
{
  public Version Version { get; set; } = new Version(1, 0);
  public Dictionary<ToolboxCategoryFilter, List<ToolboxSettingsItem>> Items { get; } = [];
}
