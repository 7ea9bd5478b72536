/*
 * Carries which filter changed and whether it is now applied, passed by FilterButton to
 * FilterChanged handlers; both values are set once in the constructor and cannot change.
 */
using System;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    /// <summary>
    /// Event args for <see cref="FilterButton.FilterChanged"/>.
    /// </summary>
    public class FilterChangedArgs : EventArgs
    {
        /// <summary>
        /// Gets the name of the filter changed.
        /// </summary>
        public string FilterName { get; }

        /// <summary>
        /// Gets if the filter is active or if it was removed.
        /// </summary>
        public bool IsFilterActive { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The filter name.</param>
        /// <param name="isActive">The if the filter is active or if it is removed.</param>
        public FilterChangedArgs(string name, bool isActive)
        {
            FilterName = name;
            IsFilterActive = isActive;
        }
    }
}
