/*
 * Extracts the text a WPF control displays. It can search the visual tree for TextBlocks, evaluate
 * a copy of a binding against a data item, or call the framework's non-public text-search helper
 * through reflection. GetContentControlText chooses among the tree-based options: string content
 * is returned directly, bound content gives an empty string, and anything else falls back to the
 * first TextBlock. Descendant searches go through TreeHelper.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Reflection;
using System.Windows.Controls;

namespace RaltaRix.Translators.DotNet.WPF.Utilities
{
    public class TextHelper
    {
        /// <summary>
        /// A private attached property that serves only as a binding target, so a binding can be
        /// evaluated without any element on screen.
        /// </summary>
        private static readonly DependencyProperty BindingEvalProperty =
            DependencyProperty.RegisterAttached("TextProperty", typeof(object), typeof(DependencyObject), new UIPropertyMetadata(null));


        public static string GetTextFromFirstTextBlock(System.Windows.FrameworkElement elem)
        {
            // Only the first ContentPresenter, and the first TextBlock inside it, are considered;
            // any other text in the element is ignored.
            System.Windows.Controls.ContentPresenter contentPresenter = 
                TreeHelper.GetVisualDescendants<ContentPresenter>(elem).FirstOrDefault();
            if (contentPresenter != null)
            {
                var tb = TreeHelper.GetVisualDescendants<TextBlock>(contentPresenter).FirstOrDefault();
                if (tb != null)
                {
                    return tb.Text;
                }
            }
            return string.Empty;
        }

        public static string GetTextFromTextBlock(System.Windows.FrameworkElement elem, int index)
        {
            System.Windows.Controls.ContentPresenter contentPresenter =
                TreeHelper.GetVisualDescendants<ContentPresenter>(elem).ElementAt(index);
            if (contentPresenter != null)
            {
                var tb = TreeHelper.GetVisualDescendants<TextBlock>(contentPresenter).FirstOrDefault();
                if (tb != null)
                {
                    return tb.Text;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets text from bound data item used in the ItemTemplate property of an ItemsControl
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="binding">The binding.</param>
        /// <returns></returns>
        public static string GetTextFromObject(object data, System.Windows.Data.Binding binding)
        {
            // Copies the template binding's path, converter and formatting but sets Source to the
            // given data item, so the value is computed for that item.
            Binding b = new Binding()
            {
                Source = data,
                Path = binding.Path,
                XPath = binding.XPath,
                Converter = binding.Converter,
                ConverterParameter = binding.ConverterParameter,
                RelativeSource = binding.RelativeSource,
                TargetNullValue = binding.TargetNullValue,
                StringFormat = binding.StringFormat
            };

            // A bare DependencyObject is enough as a target, and GetValue returns the evaluated
            // binding result straight away.
            DependencyObject depObj = new DependencyObject();
            BindingOperations.SetBinding(depObj, BindingEvalProperty, b);
            // A null result becomes an empty string; any other value is turned into text with
            // ToString.
            return (depObj.GetValue(BindingEvalProperty) ?? string.Empty).ToString();
        }

        /// <summary>
        /// Looked up once. If the static method is not found the field is null, and
        /// GetPrimaryTextFromItem then returns an empty string.
        /// </summary>
        static readonly MethodInfo miGetPrimaryTextFromItem = typeof(TextSearch).GetMethod("GetPrimaryTextFromItem", BindingFlags.Static | BindingFlags.NonPublic);

        public static string GetPrimaryTextFromItem(ItemsControl control, object item)
        {
            string text = string.Empty;
            if (miGetPrimaryTextFromItem != null)
            {
                //retrieves the Text as visually displayed for the ListBoxItem which can be affected by ItemStringFormat, Binding StringFormat, ItemTemplate, etc.
                text = miGetPrimaryTextFromItem.Invoke(null, new object[] { control, item }) as string;
            }

            return text;
        }

        /// <summary>
        /// Gets the text displayed visually by the ContentControl.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <returns></returns>
        public static string GetContentControlText(ContentControl control)
        {
            if (control.Content != null)
            {
                if (control.Content is string)
                {
                    return control.Content.ToString();
                }

                // Bound content returns an empty string rather than reading the visual tree.
                Binding binding = BindingOperations.GetBinding(control, ContentControl.ContentProperty);
                if (binding != null)
                {
                    return string.Empty;
                }

                // Unbound content that is not a string, such as a UIElement, is read from the
                // first TextBlock under the first ContentPresenter.
                return GetTextFromFirstTextBlock(control);
            }

            return string.Empty;
        }

    }
}
