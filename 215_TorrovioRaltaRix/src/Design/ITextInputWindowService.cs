/*
 * Shows a text input window and returns the entered string.
 */
using Torrovio.RaltaRix.Models;

namespace Torrovio.RaltaRix.Design;

public interface ITextInputWindowService
{
    /// <summary>
    /// The validation callback may be omitted and defaults to null; value defaults to an empty
    /// string.
    /// </summary>
    string ShowInputWindow(string title,
                           string fieldHeader,
                           bool isMultiLine = false,
                           System.Func<string, InputValidationResultModel> validationCallback = null,
                           string value = "");
}
