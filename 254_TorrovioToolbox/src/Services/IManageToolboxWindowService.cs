/*
 * Contract for the toolbox management window. It exposes the current filter, selected assembly,
 * source and search text; events for the window closing and for assembly, search text and
 * selection-count changes; Notify methods that take the new value or count; and lookup of manager
 * types and the content control for each.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Toolbox.Services;

public interface IManageToolboxWindowService
{
  event EventHandler<AssemblyChangedEventArgs>? AssemblyChanged;
  event EventHandler? WindowClosed;
  event EventHandler<SelectedItemChangedEventArgs>? SelectedComponentsChanged;
  event EventHandler<SelectedItemChangedEventArgs>? SelectedStaticMembersChanged;
  event EventHandler<SearchTextChangedEventArgs>? SearchTextChanged;

  ToolboxCategoryFilter ToolboxFilter { get; set; }
  IAssembly? SelectedAssembly { get; set; }
  string? SelectedSource { get; set; }
  string? SearchText { get; set; }

  void NotifyWindowClosed();
  void NotifyAssemblyChanged(IAssembly? assembly);
  void NotifySearchTextChanged(string? searchText);

  IEnumerable<Type> GetToolboxManagers();
  IToolboxManagerControl? GetContentControl(Type type);
  void NotifySelectedComponentsChanged(int count);
  void NotifySelectedStaticMembersChanged(int count);
}
