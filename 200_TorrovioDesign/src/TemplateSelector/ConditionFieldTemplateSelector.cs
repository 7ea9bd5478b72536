/*
 * Picks the property-grid editor for a condition field: a property typed as Exception or any
 * subclass gets the cached "ExceptionPickTypeTemplate", while every other property, and any
 * definition without a descriptor, falls back to the base selector.
 */
using Torrovio.Studio.UI.TemplateSelector;
using Telerik.Windows.Controls.Data.PropertyGrid;
using System.ComponentModel;
using Torrovio.Studio.UI.Utils;
using System;
using System.Windows;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Torrovio.Studio.UI.ApplicationSettings.ViewModel;

namespace Torrovio.Design.TemplateSelector
{
  [ExcludeFromCodeCoverage]
  public class ConditionFieldTemplateSelector : FieldTemplateSelector
  {
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      PropertyDefinition propertyDefinition = item as PropertyDefinition;
      // A null item also fails the cast, so it throws here too instead of falling back.
      if (propertyDefinition == null)
      {
        throw new InvalidCastException("Cannot cast argument 'item' to PropertyDefinition type.");
      }

      PropertyDescriptor propertyDescriptor = propertyDefinition.PropertyDescriptor;
      if (propertyDescriptor == null)
      {
        return base.SelectTemplate(item, container);
      }

      // IsAssignableFrom matches Exception itself and derived types such as ArgumentException.
      if (typeof(Exception).IsAssignableFrom(propertyDescriptor.PropertyType))
      {
        // The as-cast yields null if the cached resource is not a DataTemplate.
        return ResourceCache.GetResource("ExceptionPickTypeTemplate") as DataTemplate;
      }

      return base.SelectTemplate(item, container);
    }
  }
}
