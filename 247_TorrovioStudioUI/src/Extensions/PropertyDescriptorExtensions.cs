/*
 * Exposes property-grid checks as PropertyDescriptor extension methods, each forwarding unchanged
 * to a static helper. ExcludedPropertiesHelper handles types the grid must skip, and
 * PropertyViewFilterHelper handles filter matching and reload detection. Null handling and results
 * are exactly those of the helpers.
 */
using System.ComponentModel;
using Torrovio.Studio.UI.Utils;

namespace Torrovio.Studio.UI.Extensions
{
    /// <summary>
    /// A class for property descriptor extensions.
    /// </summary>
    public static class PropertyDescriptorExtensions
    {
        /// <summary>
        /// Checks whether given property value type needs to be skipped in a property grid.
        /// </summary>
        /// <param name="property"> The property object. </param>
        public static bool IsExcludedProperty(this PropertyDescriptor property)
        {
            // Throws ArgumentNullException for a null descriptor.
            return ExcludedPropertiesHelper.IsExcludedProperty(property);
        }

        /// <summary>
        /// MatchesFilter extension method checks if given PropertyDescriptor has PropertyViewerFilterAttribute with a given filter
        /// </summary>
        /// <param name="descriptor">The property descriptor.</param>
        /// <param name="filter">The current property view filter string.</param>
        /// <returns>True if the property descriptor has PropertyViewerFilterAttribute with its Filter equal to the given parameter.
        /// False if there is no filter attribute or the filter is not matching.</returns>
        public static bool MatchesFilter(this PropertyDescriptor descriptor, string filter)
        {
            // False for a blank filter or when the descriptor lacks the filter attribute. The
            // comparison is an exact, case-sensitive string match.
            return PropertyViewFilterHelper.MatchesFilter(descriptor, filter);
        }

        /// <summary>
        /// Checks whether given <see cref="PropertyDescriptor"/> has PropertyViewerFilterAttribute 
        /// with ReloadOnPeerChange set to true and that the propertyview must reload.
        /// </summary>
        /// <param name="descriptor">The property descriptor.</param>
        public static bool ReloadProperty(this PropertyDescriptor descriptor)
        {
            // Throws for a null descriptor; returns false when no matching attribute or no
            // ReloadOnPeerChange property is found.
            return PropertyViewFilterHelper.ReloadPropertyViewer(descriptor);
        }
    }
}
