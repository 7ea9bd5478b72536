/*
 * Opens the type-picking dialog through the injected dialog service and returns the type the user
 * chose. The filter model goes straight through to the dialog. The only state this service holds
 * is the dialog service reference.
 */
using Torrovio.Automation.Design.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using System;

namespace Torrovio.Automation.Design.Services;

/// <summary>
/// Service used to show the PickTypeWindow dialog
/// </summary>
[Service(typeof(IPickTypeWindowService), ServiceType.Design, SupportedContainers.Studio)]
public class PickTypeWindowService : IPickTypeWindowService
{
    private readonly IDialogService mDialogService;

    /// <summary>
    /// Initializes a new instance of the <see cref="PickTypeWindowService"/> class.
    /// </summary>
    public PickTypeWindowService(IDialogService dialogService)
    {
        mDialogService = dialogService;
    }

    #region Public Methods

    /// <summary>
    /// Shows the pick type window.
    /// </summary>
    /// <param name="filter">Filters the list of types displayed in the dialog.</param>
    /// <returns>The type selected in the dialog. If no type was selected then null is returned.</returns>
    public Type ShowPickTypeWindow(PickTypeFilterModel filter)
    {
        // The dialog's result is returned as is, so whatever the dialog yields for no selection
        // reaches the caller.
        return mDialogService.ShowDialog<PickTypeWindow, Type>(filter);
    }

    #endregion
}
