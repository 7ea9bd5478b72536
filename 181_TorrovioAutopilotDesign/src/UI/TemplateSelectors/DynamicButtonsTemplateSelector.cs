namespace Torrovio.Autopilot.Design.UI.TemplateSelectors
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Torrovio.Design.Models;

    /// <summary>
    /// Determines which template to use based on the number of dynamic buttons (Generic / List.).
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DynamicButtonsTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets and Sets the default template for fewer than 4 dynamic buttons.
        /// </summary>
        /// <value>The ButtonsTemplate as <see cref="DataTemplate"/> instance.</value>
        public DataTemplate ButtonsTemplate { get; set; }

        /// <summary>
        /// Gets and Sets the template for 4 or more dynamic buttons.
        /// </summary>
        /// <value>The ListTemplate as <see cref="DataTemplate"/> instance.</value>
        public DataTemplate ListTemplate { get; set; }

        /// <summary>
        /// Gets And Sets the template for muti-select.
        /// </summary>
        /// <value>The MultiSelect as <see cref="DataTemplate"/> instance.</value>
        public DataTemplate MultiSelectTemplate { get; set; }

        /// <summary>
        /// A button count at or above this limit switches to the list template, so 3 buttons show
        /// as buttons and 4 show as a list.
        /// </summary>
        private const int MAX_VISIBLE_DYNAMIC_BUTTONS = 4;
        /// <summary>
        /// Interrogated-control choices switch to the list template at 2 buttons instead of 4.
        /// </summary>
        private const int MAX_VISIBLE_INTERROGATED_CONTROL_DYNAMIC_BUTTONS = 2;

        /// <summary>
        /// Determines which template to use based on the number of dynamic buttons.
        /// </summary>
        /// <param name="item">The instance of item.</param>
        /// <param name="container">The instance of Dependency object container.</param>
        /// <returns>The selected <see cref="DataTemplate"/> instance.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is not AIChatMessageModel message)
            {
                // Items that are not chat messages fall back to the base selector, which picks no
                // template.
                return base.SelectTemplate(item, container);
            }

            // The message's Buttons collection must not be null, because its Count is read here.
            return this.SelectDynamicButtonsTemplate(message.Buttons.Count, message.UserChoiceType);
        }

        /// <summary>
        /// Selects the template based on the number of dynamic buttons.
        /// If the count is equal to or greater than 4, the template will be ListTemplate.
        /// If the count is less than 4, the template will be ButtonsTemplate.
        /// </summary>
        /// <param name="count">The instance of count.</param>
        /// <param name="userChoiceType">The instance of user choice type.</param>
        /// <returns>The selected <see cref="DataTemplate"/> instance.</returns>
        private DataTemplate SelectDynamicButtonsTemplate(int count, UserChoiceType userChoiceType)
        {
            // Multi-select always uses its own template, whatever the button count.
            if (userChoiceType == UserChoiceType.MultiSelect)
            {
                return this.MultiSelectTemplate;
            }

            // For example, an InterrogatedUserChoice message with 2 buttons gets ListTemplate,
            // while any other non-multi-select type needs 4. Zero buttons always gives
            // ButtonsTemplate.
            int maxAllowedDynamicButton = userChoiceType != UserChoiceType.InterrogatedUserChoice ? MAX_VISIBLE_DYNAMIC_BUTTONS : MAX_VISIBLE_INTERROGATED_CONTROL_DYNAMIC_BUTTONS;
            bool useListTemplate = count >= maxAllowedDynamicButton;

            if (useListTemplate)
            {
                return this.ListTemplate;
            }

            return this.ButtonsTemplate;
        }
    }
}
