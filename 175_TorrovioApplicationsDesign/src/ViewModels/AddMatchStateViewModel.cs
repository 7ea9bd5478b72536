/*
 * Backs a dialog that asks for a new match-state name. The caller passes the existing names
 * through InitializeDialog; Submit validates the trimmed name against them through the validation
 * service and, on success, stores it in Result and asks the window to close. Cancel closes without
 * setting Result, so it stays null.
 */
using Torrovio.Applications.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Torrovio;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.ViewModels;

[Service(typeof(AddMatchStateViewModel))]
public class AddMatchStateViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
{
    private readonly IMatchStateNameValidationService mMatchStateNameValidationService;
    private bool mCloseWindow;
    private IEnumerable<string> mExistingMatchStates;
    private string mNewName = string.Empty;

    [ExcludeFromCodeCoverage]
    public AddMatchStateViewModel()
    {
        // Default name for the parameterless constructor; the injected constructor starts from an
        // empty string and has no validation service.
        NewName = "MatchState";
    }

    public AddMatchStateViewModel(
        ICommandFactory commandFactory,
        IMatchStateNameValidationService matchStateNameValidationService)
    {
        mMatchStateNameValidationService = matchStateNameValidationService;
        CancelCommand = commandFactory.CreateCommand(CancelExecute);
        SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
    }

    public string Result { get; set; }

    /// <inheritdoc/>
    public void InitializeDialog(object arguments = null)
    {
        // A null argument or anything that is not an IEnumerable<string> throws, so the existing
        // names are known before Validate runs.
        if (!(arguments is IEnumerable<string> matchStates))
        {
            throw new ArgumentException($"Expected argument to be of {typeof(IEnumerable<string>)} type.");
        }

        mExistingMatchStates = matchStates;
    }

    public ICommand SubmitCommand { get; set; }

    public ICommand CancelCommand { get; set; }

    public bool CloseWindow
    {
        get => mCloseWindow;
        set
        {
            mCloseWindow = value;
            RaisePropertyChanged();
        }
    }

    public string NewName
    {
        get => mNewName;
        set
        {
            // Trimmed on every assignment; null stays null.
            mNewName = value?.Trim();
            RaisePropertyChanged();
        }
    }

    protected internal void CancelExecute(object parameter)
    {
        CloseWindow = true;
    }

    protected internal void SubmitExecute(object parameter)
    {
        if (!Validate())
        {
            return;
        }

        // Result is only set after validation succeeds.
        Result = NewName;
        CloseWindow = true;
    }

    public override bool Validate()
    {
        // Errors from an earlier attempt are cleared first; a service failure is attached to
        // NewName and returns at once, otherwise base validation decides.
        ClearErrors();

        if (!mMatchStateNameValidationService.Validate(NewName, mExistingMatchStates, out var errorMessage))
        {
            RaiseError(nameof(NewName), errorMessage);
            return false;
        }

        return base.Validate();
    }
}
