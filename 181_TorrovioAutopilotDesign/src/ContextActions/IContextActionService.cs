using System.Collections.Generic;

using Torrovio.Autopilot.Design.Models;

namespace Torrovio.Autopilot.Design.ContextActions;

/// <summary>
/// Encapsulates info about the actions for test assets.
/// </summary>
public interface IContextActionService
{
    /// <summary>
    /// Gets an enumerable of available <see cref="IContextAction"/> objects.
    /// </summary>
    /// <param name="args">Model with data about the asset.</param>
    IEnumerable<IContextAction> GetActions(ContextActionModel args);
}
