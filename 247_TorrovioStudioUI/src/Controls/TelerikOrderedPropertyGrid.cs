/*
 * A property grid that builds its own definitions instead of auto-generating them. Each time a
 * non-null item is shown, it rebuilds the collection with one CustomPropertyDefinition per
 * filtered descriptor. Each definition is numbered in enumeration order, grouped by its
 * CategoryAttribute and linked back to this grid. Non-browsable properties are collapsed rather
 * than omitted. After an editor changes a value, the edited field is refreshed.
 */
#nullable disable
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

using Torrovio.Core.UI.Extensions;
using Torrovio.Studio.Shared.Extensions;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Torrovio.Studio.UI.Controls
{
    public class TelerikOrderedPropertyGrid : TelerikPropertyGrid
    {
        public TelerikOrderedPropertyGrid() : base()
        {
            // With auto-generation off, only the definitions built in OnPropertyGridItemChanged
            // appear.
            AutoGeneratePropertyDefinitions = false;
        }

        protected override void OnPropertyGridItemChanged(object sender, PropertyGridItemChangedEventArgs eventArgs)
        {
            // A null item leaves the previous definitions in place.
            if (eventArgs.NewItem == null)
            {
                return;
            }

            // Suspending makes the clear and all the adds one batch; the finally block resumes
            // notifications even if building a definition throws.
            PropertyDefinitions.SuspendNotifications();
            try
            {
                PropertyDefinitions.Clear();

                IEnumerable<PropertyDescriptor> filteredProperties = GetFilteredProperties(eventArgs.NewItem);

                // Example: the third descriptor enumerated gets OrderIndex 2, so display order
                // follows GetFilteredProperties.
                int orderIndex = 0;
                foreach (PropertyDescriptor property in filteredProperties)
                {
                    // GroupName is null when the property has no CategoryAttribute.
                    CustomPropertyDefinition definition = new CustomPropertyDefinition(new ItemPropertyInfo(property.Name, property.PropertyType, property))
                    {
                        IsReadOnly = property.IsReadOnly,
                        DisplayName = property.DisplayName,
                        ParentPropertyGrid = this,
                        OrderIndex = orderIndex++,
                        GroupName = property.Attributes.FindFirst<CategoryAttribute>()?.Category
                    };

                    var isBrowsable = property.Attributes.OfType<BrowsableAttribute>().FirstOrDefault();
                    // The definition is kept but hidden through CustomVisibility, so it still
                    // takes its OrderIndex.
                    if (isBrowsable is { Browsable: false })
                    {
                        definition.CustomVisibility = Visibility.Collapsed;
                    }

                    SetDefaultGroup(definition);

                    // Lets SourceUpdated fire when an editor writes a value back to the item.
                    if (definition.Binding is Binding binding)
                    {
                        binding.NotifyOnSourceUpdated = true;
                    }

                    PropertyDefinitions.Add(definition);
                }

                // The base is told not to rebuild the content, since ReloadData reloads it against
                // the definitions just built.
                eventArgs.ShouldUpdateContent = false;
                ReloadData();
            }
            finally
            {
                PropertyDefinitions.ResumeNotifications();
            }
        }

        protected override void OnEditorValueChanged(object sender, DataTransferEventArgs e)
        {
            base.OnEditorValueChanged(sender, e);

            if (sender is not PropertyGridField field)
            {
                return;
            }

            // Runs after the base has handled the change, so the field re-reads the value that was
            // just written.
            field.Refresh();
        }
    }
}
