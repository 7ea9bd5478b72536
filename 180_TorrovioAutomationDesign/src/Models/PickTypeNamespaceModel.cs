/*
 * Namespace node whose children, which may be any picker nodes, stay sorted by display name in a
 * sorted collection.
 */
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.Automation.Design.Models
{
    public class PickTypeNamespaceModel : PickTypeBaseItemModel
    {
        #region properties

        public SortedObservableCollection<PickTypeBaseItemModel> Items { get; } = new SortedObservableCollection<PickTypeBaseItemModel>();

        #endregion
    }
}
