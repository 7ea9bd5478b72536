/*
 * Controls an external runtime: Start reports success as a bool, and Stop returns nothing.
 */
namespace Torrovio.Studio.Runtime.Services
{
    public interface IExternalRuntimeController
    {
        bool Start();

        void Stop();
    }
}
