using RaltaRix;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Shared;

namespace Torrovio.Core.ScopedMembers.Services
{
    public interface IRedirectedEventMonitor
    {
        void Initialize();
    }
}
