/*
 * Holds the item models the property viewer shows; the loader service fills it and the viewer
 * service later adds and removes items.
 */
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.PropertyViewer.Models
{
    public class PropertyViewerData
    {
        /// <summary>
        /// Initializes a new instance of the PropertyViewerData class.
        /// </summary>
        public PropertyViewerData()
        {
        }

        public SortedObservableCollection<PropertyViewerItemModel> Components { get; } = new SortedObservableCollection<PropertyViewerItemModel>();
    }
}
