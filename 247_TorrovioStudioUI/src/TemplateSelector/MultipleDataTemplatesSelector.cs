/*
 * Chooses a data template by the runtime type of the item. DataTemplates is searched in order, and
 * the first entry whose TargetType accepts the item, including derived types, wins. With no match,
 * a null item or a null Template, selection falls back to the base selector. DataTemplateObject
 * pairs a target type with its template so the pairs can be declared in XAML.
 */
#region Namespace

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace Torrovio.Studio.UI.TemplateSelector
{
    /// <summary>
    /// Represents the template selector for picking data template for data forms.
    /// </summary>
    public class MultipleDataTemplatesSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets the collection of data templates available for selection.
        /// </summary>
        public ObservableCollection<DataTemplateObject> DataTemplates { get; set; } = new ObservableCollection<DataTemplateObject>();

        /// <summary>
        /// Returns the manually defined data template for given item.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                // Order matters: a base-class entry listed before a derived one hides the derived
                // template, since a Dog item also matches an Animal entry. An entry with a null
                // TargetType throws here.
                DataTemplateObject dataTemplate = DataTemplates.FirstOrDefault(template => template.TargetType.IsInstanceOfType(item));
                DataTemplate result = dataTemplate?.Template;
                if (result != null)
                {
                    // If we found the template return it
                    return result;
                }
            }

            // In other case rely on DataTemplateSelector default selection
            return base.SelectTemplate(item, container);
        }
    }

    /// <summary>
    /// Represents the storage object to keep the pair of the target type and its appropriate template.
    /// </summary>
    public class DataTemplateObject
    {
        /// <summary>
        /// Gets or sets the target type which class the template should be used for.
        /// </summary>
        public Type TargetType { get; set; }

        /// <summary>
        /// Gets or sets the XAML data template.
        /// </summary>
        public DataTemplate Template { get; set; }
    }
}
