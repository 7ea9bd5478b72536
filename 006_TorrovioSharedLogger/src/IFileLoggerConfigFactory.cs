/*
 * Contract for getting an initialized config processor from a configuration file name.
 */
namespace Torrovio.Shared.Logger
{
    public interface IFileLoggerConfigFactory
    {
        IFileLoggerConfigProcessor CreateConfigProcessor(string configFileName);
    }
}
