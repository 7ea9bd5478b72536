/*
 * Validation rule that accepts only text that parses as an integer between Min and Max, with both
 * bounds inclusive.
 */
using System.Windows.Controls;
using System.Globalization;

namespace Torrovio.Recording.UI.Validation;

public class IntRangeValidation : ValidationRule
{
    public int Min { get; set; }
    public int Max { get; set; }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        // A null value gives a null string, which TryParse rejects, so it fails validation.
        if (int.TryParse(value?.ToString(), out int intValue) && intValue >= Min && intValue <= Max)
        {
            return new ValidationResult(true, null);
        }
        return new ValidationResult(false, $"Please enter a valid integer value between {Min} and {Max}.");
    }
}
