using Torrovio.Applications.Design.Models;

namespace Torrovio.Applications.Design.Services;

/// <summary>
/// Looks up a control model by component id. The parent control model scopes the lookup to its
/// children.
/// </summary>
public interface IControlModelService
{
    /// <summary>
    /// Gets the control model for the given component id under the given parent control model.
    /// </summary>
    /// <param name="parentControlModel">The parent control model</param>
    /// <param name="compId">The component id</param>
    /// <returns></returns>
    ControlModel GetControlModel(ControlModel parentControlModel, string compId);
}
