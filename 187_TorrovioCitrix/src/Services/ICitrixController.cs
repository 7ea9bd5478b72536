/*
 * Sets up a Citrix component and then starts and stops it.
 */
using RaltaRix.Design;

namespace Torrovio.Citrix.Services
{
    public interface ICitrixController
    {
        void Initialize(IDesignComponent citrix);

        void Start();

        void Stop();
    }
}
