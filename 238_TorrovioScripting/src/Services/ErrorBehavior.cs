/*
 * Chooses how compile errors are handled: log, display, or throw.
 */
namespace Torrovio.Scripting.Services
{
    public enum ErrorBehavior
    {
        Log,
        Display,
        Throw
    }
}
