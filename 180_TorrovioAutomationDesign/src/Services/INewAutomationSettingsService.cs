/*
 * Declares one read-write flag, IsEmptyAutomation, that the settings service implements.
 */
namespace Torrovio.Automation.Design.Services
{

    public interface INewAutomationSettingsService
    {
        bool IsEmptyAutomation { get; set; }
    }
}
