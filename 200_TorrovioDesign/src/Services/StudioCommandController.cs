/*
 * Exposes pausing and resuming global commands to Studio callers by passing each call unchanged to
 * the global command controller, with no state of its own.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services
{
    [Service(typeof(IStudioCommandController), ServiceType.Global, SupportedContainers.Studio)]
    public class StudioCommandController : IStudioCommandController
    {
        private readonly IGlobalCommandController mGlobalCommandController;

        #region Construction and Overrides

        public StudioCommandController(IGlobalCommandController globalCommandController)
        {
            mGlobalCommandController = globalCommandController;
        }

        #endregion

        #region IStudioCommandController

        /// <summary>
        /// Pausing and resuming are not counted here, so any pairing between them is left to the
        /// global command controller.
        /// </summary>
        public void PauseGlobalCommands()
        {
            mGlobalCommandController.PauseGlobalCommands();
        }

        public void ResumeGlobalCommands()
        {
            mGlobalCommandController.ResumeGlobalCommands();
        }

        #endregion
    }
}
