/*
 * Contract for reading and editing stored custom toolbox categories: list the categories, read,
 * add or remove items by category name, then persist with Save.
 */
using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services;

public interface IToolboxCustomLoaderService
{
  bool ToolboxCustomDisabled { get; set; }
  IEnumerable<ToolboxSettingsCategory> GetCategories();
  IEnumerable<ToolboxSettingsItem> GetItems(string categoryName);

  void AddItems(IEnumerable<ToolboxSettingsItem> items, string categoryName);
  void RemoveItems(IEnumerable<ToolboxSettingsItem> items, string categoryName);
  void Save();
}
