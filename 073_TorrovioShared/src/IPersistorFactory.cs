/*
 * Contract that hands out IPersistor instances and takes no arguments.
 */
namespace Torrovio.Shared
{
    public interface IPersistorFactory
    {
        IPersistor CreatePersistor();
    }
}
