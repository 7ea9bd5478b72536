/*
 * Implements the settings interface and is marked through the Service attribute as a singleton for
 * the workbench container.
 */
using Torrovio.RaltaRix;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(INewAutomationSettingsService),ServiceType.Singleton, SupportedContainers.Workbench)]

    public class NewAutomationSettingsService : INewAutomationSettingsService
    {
        /// <summary>
        /// Starts true, while the model's IncludeEmptyAutomation starts false.
        /// </summary>
        public bool IsEmptyAutomation { get; set; } = true;
    }
}
