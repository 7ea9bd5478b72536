using System;
using System.Windows;
using System.Windows.Controls;

using Torrovio.Autopilot.Design.Models;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Manages application windows on behalf of other services.
/// </summary>
public interface IContextActionWindowManagementService
{
    /// <summary>
    /// Shows a Window to the user and invokes the specified callback in the event the user closes the Window manually.
    /// </summary>
    /// <param name="args">Model with information about the context/capability.</param>
    /// <param name="onClosed">Action to take if the user closed the Window manually.</param>
    void ShowWindow(ContextActionModel args, Action onClosed);
}
