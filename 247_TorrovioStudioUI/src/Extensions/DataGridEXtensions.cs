/*
 * Lets a DataGrid report whether any element beneath it carries a validation error. It walks the
 * visual tree depth-first and stops at the first element whose Validation.HasError is set.
 */
namespace Torrovio.Studio.UI.Extensions
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// DataGrid extensions.
    /// </summary>
    public static class DataGridExtensions
    {
        /// <summary>
        /// Indicates whether the DataGrid at least one of the validated elements has an error..
        /// </summary>
        public static bool HasErrors(this DataGrid datagrid)
        {
            return ContainsErrors(datagrid);
        }

        private static bool ContainsErrors(DependencyObject datagrid)
        {
            if (datagrid == null) { throw new ArgumentNullException(nameof(datagrid)); }

            if (Validation.GetHasError(datagrid)) { return true; }

            // Only elements present in the visual tree are visited, so virtualized rows that are
            // not realized are not checked.
            for (int counter = 0; counter != VisualTreeHelper.GetChildrenCount(datagrid); counter++)
            {
                // recursively check children
                DependencyObject child = VisualTreeHelper.GetChild(datagrid, counter);
                if (ContainsErrors(child)) { return true; }
            }

            return false;
        }
    }
}
