/*
 * Common base for nodes in a type-picker tree, each with a display name and an optional parent
 * namespace node. Both CompareTo overloads go through the virtual Compare, which orders nodes by
 * display name using the current culture and ignoring case.
 */
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Automation.Design.Models
{
    public class PickTypeBaseItemModel : ModelBindableBase, IComparable, System.IComparable<PickTypeBaseItemModel>
    {
        #region properties

        public virtual string DisplayName { get; set; }
        public PickTypeNamespaceModel Parent { get; set; }

        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            return Compare(obj as PickTypeBaseItemModel);
        }

        public int CompareTo(PickTypeBaseItemModel other)
        {
            return Compare(other);
        }

        protected virtual int Compare(PickTypeBaseItemModel other)
        {
            // Null names compare as equal instead of throwing.
            if (other == null || DisplayName == null || other.DisplayName == null)
            {
                return 0;
            }

            return string.Compare(DisplayName, other.DisplayName, StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion
    }
}
