/*
 * Persisted user configuration named ToolboxCustom that holds user-defined toolbox categories,
 * each with its items; Version starts at 1.0.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;

using System.Diagnostics;

namespace Torrovio.Toolbox.Models;

[DebuggerDisplay("Items Count = {Items.Count}")]
[Configuration("ToolboxCustom", ConfigurationLocation.User, ConfigurationBehavior.Persistent, MustExist = false)]
public class ToolboxCustomConfiguration
{
  public Version Version { get; set; } = new Version(1, 0);
  public List<ToolboxSettingsCategory> Items { get; } = [];
}
