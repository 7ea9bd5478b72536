using System;
using System.Collections.Generic;

using Torrovio.Autopilot.Design.Models;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Encapsulates information about open/active designer instances.
/// </summary>
public interface IOpenDesignersService
{
    /// <summary>
    /// Gets a list of open designers.
    /// </summary>
    IEnumerable<OpenDesignerModel> Designers { get; }

    /// <summary>
    /// Gets the active designer.
    /// </summary>
    OpenDesignerModel? SelectedDesigner { get; }

    /// <summary>
    /// Raised in the event the active designer changes.
    /// </summary>
    event EventHandler? ActiveDesignerChanged;

    /// <summary>
    /// Raised in the event the list of designers changes.
    /// </summary>
    event EventHandler? OpenDesignersChanged;
}
