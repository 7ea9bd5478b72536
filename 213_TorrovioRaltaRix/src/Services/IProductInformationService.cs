/*
 * Declares lookup of the runtime application's path as a string.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IProductInformationService
    {
        string GetRuntimeApplicationPath();
    }
}
