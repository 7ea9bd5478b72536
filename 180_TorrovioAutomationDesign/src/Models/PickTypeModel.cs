/*
 * Root node of the type-picker tree; its namespace children are kept in a sorted collection that
 * uses the display-name ordering.
 */
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.Automation.Design.Models
{
    public class PickTypeModel : PickTypeBaseItemModel
    {
        #region properties

        public SortedObservableCollection<PickTypeNamespaceModel> Namespaces { get; } = new SortedObservableCollection<PickTypeNamespaceModel>();

        #endregion
    }
}
