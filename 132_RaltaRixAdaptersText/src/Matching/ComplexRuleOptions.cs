/*
 * Turns a matching option and a piece of text into a regular expression pattern, and supplies
 * display text for each option from its DescriptionAttribute.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace RaltaRix.Adapters.Text.Matching
{
    [Serializable]
    public class ComplexRuleOptions
    {
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="value">The regular expression option.</param>
        /// <returns>The description</returns>
        public static string GetDescription(RegularExpressionOptions value)
        {
            // Falls back to the member name when the member has no DescriptionAttribute.
            var fi = value.GetType().GetField(value.ToString());
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                return value.ToString();
            }
            return attributes[0].Description;
        }

        public static string BuildRegularExpression(RegularExpressionOptions regularExpressionOptions, string text)
        {
            // Starting from the text means any value outside the handled cases also returns the
            // text unchanged.
            var regex = text;
            switch (regularExpressionOptions)
            {
                case RegularExpressionOptions.Contains:
                case RegularExpressionOptions.FreeForm:
                    regex = text;
                    break;
                case RegularExpressionOptions.DoesNotContain:
                    // Every character from start to end must sit where the text does not begin, so
                    // with text "ab" the input "xy" matches and "xaby" does not. The text goes in
                    // unescaped, so its regex metacharacters keep their meaning.
                    regex = $@"^((?!{text}).)*$";
                    break;
            }

            return regex;
        }

        public enum RegularExpressionOptions
        {
            [Description("Contains text")]
            Contains,

            [Description("Does not contain")]
            DoesNotContain,

            [Description("Free form")]
            FreeForm
        }
    }    
}
