/*
 * Bindable model with a project name; the property is a plain auto-property, so setting it raises
 * no change notification itself.
 */
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    public class ProjectItemModel : ModelBindableBase
    {
        public string ProjectName { get; set; }
    }
}
