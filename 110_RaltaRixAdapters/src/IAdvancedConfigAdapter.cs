/*
 * Reads advanced configuration options by key, as a string or as an int with a default.
 */
namespace RaltaRix.Adapters
{
    public interface IAdvancedConfigAdapter
    {
        string GetAdvancedConfigOption(string key, bool traceException=false);

        int GetIntAdvancedConfigOption(string key, int defaultValue);
    }
}
