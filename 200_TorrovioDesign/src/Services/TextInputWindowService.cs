/*
 * Builds a text-input window model from a title, a field header, an initial value, a multi-line
 * flag and an optional validation callback. It then shows the window through the dialog service
 * and returns the string that the dialog reports.
 */
using System;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Models;
using Torrovio.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Models;

namespace Torrovio.Design.Services;

[Service(typeof(ITextInputWindowService), ServiceType.Transient)]
public class TextInputWindowService : ITextInputWindowService
{
    private readonly IDialogService mDialogService;

    public TextInputWindowService(IDialogService dialogService)
    {
        mDialogService = dialogService;
    }

    public string ShowInputWindow(string title, string fieldHeader, bool isMultiLine = false,
        Func<string, InputValidationResultModel> validationCallback = null, string value = "")
    {
        // The title and header must not be blank: null, empty or whitespace-only values all throw
        // ArgumentNullException. The initial value defaults to an empty string, and the callback
        // may be null.
        if (string.IsNullOrWhiteSpace(title))
        {
            throw new ArgumentNullException(nameof(title));
        }
        
        if (string.IsNullOrWhiteSpace(fieldHeader))
        {
            throw new ArgumentNullException(nameof(fieldHeader));
        }
        
        var windowModel = new TextInputWindowModel
        {
            Title = title,
            FieldHeader = fieldHeader,
            Value = value,
            IsMultiLine = isMultiLine,
            ValidationCallback = validationCallback
        };

        // The returned string is whatever the dialog service produces for this window.
        return mDialogService.ShowDialog<TextInputWindow, string>(windowModel);
    }
}
