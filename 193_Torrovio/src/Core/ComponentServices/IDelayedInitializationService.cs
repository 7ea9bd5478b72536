using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Collections.Generic;

namespace Torrovio.Core.ComponentServices
{
    public interface IDelayedInitializationService
    {
        void InitializeServices();
    }
}
