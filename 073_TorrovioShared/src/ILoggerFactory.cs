/*
 * Contract for creating ILogger instances, from a name alone up to full settings. The two longest
 * overloads also return, through an out parameter, an ILoggerService that can switch logging on
 * and off.
 */
namespace Torrovio.Shared
{
    public interface ILoggerFactory
    {
        ILogger CreateLog(string name);
        ILogger CreateLog(string name, string path);
        ILogger CreateLog(string name, string configFileName, string productName);
        ILogger CreateLog(string name, string configFileName, string path, bool appData, string productName, bool asyncOutput);
        ILogger CreateLog(string name, string configFileName, string path, bool appData, string productName, bool asyncOutput, out ILoggerService loggerService);
        ILogger CreateLog(string name, bool configBaseUserPath, string configFileName, string path, bool appData, string productName, bool asyncOutput, out ILoggerService loggerService);
    }
}
