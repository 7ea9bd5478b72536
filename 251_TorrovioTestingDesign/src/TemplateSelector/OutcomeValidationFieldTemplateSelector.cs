/*
 * Picks the property grid editor template for a field: properties typed as Exception or a subclass
 * get a cached exception type picker, and all others use the base selector.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Torrovio.Studio.UI.TemplateSelector;
using Torrovio.Studio.UI.Utils;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Torrovio.Testing.Design.TemplateSelector
{
    [ExcludeFromCodeCoverage]

    public class OutcomeValidationFieldTemplateSelector : FieldTemplateSelector
    {
        /// <inheritdoc />
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var propertyDefinition = item as PropertyDefinition;
            // Any item other than a PropertyDefinition is rejected with an exception rather than
            // falling back.
            if (propertyDefinition == null)
            {
                throw new InvalidCastException("Cannot cast argument 'item' to PropertyDefinition type.");
            }
            var descriptor = propertyDefinition.PropertyDescriptor;
            if (descriptor == null)
            {
                return base.SelectTemplate(item, container);
            }

            // IsAssignableFrom matches Exception itself and subclasses such as ArgumentException.
            if (typeof(Exception).IsAssignableFrom(descriptor.PropertyType)
            )
            {
                // The as cast yields null if the cached resource is not a DataTemplate.
                return ResourceCache.GetResource("ExceptionPickTypeTemplate") as DataTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
