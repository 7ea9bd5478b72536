/*
 * Exposes the shared pause service under this module's interface. Sleep forwards the duration
 * unchanged, so any range checks and the blocking behaviour are those of the shared service.
 */
namespace Torrovio.Core.Services
{
    using System.Drawing;
    using RaltaRix;
    using RaltaRix.Services;

    /// <summary>
    /// Defines the pause service.
    /// </summary>
    [Service(typeof(IPauseService), ServiceType.Global, SupportedContainers.RuntimeBuilderContainer | SupportedContainers.StandardComponentClassLoadContainer | SupportedContainers.RuntimeContainer)]
    [ToolboxBitmap(typeof(PauseService), "Pause.bmp")]
    public class PauseService : IPauseService
    {
        private readonly Torrovio.Shared.IPauseService mPauseService;

        public PauseService(Torrovio.Shared.IPauseService pauseService)
        {
            mPauseService = pauseService;
        }

        public void Sleep(int milliseconds)
        {
            mPauseService.Sleep(milliseconds);
        }
    }
}
