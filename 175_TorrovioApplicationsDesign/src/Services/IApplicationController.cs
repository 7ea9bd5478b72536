using RaltaRix.Adapters;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// This class defines a controller that can act as a go-between to bridge models together that don't inherently know about each other
    /// </summary>
    public interface IApplicationController
    {
        /// <summary>
        /// Binds the controller to one adapter before it bridges models.
        /// </summary>
        void Initialize(IAdapter adapter);
    }
}
