namespace Torrovio.AI.Design.Services
{
    using Torrovio.AI.Design.Models;

    /// <summary>
    /// Reads the Buddy ("DocumentationHelp") configuration section.
    /// </summary>
    public interface IBuddyConfigService
    {
        BuddyConfigSectionModel GetConfigModel();
    }
}
