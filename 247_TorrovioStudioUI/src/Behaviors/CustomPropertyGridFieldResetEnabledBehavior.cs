using System.Windows;
using Microsoft.Xaml.Behaviors;
using Torrovio.Studio.UI.Controls;

namespace Torrovio.Studio.UI.Behaviors
{
    /// <summary>
    /// Resets the content of a property grid field when the field is given another property (its data context), so
    /// that its editor is made again, by the field's template selector, for the new property.
    /// </summary>
    public class CustomPropertyGridFieldResetEnabledBehavior : Behavior<CustomPropertyGridField>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.DataContextChanged += OnDataContextChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.DataContextChanged -= OnDataContextChanged;
            base.OnDetaching();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AssociatedObject.ContentTemplate = AssociatedObject.ContentTemplateSelector?.SelectTemplate(e.NewValue, AssociatedObject);
        }
    }
}
