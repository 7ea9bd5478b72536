using RaltaRix.Adapters;
using Torrovio.Applications.Design.Models;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// A factory for instances of ControlModel
    /// </summary>
    public interface IControlModelFactory
    {
        /// <summary>
        /// Wraps one adapter control in a new ControlModel for the designer.
        /// </summary>
        ControlModel CreateControlModel(IControl control);
    }
}
