/*
 * Wraps one designer component for the property viewer, giving it a display name and an ordering.
 * The name is computed on every read from the component's alias or site, so nothing notifies
 * bindings when it changes; Update raises that notification by hand. Both CompareTo overloads
 * route to the virtual Compare, so a subclass changes ordering in one place.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Design;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.PropertyViewer.Models
{
    [DebuggerDisplay("{DisplayName}")]
    public class PropertyViewerItemModel : BindableBase, IComparable, IComparable<PropertyViewerItemModel>
    {
        public IComponent Component { get; set; }

        public string DisplayName
        {
            get
            {
                if (Component == null)
                {
                    return String.Empty;
                }

                var componentAlias = Component as IComponentAlias;
                // The alias is used only when the component opts in through UseAlias; otherwise
                // the site name is used, or an empty string when unsited.
                if (componentAlias != null && componentAlias.UseAlias)
                {
                    return componentAlias.AliasName;
                }

                return Component.Site?.Name ?? String.Empty;
            }
        }

        public int CompareTo(object obj)
        {
            var other = obj as PropertyViewerItemModel;

            return this.Compare(other);
        }

        public int CompareTo(PropertyViewerItemModel other)
        {
            return Compare(other);
        }

        /// <summary>
        /// Compares the specified item to this instance by display name.
        /// </summary>
        /// <param name="other">The other instance to compare.</param>
        /// <returns>0 if they are equal or cannot be compared; a negative value if this instance precedes other; otherwise, a positive value.</returns>
        protected internal virtual int Compare(PropertyViewerItemModel other)
        {
            if (other == null || this.Component == null || other.Component == null)
            {
                return 0;
            }

            // Ordinal, case-insensitive: comparing "Beta" with "alpha" gives a positive value, so
            // "alpha" sorts first.
            return String.Compare(this.DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Updates the change notifications in the designer.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected internal void Update()
        {
            RaisePropertyChanged("DisplayName");
        }
    }
}
