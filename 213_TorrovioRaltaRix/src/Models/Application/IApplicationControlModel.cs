using Torrovio.RaltaRix.Models.Application;
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Models.Application
{
    /// <summary>
    /// Defines the behavior of an application control model object used to generate
    /// automations for an application.
    /// </summary>
    public interface IApplicationControlModel
    {
        /// <summary>
        /// Gets the control models for all child controls to the current model instance.
        /// </summary>
        /// <returns>A list of zero or more items.</returns>
        List<ControlModel> GetChildren();
    }
}
