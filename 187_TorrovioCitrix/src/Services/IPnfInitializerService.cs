/*
 * Initializes the Pnf services and returns a string result.
 */
namespace Torrovio.Citrix.Services
{
    public interface IPnfInitializerService
    {
        string InitializePnfServices();
    }
}
