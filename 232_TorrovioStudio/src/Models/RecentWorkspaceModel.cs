/*
 * The persisted list of recent workspaces, kept in RecentProjects.json under application data; the
 * file need not exist beforehand.
 */
using System.Collections.ObjectModel;
using Torrovio.Shared;

namespace Torrovio.Studio.Models
{
    [Configuration("RecentProjects.json", ConfigurationLocation.AppData, ConfigurationBehavior.CreateW7IfNotExists, MustExist = false)]
    public class RecentWorkspaceModel
    {
        // list of items will need persistence
        public ObservableCollection<RecentWorkspaceItemModel> Items { get; set; } = new ObservableCollection<RecentWorkspaceItemModel>();
    }
}
