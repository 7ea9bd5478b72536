using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Security;
using RaltaRix.Server;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Core.AssemblyServices;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services
{
    public interface ISecurityServiceInitializer
    {
        void Initialize();
    }
}
