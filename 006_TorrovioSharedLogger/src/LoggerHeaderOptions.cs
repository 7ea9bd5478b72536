/*
 * Three header option values; Full is the default that LoggerConfigAttribute sets.
 */
namespace Torrovio.Shared.Logger
{
    public enum LoggerHeaderOptions
    {
        Full = 0,
        Information = 1,
        None = 2
    }
}
