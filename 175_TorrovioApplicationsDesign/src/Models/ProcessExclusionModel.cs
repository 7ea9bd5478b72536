using System.Collections.ObjectModel;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Represents a node within the process exclusion model
    /// </summary>
    public class ProcessExclusionModel : ModelBindableBase
    {
        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// This object represents the state of the tree node. It allows the tree view model to package some information
        /// about the source of the node, which is pieced together later to determine what to exclude for a given state
        /// change
        /// </summary>
        public ProcessExclusionRequest ExclusionRequest { get; set; }

        /// <summary>
        /// Gets or sets the children.
        /// </summary>
        public ObservableCollection<ProcessExclusionModel> Children { get; set; } = new ObservableCollection<ProcessExclusionModel>();

        /// <summary>
        /// Defaults to true, only false when a tooltip must be placed on a node and we want to ensure the user can't select the node even if we might
        /// also disable the check box.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
    }
}
