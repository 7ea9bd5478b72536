using RaltaRix.Design;
using Torrovio.Design;
using Torrovio.GlobalContainer.Design.Models;

namespace Torrovio.GlobalContainer.Design.Services
{
    /// <summary>
    /// Builds the tree model of a global container from its design component.
    /// </summary>
    public interface IGlobalContainerLoaderService
    {
        /// <summary>Loads the model of <paramref name="designComponent"/> and all components below it.</summary>
        GlobalContainerModel GetModel(IDesignComponent designComponent);

        /// <summary>Shows the current name of component <paramref name="compId"/> in <paramref name="model"/>.</summary>
        void UpdateComponentModelName(GlobalContainerModel model, ComponentIdentity compId);
    }
}
