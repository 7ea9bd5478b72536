/*
 * Builds the tooltip text for a recorded Step from the control name and action description,
 * followed by an input or output description.
 */
using Torrovio.Recording.Models;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torrovio.Recording.UI.Converters
{
    public class StepToTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            else if (value is Step step)
            {
                // For inputs that are not Control, the input description is shown when present and
                // the output description otherwise. A Control input always shows its input
                // description in square brackets.
                if(step.PrimaryInput.InputType != InputTypes.Control)
                {
                    if (!string.IsNullOrEmpty(step.InputDescription))
                    {
                        return $"{step.ControlName}: {step.ActionDescription} {step.InputDescription}";
                    }
                    else
                    {
                        return $"{step.ControlName}: {step.ActionDescription} {step.OutputDescription}";
                    }
                }
                else
                {
                    return $"{step.ControlName}: {step.ActionDescription} [{step.InputDescription}]";
                }
            }
            // Values that are not a Step give null rather than Binding.DoNothing, so the tooltip
            // is cleared.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
