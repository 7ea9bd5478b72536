/*
 * Declares showing a message indicator, optionally blocking, and clearing it.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IProcessingIndicatorService
    {
        void Show(string message);
        void Show(string message, bool blocking);
        void Clear();
    }
}
