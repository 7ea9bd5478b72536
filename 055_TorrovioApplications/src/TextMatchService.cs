/*
 * Checks text against a rule under a chosen match style by converting the style to TextMatchMode
 * and handing the work to TextMatchHelper. The two IsMatch overloads differ only in passing
 * trimSpaces, and both run the same checks first.
 */
using RaltaRix;
using RaltaRix.Adapters;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;
using System;
using System.Globalization;
using TextMatchStyle = Torrovio.RaltaRix.Citrix.TextMatchStyle;
using TextMatchMode = RaltaRix.Adapters.TextMatchMode;

namespace Torrovio.Applications
{
    /// <summary>
    /// Torrovio Runtime provider for running text string matches, including regex matching.
    /// </summary>
    [Service(typeof(ITextMatchService), ServiceType.ApplicationScope)]
    public class TextMatchService : ITextMatchService
    {
        /// <inheritdoc />
        public bool IsMatch(TextMatchStyle style, string text, string rule, bool ignoreCase, CultureInfo info, bool throwException)
        {
            // Empty text is rejected too, with ArgumentNullException, even though it is not null.
            // The rule is not checked here.
            if (string.IsNullOrEmpty(text))
                throw new ArgumentNullException(nameof(text));

            // The cast keeps the numeric value, so the style maps to whichever TextMatchMode
            // member has that same number.
            TextMatchMode mode = (TextMatchMode)style;

            // Enum.IsDefined then rejects a number that has no TextMatchMode member, which the
            // cast alone would let through.
            if (!Enum.IsDefined(typeof(TextMatchMode), mode))
            {
                throw new ApplicationException($"Provided TextMatchStyle {style} does not match a any TextMatchModes");
            }

            return TextMatchHelper.IsMatch(mode, text, rule, ignoreCase, info, throwException);
        }

        /// <inheritdoc />
        public bool IsMatch(TextMatchStyle style, string text, string rule, bool ignoreCase, CultureInfo info, bool throwException, bool trimSpaces)
        {
            if (string.IsNullOrEmpty(text))
                throw new ArgumentNullException(nameof(text));

            TextMatchMode mode = (TextMatchMode)style;

            if (!Enum.IsDefined(typeof(TextMatchMode), mode))
            {
                throw new ApplicationException($"Provided TextMatchStyle {style} does not match a any TextMatchModes");
            }

            return TextMatchHelper.IsMatch(mode, text, rule, ignoreCase, info, throwException, trimSpaces);
        }
    }
}
