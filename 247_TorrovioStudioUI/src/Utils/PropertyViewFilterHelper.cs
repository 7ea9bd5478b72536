/*
 * Reads a property-filter attribute by reflection, with no compile-time reference to the assembly
 * that defines it. The attribute type is loaded once from its assembly-qualified name and cached.
 * Both checks find that attribute on a descriptor and read either its Filter or its
 * ReloadOnPeerChange property by name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Torrovio.Studio.UI.Utils
{
    /// <summary>
    /// Helper class to check whether a <see cref="PropertyDescriptor"/> has PropertyViewerFilterAttribute and that it's matching the current filter.
    /// </summary>
    internal static class PropertyViewFilterHelper
    {
        /// <summary>
        /// Filled lazily by FilterAttributeType and reused by every later check.
        /// </summary>
        private static Type mFilterAttributeType;
        private const string FILTER_ATTRIBUTE_TYPE_NAME = "Torrovio.RaltaRix.PropertyViewerFilterAttribute, Torrovio.RaltaRix";
        private const string FILTER_PROPERTY_NAME = "Filter";
        private const string RELOAD_PROPERTY_NAME = "ReloadOnPeerChange";

        /// <summary>
        /// The <see cref="Type"/> of the <c>PropertyViewerFilterAttribute</c>.
        /// </summary>
        public static Type FilterAttributeType
        {
            get
            {
                if (mFilterAttributeType == null)
                {
                    // throwOnError is true, so an unloadable assembly makes the check throw rather
                    // than return false. Because nothing is cached then, each later call tries
                    // again.
                    mFilterAttributeType = Type.GetType(FILTER_ATTRIBUTE_TYPE_NAME, true);
                }
                return mFilterAttributeType;
            }
        }

        /// <summary>
        /// Checks whether given <see cref="PropertyDescriptor"/> has PropertyViewerFilterAttribute whith a filter that matches the given one.
        /// </summary>
        /// <param name="descriptor">The property descriptor.</param>
        /// <param name="filter">The current filter.</param>
        /// <returns>True if the property descriptor has PropertyViewerFilterAttribute with its Filter equal to the given parameter.
        /// False if there is no filter attribute or the filter is not matching.</returns>
        public static bool MatchesFilter(PropertyDescriptor descriptor, string filter)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            // A null, empty or whitespace filter never matches, even an attribute whose Filter is
            // empty.
            if (string.IsNullOrWhiteSpace(filter))
            {
                return false;
            }

            // Exact type match, so a subclass of the filter attribute is not recognized here.
            Attribute attribute = descriptor.Attributes.Cast<Attribute>().FirstOrDefault(a => a.GetType() == FilterAttributeType);

            if (attribute == null)
            {
                return false;
            }

            PropertyInfo filterProperty = attribute.GetType().GetProperty(FILTER_PROPERTY_NAME);

            if (filterProperty == null)
            {
                return false;
            }

            // Compares the Filter value's ToString with ordinal, case-sensitive equality, and a
            // null value never matches. With Filter "Advanced", the filter "advanced" gives false.
            return filterProperty.GetValue(attribute)?.ToString() == filter ;
        }

        /// <summary>
        /// Checks whether given <see cref="PropertyDescriptor"/> has PropertyViewerFilterAttribute 
        /// with ReloadOnPeerChange set to true and that the propertyview must reload.
        /// </summary>
        /// <param name="descriptor">The property descriptor.</param>
        public static bool ReloadPropertyViewer(PropertyDescriptor descriptor)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            Attribute attribute = descriptor.Attributes.Cast<Attribute>().FirstOrDefault(a => a.GetType().IsAssignableFrom(FilterAttributeType));

            if (attribute == null)
            {
                return false;
            }

            PropertyInfo reloadProperty = attribute.GetType().GetProperty(RELOAD_PROPERTY_NAME);

            if (reloadProperty == null)
            {
                return false;
            }

            // The unboxing cast throws if ReloadOnPeerChange holds null or a non-bool value.
            return (bool)reloadProperty.GetValue(attribute);
        }
    }
}
