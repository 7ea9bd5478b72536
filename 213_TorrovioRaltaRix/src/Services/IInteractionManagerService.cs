/*
 * Declares lookup of an interaction configuration file's location, whether it exists, and its XML
 * content.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IInteractionManagerService
    {
        string GetInteractionConfigurationFile();
        bool InteractionConfigurationExists();
        string GetInteractionConfigurationXml();
    }
}
