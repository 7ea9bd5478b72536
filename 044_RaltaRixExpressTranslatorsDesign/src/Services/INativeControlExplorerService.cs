using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.ExpressTranslators.Design.Services
{

    /// <summary>
    /// Provides services for managing the native control explorer window.
    /// </summary>
    public interface INativeControlExplorerService
    {

        /// <summary>
        /// Shows the native explorer window.
        /// </summary>
        void Show();

        /// <summary>
        /// Hides the native explorer window.
        /// </summary>
        void Hide();

        /// <summary>
        /// Sets the specified control target.
        /// </summary>
        /// <param name="controlTarget">The control target.</param>
        void SetControl(IControlTarget controlTarget);
    }
}
