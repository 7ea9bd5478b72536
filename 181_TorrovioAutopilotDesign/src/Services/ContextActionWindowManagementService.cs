/*
 * Opens ContextActionWindow through the dialog service with the main window as its owner, after
 * storing the closing callback on the model that the window receives.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Torrovio.Autopilot.Design.Views;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Manages how context action windows are shown.
/// </summary>
[Service(typeof(IContextActionWindowManagementService), ServiceType = ServiceType.Singleton, Containers = SupportedContainers.DOT_NET)]
public class ContextActionWindowManagementService : IContextActionWindowManagementService
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContextActionWindowManagementService"/> class.
    /// </summary>
    /// <param name="dialogService">The Studio dialog service.</param>
    /// <param name="windowManagementService">Studio window management service to resolve main window.</param>
    public ContextActionWindowManagementService(IDialogService dialogService, IWindowManagementService windowManagementService)
    {
        mDialogService = dialogService;
        mWindowManagementService = windowManagementService;
    }

    /// <summary>
    /// Shows the ContextActionWindow with the provided context and closing callback.
    /// </summary>
    /// <param name="args">The context.</param>
    /// <param name="onClosed">Called by the window after it closes.</param>
    public void ShowWindow(ContextActionModel args, Action onClosed)
    {
        // Both the model and the callback are required, since the window receives the model and
        // calls back through it.
        if (args == null) throw new ArgumentNullException(nameof(args));
        if (onClosed == null) throw new ArgumentNullException(nameof(onClosed));
        // Set before showing so the window can call it on close; any callback already on the model
        // is replaced.
        args.OnClosed = onClosed;
        // The main window is passed to the dialog service as a property named Owner, alongside the
        // model.
        Window owner = mWindowManagementService.GetMainWindow();
        Dictionary<string, object> windowProperties = new(){{"Owner", owner}};
        mDialogService.ShowWindow<ContextActionWindow>(args, windowProperties);
    }

    #region Private Members

    /// <summary>
    /// Studio service for showing windows.
    /// </summary>
    private readonly IDialogService mDialogService;

    /// <summary>
    /// Studio service for getting window instances.
    /// </summary>
    private readonly IWindowManagementService mWindowManagementService;

    #endregion
}
