/*
 * Contract whose only member, StopListening, releases the objects behind the shutdown service.
 */
namespace Torrovio.Runtime.Core.Services
{
    public interface IExternalShutdownService
    {
        /// <summary>
        /// disposes underline objects associated with the shutdown service instance
        /// </summary>
        void StopListening();
    }
}
