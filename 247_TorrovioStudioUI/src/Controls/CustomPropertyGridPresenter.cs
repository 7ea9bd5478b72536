/*
 * A property grid presenter that filters by display name. Setting FilterSearchText walks the
 * presenter's definitions and, for each CustomPropertyDefinition, sets SearchVisibility by a
 * case-insensitive substring match against DisplayName; other definition types are left as they
 * are.
 */
#nullable disable
using System;
using System.Windows;

using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Torrovio.Studio.UI.Controls
{
    /// <summary>
    /// A Custom presenter for our property grid that handles filtering
    /// </summary>
    public class CustomPropertyGridPresenter : PropertyGridPresenter
    {
        public static readonly DependencyProperty FilterSearchTextProperty = DependencyProperty.Register(nameof(FilterSearchText), typeof(string), typeof(CustomPropertyGridPresenter), new PropertyMetadata(OnFilterTextChanged));

        public string FilterSearchText
        {
            get => (string)GetValue(FilterSearchTextProperty);
            set => SetValue(FilterSearchTextProperty, value);
        }

        private static void OnFilterTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            // The first assignment, from a null old value, is ignored, so definitions keep their
            // default Visible search state until the text changes again.
            if (eventArgs.OldValue == null)
            {
                return;
            }

            if (dependencyObject is CustomPropertyGridPresenter propertyGridPresenter)
            {
                foreach (var definition in propertyGridPresenter.PropertyDefinitions)
                {
                    if (definition is CustomPropertyDefinition customDefinition)
                    {
                        // Example: the text "port" shows "Remote Port" and collapses "Host". An
                        // empty string matches every name, because IndexOf returns 0 for it.
                        customDefinition.SearchVisibility = customDefinition.DisplayName.IndexOf(eventArgs.NewValue.ToString(), StringComparison.OrdinalIgnoreCase) >= 0 ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }
    }
}
