/*
 * Extends the list control with a count, multi-selection and actions chosen by index.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("2950D7CC-CFE9-420d-92D4-EB0D419AE779")]
    public interface IVirtualListBox : IVirtualListControl
    {
        bool GetMultiSelect(ref ObjectUri o);

        int GetCount(ref ObjectUri o);
        /// <summary>
        /// Returns every selected index, next to the single index from the inherited
        /// GetSelectedIndex.
        /// </summary>
        int[] GetSelectedIndices(ref ObjectUri o);
        void SetSelected(ref ObjectUri o, int index, bool value);
        /// <summary>
        /// These overload IVirtualControl's PerformClick and PerformDoubleClick by adding an index,
        /// so implementers provide both forms.
        /// </summary>
        void PerformClick(ref ObjectUri o, int index);
        void PerformDoubleClick(ref ObjectUri o, int index);

        void EnsureVisible(ref ObjectUri o, int index);
    }
}
