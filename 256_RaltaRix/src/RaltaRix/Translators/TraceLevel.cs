/*
 * Trace severities; Error adds an "[ERROR] " prefix and selects the Scout Error level.
 */
namespace RaltaRix.Translators
{
    public enum TraceLevel : int
    {
        Info  = 0,
        Error = 1
    }
}
