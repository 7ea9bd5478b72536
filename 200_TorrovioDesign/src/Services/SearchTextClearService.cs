/*
 * Relays requests to clear the toolbox or object explorer search as events carrying the design
 * component id, so subscribing views decide which one clears.
 */
namespace Torrovio.Design.Services;

using Torrovio.RaltaRix;
using System;

[Service(typeof(ISearchTextClearService), ServiceType.Internal, SupportedContainers.Studio)]
public class SearchTextClearService : ISearchTextClearService
{
    public event EventHandler<string> ToolboxSearchClearing;

    public event EventHandler<string> ObjectExplorerSearchClearing;

    public void ClearToolboxSearch(string designComponentId)
    {
        // A blank id throws before any event is raised; with no subscribers the call does nothing.
        if (string.IsNullOrWhiteSpace(designComponentId))
        {
            throw new ArgumentNullException(nameof(designComponentId));
        }

        ToolboxSearchClearing?.Invoke(this, designComponentId);
    }

    public void ClearObjectExplorerSearch(string designComponentId)
    {
        if (string.IsNullOrWhiteSpace(designComponentId))
        {
            throw new ArgumentNullException(nameof(designComponentId));
        }

        ObjectExplorerSearchClearing?.Invoke(this, designComponentId);
    }
}
