/*
 * Read-only access to the event explorer's model and its currently selected item.
 */
using Torrovio.ProjectOverview.Models;
using Torrovio.Core.Shared;
using Torrovio.Design;

namespace Torrovio.ProjectOverview.Services
{
    public interface IEventExplorerService
    {
        EventExplorerItemModel SelectedItem { get; }

        EventExplorerModel Model { get; }
    }
}
