using System;
using RaltaRix.Design;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Services;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// A recordable target application, the concept of which supports target application agnostic
    /// recording.
    /// </summary>
    public interface IRecordableAdapterApplication : IRecordableApplication
    {
        #region Event Declarations

        /// <summary>
        /// The target has gained input focus.
        /// </summary>
        event EventHandler<ApplicationTargetFocusedEventArgs> TargetFocused;

        #endregion
        #region Method Definitions

        /// <summary>
        /// Initialize the application target from the provided settings.
        /// </summary>
        /// <param name="designComponent">The adapter reference to initialize against.</param>
        void Initialize(IDesignComponent designComponent);
        #endregion
    }
}
