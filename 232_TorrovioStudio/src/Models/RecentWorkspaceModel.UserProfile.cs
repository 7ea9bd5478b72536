using Torrovio.Shared;
using System.Collections.ObjectModel;

namespace Torrovio.Studio.Models
{
	/// <summary>Represents recent workspace model.</summary>
	[Configuration("RecentProjects.json", ConfigurationLocation.UserProfile, ConfigurationBehavior.Writable, MustExist = false)]
	public class RecentWorkspaceModel
	{
		/// <summary>Gets the items.</summary>
		/// <value>The items.</value>
		public ObservableCollection<RecentWorkspaceItemModel> Items { get; set; } = new ObservableCollection<RecentWorkspaceItemModel>();
	}
}
