/*
 * Turns a TestCase's outcome conditions into a sequence of tokens for display. Plain mode joins
 * the condition ids with AND, and advanced mode uses the stored expression only when it is valid.
 * Each id token is then replaced by its OutcomeCondition object, while operators and parentheses
 * stay strings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Data;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.UI.Converters
{
    public class OutcomeConditionsToExpressionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not TestCase testcase) return null;

            var expression = string.Empty;

            if (!testcase.AdvancedConditionEnabled)
            {
                expression = string.Join(" AND ", testcase.OutcomeConditions.Select(item => $@"{item.Id}"));
            }
            else if (testcase.IsExpressionValid)
            {
                expression = testcase.AdvancedConditionalExpression;
            }
            else
            {
                // An invalid advanced expression yields a one-element array that holds only the
                // message.
                return new object[] { "Invalid expresion." };
            }

            // The zero-width splits cut before and after whitespace, parentheses and the words
            // AND, OR and NOT. Empty and blank pieces are then dropped, so "1 AND (2 OR NOT 3)"
            // becomes 1, AND, (, 2, OR, NOT, 3, ).
            var expressionSplit = Regex.Split(expression, @"(?<=[\s()])|(?=[\s()])|(?<=AND)|(?=AND)|(?<=OR)|(?=OR)|(?<=NOT)|(?=NOT)");
            var strings = expressionSplit.Where(i => !string.IsNullOrWhiteSpace(i)).ToList<object>();

            return strings.Select(item =>
            {
                // An integer with no matching Id stays as its string. The result is a lazy
                // sequence, evaluated again each time it is enumerated.
                if (int.TryParse((string)item, out var id))
                {
                    var outcomeCondition = testcase.OutcomeConditions.FirstOrDefault(val => val.Id == id);
                    if (outcomeCondition is not null)
                    {
                        return outcomeCondition;
                    }
                }
                return item;
            });
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
