/*
 * Runs a dialog that asks for a new environment name and returns it only if it is not blank and
 * differs, ignoring case, from every existing environment's display name. The dialog host must
 * call InitializeDialog with the existing items before the submit command is evaluated, because
 * SubmitCanExecute enumerates them. Submit copies EnvironmentName into Result, and cancel sets
 * Result to null. Both then set CloseWindow, whose change notification signals the view to close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Environments.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared.Extensions;

namespace Torrovio.Environments.Design.ViewModels;

/// <summary>
/// Represents a view model for adding a new environment.
/// </summary>
[Service(typeof(AddEnvironmentViewModel))]
public class AddEnvironmentViewModel : BindableBase, IDialogResultProvider<string>, IDialogInitializer
{
    private bool mCloseWindow;
    /// <summary>
    /// Assigned only in InitializeDialog. It must be set before SubmitCanExecute runs with a
    /// non-blank name.
    /// </summary>
    private IEnumerable<EditEnvironmentsItemModel> mExistingEnvironments;
    private string mEnvironmentName;

    /// <summary>
    /// Dev constructor that initializes new instance of the <see cref="AddEnvironmentViewModel"/> class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public AddEnvironmentViewModel()
    {
        // Placeholder text for the designer. This constructor creates no commands, so
        // CancelCommand and SubmitCommand stay null here.
        EnvironmentName = "Environment Name";
    }

    /// <summary>
    /// Initializes new instance of the <see cref="AddEnvironmentViewModel"/> class.
    /// </summary>
    /// <param name="commandFactory">Command factory.</param>
    public AddEnvironmentViewModel(ICommandFactory commandFactory)
    {
        CancelCommand = commandFactory.CreateCommand(CancelExecute);
        // SubmitCanExecute decides whether the submit command is enabled.
        SubmitCommand = commandFactory.CreateCommand(SubmitExecute, SubmitCanExecute);
    }

    /// <summary>
    /// Gets or sets result.
    /// </summary>
    public string Result { get; set; }

    /// <summary>
    /// Initializes a dialog view-model of <see cref="AddEnvironmentViewModel"/> type.
    /// </summary>
    /// <param name="arguments">Dialog arguments containing existing environments.</param>
    public void InitializeDialog(object arguments = null)
    {
        // Null is rejected explicitly because the parameter defaults to null.
        if (arguments == null)
        {
            throw new ArgumentNullException(nameof(arguments));
        }

        // Any sequence of EditEnvironmentsItemModel is accepted, for example the item collection
        // that EditEnvironmentsViewModel passes to this dialog.
        if (arguments is not IEnumerable<EditEnvironmentsItemModel>)
        {
            throw new ArgumentException($"Argument of {typeof(IEnumerable<EditEnvironmentsItemModel>)} is expected.");
        }

        // The cast keeps a reference to the caller's sequence, so later changes to it are visible
        // to SubmitCanExecute.
        mExistingEnvironments = (IEnumerable<EditEnvironmentsItemModel>)arguments;
    }

    /// <summary>
    /// Gets or sets cancel command.
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Gets or sets submit command.
    /// </summary>
    public ICommand SubmitCommand { get; }

    /// <summary>
    /// Gets a value indicating whether the window containing the user control should be closed.
    /// </summary>
    public bool CloseWindow
    {
        get => mCloseWindow;
        set
        {
            mCloseWindow = value;
            RaisePropertyChanged(nameof(CloseWindow));
        }
    }

    /// <summary>
    /// Gets or sets environment name.
    /// </summary>
    public string EnvironmentName
    {
        get => mEnvironmentName;
        set
        {
            mEnvironmentName = value;
            RaisePropertyChanged(nameof(EnvironmentName));
        }
    }

    /// <summary>
    /// Sets dialog result and closes window.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    protected internal void CancelExecute(object obj)
    {
        // A null result is how the caller recognises a cancel. EditEnvironmentsViewModel treats
        // null and whitespace alike and adds nothing.
        Result = null;
        CloseWindow = true;
    }

    /// <summary>
    /// Sets dialog result and closes window.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    protected internal void SubmitExecute(object obj)
    {
        Result = EnvironmentName;
        CloseWindow = true;
    }

    /// <summary>
    /// Determines whether submit command can execute.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    /// <returns>Flag value indicating whether the submit command can execute.</returns>
    protected internal bool SubmitCanExecute(object obj)
    {
        // Example: if the existing names are "Dev" and "Test", typing "dev" compares equal to
        // "Dev", so All is false and submit stays disabled. "Stage" is allowed. A whitespace-only
        // name fails the first check. An empty existing list lets any non-blank name through.
        return !string.IsNullOrWhiteSpace(EnvironmentName)
            && mExistingEnvironments.All(e => string.Compare(e.DisplayName, EnvironmentName, StringComparison.OrdinalIgnoreCase) != 0);
    }
}
