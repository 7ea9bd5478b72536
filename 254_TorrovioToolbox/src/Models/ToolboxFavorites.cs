/*
 * Persisted user configuration named ToolboxFavorites that keeps a separate list of favorite items
 * for each category filter; each filter can appear only once as a key.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;

using System.Diagnostics;

namespace Torrovio.Toolbox.Models;

[DebuggerDisplay("Items Count = {Items.Count}")]
[Configuration("ToolboxFavorites", ConfigurationLocation.User, ConfigurationBehavior.Persistent, MustExist = false)]
public class ToolboxFavorites
{
  public Version Version { get; set; } = new Version(1, 0);
  public Dictionary<ToolboxCategoryFilter, List<ToolboxSettingsItem>> Items { get; } = [];
}
